/*
 * Carries data between the DAOs and the calculation: card records, one result per employee and
 * day, and one result per period. The ShiftResult subclass follows the shift kind, and AttDao
 * stores the ShiftResultNormal fields. Each WorkPeriods entry is one of the PeriodResult
 * subclasses, which AttDao tells apart by type to pick the record IDs and times it writes.
 */
using System;
using System.Collections.Generic;
using Brilator.KMS.Domain;
using Brilator.KMS.Types.Rules;

namespace Brilator.KMS.Types.Arrange
{
    /// <summary>刷卡记录</summary>
    public class RcdRet
    {
        public long RcdID { get; set; }
        public DateTime RcdTime { get; set; }
    }

    /// <summary>
    /// 一个员工一天的计算结果
    /// </summary>
    public class ShiftResult
    {
        public DateTime ShiftDate { get; set; }
        public long EmployeeID { get; set; }
        public ShiftInfoBase Shift { get; set; }
        public DAY_TYPE DayType { get; set; }
        public bool IsShouldAtt { get; set; }
        /// <summary>
        /// The list starts empty rather than null, and AttDao stores each entry's position in it.
        /// </summary>
        public List<PeriodResultBase> WorkPeriods { get; set; } = new List<PeriodResultBase>();
        public List<long> UsedRcdID { get; set; } = new List<long>();
    }

    public class ShiftResultNormal : ShiftResult
    {
        public short ShiftOrder { get; set; }
        public List<PeriodRest> RestPeriods { get; set; } = new List<PeriodRest>();
        public short WorkTime { get; set; }
        public short LackTime { get; set; }
        public int SignNumber { get; set; }
        public int LoseSignNumber { get; set; }
    }

    public class ShiftResultSignin : ShiftResult
    {
        public List<PeriodRest> RestPeriods { get; set; } = new List<PeriodRest>();
    }

    public class ShiftResultSum : ShiftResult
    {
    }

    public class PeriodResultBase
    {
        public PeriodBase Period { get; set; }
        /// <summary>
        /// CalculatedDao sets this to the planned period length in minutes.
        /// </summary>
        public short NewPrdLen { get; set; }
    }

    /// <summary>
    /// 一个工作时段的计算结果
    /// </summary>
    public class PeriodResultWork : PeriodResultBase, ICloneable
    {
        /// <summary>
        /// CalculatedDao starts both as empty records with ID 0 rather than null, so AttDao then
        /// stores 0 as the record ID.
        /// </summary>
        public RcdRet BeginRcd { get; set; }
        public RcdRet EndRcd { get; set; }
        public short BeginChkStatus { get; set; }
        public short EndChkStatus { get; set; }
        public DateTime NewBeginTime { get; set; }
        public DateTime NewEndTime { get; set; }
        public short WorkTimeLen { get; set; }
        public short LackTimeLen { get; set; }
        public short LateTimeLen { get; set; }
        public short EarlyTimeLen { get; set; }

        public object Clone()
        {
            // The copy is shallow: the clone shares Period, BeginRcd and EndRcd with the original,
            // so a change to a record's fields shows in both, while assigning a new record to one
            // does not affect the other.
            return MemberwiseClone();
        }
    }

    public class PeriodResultSum : PeriodResultBase
    {
        public RcdRet BeginRcd { get; set; }
        public RcdRet EndRcd { get; set; }
    }

    public class PeriodResultSignin : PeriodResultBase
    {
        /// <summary>
        /// This single record is stored by AttDao as the period's begin record.
        /// </summary>
        public RcdRet Rcd { get; set; }
    }
}
