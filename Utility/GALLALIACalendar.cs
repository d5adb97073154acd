/*
 * Defines a calendar record deserialized from data-contract keys. It adds a calendar type and a
 * permission view that are not serialized. The constructor builds a bare calendar from an
 * ID-and-type pair and fills sFeeds from the type. getCalendarTypeFromFeed converts a feed string
 * back into a type. getNameInOutlook builds a display name from localized application resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Utility
{
    [DataContract]
    public class GALLALIACalendar
    {
        [DataMember(Name = "access_name")]
        public string sName{get;set;}
        [DataMember(Name = "color")]
        public int nColor { get; set; }
        [DataMember(Name = "display_name")]
        public string sDisplayName { get; set; }
        [DataMember(Name = "feeds")]
        public string sFeeds { get; set; }
        [DataMember(Name = "ical privacy")]
        public int nIcalPrivacy { get; set; }
        [DataMember(Name = "id")]
        public string sID { get; set; }
        [DataMember(Name = "metadata")]
        public int nMetadata { get; set; }
        [DataMember(Name = "mod_time")]
        public int nModifyTime { get; set; }
        [DataMember(Name = "perm")]
        public int nPerm { get; set; }
        [DataMember(Name = "timezone")]
        public string sTimeZone { get; set; }
        [DataMember(Name = "type")]
        public int nType { get; set; }
        [DataMember(Name = "url")]
        public string sURL { get; set; }
        [DataMember(Name = "calendar_id")]
        public string sCalendarID { get; set; }
        [DataMember(Name = "publisher")]
        public string sOwner { get; set; }

        /// <summary>
        /// Not a DataMember, so it is not filled by deserialization. It is set by the tuple
        /// constructor or assigned by callers.
        /// </summary>
        public GALLALIACalendarType Type {get;set;}
        /// <summary>
        /// A plain cast, so any nPerm integer becomes an enum value, whether or not that value is a
        /// named member.
        /// </summary>
        public GALLALIACalendarRight Right { get { return (GALLALIACalendarRight)nPerm; } }

        public GALLALIACalendar(Tuple<string, GALLALIACalendarType> tuple) 
        {
            sID = tuple.Item1;
            Type = tuple.Item2;
            sFeeds = FormatConvert.convertGALLALIACalendarTypeToString(tuple.Item2);
        }

        /// <summary>
        /// Type-to-feed table, searched by value in getCalendarTypeFromFeed.
        /// </summary>
        private static Dictionary<GALLALIACalendarType, string> _typeString = new Dictionary<GALLALIACalendarType, string>
        {
            {GALLALIACalendarType.PERSONAL, "default"},
            {GALLALIACalendarType.SHARED, "subscribed"},
            {GALLALIACalendarType.PUBLIC, "public"}
        };

        public static GALLALIACalendarType getCalendarTypeFromFeed(string feed)
        {
            try
            {
                // First throws when no entry matches, and that exception becomes ERROR. A null or
                // unknown feed therefore gives ERROR.
                return _typeString.First(x => x.Value == feed).Key;
            }
            catch
            {
                return GALLALIACalendarType.ERROR;
            }
        }

        /// <summary>
        /// With sDisplayName "Team", Type SHARED and nDup 2, the result is "Team - " + the
        /// sharedCalendar resource + "(2)". Any other type returns null. A missing resource appends
        /// nothing.
        /// </summary>
        public string getNameInOutlook(int nDup = 0)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(sDisplayName);
            sb.Append(" - ");
            switch (Type)
            {
                case GALLALIACalendarType.PERSONAL:
                    sb.Append(System.Windows.Application.Current.TryFindResource("personalCalendar") as string);
                    break;
                case GALLALIACalendarType.SHARED:
                    sb.Append(System.Windows.Application.Current.TryFindResource("sharedCalendar") as string);
                    break;
                case GALLALIACalendarType.PUBLIC:
                    sb.Append(System.Windows.Application.Current.TryFindResource("publicCalendar") as string);
                    break;
                default:
                    return null;
            }
            if (nDup != 0)
            {
                sb.Append("(" + nDup.ToString() + ")");
            }
            return sb.ToString();
        }
    }
}
