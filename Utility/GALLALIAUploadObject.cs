/*
 * Base for objects sent as URL-encoded query strings. A subclass overrides getParamString and
 * joins fragments from the protected helpers. Each fragment begins with "&" unless addAnd is
 * false.
 */
using System;
using System.Linq;
using System.Text;

namespace Utility
{
    public class GALLALIAUploadObject
    {
        public virtual string getParamString()
        {
            return "";
        }

        protected string appendStrString(string property_name, string content, bool addAnd = true)
        {
            // Blank content returns null. StringBuilder.Append(null) adds nothing, so the key is
            // left out entirely.
            if (string.IsNullOrWhiteSpace(content)) return null;
           return String.Format("{0}{1}={2}",
               addAnd ? "&" : "",
               property_name,
               Uri.EscapeDataString(content));
        }

        protected string appendBoolString(string property_name, bool content, bool addAnd = true)
        {
            // Produces "&flag=true" or "&flag=false".
            return String.Format("{0}{1}={2}",
                addAnd ? "&" : "",
                property_name,
                content ? "true" : "false");
        }

        protected string appendIntString(string property_name, int content, bool addAnd = true)
        {
            return String.Format("{0}{1}={2}",
                addAnd ? "&" : "",
                property_name,
                content);
        }

        /// <summary>
        /// An alarm 10 minutes before, with action EMAIL and n 2, gives
        /// "&amp;alarm_trigger2=-PT600S&amp;alarm_action2=EMAIL&amp;alarm_repeat2=0&amp;alarm_duration2=%2BPT0S".
        /// EscapeDataString turns "+" into %2B. The duration is always the fixed "+PT0S".
        /// </summary>
        protected string appendAlarmString(GALLALIAAlarm alarm, int n = 1 /* num of alarm */)
        {
            if (alarm == null) return null;
            StringBuilder param = new StringBuilder();
            param.Append(appendStrString("alarm_trigger" + n.ToString(), alarm.sTrigger, true));
            param.Append(appendStrString("alarm_action" + n.ToString(), alarm.sAction));
            param.Append(appendIntString("alarm_repeat" + n.ToString(), alarm.nRepeat));
            param.Append(appendStrString("alarm_duration" + n.ToString(), "+PT0S"));

            return param.ToString();
        }

        protected string appendAttendeeString(GALLALIAAttendee attendee, int n = 1 /* num of attendee */)
        {
            if (attendee == null) return null;
            StringBuilder param = new StringBuilder();
            // A role of 1 maps to REQ-PARTICIPANT; every other value maps to OPT-PARTICIPANT. A
            // blank name or address is left out.
            param.Append(appendStrString("attendee_role" + n.ToString(), attendee.nAttendee_role == 1 ? "REQ-PARTICIPANT" : "OPT-PARTICIPANT"));
            param.Append(appendStrString("attendee_cn" + n.ToString(), attendee.sAttendee_cn));
            param.Append(appendStrString("attendee" + n.ToString(), attendee.sAttendee));

            return param.ToString();
        }
    }
}
