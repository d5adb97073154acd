/*
 * Declares integer code sets for the Utility namespace: alarm actions, several result and error
 * code families, recurrence kinds and sync modes.
 */
namespace Utility
{
    public enum AlarmAction : int
    {
        EMAIL = 0,
        DISPLAY = 1,
        ERROR = 2
    }

    public enum GALLALIAErrorNum
    {
        SUCCESS = 0,
        ERR_NEED_AUTH = -1,
        ERR_LINK = -2,
        ERR_FORMAT = -3,
        ERR_PAIR = -4,
        ERR_RESPONSE = -5
    }

    public enum GALLALIAResultNo: int
    {
        SUCCESS = 0,
        /// <summary>
        /// Codes start at -100, so they never overlap the 0 to -5 values of GALLALIAErrorNum or
        /// ErrorNum.
        /// </summary>
        ERR_SESSION = -100,
        ERR_REQUEST_DATA = -101,
        ERR_DATA = -102,
        ERR_IMPORT = -103,
        ERR_PERM = -104,
        ERR_METHOD = -105,
        ERR_URI = -106,
        ERR_IO = -107
    }

    public enum RoutineType
    {
        DAILY = 0,
        WEEKLY = 1,
        MONTHLY = 2,
        YEARLY = 3,
        UNKNOWN = 4
    }

    /// <summary>
    /// Unlike the other error sets, failures here are positive, counting up from 1 to 10, with 0
    /// for success.
    /// </summary>
    public enum RDOUtilError
    {
        SUCCESS = 0,
        ERR_NEED_PROFILE = 1,
        ERR_INVALID_PROFILE = 2,
        ERR_ENTRYID = 3,
        ERR_COLLISION_CALENDAR = 4,
        ERR_RDO_ERROR = 5,
        ERR_INVALID_ID = 6,
        ERR_INVALID_PARENT_CALENDAR = 7,
        ERR_MISSING_CALENDAR = 8,
        ERR_MISSING_ITEM = 9,
        ERR_PARAM = 10
    }

    public enum GALLALIASyncMode : int
    {
        MainGALLALIA = 0,
        MainOutlook = 1,
        ShowConflict = 2
    }
}
