/*
 * Builds a summary result for each day by pairing that date's card records into work periods.
 * ConcreteProc consumes AttInfo.ListRcd from the front, dropping records dated before CurDate. It
 * then finds the run of records on CurDate and passes it to one of two pairing modes chosen by
 * LogPattern. Both modes accept a pair only when it spans at least MinSpan minutes of the first
 * shift rule.
 */
using System;
using Brilator.KMS.Types.Arrange;
using Brilator.KMS.Types.Rules;
using Brilator.KMS.Domain;

namespace Brilator.KMS.Business.ProcData
{
    public class ProcSum : ProcBase
    {
        public override int ConcreteProc()
        {
            ShiftResult = new ShiftResultSum();
            ShiftResult.Shift = AttInfo.ListShift[ShiftPos].Shift;
            ShiftResult.DayType = ProcCommon.GetDayType(CurDate);
            ShiftResult.IsShouldAtt = ProcCommon.CheckIfShouldAtt(ShiftResult.Shift, ShiftResult.DayType);
            // A day that needs no attendance still yields a result, just with no periods.
            if (! ShiftResult.IsShouldAtt)
            {
                return 0;
            }

            //不属于班次的刷卡记录删除掉
            while (AttInfo.ListRcd.Count > 0 && DateTime.Compare(AttInfo.ListRcd[0].RcdTime.Date, CurDate) < 0)
            {
                AttInfo.ListRcd.RemoveAt(0);
            }

            if (AttInfo.ListRcd.Count == 0 || DateTime.Compare(AttInfo.ListRcd[0].RcdTime.Date, CurDate) > 0)
            {
                return 0;//没有刷卡记录，返回
            }

            // The first record is on CurDate, so iEnd ends at 0 or more and marks the day's last
            // record.
            int iEnd = 0;
            for (int i = 0; i < AttInfo.ListRcd.Count; i++)
            {
                if (DateTime.Compare(AttInfo.ListRcd[i].RcdTime.Date, CurDate) != 0)
                {
                    break;
                }
                iEnd = i;
            }

            if (((ShiftInfoSum)(AttInfo.ListShift[ShiftPos].Shift)).LogPattern == LOGPATTERN.SINGLEDOUBLE)
            {
                procFirstLast(iEnd);
            }
            else
            {
                procTwoTwo(iEnd);
            }
            
            return 0;
        }

        //单双休模式
        private void procFirstLast(int iEnd)
        {
            int iBegin = 0;
            if (iEnd > iBegin)
            {
                // Only the first and last records count, e.g. 08:00 and 17:30 give 570 minutes and
                // one period if MinSpan is no more than that; a single record yields nothing.
                if ((AttInfo.ListRcd[iEnd].RcdTime - AttInfo.ListRcd[iBegin].RcdTime).TotalMinutes >= ProcData.ruleInfo.listShiftRuleInfo[0].MinSpan)
                {
                    PeriodResultSum prdResult = new PeriodResultSum();
                    prdResult.BeginRcd = new RcdRet();
                    prdResult.BeginRcd.RcdID = AttInfo.ListRcd[iBegin].RcdID;
                    prdResult.EndRcd = new RcdRet();
                    prdResult.EndRcd.RcdID = AttInfo.ListRcd[iEnd].RcdID;
                    ShiftResult.WorkPeriods.Add(prdResult);
                    ShiftResult.UsedRcdID.Add(AttInfo.ListRcd[iBegin].RcdID);
                    ShiftResult.UsedRcdID.Add(AttInfo.ListRcd[iEnd].RcdID);
                }
            }
        }

        //两两模式
        private void procTwoTwo(int iEnd)
        {
            int iBegin = 0;
            int iTail = 0;
            // Greedy pairing, e.g. with MinSpan 5 and records 08:00, 08:02, 12:00, 13:00, 17:00,
            // the 08:02 record is skipped and the periods are 08:00–12:00 and 13:00–17:00; an
            // unmatched last record stays unused.
            while (iBegin < iEnd)
            {
                iTail = findNextCard(iBegin, iEnd);
                if (iTail > iEnd)
                {
                    break;
                }
                PeriodResultSum prdResult = new PeriodResultSum();
                prdResult.BeginRcd = new RcdRet();
                prdResult.BeginRcd.RcdID = AttInfo.ListRcd[iBegin].RcdID;
                prdResult.EndRcd = new RcdRet();
                prdResult.EndRcd.RcdID = AttInfo.ListRcd[iTail].RcdID;
                ShiftResult.WorkPeriods.Add(prdResult);
                ShiftResult.UsedRcdID.Add(AttInfo.ListRcd[iBegin].RcdID);
                ShiftResult.UsedRcdID.Add(AttInfo.ListRcd[iTail].RcdID);
                // The next start must also be MinSpan after this end, so records just after an end
                // are skipped.
                iBegin = findNextCard(iTail, iEnd);
            }
        }

        private int findNextCard(int iBegin, int iEnd)
        {
            for (int i = iBegin + 1; i <= iEnd; i++)
            {
                if ((AttInfo.ListRcd[i].RcdTime - AttInfo.ListRcd[iBegin].RcdTime).TotalMinutes >= ProcData.ruleInfo.listShiftRuleInfo[0].MinSpan)
                {
                    return i;
                }
            }
            // iEnd + 1 signals that no record in range is far enough away.
            return iEnd + 1;
        }

        /// <summary>
        /// Proc does not call this for ProcSum, since the base isShiftPosBeginChanged returns
        /// false.
        /// </summary>
        public override int AfterProc(int shiftPosBegin)
        {
            return 0;
        }
    }
}
