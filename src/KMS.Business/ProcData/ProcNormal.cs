/*
 * Works out one employee's attendance for one day on a normal shift. ConcreteProc first picks the
 * period list for CurDate from the shift's cycle and moves it onto that date, keeping the result
 * in workingPeriods. Next it merges those periods with added and overtime work and with break, out
 * and vacation periods, and trims the work wherever a rest covers it. It then matches punch
 * records to each period's begin and end, which gives the work, lack, late and early minutes and
 * the sign counts. Last, it can add an overtime period after the final shift period. Every step
 * reads and writes the shared ShiftResult, so the steps must run in this order.
 */
using System;
using System.Collections.Generic;
using Brilator.KMS.Domain;
using Brilator.KMS.Types.Arrange;
using Brilator.KMS.Types;
using Brilator.KMS.Utils;
using Brilator.KMS.Types.Rules;

namespace Brilator.KMS.Business.ProcData
{
    /// <summary>
    /// Reads the shift list, the punch list (ListRcd) and the per-date adjustment dictionaries from
    /// AttInfo. All output goes into ShiftResult, which is replaced at the start of every
    /// ConcreteProc call.
    /// </summary>
    public class ProcNormal : ProcBase
    {
        /// <summary>
        /// The scheduled periods for the current day, before any merging or trimming. WorkPeriods
        /// gets Clone results of these, so this list keeps the shift's own last end time. The
        /// overtime search reads that end time.
        /// </summary>
        private List<PeriodResultWork> workingPeriods = new List<PeriodResultWork>();

        /// <summary>
        /// Returns -1 when the cycle order or the period list can't be resolved, otherwise 0. A new
        /// result object is built on every call, so figures from an earlier date never carry over.
        /// </summary>
        public override int ConcreteProc()
        {
            this.ShiftResult = new ShiftResultNormal();
            ArrangeShift arrShift = this.AttInfo.ListShift[this.ShiftPos];

            // ShiftResult must already exist here, because getWorkingPeriod writes ShiftOrder into
            // it.
            if (this.getWorkingPeriod(arrShift) == ( -1 ))
                return ( -1 );
            if (this.findCardPos() < 0)
                return ( -1 );
            if (this.findCardID() < 0)
                return ( -1 );
            // Runs after card matching because overtime is only possible when the last work period
            // has an end card stored.
            this.procAutoOvertime();

            this.ShiftResult.Shift = this.AttInfo.ListShift[this.ShiftPos].Shift;
            return 0;
        }

        #region Get Work Period
        /// <summary>
        /// Turns CurDate into a position in the shift's repeat cycle (by day, week or month) and
        /// uses that position as an index into ListPrdList. For example, order 2 selects
        /// ListPrdList[2]. If PeriodUnit matches none of the three cases, shiftOrder stays 0 and
        /// the first list is used.
        /// </summary>
        private int getWorkingPeriod(ArrangeShift arrShift)
        {
            this.workingPeriods.Clear();
            int shiftOrder = 0;
            switch (( ( ShiftInfo ) arrShift.Shift ).PeriodUnit)
            {
                case PERIOD_UNIT.ByDay:
                    {
                        //按天循环
                        shiftOrder = CaculateCommonMethod.getRegularOrder_UnitDay(this.CurDate, arrShift, ProcData.ruleInfo);
                        break;
                    }
                case PERIOD_UNIT.ByWeek:
                    {
                        //按周循环
                        shiftOrder = CaculateCommonMethod.getRegularOrder_UnitWeek(this.CurDate, arrShift);
                        break;
                    }
                case PERIOD_UNIT.ByMonth:
                    {
                        //按月循环
                        shiftOrder = CaculateCommonMethod.getRegularOrder_UnitMonth(this.CurDate, arrShift);
                        break;
                    }
            }
            // The out argument replaces the workingPeriods field with a new list. If the period
            // list is null, the field ends up as an empty list and the method returns -1.
            if (shiftOrder != ( -1 ) && this.getShiftPeriodFromPrdList(
                ( ( ShiftInfo ) arrShift.Shift ).ListPrdList[shiftOrder], out this.workingPeriods) != ( -1 ))
            {
                (this.ShiftResult as ShiftResultNormal).ShiftOrder = ( short ) shiftOrder;
                return 0;
            }
            return ( -1 );
        }

        /// <summary>
        /// 得到当天的考勤周期
        /// </summary>
        /// <param name="prdList"></param>
        /// <param name="shiftPeriods">班次周期PeriodResultWork列表的实际考勤时间初值生成考勤班次周期</param>
        /// <returns></returns>
        private int getShiftPeriodFromPrdList( List<PeriodBase> prdList,
            out List<PeriodResultWork> shiftPeriods )
        {
            // The out list is assigned before the null check, so the caller always receives a
            // list, empty on failure.
            shiftPeriods = new List<PeriodResultWork>();
            if (prdList == null)
            {
                return ( -1 );
            }

            foreach (PeriodBase period in prdList)
            {
                // Moves the shift's own period object onto CurDate in place. The shared period
                // definitions are therefore re-anchored on every call.
                changePeriodToToday(period);

                PeriodResultWork prdResult = new PeriodResultWork();
                prdResult.BeginRcd = new RcdRet();
                prdResult.EndRcd = new RcdRet();
                prdResult.Period = period;
                // Each entry is cast to PeriodNormal. A check flag becomes status 1 when a punch
                // is required and 0 when it is not.
                prdResult.BeginChkStatus = ( ( PeriodNormal ) period ).PeriodBeginChk ? ( short ) 1 : ( short ) 0;
                prdResult.EndChkStatus = ( ( PeriodNormal ) period ).PeriodEndChk ? ( short ) 1 : ( short ) 0;
                // The New* times and length start equal to the period itself. Overlap trimming
                // later changes only these New* fields.
                prdResult.NewBeginTime = period.PeriodBegin;
                prdResult.NewEndTime = period.PeriodEnd;
                prdResult.NewPrdLen = period.PeriodLen;

                shiftPeriods.Add(prdResult);
            }
            return 0;
        }

        /// <summary>
        /// Keeps each period's time of day and its day span, and chooses which end sits on CurDate.
        /// With NODIVIDE, or an end at exactly midnight, the begin sits on day D: 22:00 to 06:00
        /// next day becomes 22:00 D to 06:00 D+1. Otherwise the end sits on D and the begin moves
        /// back, giving 22:00 D-1 to 06:00 D.
        /// </summary>
        private void changePeriodToToday(PeriodBase period)
        {
            // The original dates are kept in locals because PeriodBegin and PeriodEnd are
            // overwritten below, and the day difference must come from the old values.
            DateTime begin = period.PeriodBegin;
            DateTime end = period.PeriodEnd;
            // Only the first entry of listShiftRuleInfo decides how periods that cross midnight
            // are anchored.
            if (ProcData.ruleInfo.listShiftRuleInfo[0].SpanZero == SPANMIDNIGHT.NODIVIDE
                                || end.TimeOfDay.Equals(TimeSpan.Zero))
            {
                period.PeriodBegin = this.CurDate.Date + period.PeriodBegin.TimeOfDay;
                period.PeriodEnd = ( this.CurDate.Date ).AddDays(( end.Date - begin.Date ).TotalDays)
                                + period.PeriodEnd.TimeOfDay;
            }
            else
            {
                period.PeriodEnd = this.CurDate.Date + period.PeriodEnd.TimeOfDay;
                period.PeriodBegin = ( this.CurDate.Date ).AddDays(( begin.Date - end.Date ).TotalDays)
                                + period.PeriodBegin.TimeOfDay;
            }
        }

        #endregion

