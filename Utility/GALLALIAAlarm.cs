/*
 * Defines an alarm record exchanged through data-contract serialization, with each field bound to
 * the key named in its DataMember attribute. The raw action string and the raw trigger string are
 * exposed through typed properties that convert in both directions. sTrigger is built from
 * nBeforeMinute, so whatever is stored in trigger reaches the upload string as whole minutes.
 */
using System;
using System.Runtime.Serialization;

namespace Utility
{
    [DataContract]
    public class GALLALIAAlarm
    {
        [DataMember(Name = "action")]
        public string sAction; // EMAIL, DISPLAY
        [DataMember(Name = "attendee")]
        public string sAttendee;
        [DataMember(Name = "bgntime")]
        public int nBeginTime;
        [DataMember(Name = "description")]
        public string sDescription;
        [DataMember(Name = "duration")]
        public int nDuration;
        [DataMember(Name = "endtime")]
        public int nEndTime;
        [DataMember(Name = "event_id")]
        public int nEventID;
        [DataMember(Name = "id")]
        public int nID;
        [DataMember(Name = "info")]
        public int nInfo;
        [DataMember(Name = "repeat")]
        public int nRepeat; // repeat times
        [DataMember(Name = "summary")]
        public string sSummary;
        [DataMember(Name = "trigger")]
        private string trigger; // offset in seconds, e.g. -600
        
        public AlarmAction nAction
        {
            get 
            {
                // A null or unknown sAction gives ERROR.
                switch (sAction)
                {
                    case "EMAIL":
                        return AlarmAction.EMAIL;
                    case "DISPLAY":
                        return AlarmAction.DISPLAY;
                    default:
                        return AlarmAction.ERROR;
                }                
            }
            set
            {
                switch (value)
                {
                    case AlarmAction.DISPLAY:
                        sAction = "DISPLAY";
                        break;
                    case AlarmAction.EMAIL:
                        sAction = "EMAIL";
                        break;
                    // ERROR, or any other value, stores an empty string. appendStrString then
                    // leaves the action out of the upload.
                    default:
                        sAction = "";
                        break;
                }
            }
        }

        public int nBeforeMinute // trigger time to event
        {
            // "-600" gives -600 * -1 / 60 = 10. Integer division truncates, so "-630" also gives
            // 10. Text that is not a number throws FormatException.
            get { return Convert.ToInt32(trigger) * -1 / 60; }
            // 10 minutes is stored as "-600"; -5 (after the event) is stored as "300".
            set { trigger = (value * 60 * -1).ToString(); }
        }

        public string sTrigger
        {
            get 
            {
                // 10 gives "-PT600S", -5 gives "PT300S" and 0 gives "PT0S". Seconds that are not a
                // whole minute are lost, because the value is rebuilt from nBeforeMinute.
                return string.Format("{0}PT{1}S",
                      nBeforeMinute > 0 ? "-" : "",
                      Math.Abs(nBeforeMinute) * 60);
            }
        }
    }
}
