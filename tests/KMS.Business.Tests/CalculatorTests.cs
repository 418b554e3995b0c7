/*
 * Drives each calculator the way ProcData does, through ProcBase.Proc, on one employee built by
 * the Employee, Normal and Period helpers. The constructor replaces the static ProcData.ruleInfo
 * before every test, because xUnit makes a new instance per test; a test's changes to the rule
 * therefore end with that test. Run sets the calculator's day range, starts at arrangement
 * position 0, and requires Proc to return 0. Each test then casts the results to their concrete
 * kind and checks minutes and card ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brilator.KMS.Business.ProcData;
using Brilator.KMS.Domain;
using Brilator.KMS.Types;
using Brilator.KMS.Types.Arrange;
using Brilator.KMS.Types.Rules;
using Xunit;

// the tests share ProcData's static rule and run
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KMS.Business.Tests
{
    /// <summary>
    /// Each calculator through ProcBase.Proc as ProcData drives it, on one employee's data built here.
    /// </summary>
    public class CalculatorTests
    {
        /// <summary>
        /// All card and period times are offsets from this midnight.
        /// </summary>
        static readonly DateTime Day = new DateTime(2026, 12, 1);

        public CalculatorTests()
        {
            // MinSpan 30 governs the cumulative pairing; the late and early minutes of 30 govern
            // missing cards under the default LATE and EARLY states.
            ProcData.ruleInfo = new AttRuleInfo
            {
                listShiftRuleInfo = { new ShiftRuleInfo { MinSpan = 30 } },
                listBasicInfo = { new BasicRuleInfo { LateForMissSignIn = 30, LeaveEarlyForMissSignOut = 30 } },
            };
        }

        [Fact]
        public void NormalShiftLateCardCountsLateMinutes()
        {
            // The 09:10 card is 10 minutes after 09:00, so 540 - 10 = 530 minutes are worked with
            // 10 lacking. The 18:05 card falls inside the window after 18:00 and ends the period,
            // so both cards are found.
            ShiftResultNormal result = (ShiftResultNormal)Assert.Single(Run(new ProcNormal(), Employee(Normal("09:00", "18:00"), "09:10", "18:05")));
            PeriodResultWork period = (PeriodResultWork)Assert.Single(result.WorkPeriods);
            Assert.Equal(Day, result.ShiftDate);
            Assert.Equal(7, result.EmployeeID);
            Assert.Equal(10, period.LateTimeLen);
            Assert.Equal(530, result.WorkTime);
            Assert.Equal(10, result.LackTime);
            Assert.Equal(new long[] { 1, 2 }, new[] { period.BeginRcd.RcdID, period.EndRcd.RcdID });
            Assert.Equal((2, 0), (result.SignNumber, result.LoseSignNumber));
        }

        [Fact]
        public void NoShiftKeepsTheDefaultWithoutLackElseTheBestBySort()
        {
            // Late runs 570 minutes and early 540; only early is the default arrangement.
            ShiftInfo late = Normal("09:00", "18:30"), early = Normal("08:00", "17:00");
            // On day 2, the 08:58 card is 58 minutes late for the default early shift but 2
            // minutes before the late shift begins, so late has no lack.
            AttendInfo info = Employee(late, "08:00", "18:30", "1.08:58", "1.18:31");
            info.ListShift[0].IsDefault = false;
            info.ListShift.Add(new ArrangeShift { Shift = early, ShiftBeginTime = Day, ShiftEndTime = Day.AddDays(30), IsDefault = true });
            List<ShiftResult> results = Run(new ProcMultiNormal(), info, 2);
            // day 1: both without lack, the longer one first by the sort, but the default is kept
            Assert.Same(early, results[0].Shift);
            // day 2: the default is 58 minutes late
            Assert.Same(late, results[1].Shift);
            Assert.Equal(0, ((ShiftResultNormal)results[1]).LackTime);
        }

        [Fact]
        public void SigninMatchesACardInsideEachPeriod()
        {
            // Card 1 at 07:30 lies before the first period and is not matched. Of 13:00 and 13:30,
            // the earlier card 3 is taken.
            ShiftInfoSignin shift = new ShiftInfoSignin { ListPrd = { Period("08:00", "10:00"), Period("12:00", "14:00"), Period("17:00", "19:00") } };
            ShiftResult result = Assert.Single(Run(new ProcSignin(), Employee(shift, "07:30", "09:00", "13:00", "13:30", "18:30")));
            Assert.Equal(new long[] { 2, 3, 5 }, result.WorkPeriods.Select(p => ((PeriodResultSignin)p).Rcd.RcdID));
        }

        [Fact]
        public void SumPairsCardsAtLeastMinSpanApart()
        {
            // Under TWOTWO, 08:10 is only 10 minutes after 08:00, under MinSpan 30, so 08:00 pairs
            // with 12:00. Then 13:05 is 5 minutes after 13:00, so 13:00 pairs with 18:00.
            // SINGLEDOUBLE pairs the first card with the last.
            string[] cards = { "08:00", "08:10", "12:00", "13:00", "13:05", "18:00" };
            Assert.Equal(new[] { "1-6" }, SumPairs(LOGPATTERN.SINGLEDOUBLE, cards));
            Assert.Equal(new[] { "1-3", "4-6" }, SumPairs(LOGPATTERN.TWOTWO, cards));
        }

        private static IEnumerable<string> SumPairs(LOGPATTERN logPattern, string[] cards)
        {
            ShiftResult result = Assert.Single(Run(new ProcSum(), Employee(new ShiftInfoSum { LogPattern = logPattern }, cards)));
            return result.WorkPeriods.Cast<PeriodResultSum>().Select(p => p.BeginRcd.RcdID + "-" + p.EndRcd.RcdID);
        }

        [Fact]
        public void FestivalDayIsNotAttendedWhereTheShiftSaysSo()
        {
            // The rule is rebuilt by the constructor, so these day types last only for this test.
            ProcData.ruleInfo.DictDayType[Day] = DAY_TYPE.DAYTYPE_FESTA;
            ProcData.ruleInfo.DictDayType[Day.AddDays(1)] = DAY_TYPE.DAYTYPE_WEEKEND;
            ShiftInfo shift = Normal("09:00", "18:00");
            shift.FestaID = 1;
            // No cards and two days: day 1 is the festival, day 2 the weekend.
            List<ShiftResult> results = Run(new ProcNormal(), Employee(shift), 2);
            Assert.Equal(DAY_TYPE.DAYTYPE_FESTA, results[0].DayType);
            Assert.False(results[0].IsShouldAtt);
            Assert.Empty(results[0].WorkPeriods);
            // no weekend setting: the weekend is attended
            Assert.Equal(DAY_TYPE.DAYTYPE_WEEKEND, results[1].DayType);
            Assert.True(results[1].IsShouldAtt);
        }

        [Fact]
        public void MissingCardCountsAsLateOrLosesThePeriodByItsRule()
        {
            // With only the 18:05 card, the sign-in is missing; LateForMissSignIn 30 makes it 30
            // minutes late, so 540 - 30 = 510 minutes are worked, with one card found and one
            // lost.
            ShiftResultNormal result = (ShiftResultNormal)Run(new ProcNormal(), Employee(Normal("09:00", "18:00"), "18:05"))[0];
            PeriodResultWork late = (PeriodResultWork)result.WorkPeriods[0];
            Assert.Equal(30, late.LateTimeLen);
            Assert.Equal(510, late.WorkTimeLen);
            Assert.Equal((1, 1), (result.SignNumber, result.LoseSignNumber));

            // the sign-out rule, not the sign-in rule, decides a missing sign-out
            ProcData.ruleInfo.listBasicInfo[0].MissSignOutState = MISSSIGNOUT.Ignore;
            // Only the 08:55 sign-in is present. The sign-in state is still LATE, yet the whole
            // 540 minutes lack, because MissSignOutState is Ignore.
            PeriodResultWork noSignOut = (PeriodResultWork)Run(new ProcNormal(), Employee(Normal("09:00", "18:00"), "08:55"))[0].WorkPeriods[0];
            Assert.Equal(0, noSignOut.WorkTimeLen);
            Assert.Equal(540, noSignOut.LackTimeLen);

            // The sign-out Ignore set above still holds, so both states are now Ignore.
            ProcData.ruleInfo.listBasicInfo[0].MissSignInState = MISSSIGNIN.Ignore;
            PeriodResultWork ignored = (PeriodResultWork)Run(new ProcNormal(), Employee(Normal("09:00", "18:00"), "18:05"))[0].WorkPeriods[0];
            Assert.Equal(0, ignored.WorkTimeLen);
            Assert.Equal(540, ignored.LackTimeLen);
        }

        [Fact]
        public void LeaveOverTheStartOfAPeriodMovesItsBegin()
        {
            // The 10:55 card lies before the leave's 11:00 end, so it is not late against the
            // moved begin.
            AttendInfo info = Employee(Normal("09:00", "18:00"), "10:55", "18:05");
            info.DictVacation[Day] = new List<PeriodRest>
            {
                new PeriodRest { PrdType = PRD_TYPE.Vacation, ShiftDate = Day, PeriodBegin = Day.AddHours(9), PeriodEnd = Day.AddHours(11), PeriodID = 1 },
            };
            // Work runs from 11:00 to 18:00, which is 420 minutes. The 120 leave minutes are not
            // counted as lack.
            ShiftResultNormal result = (ShiftResultNormal)Assert.Single(Run(new ProcNormal(), info));
            Assert.Equal(Day.AddHours(11), ((PeriodResultWork)result.WorkPeriods[0]).NewBeginTime);
            Assert.Equal(420, result.WorkTime);
            Assert.Equal(0, result.LackTime);
            Assert.Equal(120, Assert.Single(result.RestPeriods).PeriodLen);
        }

        [Fact]
        public void AutomaticOvertimeRunsFromTheDelayAfterTheLastPeriodToTheLastCard()
        {
            ShiftInfo shift = Normal("09:00", "18:00");
            shift.IsAutoOvertime = true;
            shift.DelayTime = 30;
            // The 08:55 and 18:02 cards belong to the normal period. Overtime starts at 18:00 plus
            // the 30-minute delay, 18:30, and ends at the last card, 20:10 (card 4), which gives
            // 100 minutes. The 19:00 card is passed over.
            ShiftResult result = Assert.Single(Run(new ProcNormal(), Employee(shift, "08:55", "18:02", "19:00", "20:10")));
            Assert.Equal(2, result.WorkPeriods.Count);
            PeriodResultWork overtime = (PeriodResultWork)result.WorkPeriods[1];
            Assert.Equal(Day.AddHours(18.5), overtime.NewBeginTime);
            Assert.Equal(Day.AddMinutes(20 * 60 + 10), overtime.NewEndTime);
            Assert.Equal(100, overtime.WorkTimeLen);
            Assert.Equal(4, overtime.EndRcd.RcdID);
            // the earlier card does not overwrite the overtime that is stored
            Assert.Equal((Day.AddMinutes(20 * 60 + 10), (short)100), (overtime.Period.PeriodEnd, overtime.Period.PeriodLen));
            Assert.Equal(OVER_TYPE.Workday, ((PeriodWork)overtime.Period).OverType);
        }

        [Theory]
        [InlineData(PERIOD_UNIT.ByDay, 3, "2026-11-30", "2026-12-05", 2)]
        [InlineData(PERIOD_UNIT.ByWeek, 14, "2026-12-02", "2026-12-07", 8)]
        [InlineData(PERIOD_UNIT.ByMonth, 31, "2026-12-01", "2026-12-05", 4)]
        [InlineData(PERIOD_UNIT.ByMonth, 28, "2026-12-01", "2026-12-31", -1)]
        public void CycleOrderOfTheDay(PERIOD_UNIT unit, int cycleDays, string arrangeBegin, string day, int order)
        {
            // Each cycle day gets an empty period list; only the order of the day matters here.
            ShiftInfo shift = new ShiftInfo { PeriodUnit = unit };
            shift.ListPrdList.AddRange(Enumerable.Range(0, cycleDays).Select(i => new List<PeriodBase>()));
            AttendInfo info = Employee(shift);
            // With ByDay, the arrangement begins 5 days before the day, and 5 mod 3 gives order 2.
            // With ByMonth over 31 days, the 5th of the month is order 4. With ByWeek, an
            // arrangement beginning on a Wednesday gives order 8 on the following Monday.
            info.ListShift[0].ShiftBeginTime = DateTime.Parse(arrangeBegin);
            // BeginDate and EndDate are both the day's midnight, so only that one day is
            // calculated.
            ProcNormal proc = new ProcNormal { BeginDate = DateTime.Parse(day), EndDate = DateTime.Parse(day) };
            List<ShiftResult> results = new List<ShiftResult>();
            int pos = 0;
            int ret = proc.Proc(info, ref pos, results);
            // The last case asks for the 31st of a month under a 28-day cycle, which has no day
            // for it, so Proc returns -1 instead of adding a result.
            Assert.Equal(order, ret == -1 ? -1 : ((ShiftResultNormal)Assert.Single(results)).ShiftOrder);
        }

        /// <summary>the calculation of the first arrangement over days from Day on</summary>
        private static List<ShiftResult> Run(ProcBase proc, AttendInfo info, int days = 1)
        {
            List<ShiftResult> results = new List<ShiftResult>();
            int pos = 0;
            proc.BeginDate = Day;
            // The end is the last second of the last day; with days = 2, it is 23:59:59 of the day
            // after Day, which covers two whole days.
            proc.EndDate = Day.AddDays(days).AddSeconds(-1);
            Assert.Equal(0, proc.Proc(info, ref pos, results));
            return results;
        }

        /// <summary>employee 7, arranged on the shift from Day on, with cards at the times ("d.hh:mm" d days later)</summary>
        private static AttendInfo Employee(ShiftInfoBase shift, params string[] cards)
        {
            // The attendance dates lie a year either side of Day, so they never cut into the
            // calculated days.
            AttendInfo info = new AttendInfo { EmployeeID = 7, BeginAttDate = Day.AddYears(-1), EndAttDate = Day.AddYears(1) };
            info.ListShift.Add(new ArrangeShift { Shift = shift, ShiftBeginTime = Day, ShiftEndTime = Day.AddDays(30), IsDefault = true });
            // RcdID is the card's 1-based position in the arguments, which the tests' id checks
            // rely on. A card such as "1.08:58" parses as one day and 8:58 later.
            info.ListRcd.AddRange(cards.Select((card, i) => new RcdRet { RcdID = i + 1, RcdTime = Day + TimeSpan.Parse(card) }));
            return info;
        }

        /// <summary>a shift of one period every day</summary>
        private static ShiftInfo Normal(string begin, string end)
        {
            // One inner list makes a one-day cycle, so every day has the same period.
            return new ShiftInfo { ListPrdList = { new List<PeriodBase> { Period(begin, end) } } };
        }

        /// <summary>a period with both cards checked, in the hour before its begin and the four hours after its end</summary>
        private static PeriodNormal Period(string begin, string end)
        {
            // For 09:00 to 18:00, this gives PeriodLen 540 and accepts cards from 08:00 to 22:00.
            return new PeriodNormal
            {
                PeriodBegin = Day + TimeSpan.Parse(begin),
                PeriodEnd = Day + TimeSpan.Parse(end),
                PeriodLen = (short)(TimeSpan.Parse(end) - TimeSpan.Parse(begin)).TotalMinutes,
                PeriodBeginChk = true,
                PeriodEndChk = true,
                BeginSpanBegin = 60,
                EndSpanEnd = 240,
            };
        }
    }
}
