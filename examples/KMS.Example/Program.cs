// Runs a branch's attendance calculation as the KMS server does, and prints its progress:
//   dotnet run --project examples/KMS.Example -- <database file> <branch id> <first day> <last day> [employee code or name]
using System;
using System.Collections.Generic;
using System.Threading;
using Brilator.KMS.Business.ProcData;
using Brilator.KMS.DAO;
using Brilator.KMS.Types.Arrange;

if (args.Length < 4)
{
    Console.Error.WriteLine("usage: KMS.Example <database file> <branch id> <first day> <last day> [employee code or name]");
    return 2;
}
// Key of this run's progress entry; the machine name and process id keep it apart from other
// callers that share the process-wide progress table.
string macString = "KMS.Example " + Environment.MachineName + " " + Environment.ProcessId;
DaoManager.ConnectionString = "Data Source=" + args[0];
Console.CancelKeyPress += (sender, e) =>
{
    // Keep the process alive. Cancel_ProcBrch blocks until the worker has dropped its progress
    // entry, and the lock flag still has to be reset afterwards.
    e.Cancel = true;
    ProcData.Cancel_ProcBrch(macString);
};
// the calculation calls back only when it fails
string failure = null;
if (ProcData.ProcBrch(long.Parse(args[1]), false, args.Length > 4 ? args[4] : "", DateTime.Parse(args[2]), DateTime.Parse(args[3]),
    out Dictionary<long, List<RcdRet>> dicEmployeeRcdList, null, progress => failure = (string)progress[3], macString) == -1)
{
    Console.Error.WriteLine("the calculation did not start: " + args[0] + " is not a KMS database that can be opened, or its lock flag says a calculation is running");
    return 1;
}
string shown = null;
object[] progress;
// The worker removes the entry when it ends or is cancelled, so null ends the loop. The array is
// shared with the worker and read while the worker writes it.
while ((progress = ProcData.GetProgressMessage(macString, null)) != null)
{
    if (progress[2] != null && !progress[2].Equals(shown))
    {
        shown = progress[2].ToString();
        Console.WriteLine(shown);
    }
    Thread.Sleep(1);
}
// the run's clean-up goes on after its progress is gone: wait until it has set the lock flag back
DaoManager.daoDriver.GetVersionDao(out IversionDao versionDao, DaoManager.GetExecuteSql());
while (versionDao.Get_LockStatus() != 0)
{
    Thread.Sleep(20);
}
if (failure != null)
{
    Console.Error.WriteLine("the calculation failed: " + failure);
    return 1;
}
// ProcBrch fills this before it returns; the lists are the record lists the calculation read.
foreach (KeyValuePair<long, List<RcdRet>> employee in dicEmployeeRcdList)
{
    Console.WriteLine("employee {0}: {1} card records", employee.Key, employee.Value.Count);
}
return 0;
