using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Brilator.KMS.Business.ProcData;
using Brilator.KMS.DAO;
using Brilator.KMS.Types.Arrange;
using Microsoft.Data.Sqlite;
using Xunit;

namespace KMS.Business.Tests
{
    /// <summary>
    /// ProcData as the KMS server calls it, on a database built from schema.sql and the example's sample.sql.
    /// </summary>
    public class ProcDataTests : IDisposable
    {
        /// <summary>
        /// The key of a run for progress and cancel; every call in a test uses the same one.
        /// </summary>
        const string Mac = "tests";
        /// <summary>
        /// The temp file starts empty, and SQLite opens an empty file as a new database.
        /// </summary>
        readonly string dbFile = Path.GetTempFileName();

        public ProcDataTests()
        {
            Query(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql"))
                + File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample.sql")));
            // Set on every test because the connection string is static.
            DaoManager.ConnectionString = "Data Source=" + dbFile;
        }

        public void Dispose()
        {
            // Pooled connections keep the file open, so File.Delete could fail without clearing
            // the pools.
            SqliteConnection.ClearAllPools();
            File.Delete(dbFile);
        }

        [Fact]
        public void BranchRunStoresTheResultsOfEachShiftKind()
        {
            // ProcBrch returns 0 once the run has started. The results are stored in the
            // background and are read only after WaitForRun.
            Assert.Equal(0, ProcData.ProcBrch(1, false, "", new DateTime(2026, 11, 30), new DateTime(2026, 12, 6),
                out Dictionary<long, List<RcdRet>> rcdLists, null, null, Mac));
            WaitForRun();
            Assert.Equal(new long[] { 1, 2, 3, 4 }, rcdLists.Keys);
            // Four employees over seven days give 28 results.
            Assert.Equal("28", Query("SELECT COUNT(*) FROM shift_result")[0]);
            // normal: 10 minutes late; the stored overtime; the festival; the leave until 11:00
            Assert.Equal(new[] { "2026-11-30|1|530|10", "2026-12-01|1|660|0", "2026-12-02|0|0|0", "2026-12-03|1|420|0" },
                Query("SELECT shift_date, is_should_att, work_time, lack_time FROM shift_result WHERE employee_id = 1 AND shift_date < '2026-12-04' ORDER BY 1"));
            // automatic overtime from 30 minutes after the end to the last card; the stored overtime to its end
            Assert.Equal(new[] { "2026-11-30 18:30:00|2026-11-30 20:00:00|3|90", "2026-12-01 18:30:00|2026-12-01 20:30:00|10|120" },
                Query("SELECT begin_time, end_time, end_rcd_id, work_time_len FROM result_period WHERE employee_id = 1 AND period_no = 1 ORDER BY 1"));
            // NOSHIFT: the default Early lacks on Monday, Late is kept; on Tuesday Early
            Assert.Equal(new[] { "3", "2" }, Query("SELECT shift_id FROM shift_result WHERE employee_id = 2 AND shift_date < '2026-12-02' ORDER BY shift_date"));
            // sign-in: a card in each period; sum: cards two by two
            Assert.Equal(new[] { "21|0", "22|0" }, Query("SELECT begin_rcd_id, ifnull(end_rcd_id, 0) FROM result_period WHERE employee_id = 3 AND shift_date = '2026-11-30' ORDER BY period_no"));
            Assert.Equal(new[] { "31|32", "33|34" }, Query("SELECT begin_rcd_id, end_rcd_id FROM result_period WHERE employee_id = 4 AND shift_date = '2026-11-30' ORDER BY period_no"));
        }

        [Fact]
        public void CancelStopsARunningBranch()
        {
            // 500 employees over a year make the run last long enough for the cancel to stop it
            // before it ends.
            Query("WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 500) " +
                "INSERT INTO employee (id, brch_id, code, name, begin_att_date) SELECT 100 + i, 3, 'C' || i, 'C' || i, '2026-01-01' FROM n; " +
                "INSERT INTO arrange (employee_id, shift_id, begin_date, end_date) SELECT id, 1, '2026-01-01', '2026-12-31' FROM employee WHERE brch_id = 3");
            Assert.Equal(0, ProcData.ProcBrch(3, false, "", new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), out _, null, null, Mac));
            ProcData.Cancel_ProcBrch(Mac);
            // Once the run is cancelled, its progress is gone at once.
            Assert.Null(ProcData.GetProgressMessage(Mac, null));
            WaitForRun();
            Assert.True(int.Parse(Query("SELECT COUNT(*) FROM shift_result")[0]) < 500 * 365);
        }

        [Fact]
        public void RunDoesNotStartOnADatabaseThatCannotBeOpenedOrIsLocked()
        {
            string missing = dbFile + ".missing";
            DaoManager.ConnectionString = "Data Source=" + missing;
            Assert.Equal(-1, ProcData.ProcBrch(1, false, "", new DateTime(2026, 11, 30), new DateTime(2026, 12, 6), out _, null, null, Mac));
            Assert.False(File.Exists(missing));

            // another calculation holds the lock: it keeps it, and nothing is calculated
            DaoManager.ConnectionString = "Data Source=" + dbFile;
            // A set lock_status stands for another calculation's lock.
            Query("UPDATE version SET lock_status = 1");
            Assert.Equal(-1, ProcData.ProcBrch(1, false, "", new DateTime(2026, 11, 30), new DateTime(2026, 12, 6), out _, null, null, Mac));
            Assert.Equal(new[] { "1|0" }, Query("SELECT lock_status, (SELECT COUNT(*) FROM shift_result) FROM version"));
        }

        [Fact]
        public void ResultsThatCannotBeStoredFailTheRunForTheCaller()
        {
            // Every insert into shift_result aborts. The run still starts and returns 0, and the
            // failure reaches the caller only as progress[3].
            Query("CREATE TRIGGER full BEFORE INSERT ON shift_result BEGIN SELECT RAISE(ABORT, 'disk full'); END");
            string message = null;
            Assert.Equal(0, ProcData.ProcBrch(1, false, "", new DateTime(2026, 11, 30), new DateTime(2026, 12, 6),
                out _, null, progress => message = (string)progress[3], Mac));
            WaitForRun();
            Assert.NotNull(message);
        }

        /// <summary>until the progress is gone and the run's clean-up has set the lock flag back</summary>
        private void WaitForRun()
        {
            // The wait gives up after about 3000 × 20 ms = 60 seconds.
            for (int i = 0; ProcData.GetProgressMessage(Mac, null) != null || Query("SELECT lock_status FROM version")[0] != "0"; i++)
            {
                Assert.True(i < 3000, "the run did not end");
                Thread.Sleep(20);
            }
            // the clean-up goes on a moment after the flag
            Thread.Sleep(200);
        }

        /// <summary>runs the SQL on the test's database; the rows, their columns joined by |</summary>
        private List<string> Query(string sql)
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + dbFile))
            {
                connection.Open();
                using (SqliteDataReader reader = new SqliteCommand(sql, connection).ExecuteReader())
                {
                    List<string> rows = new List<string>();
                    while (reader.Read())
                    {
                        // Convert.ToString turns a NULL column into an empty string.
                        rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i)))));
                    }
                    return rows;
                }
            }
        }
    }
}
