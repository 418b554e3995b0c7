/*
 * Classifies a date as holiday, weekend or workday through the shared ruleInfo, and decides from
 * that class whether a shift expects attendance.
 */
using System;
using Brilator.KMS.Types.Rules;
using Brilator.KMS.Domain;

namespace Brilator.KMS.Business.ProcData
{
    public class ProcCommon
    {
        public static DAY_TYPE GetDayType(DateTime curDate)
        {
            // Holiday is tested first, so a date that is both counts as a holiday.
            if (ProcData.ruleInfo.IsFesta(curDate))
            {
                return DAY_TYPE.DAYTYPE_FESTA;
            }
            else if (ProcData.ruleInfo.IsWeekend(curDate))
            {
                return DAY_TYPE.DAYTYPE_WEEKEND;
            }
            else
            {
                return DAY_TYPE.DAYTYPE_WORKDAY;
            }
        }

        public static bool CheckIfShouldAtt(ShiftInfoBase shift, DAY_TYPE dayType)
        {
            // A positive FestaID or WeekendID turns attendance off for that day type; workdays
            // always expect it.
            if (dayType == DAY_TYPE.DAYTYPE_FESTA && shift.FestaID > 0)
            {
                return false;
            }
            if (dayType == DAY_TYPE.DAYTYPE_WEEKEND && shift.WeekendID > 0)
            {
                return false;
            }
            return true;
        }
    }
}