        #region Find Card And Compose Result
        /// <summary>
        /// Returns true when any break, out or vacation entry filed under CurDate is marked
        /// IsDayAdjust and has a ShiftDate equal to CurDate. The three dictionaries are checked in
        /// turn.
        /// </summary>
        private bool isAllDayAdjust()
        {
            if (this.AttInfo.DictBreak.Count > 0)
            {
                if (this.AttInfo.DictBreak.ContainsKey(this.CurDate))
                    foreach (PeriodRest pd in this.AttInfo.DictBreak[this.CurDate])
                        if (pd.IsDayAdjust && ( DateTime.Compare(( pd ).ShiftDate, this.CurDate) == 0 ))
                            return true;
            }

            if (this.AttInfo.DictOut.Count > 0)
            {
                if (this.AttInfo.DictOut.ContainsKey(this.CurDate))
                    foreach (PeriodRest ps in this.AttInfo.DictOut[this.CurDate])
                        if (ps.IsDayAdjust && ( DateTime.Compare(( ps ).ShiftDate, this.CurDate) == 0 ))
                            return true;
            }

            if (this.AttInfo.DictVacation.Count > 0)
            {
                if (this.AttInfo.DictVacation.ContainsKey(this.CurDate))
                    foreach (PeriodRest pv in this.AttInfo.DictVacation[this.CurDate])
                        if (pv.IsDayAdjust && ( DateTime.Compare(( pv ).ShiftDate, this.CurDate) == 0 ))
                            return true;
            }
            return false;
        }

        /// <summary>
        /// Sets both check statuses to 0 on this day's work periods, and on the overtime and added
        /// periods filed under CurDate. None of them then needs a punch.
        /// </summary>
        private void allDayAdjust()
        {
            foreach (PeriodResultWork prdResult in this.ShiftResult.WorkPeriods)
            {
                prdResult.BeginChkStatus = prdResult.EndChkStatus = 0;
            }

            if (this.AttInfo.DictOverTime.ContainsKey(this.CurDate))
            {
                foreach (PeriodResultWork prdResult in this.AttInfo.DictOverTime[ this.CurDate ])
                {
                    prdResult.BeginChkStatus = prdResult.EndChkStatus = 0;
                }
            }

            if (this.AttInfo.DictAdd.ContainsKey(this.CurDate))
            {
                foreach (PeriodResultWork prdResult in this.AttInfo.DictAdd[ this.CurDate ])
                {
                    prdResult.BeginChkStatus = prdResult.EndChkStatus = 0;
                }
            }
        }

        /// <summary>
        /// Sets the day type, then builds WorkPeriods and RestPeriods in a fixed order: scheduled
        /// periods (only if the shift requires attendance that day), then adjustments, then overlap
        /// trimming, then removal of neighbouring-day rests that touched no work. It always returns
        /// 0.
        /// </summary>
        private int findCardPos()
        {
            this.ShiftResult.DayType = ProcCommon.GetDayType(this.CurDate);
            this.ShiftResult.IsShouldAtt = ProcCommon.CheckIfShouldAtt(this.AttInfo.ListShift[ this.ShiftPos ].Shift,
                this.ShiftResult.DayType);
            if (this.ShiftResult.IsShouldAtt)
            {
                // WorkPeriods is still empty at this point, so the scheduled clones are appended
                // as they are.
                periodWorkListAdd(this.ShiftResult.WorkPeriods, this.workingPeriods);
            }
            this.addAdjust();
            this.dealWithOverlap(this.ShiftResult.WorkPeriods,( ( ShiftResultNormal ) this.ShiftResult ).RestPeriods);
            this.getOffUselessBreakingPeriod();

            return 0;
        }

        /// <summary>
        /// Added periods are merged before overtime periods. Because the merge trims the incoming
        /// list against what is already there, scheduled periods keep their full extent, then added
        /// ones, and overtime is cut where it clashes. Rests are taken from the previous, current
        /// and next day, so that a rest crossing midnight can still overlap today's work.
        /// </summary>
        private void addAdjust()
        {
            if (this.AttInfo.DictAdd.ContainsKey(this.CurDate))
            {
                periodWorkListAdd(this.ShiftResult.WorkPeriods, this.AttInfo.DictAdd[ this.CurDate ]);
            }
            if (this.AttInfo.DictOverTime.ContainsKey(this.CurDate))
            {
                periodWorkListAdd(this.ShiftResult.WorkPeriods, this.AttInfo.DictOverTime[ this.CurDate ]);
            }

            if (this.AttInfo.DictBreak.ContainsKey(this.CurDate.AddDays(-1)))
            {
                periodRestListAdd(( ( ShiftResultNormal ) this.ShiftResult ).RestPeriods,
                    this.AttInfo.DictBreak[ this.CurDate.AddDays(-1) ]);
            }
            if (this.AttInfo.DictBreak.ContainsKey(this.CurDate))
            {
                periodRestListAdd(( ( ShiftResultNormal ) this.ShiftResult ).RestPeriods,
                    this.AttInfo.DictBreak[ this.CurDate ]);
            }
            if (this.AttInfo.DictBreak.ContainsKey(this.CurDate.AddDays(1)))
            {
                periodRestListAdd(( ( ShiftResultNormal ) this.ShiftResult ).RestPeriods,
                    this.AttInfo.DictBreak[ this.CurDate.AddDays(1) ]);
            }

            if (this.AttInfo.DictOut.ContainsKey(this.CurDate.AddDays(-1)))
            {
                periodRestListAdd(( ( ShiftResultNormal ) this.ShiftResult ).RestPeriods,
                    this.AttInfo.DictOut[ this.CurDate.AddDays(-1) ]);
            }
            if (this.AttInfo.DictOut.ContainsKey(this.CurDate))
            {
                periodRestListAdd(( ( ShiftResultNormal ) this.ShiftResult ).RestPeriods,
                    this.AttInfo.DictOut[ this.CurDate ]);
            }
            if (this.AttInfo.DictOut.ContainsKey(this.CurDate.AddDays(1)))
            {
                periodRestListAdd(( ( ShiftResultNormal ) this.ShiftResult ).RestPeriods,
                    this.AttInfo.DictOut[ this.CurDate.AddDays(1) ]);
            }
            if (this.AttInfo.DictVacation.ContainsKey(this.CurDate.AddDays(-1)))
            {
                periodRestListAdd(( ( ShiftResultNormal ) this.ShiftResult ).RestPeriods,
                    this.AttInfo.DictVacation[ this.CurDate.AddDays(-1) ]);
            }
            if (this.AttInfo.DictVacation.ContainsKey(this.CurDate))
            {
                periodRestListAdd(( ( ShiftResultNormal ) this.ShiftResult ).RestPeriods,
                    this.AttInfo.DictVacation[ this.CurDate ]);
            }
            if (this.AttInfo.DictVacation.ContainsKey(this.CurDate.AddDays(1)))
            {
                periodRestListAdd(( ( ShiftResultNormal ) this.ShiftResult ).RestPeriods,
                    this.AttInfo.DictVacation[ this.CurDate.AddDays(1) ]);
            }

            // Lengths are reset here because dealWithOverlap adds overlapped minutes into
            // PeriodLen.
            this.setbreakingPeriodLen();
        }

        /// <summary>
        /// set the breakingPeriod length
        /// </summary>
        ///
        private void setbreakingPeriodLen()
        {
            // Only out periods with RestType 1 start with their full length, for example
            // 14:00–15:30 gives 90. Every other rest starts at 0 and collects only the minutes it
            // covers inside work periods. The cast truncates any seconds.
            foreach (PeriodRest pd in ( ( ShiftResultNormal ) this.ShiftResult ).RestPeriods)
            {
                pd.PeriodLen = 0;
                if (( pd.PrdType == PRD_TYPE.Out ) && (pd.RestType == 1))
                {
                    pd.PeriodLen = ( short ) ( pd.PeriodEnd - pd.PeriodBegin ).TotalMinutes;
                }
            }
        }

