/*
 * Holds the attendance rule that the calculation reads: shift rules, basic rules for missing
 * cards, and a map of special days. IsFesta and IsWeekend look dates up in that map, and a date
 * absent from it counts as neither festival nor weekend.
 */
using System;
using System.Collections.Generic;
using Brilator.KMS.Domain;

namespace Brilator.KMS.Types.Rules
{
    /// <summary>
    /// 考勤规则
    /// </summary>
    public class AttRuleInfo
    {
        /// <summary>the id of the rule in force</summary>
        public const long CURRENT_VALUE = 1;
        public List<ShiftRuleInfo> listShiftRuleInfo = new List<ShiftRuleInfo>();
        public List<BasicRuleInfo> listBasicInfo = new List<BasicRuleInfo>();
        /// <summary>the rule's festival and weekend days</summary>
        public Dictionary<DateTime, DAY_TYPE> DictDayType = new Dictionary<DateTime, DAY_TYPE>();

        public bool IsFesta(DateTime date)
        {
            // The lookup needs an exact DateTime match, so a date that carries a time of day
            // misses a key stored at midnight.
            return DictDayType.TryGetValue(date, out DAY_TYPE dayType) && dayType == DAY_TYPE.DAYTYPE_FESTA;
        }

        public bool IsWeekend(DateTime date)
        {
            return DictDayType.TryGetValue(date, out DAY_TYPE dayType) && dayType == DAY_TYPE.DAYTYPE_WEEKEND;
        }
    }

    public class ShiftRuleInfo
    {
        public SPANMIDNIGHT SpanZero { get; set; }
        /// <summary>minutes between two cards of a cumulative shift's work period</summary>
        public short MinSpan { get; set; }
    }

    public class BasicRuleInfo
    {
        public MISSSIGNIN MissSignInState { get; set; }
        /// <summary>
        /// Minutes counted late for a missing sign-in under MISSSIGNIN.LATE; with 30, a 540-minute
        /// period whose only card is the sign-out works 510.
        /// </summary>
        public short LateForMissSignIn { get; set; }
        public MISSSIGNOUT MissSignOutState { get; set; }
        public short LeaveEarlyForMissSignOut { get; set; }
    }

    public enum DAY_TYPE
    {
        DAYTYPE_WORKDAY,
        DAYTYPE_WEEKEND,
        DAYTYPE_FESTA,
    }

    /// <summary>未签到的处理</summary>
    public enum MISSSIGNIN
    {
        /// <summary>
        /// LATE and EARLY are the 0 members, so a new BasicRuleInfo counts missing cards late or
        /// early unless it is set to Ignore.
        /// </summary>
        LATE,
        Ignore,
    }

    /// <summary>未签退的处理</summary>
    public enum MISSSIGNOUT
    {
        EARLY,
        Ignore,
    }

    /// <summary>累计班的刷卡模式</summary>
    public enum LOGPATTERN
    {
        SINGLEDOUBLE,
        TWOTWO,
    }
}
