/*
 * Implements the DAOs over a shared IExecuteSql connection. CalculatedDao fills a
 * CalculateNeedInfo for one branch and date range with its employees and, for each one, their
 * arrangements with shifts and shift periods, card records, rest periods and extra work periods.
 * RuleDao loads a rule with its special days. AttDao writes day results back inside one
 * transaction. VersionDao reads and sets the calculation lock. Days are bound as yyyy-MM-dd text,
 * so the SQL range tests on them compare strings whose order matches date order.
 */
using System;
using System.Collections.Generic;
using Brilator.KMS.DAO.DBAccess;
using Brilator.KMS.Domain;
using Brilator.KMS.Types;
using Brilator.KMS.Types.Arrange;
using Brilator.KMS.Types.Rules;
using Microsoft.Data.Sqlite;

namespace Brilator.KMS.DAO
{
    /// <summary>
    /// 在 SQLite 上的 DAO（表见 schema.sql）
    /// </summary>
    public abstract class SqliteDao
    {
        protected readonly IExecuteSql executeSql;

        protected SqliteDao(IExecuteSql executeSql)
        {
            this.executeSql = executeSql;
        }

        /// <summary>a day as the tables store it</summary>
        protected static string Day(DateTime date)
        {
            // Zero-padded month and day keep text order equal to date order, which the range
            // conditions in the queries below rely on.
            return date.ToString("yyyy-MM-dd");
        }
    }

    public class AttDao : SqliteDao, IAttDao
    {
        public AttDao(IExecuteSql executeSql) : base(executeSql)
        {
        }

        /// <summary>stores the results in one transaction, replacing earlier ones of the same employee and day</summary>
        public int Att_UpdateShiftResult(List<ShiftResult> results)
        {
            try
            {
                // Every delete and insert below runs on the shared connection inside this
                // transaction, so a failure part way leaves no mix of old and new rows.
                executeSql.ExecuteNonQuery("BEGIN");
                foreach (ShiftResult result in results)
                {
                    string day = Day(result.ShiftDate);
                    ShiftResultNormal normal = result as ShiftResultNormal;
                    // Period rows of the same employee and day are removed first, because the
                    // period insert below adds rows rather than replacing them. The day row itself
                    // is replaced through INSERT OR REPLACE instead.
                    executeSql.ExecuteNonQuery("DELETE FROM result_period WHERE employee_id = @p0 AND shift_date = @p1",
                        result.EmployeeID, day);
                    // DayType is stored as its int value. For a result that is not a
                    // ShiftResultNormal, normal is null and the last five values are stored as
                    // NULL. A null Shift stores a NULL shift ID.
                    executeSql.ExecuteNonQuery("INSERT OR REPLACE INTO shift_result VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
                        result.EmployeeID, day, result.Shift?.ShiftID, (int)result.DayType, result.IsShouldAtt,
                        normal?.ShiftOrder, normal?.WorkTime, normal?.LackTime, normal?.SignNumber, normal?.LoseSignNumber);
                    // The loop index is stored with each row, keeping the position of the period
                    // within WorkPeriods; for example, the third period is stored with 2.
                    for (int i = 0; i < result.WorkPeriods.Count; i++)
                    {
                        PeriodResultWork work = result.WorkPeriods[i] as PeriodResultWork;
                        PeriodResultSum sum = result.WorkPeriods[i] as PeriodResultSum;
                        // The begin record comes from a work or sum period's BeginRcd, otherwise
                        // from a sign-in period's single Rcd. A sign-in period has no end record,
                        // so endRcd stays null for it.
                        RcdRet beginRcd = work?.BeginRcd ?? sum?.BeginRcd ?? (result.WorkPeriods[i] as PeriodResultSignin)?.Rcd;
                        RcdRet endRcd = work?.EndRcd ?? sum?.EndRcd;
                        // The times and minute lengths are filled only for a PeriodResultWork. Sum
                        // and sign-in periods store NULL there and keep only their record IDs.
                        executeSql.ExecuteNonQuery("INSERT INTO result_period VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                            result.EmployeeID, day, i, work?.NewBeginTime, work?.NewEndTime, beginRcd?.RcdID, endRcd?.RcdID,
                            work?.WorkTimeLen, work?.LackTimeLen, work?.LateTimeLen, work?.EarlyTimeLen);
                    }
                }
                executeSql.ExecuteNonQuery("COMMIT");
                // An empty list still commits an empty transaction and returns 0.
                return 0;
            }
            catch (SqliteException)
            {
                // Only a SqliteException reaches here. ROLLBACK discards every write since BEGIN,
                // and -1 reports the failure to the caller.
                executeSql.ExecuteNonQuery("ROLLBACK");
                return -1;
            }
        }
    }