        /// <summary>
        /// Drops rests still at length 0 whose ShiftDate is not CurDate. These are neighbouring-day
        /// entries that overlapped nothing today. RemoveAt(i--) keeps the index on the element that
        /// moved into the removed slot.
        /// </summary>
        private void getOffUselessBreakingPeriod()
        {
            for (int i = 0; i < ( ( ShiftResultNormal ) this.ShiftResult ).RestPeriods.Count; i++)
            {
                if (( ( ShiftResultNormal ) this.ShiftResult ).RestPeriods[ i ].PeriodLen == 0
                    && ( ( ShiftResultNormal ) this.ShiftResult ).RestPeriods[ i ].ShiftDate != this.CurDate)
                {
                    ( ( ShiftResultNormal ) this.ShiftResult ).RestPeriods.RemoveAt(i--);
                }
            }
        }

        /// <summary>
        /// Chooses a search by which ends need a punch. A period with neither check, such as one
        /// fully covered by a rest or a placeholder from the merge, counts its remaining NewPrdLen
        /// as worked without looking at cards.
        /// </summary>
        private int findCardID()
        {
            foreach (PeriodResultWork periodWork in this.ShiftResult.WorkPeriods)
            {
                if (( periodWork.BeginChkStatus > 0 ) && ( periodWork.EndChkStatus > 0 ))
                {
                    this.findCardIDAll(periodWork);
                }
                else if (( periodWork.BeginChkStatus > 0 ) && ( periodWork.EndChkStatus <= 0 ))
                {
                    this.findCardIDBegin(periodWork);
                }
                else if (( periodWork.BeginChkStatus <= 0 ) && ( periodWork.EndChkStatus > 0 ))
                {
                    this.findCardIDEnd(periodWork);
                }
                else
                {
                    periodWork.WorkTimeLen = periodWork.NewPrdLen;
                    ( this.ShiftResult as ShiftResultNormal ).WorkTime += periodWork.NewPrdLen;
                }
            }
            return 0;
        }

        /// <summary>
        /// Finds both cards, resolves a pair that is too close, and only then stores them. This
        /// order means a card discarded by the 5-minute rule is never added to UsedRcdID.
        /// </summary>
        private void findCardIDAll(PeriodResultWork periodWork)
        {
            if (periodWork == null)
            {
                return;
            }
            RcdRet beginRcd = null;
            RcdRet endRcd = null;
            FINDINGCARDTYPE beginState = this.findBeginID(periodWork, out beginRcd);
            FINDINGCARDTYPE endState = this.findEndID(periodWork, out endRcd);
            this.makeSureSpanNotLessThan5Min(ref beginRcd, ref beginState,
                ref endRcd, ref endState, periodWork);
            this.saveCardsToPeriod(beginRcd, endRcd, periodWork);
            this.caculatePeriodPropertyFromCards(beginState, endState, periodWork);
            this.caculateShiftPropertyFromPeriod(periodWork);
        }

        /// <summary>
        /// The end side is passed as NOTFOUND with no card. Its check status is 0, so no
        /// missed-sign-out penalty is applied to it.
        /// </summary>
        private void findCardIDBegin(PeriodResultWork periodWork)
        {
            if (periodWork == null)

            {
                return;
            }
            RcdRet beginRcd = null;
            FINDINGCARDTYPE beginState = this.findBeginID(periodWork, out beginRcd);
            this.saveCardsToPeriod(beginRcd, null, periodWork);
            this.caculatePeriodPropertyFromCards(beginState, FINDINGCARDTYPE.NOTFOUND, periodWork);
            this.caculateShiftPropertyFromPeriod(periodWork);
        }

        /// <summary>
        /// The begin side is passed as NOTFOUND with no card. Its check status is 0, so no
        /// missed-sign-in penalty is applied to it.
        /// </summary>
        private void findCardIDEnd(PeriodResultWork periodWork)
        {
            if (periodWork == null)
            {
                return;
            }
            RcdRet endRcd = null;
            FINDINGCARDTYPE endState = this.findEndID(periodWork, out endRcd);
            this.saveCardsToPeriod(null, endRcd, periodWork);
            this.caculatePeriodPropertyFromCards(FINDINGCARDTYPE.NOTFOUND, endState, periodWork);
            this.caculateShiftPropertyFromPeriod(periodWork);
        }

        /// <summary>
        /// First looks in the window that ends at the start time. The backward scan returns the
        /// latest card there, the one closest to the start, and the result is NORMAL. Failing that,
        /// it takes the earliest card inside the period, which means a late arrival (ABNORMAL).
        /// Example: start 09:00, BeginSpanBegin 60, cards 08:10 and 08:50 give 08:50. With only a
        /// 09:12 card, the result is ABNORMAL, 12 minutes late.
        /// </summary>
        private FINDINGCARDTYPE findBeginID(PeriodResultWork periodWork, out RcdRet beginRcd)
        {
            beginRcd = this.GetMinDistCard(this.AttInfo.ListRcd,
                periodWork.NewBeginTime - TimeSpan.FromMinutes(
                ( periodWork.Period as PeriodNormal ).BeginSpanBegin),
                periodWork.NewBeginTime,
                periodWork.NewBeginTime);
            if (beginRcd != null)
            {
                return FINDINGCARDTYPE.NORMAL;
            }
            else
            {
                beginRcd = this.GetMinDistCard(this.AttInfo.ListRcd, periodWork.NewBeginTime,
                    periodWork.NewEndTime, periodWork.NewBeginTime);
                if (beginRcd != null)
                {
                    return FINDINGCARDTYPE.ABNORMAL;//意味着必须修正前面的值，修正的结果可能是有记录，也可能是无记录（缺卡）
                }
                else
                {
                    return FINDINGCARDTYPE.NOTFOUND;
                }
            }
        }

        /// <summary>
        /// Mirrors findBeginID. It takes the earliest card from the end time up to EndSpanEnd
        /// minutes after it (NORMAL). Otherwise it takes the latest card inside the period, an
        /// early leave (ABNORMAL). Example: end 18:00 with only a 17:40 card gives ABNORMAL, 20
        /// minutes early.
        /// </summary>
        private FINDINGCARDTYPE findEndID(PeriodResultWork periodWork, out RcdRet endRcd)
        {
            endRcd = this.GetMinDistCard(this.AttInfo.ListRcd,
                periodWork.NewEndTime,
                periodWork.NewEndTime + TimeSpan.FromMinutes(
                ( periodWork.Period as PeriodNormal ).EndSpanEnd), periodWork.NewEndTime);
            if (endRcd != null)
            {
                return FINDINGCARDTYPE.NORMAL;
            }
            else
            {
                endRcd = this.GetMinDistCard(this.AttInfo.ListRcd,
                    periodWork.NewBeginTime,
                    periodWork.NewEndTime, periodWork.NewEndTime);
                if (endRcd != null)
                {
                    return FINDINGCARDTYPE.ABNORMAL;
                }
                else
                {
                    return FINDINGCARDTYPE.NOTFOUND;
                }
            }
        }

