/*
 * Processes attendance day by day for one shift of one employee. Proc checks its input, then steps
 * through the days that fall inside the shift's range, the BeginDate–EndDate window and the
 * employee's attendance range. For each day a subclass's ConcreteProc fills ShiftResult, and Proc
 * stamps it with the date and employee and appends it to the caller's list. Subclasses read the
 * AttInfo, ShiftPos and CurDate state that Proc sets. If isShiftPosBeginChanged is true, AfterProc
 * runs once after the loop and its ShiftPos is copied back to the caller's index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brilator.KMS.Types.Arrange;
using Brilator.KMS.Domain;

namespace Brilator.KMS.Business.ProcData
{
    public abstract class ProcBase
    {
        /// <summary>
        /// Called once per eligible day with CurDate already set; it must leave ShiftResult
        /// assigned, and a return of -1 makes Proc stop and return -1.
        /// </summary>
        public abstract int ConcreteProc();
        public abstract int AfterProc(int shiftPosBegin);

        public AttendInfo AttInfo
        {
            get { return _attInfo; }
            set { _attInfo = value; }
        }

        public int ShiftPos
        {
            get { return _shiftPos; }
            set { _shiftPos = value; }
        }

        public ShiftResult ShiftResult
        {
            get { return shiftResult; }
            set { shiftResult = value; }
        }

        public DateTime CurDate
        {
            get {return curDate;}
            set {curDate = value;}
        }

        /// <summary>
        /// Both window bounds are write-only and must be set before Proc; an unset EndDate stays
        /// DateTime.MinValue, so no day would be processed.
        /// </summary>
        public DateTime BeginDate
        {
            set { beginDate = value; }
        }

        public DateTime EndDate
        {
            set { endDate = value; }
        }

        private List<ShiftResult> resultForSomebody = new List<ShiftResult>();

        private AttendInfo _attInfo;
        private int _shiftPos;
        private ShiftResult shiftResult;
        private DateTime curDate;
        private DateTime beginDate;
        private DateTime endDate;

        protected int beginShift;
        protected int endShift;

        public int Proc(AttendInfo attInfo, ref int shiftPos, List<ShiftResult> results)
        {
            if (! procDataIsRight(attInfo,shiftPos,results))
            {
                return -1;
            }
            _attInfo = attInfo;
            _shiftPos = shiftPos;

            DateTime shiftBegin = _attInfo.ListShift[_shiftPos].ShiftBeginTime;
            DateTime shiftEnd = attInfo.ListShift[_shiftPos].ShiftEndTime;

            // Start at the later of the shift's first day and the window start, e.g. a shift from
            // the 1st with BeginDate on the 5th starts on the 5th.
            curDate = shiftBegin > beginDate ? shiftBegin : beginDate;

            while (curDate <= shiftEnd && curDate <= endDate)
            {
                if (curDate >=attInfo.BeginAttDate && curDate <= attInfo.EndAttDate)
                {
                    if (ConcreteProc() != -1)
                    {
                        // The object is added by reference, so a ConcreteProc that reused one
                        // instance would make every entry show the last date.
                        shiftResult.ShiftDate = curDate;
                        shiftResult.EmployeeID = attInfo.EmployeeID;
                        results.Add(ShiftResult);
                    }
                    else
                    {
                        // Results already appended for earlier days remain in the caller's list.
                        return -1;
                    }
                }
                curDate = curDate.AddDays(1);
            }
            if (isShiftPosBeginChanged())
            {
                AfterProc(_shiftPos);
                // The caller's index moves only here, to whatever AfterProc left in ShiftPos.
                shiftPos = _shiftPos;
            }
            return 0;
        }

        private bool procDataIsRight(AttendInfo attInfo, int shiftPos, List<ShiftResult> results)
        {
            if (attInfo == null)
            {
                return false;
            }
            if (shiftPos < 0 || shiftPos >= attInfo.ListShift.Count)
            {
                return false;
            }
            if (results == null)
            {
                return false;
            }
            return true;
        }

        public virtual bool isShiftPosBeginChanged()
        {
            return false;
        }
    }
}
