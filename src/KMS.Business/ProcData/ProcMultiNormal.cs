/*
 * Chooses one result among several shifts that share a start time. ConcreteProc groups the
 * adjacent ListShift entries from ShiftPos that have the same ShiftBeginTime and runs a ProcNormal
 * for each on the current day. It takes the first default shift with no lack and no lost sign, or
 * otherwise the best result by SortMultiNormal. AfterProc then moves ShiftPos to the group's last
 * index for the caller.
 */
using System;
using System.Collections.Generic;
using Brilator.KMS.Types.Arrange;

namespace Brilator.KMS.Business.ProcData
{
    public class ProcMultiNormal : ProcBase
    {
        List<ShiftResultNormal> listPeriodResult;
        
        public override int ConcreteProc()
        {
            listPeriodResult = new List<ShiftResultNormal>();
            beginShift = ShiftPos;
            endShift = ShiftPos;
            // Each entry is compared with the shift at ShiftPos, and grouping stops at the first
            // different start time.
            while(endShift + 1 < AttInfo.ListShift.Count &&
                AttInfo.ListShift[ShiftPos].ShiftBeginTime == AttInfo.ListShift[endShift + 1].ShiftBeginTime)
            {
                endShift++;
            }

            bool findRight = false;
            while (ShiftPos <= endShift)
            {
                // Each candidate is evaluated by a fresh ProcNormal pointed at the same AttInfo
                // and day.
                ProcNormal procNormal = new ProcNormal();
                procNormal.AttInfo = AttInfo;
                procNormal.ShiftPos = ShiftPos;
                procNormal.CurDate = CurDate;
                procNormal.ConcreteProc();
                listPeriodResult.Add((ShiftResultNormal)procNormal.ShiftResult);
                if (AttInfo.ListShift[ShiftPos].IsDefault &&
                    ((ShiftResultNormal)procNormal.ShiftResult).LackTime == 0 &&
                    ((ShiftResultNormal)procNormal.ShiftResult).LoseSignNumber == 0)
                {
                    ShiftResult = procNormal.ShiftResult;
                    findRight = true;
                    break;
                }
                ShiftPos += 1;
            }
            // Restoring the start index is required because Proc passes its stored index to
            // AfterProc, and each later day must begin the group from the same shift.
            ShiftPos = beginShift;
            if (!findRight)
            {
                ShiftResult = findRightShift();
            }
            return 0;
        }

        private ShiftResultNormal findRightShift()
        {
            // Returns null on an empty list; ConcreteProc always adds at least one result first,
            // because its loop runs for ShiftPos itself.
            if (listPeriodResult == null || listPeriodResult.Count == 0)
            {
                return null;
            }
            listPeriodResult.Sort(SortMultiNormal);
            return listPeriodResult[0];
        }

        /// <summary>
        /// Results with zero LackTime come first. Within each side, more SignNumber wins, then
        /// fewer LoseSignNumber, then, on the nonzero side only, smaller LackTime, then more
        /// WorkTime. E.g. SignNumber 2 against 4, both without lack, returns 4 − 2 = 2, so the
        /// second sorts first.
        /// </summary>
        private static int SortMultiNormal(ShiftResultNormal shift1,ShiftResultNormal shift2)
        {
            if (shift1.LackTime == 0 && shift2.LackTime == 0)
            {
                if (shift1.SignNumber != shift2.SignNumber)
                {
                    return shift2.SignNumber - shift1.SignNumber;
                }
                else if (shift1.LoseSignNumber != shift2.LoseSignNumber)
                {
                    return shift1.LoseSignNumber - shift2.LoseSignNumber;
                }
                else
                {
                    return shift2.WorkTime - shift1.WorkTime;
                }
            }
            else if (shift1.LackTime == 0 && shift2.LackTime != 0)
            {
                return -1;
            }
            else if (shift1.LackTime != 0 && shift2.LackTime == 0)
            {
                return 1;
            }
            else
            {
                if (shift1.SignNumber != shift2.SignNumber)
                {
                    return shift2.SignNumber - shift1.SignNumber;
                }
                else if (shift1.LoseSignNumber != shift2.LoseSignNumber)
                {
                    return shift1.LoseSignNumber - shift2.LoseSignNumber;
                }
                else if (shift1.LackTime != shift2.LackTime)
                {
                    return shift1.LackTime - shift2.LackTime;
                }
                else
                {
                    return shift2.WorkTime - shift1.WorkTime;
                }
            }
        }

        public override bool isShiftPosBeginChanged()
        {
            return true;
        }

        public override int AfterProc(int shiftPosBegin)
        {
            // ShiftPos is set first because the loop compares against the shift at ShiftPos.
            endShift = shiftPosBegin;
            ShiftPos = shiftPosBegin;

            while (endShift + 1 < AttInfo.ListShift.Count &&
                AttInfo.ListShift[ShiftPos].ShiftBeginTime == AttInfo.ListShift[endShift + 1].ShiftBeginTime)
            {
                endShift++;
            }
            // Leaves ShiftPos, and through Proc the caller's index, on the last shift of the
            // group.
            ShiftPos = endShift;
            return 0;
        }
    }
}
