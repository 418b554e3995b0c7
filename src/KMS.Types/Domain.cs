/*
 * Plain data types that carry one attendance calculation's input, with no behaviour beyond
 * PeriodRest's Clone. CalculateNeedInfo holds one AttendInfo per employee. Each AttendInfo holds
 * that employee's arrangements, card records, and per-day maps of rest periods and work results.
 * Each ArrangeShift points at a ShiftInfoBase subtype: ShiftInfo for a normal shift with a cycle
 * of daily periods, ShiftInfoSignin for a free shift, or ShiftInfoSum for a cumulative shift.
 * Periods form two branches from PeriodBase: PeriodNormal, then PeriodWork for overtime or make-up
 * work, and PeriodRest for leave, out and break.
 */
using System;
using System.Collections.Generic;
using Brilator.KMS.Types;
using Brilator.KMS.Types.Arrange;
using Brilator.KMS.Types.Rules;

namespace Brilator.KMS.Domain
{
    /// <summary>
    /// 一次考勤计算所需的数据
    /// </summary>
    public class CalculateNeedInfo
    {
        public List<AttendInfo> CalculateInfo { get; set; } = new List<AttendInfo>();
    }

    /// <summary>
    /// 一个员工的考勤数据：排班、刷卡、请假外出休息、加班
    /// </summary>
    public class AttendInfo
    {
        public long EmployeeID { get; set; }
        public string EmployeeCode { get; set; }
        public string EmployeeName { get; set; }
        public DateTime BeginAttDate { get; set; }
        public DateTime EndAttDate { get; set; }
        /// <summary>
        /// An employee can have several arrangements over the same days; the tests mark one
        /// IsDefault, and the no-shift calculation keeps that one when it has no lack.
        /// </summary>
        public List<ArrangeShift> ListShift { get; set; } = new List<ArrangeShift>();
        public List<RcdRet> ListRcd { get; set; } = new List<RcdRet>();
        /// <summary>
        /// The maps are keyed by shift day; the tests key DictVacation by the day's midnight, with
        /// each entry's ShiftDate equal to that key.
        /// </summary>
        public Dictionary<DateTime, List<PeriodRest>> DictBreak { get; set; } = new Dictionary<DateTime, List<PeriodRest>>();
        public Dictionary<DateTime, List<PeriodRest>> DictOut { get; set; } = new Dictionary<DateTime, List<PeriodRest>>();
        public Dictionary<DateTime, List<PeriodRest>> DictVacation { get; set; } = new Dictionary<DateTime, List<PeriodRest>>();
        public Dictionary<DateTime, List<PeriodResultWork>> DictOverTime { get; set; } = new Dictionary<DateTime, List<PeriodResultWork>>();
        public Dictionary<DateTime, List<PeriodResultWork>> DictAdd { get; set; } = new Dictionary<DateTime, List<PeriodResultWork>>();
    }

    /// <summary>
    /// 排班：某班次从哪天到哪天
    /// </summary>
    public class ArrangeShift
    {
        /// <summary>
        /// The concrete subtype must match the calculator that reads it; the tests pair ShiftInfo
        /// with ProcNormal, ShiftInfoSignin with ProcSignin and ShiftInfoSum with ProcSum.
        /// </summary>
        public ShiftInfoBase Shift { get; set; }
        public DateTime ShiftBeginTime { get; set; }
        public DateTime ShiftEndTime { get; set; }
        public bool IsDefault { get; set; }
    }

    public class ShiftInfoBase
    {
        public long ShiftID { get; set; }
        public SHIFT_TYPE ShiftType { get; set; }
        /// <summary>
        /// In the tests, FestaID 1 makes a festival day not attended, while WeekendID left at 0
        /// keeps a weekend day attended.
        /// </summary>
        public int FestaID { get; set; }
        public int WeekendID { get; set; }
    }

    /// <summary>正常班：循环中每天的时段</summary>
    public class ShiftInfo : ShiftInfoBase
    {
        public PERIOD_UNIT PeriodUnit { get; set; }
        /// <summary>
        /// There is one inner list per day of the cycle, so the outer count is the cycle length,
        /// for example 14 entries for a two-week cycle.
        /// </summary>
        public List<List<PeriodBase>> ListPrdList { get; set; } = new List<List<PeriodBase>>();
        /// <summary>
        /// With IsAutoOvertime set, the tests expect overtime to run from DelayTime minutes after
        /// the last period's end to the last card.
        /// </summary>
        public bool IsAutoOvertime { get; set; }
        public short DelayTime { get; set; }
        public bool IsFromOffduty { get; set; }
        public bool CheckAutoOvertime { get; set; }
    }

    /// <summary>自由班</summary>
    public class ShiftInfoSignin : ShiftInfoBase
    {
        public List<PeriodBase> ListPrd { get; set; } = new List<PeriodBase>();
    }

    /// <summary>累计班</summary>
    public class ShiftInfoSum : ShiftInfoBase
    {
        public LOGPATTERN LogPattern { get; set; }
    }

    public class PeriodBase
    {
        public DateTime PeriodBegin { get; set; }
        public DateTime PeriodEnd { get; set; }
        /// <summary>
        /// Length in minutes, for example 540 for a period from 09:00 to 18:00.
        /// </summary>
        public short PeriodLen { get; set; }
        public ADJUSTSOURCE IsCheck { get; set; }
        public PRD_TYPE PrdType { get; set; }
    }

    public class PeriodNormal : PeriodBase
    {
        public bool PeriodBeginChk { get; set; }
        public bool PeriodEndChk { get; set; }
        /// <summary>minutes before the begin in which a card counts</summary>
        public short BeginSpanBegin { get; set; }
        /// <summary>minutes after the end in which a card counts</summary>
        public short EndSpanEnd { get; set; }
    }

    /// <summary>加班或补班时段</summary>
    public class PeriodWork : PeriodNormal
    {
        public long EmployeeID { get; set; }
        public DateTime ShiftDate { get; set; }
        public OVER_TYPE OverType { get; set; }
        public OVER_SETTYPE OverSetType { get; set; }
        public OVERTIMESTATUS PrdStatus { get; set; }
    }

    /// <summary>请假、外出、休息时段</summary>
    public class PeriodRest : PeriodBase, ICloneable
    {
        public bool IsDayAdjust { get; set; }
        public DateTime ShiftDate { get; set; }
        public int RestType { get; set; }
        public long PeriodID { get; set; }

        public object Clone()
        {
            // Every field of PeriodRest and PeriodBase is a value type, so the copy shares no
            // state with the original.
            return MemberwiseClone();
        }
    }

    public enum PRD_TYPE
    {
        /// <summary>
        /// Members count on from 1 (Break 1 through Overtime 4), so default(PRD_TYPE), which is 0,
        /// names none of them.
        /// </summary>
        Break = 1,
        Out,
        Vacation,
        Overtime,
    }

    /// <summary>时段是否跨零点</summary>
    public enum SPANMIDNIGHT
    {
        NODIVIDE,
        SPANMidnight,
    }
}