    public class CalculatedDao : SqliteDao, ICalculatedDao
    {
        public CalculatedDao(IExecuteSql executeSql) : base(executeSql)
        {
        }

        /// <summary>
        /// the branch's employees (those whose code or name is employeeIDorName, where it is given), each with
        /// the arrangements that touch the days, and the cards, rest and work periods from the day before to the day after
        /// </summary>
        public int Cal_GetCalculateNeedInfo(long brchID, string employeeIDorName, DateTime beginDate, DateTime endDate,
            out CalculateNeedInfo info, int? onlineAdminID)
        {
            // info is created before any query, so the out value is never null. The method returns
            // 0 whenever no exception occurs, including when no employee matches.
            info = new CalculateNeedInfo();
            // A null or empty employeeIDorName binds '', which makes @p1 = '' true, so every
            // employee of the branch is read. Otherwise only those whose code or name equals it
            // are read, ordered by id.
            using (SqliteDataReader reader = executeSql.ExecuteReader("SELECT id, code, name, begin_att_date, end_att_date FROM employee " +
                "WHERE brch_id = @p0 AND (@p1 = '' OR code = @p1 OR name = @p1) ORDER BY id", brchID, employeeIDorName ?? ""))
            {
                while (reader.Read())
                {
                    info.CalculateInfo.Add(new AttendInfo
                    {
                        EmployeeID = reader.GetInt64(0),
                        EmployeeCode = reader.GetString(1),
                        EmployeeName = reader.GetString(2),
                        BeginAttDate = reader.GetDateTime(3),
                        EndAttDate = reader.GetDateTime(4),
                    });
                }
            }
            // Rest and work periods are read one day wider on each side: for a range of days 10 to
            // 12, shift dates 9 through 13 are read.
            string firstDay = Day(beginDate.AddDays(-1)), lastDay = Day(endDate.AddDays(1));
            foreach (AttendInfo attInfo in info.CalculateInfo)
            {
                // Arrangements use the unwidened range, unlike the records and periods below.
                getArrangeShifts(attInfo, Day(beginDate), Day(endDate));
                // The lower bound is the day before beginDate and the exclusive upper bound is the
                // day two days after endDate. For days 10 to 12, records run from the start of day
                // 9 up to day 14, so the whole day after the range is included.
                using (SqliteDataReader reader = executeSql.ExecuteReader("SELECT id, rcd_time FROM rcd " +
                    "WHERE employee_id = @p0 AND rcd_time >= @p1 AND rcd_time < @p2 ORDER BY rcd_time",
                    attInfo.EmployeeID, firstDay, Day(endDate.AddDays(2))))
                {
                    while (reader.Read())
                    {
                        attInfo.ListRcd.Add(new RcdRet { RcdID = reader.GetInt64(0), RcdTime = reader.GetDateTime(1) });
                    }
                }
                using (SqliteDataReader reader = executeSql.ExecuteReader("SELECT id, shift_date, prd_type, rest_type, is_day_adjust, begin_time, end_time " +
                    "FROM rest_period WHERE employee_id = @p0 AND shift_date BETWEEN @p1 AND @p2 ORDER BY begin_time",
                    attInfo.EmployeeID, firstDay, lastDay))
                {
                    while (reader.Read())
                    {
                        PeriodRest rest = new PeriodRest
                        {
                            PeriodID = reader.GetInt64(0),
                            ShiftDate = reader.GetDateTime(1),
                            PrdType = (PRD_TYPE)reader.GetInt32(2),
                            RestType = reader.GetInt32(3),
                            IsDayAdjust = reader.GetBoolean(4),
                            PeriodBegin = reader.GetDateTime(5),
                            PeriodEnd = reader.GetDateTime(6),
                        };
                        // A rest period goes to the dictionary for its type, keyed by its shift
                        // date: Break and Out have their own dictionaries, and any other type goes
                        // to vacations. Within a day the begin_time order of the query is kept.
                        addToDict(rest.PrdType == PRD_TYPE.Break ? attInfo.DictBreak
                            : rest.PrdType == PRD_TYPE.Out ? attInfo.DictOut : attInfo.DictVacation, rest.ShiftDate, rest);
                    }
                }
                using (SqliteDataReader reader = executeSql.ExecuteReader("SELECT shift_date, is_add, begin_time, end_time, begin_chk, end_chk, " +
                    "begin_span_begin, end_span_end FROM work_period WHERE employee_id = @p0 AND shift_date BETWEEN @p1 AND @p2 ORDER BY begin_time",
                    attInfo.EmployeeID, firstDay, lastDay))
                {
                    while (reader.Read())
                    {
                        // Column 0 is the shift date and column 1 is is_add, so the shared period
                        // columns start at index 2.
                        PeriodWork period = readPeriod(reader, 2, new PeriodWork { EmployeeID = attInfo.EmployeeID, ShiftDate = reader.GetDateTime(0) });
                        // The result starts from the planned period: empty card records with ID 0,
                        // check status 1 where a check is required, and the planned times and
                        // length as the new ones.
                        PeriodResultWork prdResult = new PeriodResultWork
                        {
                            Period = period,
                            BeginRcd = new RcdRet(),
                            EndRcd = new RcdRet(),
                            BeginChkStatus = period.PeriodBeginChk ? (short)1 : (short)0,
                            EndChkStatus = period.PeriodEndChk ? (short)1 : (short)0,
                            NewBeginTime = period.PeriodBegin,
                            NewEndTime = period.PeriodEnd,
                            NewPrdLen = period.PeriodLen,
                        };
                        // Rows with is_add true are extra work periods; all others are treated as
                        // overtime.
                        addToDict(reader.GetBoolean(1) ? attInfo.DictAdd : attInfo.DictOverTime, period.ShiftDate, prdResult);
                    }
                }
            }
            return 0;
        }

