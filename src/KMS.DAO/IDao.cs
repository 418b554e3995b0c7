/*
 * Declares the DAO contracts the calculation uses. Data comes back through out parameters, and
 * most int returns mean 0 for success and -1 for failure. Get_LockStatus instead returns the
 * stored lock value itself, and Update_LockStatus writes one.
 */
using System;
using System.Collections.Generic;
using Brilator.KMS.Domain;
using Brilator.KMS.Types.Arrange;
using Brilator.KMS.Types.Rules;

namespace Brilator.KMS.DAO
{
    /// <summary>考勤计算所需的数据</summary>
    public interface ICalculatedDao
    {
        int Cal_GetCalculateNeedInfo(long brchID, string employeeIDorName, DateTime beginDate, DateTime endDate,
            out CalculateNeedInfo info, int? onlineAdminID);
    }

    /// <summary>考勤结果</summary>
    public interface IAttDao
    {
        int Att_UpdateShiftResult(List<ShiftResult> results);
    }

    public interface IRuleDao
    {
        int AttRule_GetByID(long id, out AttRuleInfo ruleInfo);
    }

    /// <summary>计算锁：计算进行中为 1</summary>
    public interface IversionDao
    {
        int Get_LockStatus();
        int Update_LockStatus(int status);
    }

    public interface IRcdDao
    {
    }

    public interface IEmployeeDao
    {
    }
}
