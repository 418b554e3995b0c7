/*
 * Gives the index of a day within a normal shift's cycle, counting by day, week or month. The
 * cycle length is the ListPrdList count of the arrangement's shift, which must be a ShiftInfo or
 * the cast throws InvalidCastException. Days before the arrangement begins give -1.
 */
using System;
using Brilator.KMS.Domain;
using Brilator.KMS.Types.Rules;

namespace Brilator.KMS.Utils
{
    /// <summary>
    /// 计算班次循环中当天的序号：ShiftInfo.ListPrdList 的下标，没有时为 -1
    /// </summary>
    public class CaculateCommonMethod
    {
        /// <summary>按天循环：排班开始后的天数</summary>
        public static int getRegularOrder_UnitDay(DateTime curDate, ArrangeShift arrShift, AttRuleInfo ruleInfo)
        {
            int count = getCycleLength(curDate, arrShift);
            // For an arrangement starting on day 1 with a 3-day cycle, day 8 gives 7 % 3 = 1.
            return count == 0 ? -1 : (curDate.Date - arrShift.ShiftBeginTime.Date).Days % count;
        }

        /// <summary>按周循环：星期几（周日为 0），加上排班开始那周以来每整周 7 天</summary>
        public static int getRegularOrder_UnitWeek(DateTime curDate, ArrangeShift arrShift)
        {
            int count = getCycleLength(curDate, arrShift);
            // Counting starts from the Sunday on or before the arrangement's first day. A 7-day
            // cycle gives the weekday, and a 14-day cycle alternates between two weeks.
            DateTime firstSunday = arrShift.ShiftBeginTime.Date.AddDays(-(int)arrShift.ShiftBeginTime.DayOfWeek);
            return count == 0 ? -1 : (curDate.Date - firstSunday).Days % count;
        }

        /// <summary>按月循环：几号减一</summary>
        public static int getRegularOrder_UnitMonth(DateTime curDate, ArrangeShift arrShift)
        {
            // With a 30-day cycle, day 31 gives 30, which is not below 30, so the result is -1.
            return curDate.Day - 1 < getCycleLength(curDate, arrShift) ? curDate.Day - 1 : -1;
        }

        /// <summary>循环的天数，排班开始之前为 0</summary>
        private static int getCycleLength(DateTime curDate, ArrangeShift arrShift)
        {
            return curDate.Date < arrShift.ShiftBeginTime.Date ? 0 : ((ShiftInfo)arrShift.Shift).ListPrdList.Count;
        }
    }
}