        /// <summary>the arrangements that touch the days, in order of their begin day, each with its own shift</summary>
        private void getArrangeShifts(AttendInfo attInfo, string beginDay, string endDay)
        {
            // An arrangement touches the range when it begins on or before endDay and ends on or
            // after beginDay; an arrangement over days 5 to 10 matches a range of days 10 to 12.
            // Rows are ordered by begin date, then id.
            using (SqliteDataReader reader = executeSql.ExecuteReader("SELECT a.begin_date, a.end_date, a.is_default, s.id, s.shift_type, " +
                "s.festa_id, s.weekend_id, s.period_unit, s.cycle_days, s.is_auto_overtime, s.delay_time, s.is_from_offduty, " +
                "s.check_auto_overtime, s.log_pattern FROM arrange a JOIN shift s ON s.id = a.shift_id " +
                "WHERE a.employee_id = @p0 AND a.begin_date <= @p2 AND a.end_date >= @p1 ORDER BY a.begin_date, a.id",
                attInfo.EmployeeID, beginDay, endDay))
            {
                while (reader.Read())
                {
                    ShiftInfoBase shift;
                    // ONLY_SIGN builds a sign-in shift and SUM a sum shift with its log pattern.
                    // Every other type, NOSHIFT included, builds a ShiftInfo with the cycle
                    // settings.
                    switch ((SHIFT_TYPE)reader.GetInt32(4))
                    {
                        case SHIFT_TYPE.ONLY_SIGN:
                            shift = new ShiftInfoSignin();
                            break;
                        case SHIFT_TYPE.SUM:
                            shift = new ShiftInfoSum { LogPattern = (LOGPATTERN)reader.GetInt32(13) };
                            break;
                        default:
                            shift = new ShiftInfo
                            {
                                PeriodUnit = (PERIOD_UNIT)reader.GetInt32(7),
                                IsAutoOvertime = reader.GetBoolean(9),
                                DelayTime = reader.GetInt16(10),
                                IsFromOffduty = reader.GetBoolean(11),
                                CheckAutoOvertime = reader.GetBoolean(12),
                            };
                            // One empty list is added per cycle day so that getShiftPeriods can
                            // index by day_order; for example, cycle_days 7 gives indexes 0 to 6.
                            for (int i = 0; i < reader.GetInt32(8); i++)
                            {
                                ((ShiftInfo)shift).ListPrdList.Add(new List<PeriodBase>());
                            }
                            break;
                    }
                    // These fields are set after the switch so that every shift type gets them.
                    shift.ShiftID = reader.GetInt64(3);
                    shift.ShiftType = (SHIFT_TYPE)reader.GetInt32(4);
                    shift.FestaID = reader.GetInt32(5);
                    shift.WeekendID = reader.GetInt32(6);
                    attInfo.ListShift.Add(new ArrangeShift
                    {
                        Shift = shift,
                        ShiftBeginTime = reader.GetDateTime(0),
                        ShiftEndTime = reader.GetDateTime(1),
                        IsDefault = reader.GetBoolean(2),
                    });
                }
            }
            // Periods are read in a second pass, after the arrangement reader is closed. Each
            // arrangement row has its own shift object, so a shift arranged twice is loaded twice.
            foreach (ArrangeShift arrShift in attInfo.ListShift)
            {
                getShiftPeriods(arrShift.Shift);
            }
        }

