/*
 * Declares result codes, log verbosity levels and calendar access rights.
 */
using System.Xml.Serialization;
using Redemption;
using System.Runtime.Serialization.Json;

namespace Utility
{
    public enum ErrorNum : int
    {
        SUCCESS = 0,
        ERR_FILE = -1,
        ERR_FORMAT = -2,
        ERR_LIST = -3,
        ERR_PARAM = -4,
        ERR_EXCEPTION = -5
    };

    public enum LogLevel
    {
        NONE = 0,
        ERROR = 1,
        WARNING = 2,
        INFO = 3,
        DEBUG = 4
    }

    public enum GALLALIACalendarRight
    {
        READ = 1,
        /// <summary>
        /// Rights are cumulative bits: WRITE_SELF is 3 and WRITE is 7, so each higher right
        /// includes every lower one.
        /// </summary>
        WRITE_SELF = GALLALIACalendarRight.READ | 2,
        WRITE = WRITE_SELF | 4
    }
}
