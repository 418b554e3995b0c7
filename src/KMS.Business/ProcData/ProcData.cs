/*
 * Works out attendance results for the employees of a branch on a background thread. ProcBrch gets
 * the DAOs, stops if the version lock is already set, loads each employee's calculation data and
 * starts a BackgroundWorker. The worker sets the lock and hands each employee's shifts to a
 * processor chosen by shift type. Results go into a shared static list that is written to the
 * database in batches, and progress is published under the caller's macString key. The completion
 * handler reports errors, clears the lock and drops the connection and DAOs. All state is static,
 * so every call shares it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Brilator.KMS.Remoting.Remoting;
using Brilator.KMS.DAO;
using Brilator.KMS.Types;
using Brilator.KMS.Domain;
using Brilator.KMS.Types.Rules;
using Brilator.KMS.Remoting;
using System.Threading;
using System.ComponentModel;
using Brilator.KMS.DAO.DBAccess;
using Brilator.KMS.Types.Arrange;

namespace Brilator.KMS.Business.ProcData
{
    /// <summary>
    /// 考勤计算类
    /// </summary>
    public class ProcData
    {
        /// <summary>
        /// Once the pending results list grows past this count, it is written out during the run
        /// instead of waiting for the end.
        /// </summary>
        private const int MAX_CALCULATE_NUMBER = 2000;
        static IExecuteSql iExecuteSql = null;
        /// <summary>
        /// 刷卡数据访问类
        /// </summary>
        static ICalculatedDao _calDao;
        /// <summary>
        /// Natt数据访问类
        /// </summary>
        static IAttDao _attDao;
        static IRcdDao _rcdDao;
        static IRuleDao _ruleDao;
        static IEmployeeDao _employeeDao;
        static IversionDao _versionDao = null;
        public static AttRuleInfo ruleInfo;
        private static CalculateNeedInfo caculateNeedInfo;
        /// <summary>
        /// Read by the worker before each employee; Cancel_ProcBrch sets it and clears it again
        /// after the progress entry is gone.
        /// </summary>
        private static bool m_Cancel;
        /// <summary>
        /// 调用方的进度回调：计算失败时收到 { 人数, null, null, 错误信息 }
        /// </summary>
        private static OperationProgress2Message m_FuncProgress;
        #region "计算考勤"

        /// <summary>
        /// 按员工计算考勤
        /// </summary>
        /// <param name="attInfo"></param>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        static int ProcEmployee(AttendInfo attInfo, DateTime beginDate, DateTime endDate)
        {
            int iRet = -1;
            // i is passed by ref to Proc, so a processor can move the index forward and handle
            // several shift entries in one pass.
            for (int i = 0; i < attInfo.ListShift.Count; i++)
            {
                ProcBase iProc = null;
                switch (attInfo.ListShift[i].Shift.ShiftType)
                {
                    //holiday
                    case SHIFT_TYPE.NOSHIFT:
                        iProc = new ProcMultiNormal();
                        break;
                    //正常班
                    case SHIFT_TYPE.NORMAL:
                        iProc = new ProcNormal();
                        break;
                    //自由班
                    case SHIFT_TYPE.ONLY_SIGN:
                        iProc = new ProcSignin();
                        break;
                    //累计班
                    case SHIFT_TYPE.SUM:
                        iProc = new ProcSum();
                        break;
                    // Shift types with no matching case get no processor and add no result.
                    default:
                        break;
                }
                if (iProc != null)
                {
                    iProc.BeginDate = beginDate;
                    iProc.EndDate = endDate;
                    iProc.Proc(attInfo, ref i, results);
                }
            }
            // Every path reaches this line, so the method returns 0 whenever it returns.
            iRet = 0;
            return iRet;
        }
        /// <summary>
        /// Shared by ProcEmployee, the worker and Save2DB, and replaced with an empty list at the
        /// start of each ProcBrch.
        /// </summary>
        static List<ShiftResult> results = new List<ShiftResult>();
        /// <summary>
        /// Maps a caller's macString to { total employees, employees done (1-based),
        /// code/name/count text, empty string }.
        /// </summary>
        static ConcurrentDictionary<string, object[]> progressDic = new ConcurrentDictionary<string, object[]>();
        /// <summary>
        /// 按部门ID计算考勤
        /// </summary>
        /// <param name="brchID"></param>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public static int ProcBrch(long brchID, bool withSubBrch, string employeeIDorName, DateTime beginDate, DateTime endDate,
            out Dictionary<long, List<RcdRet>> dicEmployeeRcdList, int? onlineAdminID, OperationProgress2Message funcProgress, string macString)
        {
            int iRet = -1;
            dicEmployeeRcdList = new Dictionary<long, List<RcdRet>>();
            // Moves the end to the last second of its day, so midnight on a day becomes 23:59:59
            // of that same day.
            endDate = endDate.AddDays(1).AddSeconds(-1);
            if (GetDao() == -1)
                return iRet;
            // The worker sets the lock to 1 and the completion handler resets it to 0, so a
            // nonzero value makes this call return -1 without starting.
            if (_versionDao.Get_LockStatus() != 0)
                return iRet;
            results = new List<ShiftResult>();
            m_FuncProgress = funcProgress;
            // If an entry for this macString is already present, TryAdd keeps it and reuses it.
            progressDic.TryAdd(macString, new object[4]);
            caculateNeedInfo = null;
            _calDao.Cal_GetCalculateNeedInfo(brchID, employeeIDorName, beginDate, endDate, out caculateNeedInfo, onlineAdminID);
            for (int i = 0; i < caculateNeedInfo.CalculateInfo.Count; i++)
            {
                AttendInfo attInfo = caculateNeedInfo.CalculateInfo[i];
                // Only the first record list for each employee ID is kept.
                if (!dicEmployeeRcdList.ContainsKey(attInfo.EmployeeID))
                {
                    dicEmployeeRcdList.Add(attInfo.EmployeeID, attInfo.ListRcd);
                }
            }
            // RunWorkerAsync returns at once, so ProcBrch returns 0 while the work goes on, and
            // the record map is filled in before that.
            using (BackgroundWorker iBW = new BackgroundWorker())
            {
                iBW.DoWork += bw_ProcBrch;
                iBW.RunWorkerCompleted += bw_ProcBrch_Completed;
                List<object> args = new List<object>();
                args.Add(beginDate);
                args.Add(endDate);
                args.Add(macString);
                args.Add(dicEmployeeRcdList);
                iBW.RunWorkerAsync(args);
            }
            iRet = 0;
            return iRet;
        }
        private static void bw_ProcBrch(object sender, DoWorkEventArgs e)
        {
            _versionDao.Update_LockStatus(1);
            List<object> args = (List<object>)e.Argument;
            DateTime beginDate = (DateTime)args[0];
            DateTime endDate = (DateTime)args[1];
            string macString = args[2].ToString();
            // Set first so the completion handler can find this caller's progress entry.
            e.Result = macString;
            for (int i = 0; i < caculateNeedInfo.CalculateInfo.Count; i++)
            {
                // On cancel, results collected since the last save are not written, and clearing
                // progressDic ends the wait in Cancel_ProcBrch.
                if (m_Cancel)
                {
                    e.Cancel = true;
                    progressDic.Clear();
                    return;
                }
                ProcData.ProcEmployee(caculateNeedInfo.CalculateInfo[i], beginDate, endDate);
                // The check runs after each whole employee, so a batch can go past 2000 by one
                // employee's results, for example 1990 + 15 = 2005.
                if (results.Count > MAX_CALCULATE_NUMBER)
                {
                    ProcData.Save2DB();
                }
                progressDic[macString][0] = caculateNeedInfo.CalculateInfo.Count;
                progressDic[macString][1] = (i + 1);
                progressDic[macString][2] = string.Format("{0}   {1}", caculateNeedInfo.CalculateInfo[i].EmployeeCode + "   " + caculateNeedInfo.CalculateInfo[i].EmployeeName, (i + 1) + "/" + caculateNeedInfo.CalculateInfo.Count);
                progressDic[macString][3] = "";
            }
            // Writes the last partial batch.
            if (results.Count > 0)
            {
                ProcData.Save2DB();
            }
            progressDic.Clear();
        }
        private static void bw_ProcBrch_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            m_Cancel = false;
            string macString = "";
            try
            {
                // An exception in the worker, including the one from Save2DB, arrives here as
                // e.Error and is passed to the caller's callback.
                if (e.Error != null && m_FuncProgress != null)
                {
                    m_FuncProgress(new object[] { caculateNeedInfo.CalculateInfo.Count, null, null, e.Error.Message });
                }
                try
                {
                    // Reading Result after a cancel or an error throws, and the empty catch takes
                    // that exception.
                    macString = e.Result.ToString();
                    progressDic.TryRemove(macString, out _);
                }
                catch
                {
                }
            }
            finally
            {
                // Runs even if the callback throws. It clears the lock and nulls the DAOs, so the
                // next ProcBrch must run GetDao again.
                _versionDao.Update_LockStatus(0);
                progressDic.Clear();
                caculateNeedInfo.CalculateInfo.Clear();
                DaoManager.Release_DbConnection(iExecuteSql);
                caculateNeedInfo = null;
                _calDao = null;
                _attDao = null;
                _rcdDao = null;
                _ruleDao = null;
                _employeeDao = null;
                _versionDao = null;
                GC.Collect();
            }
        }
        public static object[] GetProgressMessage(string macString, Remote_Operator remote_Operator)
        {
            object[] progress;
            // Returns null when no entry exists, which is before registration, after the run ends,
            // or after a cancel.
            if (progressDic.TryGetValue(macString, out progress))
            {
                return progress;
            }
            return null;
        }
        public static void Cancel_ProcBrch(string macString)
        {
            m_Cancel = true;
            // Blocks the caller and checks every 20 ms until the worker has removed the progress
            // entry.
            while (m_Cancel)
            {
                if (GetProgressMessage(macString, null) == null)
                {
                    m_Cancel = false;
                }
                Thread.Sleep(20);
            }
        }
        static int Save2DB()
        {
            // Throws so the background run stops; the list is cleared only after a successful
            // write.
            if (_attDao.Att_UpdateShiftResult(results) == -1)
                throw new InvalidOperationException("the results could not be stored");
            results.Clear();
            return 0;
        }
        #endregion
        /// <summary>
        /// 获取所有与Natt操作有关的DAO
        /// </summary>
        /// <returns></returns>
        static int GetDao()
        {
            int iRet = -1;
            // All six DAOs share this one connection object, and the completion handler releases
            // it.
            iExecuteSql = DaoManager.GetExecuteSql();
            // The first DAO that cannot be created makes GetDao return -1, and the DAOs after it
            // are not set.
            if (DaoManager.daoDriver.GetAttDao(out _attDao, iExecuteSql) != 0)
                return iRet;
            if (DaoManager.daoDriver.GetCalculatedDao(out _calDao, iExecuteSql) != 0)
                return iRet;
            if (DaoManager.daoDriver.GetRcdDao(out _rcdDao, iExecuteSql) != 0)
                return iRet;
            if (DaoManager.daoDriver.GetEmployeeDao(out _employeeDao, iExecuteSql) != 0)
                return iRet;
            if (DaoManager.daoDriver.GetVersionDao(out _versionDao, iExecuteSql) != 0)
                return iRet;
            if (DaoManager.daoDriver.GetRuleDao(out _ruleDao, iExecuteSql) != 0)
                return -1;
            // Loads the rule stored under CURRENT_VALUE into the public static ruleInfo.
            _ruleDao.AttRule_GetByID(AttRuleInfo.CURRENT_VALUE, out ruleInfo);
            iRet = 0;
            return iRet;
        }
    }
    /// <summary>
    /// 刷卡记录与班次的对应关系
    /// </summary>
    public enum FINDINGCARDTYPE
    {
        /// <summary>
        /// With implicit numbering, NORMAL is 0 and ABNORMAL is 1.
        /// </summary>
        NOTFOUND = -1,
        NORMAL,
        ABNORMAL,
    }
}