        /// <summary>
        /// When both cards are found less than 5 minutes apart, one of them is dropped. The
        /// abnormal one goes if the other is normal. If both are abnormal, the side whose card lies
        /// closer to its own boundary is kept, with ties keeping the begin card. Example: period
        /// 09:00–18:00 with a single 09:30 card found by both searches. Lateness is 30 and
        /// earliness is 510, so the end becomes missing.
        /// </summary>
        private void makeSureSpanNotLessThan5Min(ref RcdRet beginRcd, ref FINDINGCARDTYPE beginState,
            ref RcdRet endRcd, ref FINDINGCARDTYPE endState, PeriodResultWork periodWork)
        {
            if (beginState != FINDINGCARDTYPE.NOTFOUND && endState != FINDINGCARDTYPE.NOTFOUND)
            {
                TimeSpan beginEndSpan = ( endRcd.RcdTime - beginRcd.RcdTime );
                if (beginEndSpan.TotalMinutes < 5)
                {
                    if (beginState == FINDINGCARDTYPE.ABNORMAL && ( endState == FINDINGCARDTYPE.NORMAL ))
                    {
                        beginRcd = null;
                        beginState = FINDINGCARDTYPE.NOTFOUND;
                    }
                    else if (( beginState == FINDINGCARDTYPE.NORMAL ) && endState == FINDINGCARDTYPE.ABNORMAL)
                    {
                        endRcd = null;
                        endState = FINDINGCARDTYPE.NOTFOUND;
                    }
                    else if (beginState == FINDINGCARDTYPE.ABNORMAL && endState == FINDINGCARDTYPE.ABNORMAL)
                    {
                        TimeSpan minsToBegin = ( beginRcd.RcdTime - periodWork.NewBeginTime );
                        if (minsToBegin.TotalMinutes <= ( periodWork.NewEndTime - endRcd.RcdTime ).TotalMinutes)
                        {
                            endRcd = null;
                            endState = FINDINGCARDTYPE.NOTFOUND;
                        }
                        else
                        {
                            beginRcd = null;
                            beginState = FINDINGCARDTYPE.NOTFOUND;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null card is stored as missing. Each stored card's RcdID is recorded in UsedRcdID.
        /// </summary>
        private void saveCardsToPeriod(RcdRet beginRcd, RcdRet endRcd, PeriodResultWork periodWork)
        {
            periodWork.BeginRcd = beginRcd;
            if (beginRcd != null)
            {
                this.ShiftResult.UsedRcdID.Add(beginRcd.RcdID);
            }
            periodWork.EndRcd = endRcd;
            if (endRcd != null)
            {
                this.ShiftResult.UsedRcdID.Add(endRcd.RcdID);
            }
        }

        /// <summary>
        /// An abnormal card costs the minutes between it and the boundary. A missing required punch
        /// costs the fixed rule minutes under LATE or EARLY, and costs nothing under any other
        /// state. Example: 540-minute period, begin card 09:12 (ABNORMAL), normal end. That gives
        /// work 528, lack 12, late 12 and early 0. The casts drop any seconds, so 12m40s counts as
        /// 12.
        /// </summary>
        private void caculatePeriodPropertyFromCards(FINDINGCARDTYPE beginState,
            FINDINGCARDTYPE endState, PeriodResultWork periodWork)
        {
            short beginSpanMins = 0, endSpanMins = 0;
            bool isBeyondPowerOfRule = false;
            if (FINDINGCARDTYPE.ABNORMAL == beginState)
            {
                TimeSpan beginSpan = periodWork.BeginRcd.RcdTime - periodWork.NewBeginTime;
                beginSpanMins = ( short ) beginSpan.TotalMinutes;
            }
            else if ((beginState == FINDINGCARDTYPE.NOTFOUND) && ( periodWork.BeginChkStatus > 0 ))
            {
                if (ProcData.ruleInfo.listBasicInfo[ 0 ].MissSignInState == MISSSIGNIN.LATE)
                    beginSpanMins = ProcData.ruleInfo.listBasicInfo[ 0 ].LateForMissSignIn;
                else if (ProcData.ruleInfo.listBasicInfo[ 0 ].MissSignInState == MISSSIGNIN.Ignore)// 规则中未签到为忽略状态时的处理
                    isBeyondPowerOfRule = true;
            }

            if (FINDINGCARDTYPE.ABNORMAL == endState)
            {
                TimeSpan endSpan = periodWork.NewEndTime - periodWork.EndRcd.RcdTime;
                endSpanMins = ( short ) endSpan.TotalMinutes;
            }
            else if ((endState == FINDINGCARDTYPE.NOTFOUND) && ( periodWork.EndChkStatus > 0 ))
            {
                if (ProcData.ruleInfo.listBasicInfo[ 0 ].MissSignOutState == MISSSIGNOUT.EARLY)
                    endSpanMins = ProcData.ruleInfo.listBasicInfo[ 0 ].LeaveEarlyForMissSignOut;
                else if (ProcData.ruleInfo.listBasicInfo[ 0 ].MissSignOutState == MISSSIGNOUT.Ignore)// 规则中未签退为忽略状态时的处理
                    isBeyondPowerOfRule = true;
            }
            // Ignore on either side overrides any computed lateness: the whole period counts as
            // lacking. Late and early minutes are left as they were.
            if (isBeyondPowerOfRule)
            {
                periodWork.WorkTimeLen = 0;
                periodWork.LackTimeLen = periodWork.NewPrdLen;
                return;
            }

            // Work is floored at 0, and lack, late and early are capped at NewPrdLen. Example: 480
            // plus 240 penalty minutes on a 540-minute period gives work 0 and lack 540.
            short workTime = ( short ) ( periodWork.NewPrdLen - beginSpanMins - endSpanMins );
            periodWork.WorkTimeLen = ( workTime < 0 ) ? ( short ) 0 : workTime;
            short lackTime = ( short ) ( beginSpanMins + endSpanMins );
            periodWork.LackTimeLen = ( lackTime > periodWork.NewPrdLen ) ? periodWork.NewPrdLen : lackTime;
            periodWork.LateTimeLen = ( beginSpanMins > periodWork.NewPrdLen )
                ? periodWork.NewPrdLen : beginSpanMins;
            periodWork.EarlyTimeLen = ( endSpanMins > periodWork.NewPrdLen )
                ? periodWork.NewPrdLen : endSpanMins;
        }

        /// <summary>
        /// Each end that requires a punch adds one to SignNumber if it has a card, or to
        /// LoseSignNumber if not. This includes the Ignore case, where the card is null. The
        /// period's minutes are then added to the shift totals.
        /// </summary>
        private void caculateShiftPropertyFromPeriod(PeriodResultWork periodWork)
        {
            if (( periodWork.BeginChkStatus > 0 ) && ( periodWork.BeginRcd == null ))
            {
                ( this.ShiftResult as ShiftResultNormal ).LoseSignNumber += 1;
            }
            else if (( periodWork.BeginChkStatus > 0 ) && ( periodWork.BeginRcd != null ))
            {
                ( this.ShiftResult as ShiftResultNormal ).SignNumber += 1;
            }
            if (( periodWork.EndChkStatus > 0 ) && ( periodWork.EndRcd == null ))
            {
                ( this.ShiftResult as ShiftResultNormal ).LoseSignNumber += 1;
            }
            else if (( periodWork.EndChkStatus > 0 ) && ( periodWork.EndRcd != null ))
            {
                ( this.ShiftResult as ShiftResultNormal ).SignNumber += 1;
            }

            ( this.ShiftResult as ShiftResultNormal ).WorkTime += periodWork.WorkTimeLen;
            ( this.ShiftResult as ShiftResultNormal ).LackTime += periodWork.LackTimeLen;
        }
        /// <summary>
        /// 将newListOld中时间段的副本按时间顺序放入oldList中，并去掉与oldList中已有时间段重叠的部分。
        /// </summary>
        /// <param name="oldList"></param>
        /// <param name="newListOld"></param>
        private void periodWorkListAdd(List<PeriodResultBase> oldList, List<PeriodResultWork> newListOld)
        {
            // If either list is null, nothing is changed.
            if (newListOld == null)
            {
                return;
            }
            if (oldList == null)
            {
                return;
            }

            // The merge below edits only the items in newList, the Clone results, and never
            // indexes newListOld again.
            List<PeriodResultWork> newList = new List<PeriodResultWork>();
            for (int i = 0; i < newListOld.Count; i++)
            {
                newList.Add((PeriodResultWork) newListOld[i].Clone());
            }
            if (oldList.Count == 0)
            {
                foreach (PeriodResultWork prd in newList)
                {
                    oldList.Add(prd);
                }
                return;
            }

            // A two-pointer walk over both lists, each assumed to be in time order. A new period
            // that partly overlaps an old one has its overlapping part cut off. Example: new
            // 08:00–10:00 (120) against old 09:00–12:00 becomes 08:00–09:00 (60). A new period
            // fully inside an old one is inserted with zero length and no checks. One that covers
            // an old one keeps its times but loses that old period's minutes.
            int index_Old = 0;
            int index_New = 0;
            while (index_Old < oldList.Count && index_New < newList.Count)
            {
                // The new period starts at or after the old one ends, so the walk moves on to the
                // next old period.
                if (DateTime.Compare(newList[ index_New ].NewBeginTime, ( ( PeriodResultWork ) oldList[ index_Old ] ).NewEndTime) >= 0)
                {
                    index_Old++;
                    continue;
                }
                else if (DateTime.Compare(newList[ index_New ].NewEndTime, ( ( PeriodResultWork ) oldList[ index_Old ] ).NewBeginTime) <= 0)
                {
                    // After the insert, index_Old points at the inserted item, so the next new
                    // period is compared against it. The lists being sorted keeps this consistent.
                    oldList.Insert(index_Old, newList[ index_New ]);
                    index_New++;
                    continue;
                }
                else if ((DateTime.Compare(newList[ index_New ].NewBeginTime, ( ( PeriodResultWork ) oldList[ index_Old ] ).NewBeginTime) <= 0)
                            && ( DateTime.Compare(newList[ index_New ].NewEndTime, ( ( PeriodResultWork ) oldList[ index_Old ] ).NewEndTime) <= 0 ))
                {
                    // This branch also catches a new period identical to the old one: its length
                    // drops to 0 and its end moves to the old begin.
                    newList[ index_New ].NewPrdLen -= ( short ) ( ( newList[ index_New ].NewEndTime
                                    - ( ( PeriodResultWork ) oldList[ index_Old ] ).NewBeginTime ).TotalMinutes );
                    newList[ index_New ].NewEndTime = ( ( PeriodResultWork ) oldList[ index_Old ] ).NewBeginTime;
                    oldList.Insert(index_Old, newList[ index_New ]);
                    index_New++;
                }
                else if ((DateTime.Compare(newList[ index_New ].NewBeginTime, ( ( PeriodResultWork ) oldList[ index_Old ] ).NewBeginTime) >= 0)
                            && ( DateTime.Compare(newList[ index_New ].NewEndTime, ( ( PeriodResultWork ) oldList[ index_Old ] ).NewEndTime) >= 0 ))
                {
                    // Example: new 11:00–13:00 against old 09:00–12:00 becomes 12:00–13:00 (60).
                    // The remainder stays current and is compared with later old periods. A
                    // remainder of zero is skipped without being inserted.
                    newList[ index_New ].NewPrdLen -= ( short ) ( ( ( ( PeriodResultWork ) oldList[ index_Old ] ).NewEndTime
                                    - newList[ index_New ].NewBeginTime ).TotalMinutes );
                    newList[ index_New ].NewBeginTime = ( ( PeriodResultWork ) oldList[ index_Old ] ).NewEndTime;
                    if (newList[ index_New ].NewPrdLen <= 0)// 拆分该时间段的时长已经为零，跳至下一个时间段进行拆分
                    {
                        index_New++;
                    }
                    index_Old++;
                }
                else if ((DateTime.Compare(newList[ index_New ].NewBeginTime, ( ( PeriodResultWork ) oldList[ index_Old ] ).NewBeginTime) >= 0)
                            && ( DateTime.Compare(newList[ index_New ].NewEndTime, ( ( PeriodResultWork ) oldList[ index_Old ] ).NewEndTime) <= 0 ))
                {
                    // The zero-length placeholder is inserted with both checks off, so findCardID
                    // counts 0 minutes for it and asks for no punches.
                    newList[ index_New ].NewPrdLen = 0;
                    newList[ index_New ].BeginChkStatus = newList[ index_New ].EndChkStatus = 0;
                    oldList.Insert(index_Old, newList[ index_New ]);
                    index_New++;
                }
                else if ((DateTime.Compare(newList[ index_New ].NewBeginTime, ( ( PeriodResultWork ) oldList[ index_Old ] ).NewBeginTime) <= 0)
                            && ( DateTime.Compare(newList[ index_New ].NewEndTime, ( ( PeriodResultWork ) oldList[ index_Old ] ).NewEndTime) >= 0 ))
                {
                    // Example: new 08:00–18:00 (600) over old 12:00–13:00 (60) leaves 540 minutes,
                    // while the times still span 600 minutes.
                    newList[ index_New ].NewPrdLen -= oldList[ index_Old ].NewPrdLen;
                    index_Old++;
                }
            }
            // Reached only once every old period has been passed. The remaining new periods all
            // lie later and are appended in order.
            if (index_Old == oldList.Count && index_New < newList.Count)// 说明比较到集合最后一个元素时仍有元素没有插入合适位置
            {
                for (; index_New < newList.Count; index_New++)
                {
                    oldList.Add(newList[ index_New ]);
                }
            }
        }

        /// <summary>
        /// 将newListOld中PeriodRest实例的副本按开始时间顺序放入oldList中。
        /// </summary>
        /// <param name="oldList"></param>
        /// <param name="newListOld"></param>
        private void periodRestListAdd(List<PeriodRest> oldList, List<PeriodRest> newListOld)
        {
            // If either list is null, nothing is changed.
            if ((oldList == null) || (newListOld == null))
            {
                return;
            }

            List<PeriodRest> newList = new List<PeriodRest>();
            for (int i = 0; i < newListOld.Count; i++)
                newList.Add((PeriodRest) newListOld[i].Clone());
            // 如果时间表队列中原来没有时间段，则直接将班次时间段按顺序逐个加入时间表队列中。并返回。
            if (oldList.Count == 0)
            {
                foreach (PeriodRest prd in newList)
                    oldList.Add(prd);
                return;
            }

            // oldIndex only moves forward, so the incoming rests are expected in begin order. Each
            // one goes before the first old rest that starts at or after it. If it starts before
            // its predecessor ends, its begin is moved to that end: old 10:00–12:00 plus new
            // 11:00–13:00 gives 12:00–13:00. Ends are never adjusted, and PeriodLen is left for
            // setbreakingPeriodLen.
            int oldIndex = 0;
            foreach (PeriodRest periodRest in newList)
            {
                //查找插入点,也就是第一个修正卡时间大于指定的计算卡时间那条记录
                while (oldIndex < oldList.Count
                        && DateTime.Compare(oldList[ oldIndex ].PeriodBegin, periodRest.PeriodBegin) < 0)
                {
                    oldIndex++;
                }

                if (oldIndex >= oldList.Count)
                {
                    // An end exactly equal to the new begin takes the else branch, which sets the
                    // begin to the same value.
                    if (DateTime.Compare(oldList[ oldList.Count - 1 ].PeriodEnd, periodRest.PeriodBegin) < 0)
                    {
                        oldList.Add(periodRest);
                    }
                    else
                    {
                        periodRest.PeriodBegin = oldList[ oldList.Count - 1 ].PeriodEnd;
                        oldList.Add(periodRest);
                    }
                }
                else if (( oldIndex == 0 ) || ( DateTime.Compare(oldList[ oldIndex - 1 ].PeriodEnd,
                                    periodRest.PeriodBegin) < 0 ))
                {
                    oldList.Insert(oldIndex, periodRest);
                }
                else
                {
                    periodRest.PeriodBegin = oldList[ oldIndex - 1 ].PeriodEnd;
                    oldList.Insert(oldIndex, periodRest);
                }
                // Moves past the rest just inserted, so the next incoming rest is placed after it.
                ++oldIndex;
            }
        }

        /// <summary>
        /// For each rest, walks the work periods in order and trims the part the rest covers. The
        /// covered minutes are added to rest.PeriodLen, except for out periods with RestType 1,
        /// which already hold their full length. An out period with RestType 2 that touches a work
        /// boundary clears that boundary's punch check. Rests that touch work are re-dated to
        /// CurDate, which keeps getOffUselessBreakingPeriod from dropping them.
        /// </summary>
        private void dealWithOverlap( List<PeriodResultBase> periodWorks, List<PeriodRest> periodRests )
        {
            if (( periodWorks == null ) || ( periodWorks.Count == 0 ))
            {
                return;
            }
            if (( periodRests == null ) || ( periodRests.Count == 0 ))
            {
                return;
            }
                            
            foreach (PeriodRest rest in periodRests)
            {
                // A whole-day adjustment that starts on a later date ends processing of this rest
                // and every rest after it in the list.
                if (rest.IsDayAdjust)
                {
                    if (DateTime.Compare(rest.PeriodBegin.Date, this.CurDate) > 0)
                    {
                        break;
                    }
                }
                foreach (PeriodResultWork workPrd in periodWorks)
                {
                    
                    // Example: work 09:00–12:00 followed by an out (RestType 2) at 12:00–14:00. No
                    // sign-out is required at 12:00.
                    if (DateTime.Compare(workPrd.NewEndTime, rest.PeriodBegin) <= 0)// 计算周期较早，跳过
                    {
                        if (( DateTime.Compare(workPrd.NewEndTime, rest.PeriodBegin) == 0 )
                            && ( rest.PrdType == PRD_TYPE.Out ) && ( rest.RestType == 2 ))// 外出规则更改，外出前和上下班后相连的处理
                        {
                            workPrd.EndChkStatus = 0;
                        }
                        continue;
                    }
                    else if (DateTime.Compare(workPrd.NewBeginTime, rest.PeriodEnd) >= 0)//计算周期较晚，跳出
                    {
                        if (( DateTime.Compare(workPrd.NewBeginTime, rest.PeriodEnd) == 0 )
                            && ( rest.PrdType == PRD_TYPE.Out ) && ( rest.RestType == 2 ))// 外出规则更改，外出前和上下班后相连的处理
                        {
                            workPrd.BeginChkStatus = 0;
                        }
                        break;
                    }

                    // The rest covers the head of the work period. Example: work 13:00–18:00 with
                    // vacation 12:00–15:00. The rest gains 120 minutes and the work becomes
                    // 15:00–18:00, 180 minutes. In this branch the length is recomputed from the
                    // new times.
                    if (( DateTime.Compare(workPrd.NewBeginTime, rest.PeriodBegin) >= 0 )
                        && ( DateTime.Compare(workPrd.NewEndTime, rest.PeriodEnd) > 0 ))// 修正完全在计算之前或之后
                    {
                        if (( rest.PrdType == PRD_TYPE.Out ) && ( rest.RestType == 1 ))
                        {
                            workPrd.NewBeginTime = rest.PeriodEnd;
                            workPrd.NewPrdLen = ( short ) ( workPrd.NewEndTime - workPrd.NewBeginTime ).TotalMinutes;
                        }
                        else
                        {
                            rest.PeriodLen += ( short ) ( rest.PeriodEnd - workPrd.NewBeginTime ).TotalMinutes;
                            workPrd.NewBeginTime = rest.PeriodEnd;
                            workPrd.NewPrdLen = ( short ) ( workPrd.NewEndTime - workPrd.NewBeginTime ).TotalMinutes;
                        }
                        rest.ShiftDate = this.CurDate;

                        if (( rest.PrdType == PRD_TYPE.Out ) && ( rest.RestType == 2 ))
                        {
                            workPrd.BeginChkStatus = 0;
                        }
                    }
                    else if (( DateTime.Compare(workPrd.NewBeginTime, rest.PeriodBegin) < 0 )
                        && ( DateTime.Compare(workPrd.NewEndTime, rest.PeriodEnd) <= 0 ))// 修正的开始时间小于调整的开始时间
                    {
                        if (( rest.PrdType == PRD_TYPE.Out ) && ( rest.RestType == 1 ))
                        {
                            workPrd.NewPrdLen -= ( short ) ( workPrd.NewEndTime - rest.PeriodBegin ).TotalMinutes;
                            workPrd.NewEndTime = this.FindPrePrdPos(periodRests,periodRests.IndexOf(rest));
                        }
                        else
                        {
                            rest.PeriodLen += ( short ) ( workPrd.NewEndTime - rest.PeriodBegin ).TotalMinutes;
                            workPrd.NewPrdLen -= ( short ) ( workPrd.NewEndTime - rest.PeriodBegin ).TotalMinutes;
                            workPrd.NewEndTime = this.FindPrePrdPos(periodRests,periodRests.IndexOf(rest));
                        }

                        // deleteAdjust looks the rest up under its old ShiftDate, so it must run
                        // before ShiftDate is changed. The entry is removed from the other day's
                        // list, and that day won't count it again.
                        if (rest.ShiftDate != this.CurDate)
                        {
                            this.deleteAdjust(rest);
                            rest.ShiftDate = this.CurDate;
                        }

                        if (( rest.PrdType == PRD_TYPE.Out ) && ( rest.RestType == 2 ))
                        {
                            workPrd.EndChkStatus = 0;
                        }
                    }
                    else if (( DateTime.Compare(workPrd.NewBeginTime, rest.PeriodBegin) >= 0 )
                        && ( DateTime.Compare(workPrd.NewEndTime, rest.PeriodEnd) <= 0 ))// 修正完全在请假之内
                    {
                        workPrd.BeginChkStatus = 0;
                        workPrd.EndChkStatus = 0;
                        workPrd.NewPrdLen = 0;
                        if ((rest.PrdType != PRD_TYPE.Out) || (rest.RestType != 1))
                        {
                            rest.PeriodLen += ( short ) ( workPrd.NewEndTime - workPrd.NewBeginTime ).TotalMinutes;
                        }

                        if (rest.ShiftDate != this.CurDate)
                        {
                            this.deleteAdjust(rest);
                            rest.ShiftDate = this.CurDate;
                        }
                    }
                    else if (( DateTime.Compare(workPrd.NewBeginTime, rest.PeriodBegin) < 0 )
                           && ( DateTime.Compare(workPrd.NewEndTime, rest.PeriodEnd) > 0 ))
                    {
                        //由于不需要对调整的时间进行统计，所以在此不进行修改，等遇到下一个修正时再修改。
                        workPrd.NewPrdLen -= ( short ) ( rest.PeriodEnd - rest.PeriodBegin ).TotalMinutes;
                        // Assigned, not added, so the rest's length becomes exactly its own span
                        // even if earlier work periods already added minutes to it.
                        rest.PeriodLen = (short)(rest.PeriodEnd - rest.PeriodBegin).TotalMinutes;
                        if (rest.ShiftDate != this.CurDate)
                        {
                            this.deleteAdjust(rest);
                            rest.ShiftDate = this.CurDate;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the dictionary list for the rest's type under its ShiftDate and removes the first
        /// entry with the same PeriodID. The match is by ID, not by reference. ShiftDate must be a
        /// key of that dictionary. A type other than Out, Break or Vacation leaves an empty list,
        /// and nothing is removed.
        /// </summary>
        private void deleteAdjust(PeriodRest adjust)
        {
            List<PeriodRest> existList = new List<PeriodRest>();
            if (adjust.PrdType == PRD_TYPE.Out)
            {
                existList = this.AttInfo.DictOut[ adjust.ShiftDate ];
            }
            else if (adjust.PrdType == PRD_TYPE.Break)
            {
                existList = this.AttInfo.DictBreak[ adjust.ShiftDate ];
            }
            else if (adjust.PrdType == PRD_TYPE.Vacation)
            {
                existList = this.AttInfo.DictVacation[ adjust.ShiftDate ];
            }
            for (int i = 0; i < existList.Count; i++)
            {
                if (existList[ i ].PeriodID == adjust.PeriodID)
                {
                    existList.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Walks back from index while each earlier rest ends less than one minute before the start
        /// of the run found so far, overlaps included. It returns the begin of the earliest rest in
        /// that run. Example: 10:00–11:00 then 11:00–12:30, starting from the second, returns
        /// 10:00.
        /// </summary>
        private DateTime FindPrePrdPos(List<PeriodRest> periodRests, int index)
        {
            int begin = index;
            for (int i = index-1;i>=0;i--)
            {
                if (TimeSpan.FromMinutes(1) > 
                    periodRests[begin].PeriodBegin - periodRests[i].PeriodEnd)
                {
                    begin = i;
                    continue;
                }
                else
                {
                    break;
                }
            }
            return periodRests[ begin ].PeriodBegin;
        }

        /// <summary>
        /// Overtime is searched only when every precondition in overtimeIsPossible holds.
        /// </summary>
        private void procAutoOvertime()
        {
            if (this.overtimeIsPossible())
            {
                this.getOvertimePrd();
            }
        }

        /// <summary>
        /// All of these must hold: the shift allows automatic overtime, there are work periods, the
        /// last scheduled period requires a sign-out, and the last period in WorkPeriods has a real
        /// end card. That last period may be an added or overtime period rather than the scheduled
        /// one.
        /// </summary>
        private bool overtimeIsPossible()
        {
            if (!( (ShiftInfo)this.AttInfo.ListShift[ this.ShiftPos ].Shift ).IsAutoOvertime)
            {
                return false;
            }
            if (this.ShiftResult.WorkPeriods.Count == 0)
            {
                return false;
            }
            if (this.workingPeriods.Count == 0)
            {
                return false;
            }
            if (this.workingPeriods[ this.workingPeriods.Count - 1 ].EndChkStatus < 1)
            {
                return false;
            }
            if (!this.haveEndCardThisDay())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A card with RcdID 0 counts as no card.
        /// </summary>
        private bool haveEndCardThisDay()
        {
            PeriodResultWork lastPeriod = ( PeriodResultWork ) this.ShiftResult.WorkPeriods[
                            this.ShiftResult.WorkPeriods.Count - 1 ];
            if (( lastPeriod.EndChkStatus > 0 ) && ( lastPeriod.EndRcd != null
                                   && lastPeriod.EndRcd.RcdID != 0 ))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks for the latest card between the scheduled end and the cut-off. If the overtime
        /// built from that card overlaps work or a rest, or spans a day or more or nothing at all,
        /// the cut-off moves to one minute before the card and the search repeats. Example: end
        /// 18:00, DelayTime 30, cards 18:05 and 20:10. The overtime runs 18:30–20:10 (100 minutes),
        /// or 18:00–20:10 with IsFromOffduty.
        /// </summary>
        private void getOvertimePrd()
        {
            // The overtime is measured from the scheduled end in workingPeriods, not from a
            // trimmed end.
            DateTime openCardTime = this.workingPeriods[ this.workingPeriods.Count - 1 ].NewEndTime;
            DateTime endSpanEnd = this.getLastPossibleOvertimeEndTime();

            PeriodWork periodOvertime = new PeriodWork();
            RcdRet endRcd = null;
            // The loop stops once the remaining window is shorter than DelayTime.
            while (DateTime.Compare(endSpanEnd,
                    openCardTime+TimeSpan.FromMinutes((this.AttInfo.ListShift[this.ShiftPos].Shift as ShiftInfo).DelayTime)) >= 0)
            {
                // With the window starting at openCardTime, GetMaxDistCard scans backward and
                // returns the latest card in the window.
                endRcd = this.GetMaxDistCard(this.AttInfo.ListRcd,
                                        openCardTime, endSpanEnd, openCardTime);
                if (endRcd == null)
                {
                    return;
                }
                if (DateTime.Compare(endRcd.RcdTime, openCardTime) < 0)
                {
                    return ;
                }
                TimeSpan beginEndSpan = endRcd.RcdTime - openCardTime;
                // The card is the latest one left in the window, so no other card can reach
                // DelayTime. The search ends here rather than retrying.
                if (beginEndSpan.TotalMinutes < ( this.AttInfo.ListShift[ this.ShiftPos ].Shift as ShiftInfo ).DelayTime)
                {
                    return;
                }

                if ((this.AttInfo.ListShift[this.ShiftPos].Shift as ShiftInfo).IsFromOffduty)
                {
                    periodOvertime.PeriodBegin = openCardTime;
                }
                else
                {
                    periodOvertime.PeriodBegin = openCardTime 
                        +TimeSpan.FromMinutes((this.AttInfo.ListShift[this.ShiftPos].Shift as ShiftInfo).DelayTime) ;
                }
                periodOvertime.PeriodEnd = endRcd.RcdTime;
                periodOvertime.EmployeeID = this.AttInfo.EmployeeID;
                periodOvertime.ShiftDate = this.CurDate;
                periodOvertime.PeriodLen
                    = (short)(periodOvertime.PeriodEnd - periodOvertime.PeriodBegin).TotalMinutes;

                // The same periodOvertime object is reused on every pass. Only the version that
                // passes all checks reaches buildOvertimePrd.
                if (this.periodWorksOverlap(this.ShiftResult.WorkPeriods, periodOvertime))
                {
                    endSpanEnd = (endRcd.RcdTime).AddMinutes(-1);
                    continue;
                }
                else if (this.periodRestsOverlap(( this.ShiftResult as ShiftResultNormal ).RestPeriods, periodOvertime))
                {
                    endSpanEnd = ( endRcd.RcdTime ).AddMinutes(-1);
                    continue;
                }

                TimeSpan span = periodOvertime.PeriodEnd - periodOvertime.PeriodBegin;
                // This also catches a card earlier than the delayed start, which gives a negative
                // span.
                if (( span.TotalMinutes >= 1440 )
                    || ( span.TotalMinutes <= 0 ))
                {
                    //当前自动加班的加班时段大于等于一天或加班时段的时长小于或等于0
                    endSpanEnd = ( endRcd.RcdTime ).AddMinutes(-1);
                    continue;
                }

                this.buildOvertimePrd(periodOvertime, endRcd);
                return;
            }
        }

        /// <summary>
        /// Wraps the overtime as a work result. No begin punch is needed, the end punch is the card
        /// found, and all its minutes count as work. Festival takes precedence over weekend, and
        /// weekend over workday. The status is CheckList when the shift asks for checking,
        /// otherwise Unchecked.
        /// </summary>
        private void buildOvertimePrd(PeriodWork period, RcdRet rcd)
        {
            PeriodResultWork prdResult = new PeriodResultWork();
            prdResult.Period = period;
            ( prdResult.Period as PeriodWork ).PeriodBeginChk = false;
            ( prdResult.Period as PeriodWork ).PeriodEndChk = true;
            prdResult.Period.IsCheck = ADJUSTSOURCE.WHOLEDAY;
            prdResult.Period.PrdType = PRD_TYPE.Overtime;

            prdResult.NewBeginTime = prdResult.Period.PeriodBegin;
            prdResult.NewEndTime = prdResult.Period.PeriodEnd;

            prdResult.BeginChkStatus = 0;
            prdResult.EndChkStatus = 1;
            prdResult.BeginRcd = new RcdRet();
            prdResult.EndRcd = rcd;
            prdResult.NewPrdLen = ( short ) ( prdResult.NewEndTime - prdResult.NewBeginTime ).TotalMinutes;
            prdResult.WorkTimeLen = prdResult.NewPrdLen;

            if (ProcData.ruleInfo.IsFesta(this.CurDate))
            {
                ( prdResult.Period as PeriodWork ).OverType = OVER_TYPE.Festival;
            }
            else if (ProcData.ruleInfo.IsWeekend(this.CurDate))
            {
                ( prdResult.Period as PeriodWork ).OverType = OVER_TYPE.Weekend;
            }
            else
            {
                ( prdResult.Period as PeriodWork ).OverType = OVER_TYPE.Workday;
            }
            ( prdResult.Period as PeriodWork ).OverSetType = OVER_SETTYPE.OTHER;

            if ((this.AttInfo.ListShift[this.ShiftPos].Shift as ShiftInfo).CheckAutoOvertime)
            {
                ( prdResult.Period as PeriodWork ).PrdStatus = OVERTIMESTATUS.CheckList;
            }
            else
            {
                ( prdResult.Period as PeriodWork ).PrdStatus = OVERTIMESTATUS.Unchecked;
            }

            (this.ShiftResult.WorkPeriods[this.ShiftResult.WorkPeriods.Count-1] as PeriodResultWork).EndRcd = prdResult.EndRcd;
            // The assignment just above runs before this Add. It therefore targets the period that
            // was last before the overtime one, whose end card becomes the overtime card.
            this.ShiftResult.WorkPeriods.Add(prdResult);
        }

        /// <summary>
        /// The cut-off is the last period's end plus its EndSpanEnd, capped at FindDayBeginTime of
        /// the next day, which is two days after CurDate. Example: end 18:00 with EndSpanEnd 240
        /// gives 22:00, below the cap.
        /// </summary>
        private DateTime getLastPossibleOvertimeEndTime()
        {
            PeriodResultWork lastPeriod = ( PeriodResultWork ) this.ShiftResult.WorkPeriods[
                            this.ShiftResult.WorkPeriods.Count - 1 ];
            DateTime spanEnd = lastPeriod.NewEndTime
                                + TimeSpan.FromMinutes(( lastPeriod.Period as PeriodNormal ).EndSpanEnd);

            DateTime nextDayBeginTime = this.FindDayBeginTime(this.CurDate.AddDays(1));
            if (DateTime.Compare(spanEnd, nextDayBeginTime) > 0)
            {
                spanEnd = nextDayBeginTime;
            }
            return spanEnd;
        }

        /// <summary>
        /// Strict comparisons, so periods that only touch do not count: 12:00–13:00 and 13:00–14:00
        /// don't overlap.
        /// </summary>
        private bool periodWorksOverlap(List<PeriodResultBase> periodWorks, PeriodBase period)
        {
            foreach (PeriodResultWork prdResult in periodWorks)
            {
                if (DateTime.Compare(prdResult.NewEndTime, period.PeriodBegin) > 0
                    && DateTime.Compare(prdResult.NewBeginTime, period.PeriodEnd) < 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same strict test as periodWorksOverlap, applied to rest periods.
        /// </summary>
        private bool periodRestsOverlap(List<PeriodRest> periodRests, PeriodBase period)
        {
            foreach (PeriodRest prdResult in periodRests)
            {
                if ((DateTime.Compare(prdResult.PeriodEnd, period.PeriodBegin) > 0 )
                    && (DateTime.Compare(prdResult.PeriodBegin, period.PeriodEnd) < 0))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
        /// <summary>
        /// Returns the given day plus one day.
        /// </summary>
        public DateTime FindDayBeginTime(DateTime day)
        {
            return day.AddDays(1);
        }

        /// <summary>
        /// Returns the card inside [BeginTime, EndTime] (ends included) that lies farthest from
        /// CardPosTime. A window at or before CardPosTime is scanned forward for the earliest card;
        /// otherwise it is scanned backward for the latest. Both scans stop at the first card past
        /// the window, so ListRcd is expected in ascending time order.
        /// </summary>
        public RcdRet GetMaxDistCard(List<RcdRet> listRcd, DateTime BeginTime, DateTime EndTime,
            DateTime CardPosTime)
        {
            if (listRcd == null || listRcd.Count == 0)
            {
                return null;
            }
            // Gives null when CardPosTime lies strictly inside the window.
            if (( DateTime.Compare(EndTime, CardPosTime) > 0 ) && ( DateTime.Compare(BeginTime, CardPosTime) < 0 ))
            {
                return null;
            }
            if (( DateTime.Compare(BeginTime, CardPosTime) <= 0 ) && ( DateTime.Compare(EndTime, CardPosTime) <= 0 ))
            {
                //从前往后
                for (int i = 0; i < listRcd.Count; i++)
                {
                        if (( DateTime.Compare(listRcd[ i ].RcdTime, BeginTime) >=0  )
                            && ( DateTime.Compare(listRcd[ i ].RcdTime, EndTime) <=0 ))
                        {
                            return listRcd[ i ];
                        }
                        else if (DateTime.Compare(listRcd[i].RcdTime, EndTime) > 0)//超过时间段   
                        {
                            break;
                        }
                }
                return null;
            }
            else
            {
                for (int i = listRcd.Count - 1; i >= 0; i--) 
                {
                        if ((DateTime.Compare(listRcd[i].RcdTime, BeginTime) >= 0)
                            && (DateTime.Compare(listRcd[i].RcdTime, EndTime) <= 0))
                        {
                            return listRcd[ i ];
                        }
                        else if (DateTime.Compare(listRcd[i].RcdTime, BeginTime) < 0)//超过时间段   
                        {
                            break;
                        }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the card inside [BeginTime, EndTime] that lies nearest to CardPosTime. A window
        /// at or after CardPosTime is scanned forward for the earliest card; otherwise backward for
        /// the latest. It relies on the same ascending order as GetMaxDistCard and gives null when
        /// CardPosTime lies strictly inside the window.
        /// </summary>
        public RcdRet GetMinDistCard(List<RcdRet> listRcd, DateTime BeginTime, DateTime EndTime,
            DateTime CardPosTime)
        {
            if (listRcd == null || listRcd.Count == 0)
            {
                return null;
            }
            if (( DateTime.Compare(EndTime, CardPosTime) > 0 ) && ( DateTime.Compare(BeginTime, CardPosTime) < 0 ))
            {
                return null;
            }
            if (( DateTime.Compare(BeginTime, CardPosTime) >= 0 ) && ( DateTime.Compare(EndTime, CardPosTime) >= 0 ))
            {
                //从前往后
                for (int i = 0; i < listRcd.Count; i++)
                {
                        if (( DateTime.Compare(listRcd[ i ].RcdTime, BeginTime) >= 0 )
                            && ( DateTime.Compare(listRcd[ i ].RcdTime, EndTime) <= 0 ))
                        {
                            return listRcd[ i ];
                        }
                        else if (DateTime.Compare(listRcd[ i ].RcdTime, EndTime) > 0)//超过时间段   
                        {
                            break;
                        }
                }
                return null;
            }
            else
            {
                for (int i = listRcd.Count - 1; i >= 0; i--)
                {
                        if ((DateTime.Compare(listRcd[ i ].RcdTime, BeginTime) >= 0)
                            && (DateTime.Compare(listRcd[i].RcdTime, EndTime) <= 0))
                        {
                            return listRcd[ i ];
                        }
                        else if (DateTime.Compare(listRcd[ i ].RcdTime, BeginTime) < 0)//超过时间段   
                        {
                            break;
                        }
                }
                return null;
            }
        }

        /// <summary>
        /// No follow-up work is done; it returns 0 whatever shiftPosBegin is.
        /// </summary>
        public override int AfterProc(int shiftPosBegin)
        {
            return 0;
        }

        /// <summary>
        /// Removes the rest by reference from the Break, Out or Vacation list stored under its
        /// ShiftDate. Any other type is left alone.
        /// </summary>
        private void removeRestFromDict(PeriodRest periodRest)
        {
            if (periodRest.PrdType == PRD_TYPE.Break)
            {
                this.AttInfo.DictBreak[ periodRest.ShiftDate ].Remove(periodRest);
            }
            else if (periodRest.PrdType == PRD_TYPE.Out)
            {
                this.AttInfo.DictOut[ periodRest.ShiftDate ].Remove(periodRest);
            }
            else if (periodRest.PrdType == PRD_TYPE.Vacation)
            {
                this.AttInfo.DictVacation[ periodRest.ShiftDate ].Remove(periodRest);
            }
        }
    }
}
