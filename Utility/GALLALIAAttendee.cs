/*
 * Defines an attendee record of an event, bound to the keys in its DataMember names. When
 * uploaded, a role of 1 becomes REQ-PARTICIPANT and any other value becomes OPT-PARTICIPANT.
 */
using System.Runtime.Serialization;

namespace Utility
{
    [DataContract]
    public class GALLALIAAttendee
    {
        [DataMember(Name = "attendee")]
        public string sAttendee { get; set; }
        [DataMember(Name = "attendee_cn")]
        public string sAttendee_cn { get; set; }
        [DataMember(Name = "attendee_reply_status")]
        public int nAttendee_reply_status { get; set; }
        [DataMember(Name = "attendee_role")]
        public int nAttendee_role { get; set; }
        [DataMember(Name = "attendee_type")]
        public int nAttendee_type { get; set; }
        [DataMember(Name = "event_id")]
        public int nEventID { get; set; }
        [DataMember(Name = "id")]
        public int nID { get; set; }
    }

}
