/*
 * SHIFT_TYPE and PERIOD_UNIT are cast from stored ints, with values following declaration order
 * from 0 (NOSHIFT is 0 and SUM is 3), so reordering members changes how stored rows are read.
 */
namespace Brilator.KMS.Types
{
    /// <summary>班次类型</summary>
    public enum SHIFT_TYPE
    {
        NOSHIFT,
        NORMAL,
        ONLY_SIGN,
        SUM,
    }

    /// <summary>班次的循环单位</summary>
    public enum PERIOD_UNIT
    {
        ByDay,
        ByWeek,
        ByMonth,
    }

    public enum ADJUSTSOURCE
    {
        WHOLEDAY,
    }

    /// <summary>加班类型</summary>
    public enum OVER_TYPE
    {
        Workday,
        Weekend,
        Festival,
    }

    public enum OVER_SETTYPE
    {
        OTHER,
    }

    /// <summary>加班的审核状态</summary>
    public enum OVERTIMESTATUS
    {
        Unchecked,
        CheckList,
    }
}