        /// <summary>a normal shift's periods for each day of its cycle, a sign-in shift's periods</summary>
        private void getShiftPeriods(ShiftInfoBase shift)
        {
            // Rows come grouped by cycle day, and by begin time within a day, so each day's list
            // is in time order.
            using (SqliteDataReader reader = executeSql.ExecuteReader("SELECT day_order, begin_time, end_time, begin_chk, end_chk, " +
                "begin_span_begin, end_span_end FROM shift_period WHERE shift_id = @p0 ORDER BY day_order, begin_time", shift.ShiftID))
            {
                while (reader.Read())
                {
                    PeriodNormal period = readPeriod(reader, 1, new PeriodNormal());
                    // day_order must lie within 0 to cycle_days - 1, or the list indexer throws
                    // ArgumentOutOfRangeException. A sign-in shift keeps a flat list of periods,
                    // and a sum shift takes none of these rows.
                    if (shift is ShiftInfo)
                    {
                        ((ShiftInfo)shift).ListPrdList[reader.GetInt32(0)].Add(period);
                    }
                    else if (shift is ShiftInfoSignin)
                    {
                        ((ShiftInfoSignin)shift).ListPrd.Add(period);
                    }
                }
            }
        }

        /// <summary>reads begin_time, end_time, begin_chk, end_chk, begin_span_begin and end_span_end from column i on</summary>
        private static T readPeriod<T>(SqliteDataReader reader, int i, T period) where T : PeriodNormal
        {
            period.PeriodBegin = reader.GetDateTime(i);
            period.PeriodEnd = reader.GetDateTime(i + 1);
            // The length is the whole-minute difference cast to short: a period from 08:00 to
            // 12:00 gives 240.
            period.PeriodLen = (short)(period.PeriodEnd - period.PeriodBegin).TotalMinutes;
            period.PeriodBeginChk = reader.GetBoolean(i + 2);
            period.PeriodEndChk = reader.GetBoolean(i + 3);
            // The two span values are read as short at the offsets that follow the check flags.
            period.BeginSpanBegin = reader.GetInt16(i + 4);
            period.EndSpanEnd = reader.GetInt16(i + 5);
            return period;
        }

