using System;
using System.Linq;
using System.Text;

namespace Utility {
    public class GALLALIACalendarUploadObject :GALLALIAUploadObject {
        //id: calendar ID, integer 可選(更新時)
        public int id;
        //display_name: calendar Name, string 選填
        public string display_name;
        //feeds: feeds, string 選填
        public string feeds ;
        //access_name: Access name, string 選填
        public string access_name;
        //publisher: pbulisher, string 可選(create shared calendary)
        public string publisher;
        //metadata: metadata, integer 選填
        public int metadata = -1;
        //timezone: timezone, string 選填
        public string timezone = "";
        //color: color, color 選填
        public int color = -1;
        //perm: perm, integer 選填
        public int perm = -1;
        //mod_time: mod_time, integer 選填
        public int mod_time = -1;
        //ical_privacy: ical_privacy, integer 選填
        public int ical_privacy = -1;
        //type: type, integer 選填
        public int type = -1;
        //url: url, string 選填
        public string url = "";
        //calendar_id: calendar ID, integer 可選（更新時，create shared calendar)
        public int calendar_id = -1;

        /// <summary>
        /// Copies every field except timezone and url, which keep their "" defaults. Only shared
        /// calendars set publisher and calendar_id.
        /// </summary>
        public GALLALIACalendarUploadObject(GALLALIACalendar calendar) {
            id = Convert.ToInt32(calendar.sID);
            display_name = calendar.sDisplayName;
            feeds = calendar.sFeeds;
            access_name = calendar.sName;
            metadata = calendar.nMetadata;
            color = calendar.nColor;
            perm = calendar.nPerm;
            mod_time = calendar.nModifyTime;
            ical_privacy = calendar.nIcalPrivacy;
            type = calendar.nType;
            //由sharedçalendar得來
            if (calendar.Type == GALLALIACalendarType.SHARED) {
                // For any other type, publisher stays null and calendar_id stays -1, so
                // getParamString leaves both out.
                publisher = calendar.sOwner;
                calendar_id = Convert.ToInt32(calendar.sCalendarID);
            }
        }

        public override string getParamString() {
            // Returns null, not an empty string, if a required field is unset. -1 means unset for
            // the integer fields. color is not checked, so -1 can be sent. id is always appended,
            // even when it is 0.
            StringBuilder sb = new StringBuilder();
            //必填項目
            if (display_name == null) return null;
            if (feeds == null) return null;
            if (access_name == null) return null;
            if (metadata == -1) return null;
            if (perm == -1) return null;
            if (mod_time == -1) return null;
            if (ical_privacy == -1) return null;
            if (type == -1) return null;
            sb.Append(appendIntString("id", id, true));
            sb.Append(appendStrString("display_name", display_name,true));
            sb.Append(appendStrString("feeds", feeds,true));
            sb.Append(appendStrString("access_name", access_name,true));
            sb.Append(appendStrString("timezone", timezone,true));
            sb.Append(appendStrString("url", url, true));
            sb.Append(appendIntString("metadata", metadata,true));
            sb.Append(appendIntString("color", color,true));
            sb.Append(appendIntString("perm", perm,true));
            sb.Append(appendIntString("mod_time", mod_time,true));
            sb.Append(appendIntString("ical_privacy", ical_privacy,true));
            sb.Append(appendIntString("type", type,true));
            // Both values are needed. A shared calendar with a null owner sends neither key.
            if (calendar_id != -1 && publisher != null) {
                sb.Append(appendStrString("publisher", publisher, true));
                sb.Append(appendIntString("calendar_id", calendar_id,true));
            }
            return sb.ToString();
        }
 }
}
