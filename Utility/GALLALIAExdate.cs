/*
 * Data contract for a recurring event's exception date, with a lazily parsed nExdate. The server
 * sends the date as text in sExdate, which may be either a number of seconds or a date string.
 * Exdates is a separate contract that pairs an event ID with a plain list of integer dates.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Utility
{
    /// <summary>
    /// 除外日
    /// </summary>
    [DataContract]
    public class GALLALIAExdate
    {
        /// <summary>
        /// Cache for nExdate; 0 or below means it has not yet been worked out from sExdate.
        /// </summary>
        private int exdate;
        /// <summary>
        /// 除外日ID
        /// </summary>
        [DataMemberAttribute(Name = "id")]
        public int nID { get; set; }
        /// <summary>
        /// 事件ID
        /// </summary>
        [DataMemberAttribute(Name = "event_id")]
        public int nEventID { get; set; }
        /// <summary>
        /// 除外日
        /// </summary>
        [DataMemberAttribute(Name = "exdate")]
        private string sExdate { get; set; }
        /// <summary>
        /// 繰り返し情報
        /// </summary>
        [DataMemberAttribute(Name = "info")]
        public int nInfo { get; set; }
        /// <summary>
        /// The first read tries sExdate as an integer, and if that fails, parses it as a date and
        /// converts it to a timestamp. A null sExdate converts to 0, so it is parsed again on every
        /// read. The setter overrides any parsed value.
        /// </summary>
        public int nExdate { 
            get {
                if (exdate <= 0) {
                    try {
                        exdate = Convert.ToInt32(sExdate);
                    } catch {
                        exdate = Util.datetime2Timestamp(DateTime.Parse(sExdate));
                    }
                }
                return exdate;
            } 
            set {
                exdate = value;
            }
        }
    }

    [DataContract]
    public class Exdates
    {
        /// <summary>
        /// 日程ID
        /// </summary>
        [DataMemberAttribute]
        public int nID { get; set; }
        /// <summary>
        /// 除外日
        /// </summary>
        [DataMemberAttribute]
        public List<int> ExList { get; set; }
    }
}
