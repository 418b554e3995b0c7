using System;
using System.Collections.Generic;
using System.Linq;
using Brilator.KMS.Types.Arrange;
using Brilator.KMS.Domain;

namespace Brilator.KMS.Business.ProcData
{
    public class ProcSignin : ProcBase
    {
        public override int ConcreteProc()
        {
            ShiftResult = new ShiftResultSignin();
            ShiftResult.Shift = AttInfo.ListShift[ShiftPos].Shift;
            ShiftResult.DayType = ProcCommon.GetDayType(CurDate);
            ShiftResult.IsShouldAtt = ProcCommon.CheckIfShouldAtt(AttInfo.ListShift[ShiftPos].Shift, ShiftResult.DayType);
            if (! ShiftResult.IsShouldAtt)
            {
                return 0;
            }
            if (isOutAllDay() || isVacationAllDay())
            {
                return 0;
            }
            List<PeriodBase> listPeriod = ((ShiftInfoSignin)(AttInfo.ListShift[ShiftPos].Shift)).ListPrd;
            List<RcdRet> listRcd = AttInfo.ListRcd;
            int iPeriod = 0;
            int iRcd = 0;
            while (iPeriod < listPeriod.Count && iRcd < listRcd.Count)
            {
                DateTime beginTime,endTime;
                //不跨零点
                if (ProcData.ruleInfo.listShiftRuleInfo[0].SpanZero != SPANMIDNIGHT.SPANMidnight ||
                    listPeriod[iPeriod].PeriodEnd.TimeOfDay.Equals(TimeSpan.Zero))//考勤规则中设置不可以跨零点，后台仍不跨零点
                {
                    beginTime = CurDate.Date + listPeriod[iPeriod].PeriodBegin.TimeOfDay;
                    endTime = CurDate.Date.AddDays((listPeriod[iPeriod].PeriodEnd.Date - listPeriod[iPeriod].PeriodBegin.Date).TotalDays) +
                        listPeriod[iPeriod].PeriodEnd.TimeOfDay;
                }
                else
                {
                    endTime = CurDate.Date + listPeriod[iPeriod].PeriodEnd.TimeOfDay;
                    beginTime = CurDate.Date.AddDays((listPeriod[iPeriod].PeriodBegin.Date - listPeriod[iPeriod].PeriodEnd.Date).TotalDays) +
                        listPeriod[iPeriod].PeriodBegin.TimeOfDay;
                }

                if (DateTime.Compare(beginTime,listRcd[iRcd].RcdTime) <= 0 && DateTime.Compare(endTime,listRcd[iRcd].RcdTime) >= 0)
                {
                    PeriodResultSignin prdResult = new PeriodResultSignin();
                    prdResult.Period = listPeriod[iPeriod];
                    prdResult.NewPrdLen = listPeriod[iPeriod].PeriodLen;
                    prdResult.Rcd = listRcd[iRcd];
                    ShiftResult.WorkPeriods.Add(prdResult);
                    ShiftResult.UsedRcdID.Add(listRcd[iRcd].RcdID);
                    iPeriod++;
                    iRcd++;
                }
                else if (DateTime.Compare(beginTime, listRcd[iRcd].RcdTime) > 0)
                {
                    iRcd++;
                }
                else
                {
                    iPeriod++;
                }
            }
            return 0;
        }

        private bool isOutAllDay()
        {
            if (AttInfo.DictOut.ContainsKey(CurDate) && AttInfo.DictOut[CurDate].Count != 0)
            {
                for (int i = 0; i < AttInfo.DictOut[CurDate].Count; i++)
                {
                    if (AttInfo.DictOut[CurDate][i].IsDayAdjust && AttInfo.DictOut[CurDate][i].PrdType == PRD_TYPE.Out)
                    {
                        ((ShiftResultSignin)ShiftResult).RestPeriods.Add(AttInfo.DictOut[CurDate][i]);
                        return true;
                    }
                }
            }
            return false;
        }

        private bool isVacationAllDay()
        {
            if (AttInfo.DictVacation.ContainsKey(CurDate) && AttInfo.DictVacation[CurDate].Count != 0)
            {
                for (int i = 0; i < AttInfo.DictVacation[CurDate].Count; i++)
                {
                    if (AttInfo.DictVacation[CurDate][i].IsDayAdjust && AttInfo.DictVacation[CurDate][i].PrdType == PRD_TYPE.Vacation)
                    {
                        ((ShiftResultSignin)ShiftResult).RestPeriods.Add(AttInfo.DictVacation[CurDate][i]);
                        return true;
                    }
                }
            }
            return false;
        }

        public override int AfterProc(int shiftPosBegin)
        {
            return 0;
        }
    }
}