        private static void addToDict<T>(Dictionary<DateTime, List<T>> dict, DateTime day, T item)
        {
            // The list for a day is created on the first item of that day. Later items append to
            // it in the order they arrive.
            if (!dict.ContainsKey(day))
            {
                dict.Add(day, new List<T>());
            }
            dict[day].Add(item);
        }
    }

    public class RuleDao : SqliteDao, IRuleDao
    {
        public RuleDao(IExecuteSql executeSql) : base(executeSql)
        {
        }

        /// <summary>the rule with its shift rule, basic rule and festival and weekend days; -1 where there is none</summary>
        public int AttRule_GetByID(long id, out AttRuleInfo ruleInfo)
        {
            // ruleInfo stays null unless the rule row is found.
            ruleInfo = null;
            using (SqliteDataReader reader = executeSql.ExecuteReader("SELECT span_zero, min_span, miss_sign_in_state, late_for_miss_sign_in, " +
                "miss_sign_out_state, leave_early_for_miss_sign_out FROM att_rule WHERE id = @p0", id))
            {
                // With no rule row the method returns -1 at once and does not read rule_day.
                if (!reader.Read())
                {
                    return -1;
                }
                ruleInfo = new AttRuleInfo();
                // One att_rule row fills exactly one shift rule and one basic rule.
                ruleInfo.listShiftRuleInfo.Add(new ShiftRuleInfo { SpanZero = (SPANMIDNIGHT)reader.GetInt32(0), MinSpan = reader.GetInt16(1) });
                ruleInfo.listBasicInfo.Add(new BasicRuleInfo
                {
                    MissSignInState = (MISSSIGNIN)reader.GetInt32(2),
                    LateForMissSignIn = reader.GetInt16(3),
                    MissSignOutState = (MISSSIGNOUT)reader.GetInt32(4),
                    LeaveEarlyForMissSignOut = reader.GetInt16(5),
                });
            }
            using (SqliteDataReader reader = executeSql.ExecuteReader("SELECT day, day_type FROM rule_day WHERE rule_id = @p0", id))
            {
                while (reader.Read())
                {
                    // The indexer assignment lets a repeated day keep the last row read, where Add
                    // would throw.
                    ruleInfo.DictDayType[reader.GetDateTime(0)] = (DAY_TYPE)reader.GetInt32(1);
                }
            }
            return 0;
        }
    }

    public class VersionDao : SqliteDao, IversionDao
    {
        public VersionDao(IExecuteSql executeSql) : base(executeSql)
        {
        }

        public int Get_LockStatus()
        {
            using (SqliteDataReader reader = executeSql.ExecuteReader("SELECT lock_status FROM version"))
            {
                // An empty version table reads as lock 0, meaning no calculation is in progress.
                return reader.Read() ? reader.GetInt32(0) : 0;
            }
        }

        public int Update_LockStatus(int status)
        {
            // The UPDATE has no WHERE clause, so it writes every row of version. It returns 0 only
            // when that is exactly one row, and -1 when the table is empty or holds several rows.
            return executeSql.ExecuteNonQuery("UPDATE version SET lock_status = @p0", status) == 1 ? 0 : -1;
        }
    }

    /// <summary>the calculation calls nothing of it</summary>
    public class RcdDao : IRcdDao
    {
    }

    /// <summary>the calculation calls nothing of it</summary>
    public class EmployeeDao : IEmployeeDao
    {
    }
}
