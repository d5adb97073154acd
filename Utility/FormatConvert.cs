/*
 * Converts values between GALLALIA's formats and Redemption RDO's: weekday lists to bit masks and
 * back, calendar types to strings, and UTC offsets in seconds to zone names or RDO time-zone
 * indices. The offset conversions rely on a static table whose RDO indices are overwritten once by
 * initTimezoneInfoIdx, which matches each table offset against the RDO time zones. That method
 * runs lazily on first use of the Taipei or Tokyo index or of convertOffsetToGALLALIATimeZoneName.
 * It retries on later calls if the zone list could not be loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utility
{
    /// <summary>
    /// One table row holding a GALLALIA zone name, an RDO time-zone index and the zone's UTC offset
    /// in seconds.
    /// </summary>
    class GALLALIATimeZoneInfo
    {
        public string sGALLALIAName;
        /// <summary>
        /// This preset value is replaced by initTimezoneInfoIdx with the first RDO zone whose bias
        /// matches nOffset.
        /// </summary>
        public int nRDOIdx;
        public int nOffset;
        public GALLALIATimeZoneInfo(string name, int idx, int offset)
        {
            sGALLALIAName = name;
            nRDOIdx = idx;
            nOffset = offset;
        }
    }

    public class FormatConvert
    {
        /// <summary>
        /// Gives one bit per weekday with Sunday as the lowest bit, so SU=1, MO=2 and so on up to
        /// SA=64.
        /// </summary>
        private static Dictionary<string, int> DayMaskDic = new Dictionary<string,int>
        {
            { "MO",2},
            { "TU",4},
            { "WE",8},
            { "TH",16},
            { "FR",32},
            { "SA",64},
            { "SU",1}
        };

        /// <summary>
        /// Offsets are in seconds east of UTC, for example 19800 for +05:30. Each offset appears
        /// once, so a lookup by offset finds a single row.
        /// </summary>
        private static List<GALLALIATimeZoneInfo> timezone_info= new List<GALLALIATimeZoneInfo>
        {
            new GALLALIATimeZoneInfo("Pacific/Apia", 2, -39600),         //(GMT-11:00)Samoa
            new GALLALIATimeZoneInfo("America/Adak", 4, -36000),         //(GMT-10:00)Hawaii
            new GALLALIATimeZoneInfo("America/Anchorage", 5, -32400),    //(GMT-09:00)Alaska
            new GALLALIATimeZoneInfo("America/Los_Angeles", 7, -28800),  //(GMT-08:00)Pacific Time(US&Canada)
            new GALLALIATimeZoneInfo("America/Phoenix", 9, -25200),      //(GMT-07:00)Phoenix
            new GALLALIATimeZoneInfo("America/Chicago", 11, -21600),     //(GMT-06:00)Central Time(US & Canada)
            new GALLALIATimeZoneInfo("America/New_York", 15, -18000),    //(GMT-05:00)Eastern Time(US&Canada)
            new GALLALIATimeZoneInfo("America/Caracas", 18, -16200),     //(GMT-04:30)Caracas
            new GALLALIATimeZoneInfo("America/Santiago", 22, -14400),    //(GMT-04:00)Atlantic Time(Canada)
            new GALLALIATimeZoneInfo("America/St_Johns", 24, -12600),    //(GMT-03:30)Newfoundland
            new GALLALIATimeZoneInfo("America/Araguaina", 25, -10800),   //(GMT-03:00)Buenos Aires,Georgetown
            new GALLALIATimeZoneInfo("America/Noronha", 30, -7200),      //(GMT-02:00)Mid - Atlantic
            new GALLALIATimeZoneInfo("Atlantic/Azores", 33, -3600),      //(GMT-01:00)Azores
            new GALLALIATimeZoneInfo("Europe/London", 35, 0),        //(GMT)Western Europe Time,London,Lisbon,Casablanca
            new GALLALIATimeZoneInfo("Europe/Paris", 42, 3600),      //(GMT+01:00)Brussels,Copenhagen,Madrid,Paris
            new GALLALIATimeZoneInfo("Africa/Blantyre", 44, 7200),//(GMT+02:00)Kaliningrad,South Africa 
            new GALLALIATimeZoneInfo("Europe/Moscow", 53, 10800),    //(GMT+03:00)Baghdad,Kuwait,Moscow,Nairobi,Riyadh
            new GALLALIATimeZoneInfo("Asia/Tehran", 57, 12600),        //(GMT+03:30)Tehran
            new GALLALIATimeZoneInfo("Indian/Mahe", 62, 14400),      //(GMT+04:00)Abu Dhabi, Muscat,Baku,Russia Zone 2
            new GALLALIATimeZoneInfo("Asia/Kabul", 63, 16200),   //Afghanistan
            new GALLALIATimeZoneInfo("Asia/Aqtau", 66, 18000),   //Ekaterinburg
            new GALLALIATimeZoneInfo("Asia/Colombo", 68, 19800),     //Bombay,Calcutta,Madras,New Delhi
            new GALLALIATimeZoneInfo("Asia/Kathmandu", 69, 20700),       //Kathmandu
            new GALLALIATimeZoneInfo("Indian/Chagos", 70, 21600),    //Almaty,Dhaka,Colombo,Astana,Novosibirsk
            new GALLALIATimeZoneInfo("Indian/Cocos", 73, 23400),     //Rangoon
            new GALLALIATimeZoneInfo("Asia/Bangkok", 75, 25200),     //Bangkok,Hanoi,Jakarta,Krasnoyarsk
            new GALLALIATimeZoneInfo("Asia/Taipei", 78, 28800),  //Beijing,Hong Kong, Brisbane,Chongqing,Kuala Lumpur,Manila,Singapore,Taipei,Urumqi,Irkutsk,Ulaanbaatar
            new GALLALIATimeZoneInfo("Asia/Tokyo", 83, 32400),     //Tokyo
            new GALLALIATimeZoneInfo("Australia/Adelaide", 85, 34200),//Adelaide,Darwin
            new GALLALIATimeZoneInfo("Asia/Sakhalin", 87, 36000),    //Canberra,Guam,Melbourne,Sydney,Yakutsk,Vladivostok
            new GALLALIATimeZoneInfo("Asia/Anadyr", 92, 39600),          //Russia Zone 9,Solomon Is.,New Caledonia
            new GALLALIATimeZoneInfo("Antarctica/South_Pole", 94, 43200),    //Auckland,Wellington,Fiji,Kamchatka,Marshall Is.
            new GALLALIATimeZoneInfo("Pacific/Enderbury", 98, 46800)     //Nukualofa
        };
        /// <summary>
        /// Set only after a successful initTimezoneInfoIdx. The two indices stay -1 until it finds
        /// a matching RDO zone.
        /// </summary>
        static bool bInit = false;
        static int nTimezoneTaipeiIdx = -1;
        static int nTimezoneTokyoIdx = -1;
        #region Value convert
        public static int convertDayStringToWeekMask(string dayString)
        {
            int mask = 0;//GALLALIA weekmask
            // Tokens are not trimmed, so in "MO, WE" the token " WE" fails the lookup. Unknown
            // tokens are logged and skipped, empty ones are ignored, and a null dayString throws
            // here. For example, "MO,WE" gives 2 | 8 = 10.
            string[] dayspl = dayString.Split(new char[] { ',' });
            foreach (string day in dayspl)
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(day))
                        mask |= DayMaskDic.First(x => x.Key == day).Value;
                }
                catch (Exception ex)
                {
                    Log.Write(LogLevel.ERROR, "Unexpected day string: "+day+"due to "+ex.Message);
                }
            }
            return mask;
        }

        public static string convertWeekMaskToDayString(int mask)
        {
            List<string> days = new List<string>();
            // Days come out in the dictionary's enumeration order, and bits above 64 are ignored.
            // A mask of 10 gives "MO,WE" and 0 gives an empty string.
            foreach (KeyValuePair<string,int> p in DayMaskDic)
            {
                if ((p.Value & mask) != 0)
                    days.Add(p.Key);
            }
            return string.Join(",", days.ToArray());
        }

        public static string convertGALLALIACalendarTypeToString(GALLALIACalendarType type)
        {
            switch (type)
            {
                case GALLALIACalendarType.PERSONAL:
                    return "default";
                case GALLALIACalendarType.SHARED:
                    return "subscribed";
                case GALLALIACalendarType.PUBLIC:
                    return "public";
                default:
                    // Any other value, including ERROR, maps to null.
                    return null;
            }
        }

        /// <summary>
        /// Resolved lazily. If the RDO zone list is unavailable the value is -1, and initialization
        /// is tried again on the next read.
        /// </summary>
        public static int TimezoneTaipeiIdx
        {
            get
            {
                if (!bInit)
                    initTimezoneInfoIdx();
                return nTimezoneTaipeiIdx;
            }
        }

        public static int TimezoneTokyoIdx
        {
            get
            {
                if (!bInit)
                    initTimezoneInfoIdx();
                return nTimezoneTokyoIdx;
            }
        }

        /// <summary>
        /// UTC+8 and UTC+9 go straight to the resolved indices. Other offsets use the table, whose
        /// index is still the preset value if initialization has not run yet.
        /// </summary>
        public static int getTimezoneIdxFromOffset(int offset)
        {
            if (offset == 28800)
                return TimezoneTaipeiIdx;
            if (offset == 32400)
                return TimezoneTokyoIdx;
            try
            {
                // Find returns null for an offset not in the table, so reading nRDOIdx throws and
                // the catch falls back to the UTC+8 index.
                return timezone_info.Find(x => x.nOffset == offset).nRDOIdx;
            }
            catch(Exception e)
            {
                Log.Write(LogLevel.ERROR, "Cannot find timezone of offset " + offset + " due to " + e.Message);
                return TimezoneTaipeiIdx;
            }
        }

        public static string convertOffsetToGALLALIATimeZoneName(int offset)
        {
            if (!bInit)
                initTimezoneInfoIdx();
            try
            {
                // The names do not depend on RDO, so this works even if initialization failed. An
                // unknown offset falls back to "Asia/Taipei".
                return timezone_info.Find(x => x.nOffset == offset).sGALLALIAName;
            }
            catch (Exception e)
            {
                Log.Write(LogLevel.ERROR, "Cannot find timezone of offset " + offset + " due to " + e.Message);
                return "Asia/Taipei";
            }
        }
        //parse outlook default timezone
        private static void initTimezoneInfoIdx()
        {
            if (bInit)
                return;
            // A null collection returns early with bInit still false, so the next caller retries.
            Redemption.RDOTimeZones rdotimes = RDOUtil.getAllTimeZones();
            if (rdotimes == null) return;
            string localtimeZoneName = rdotimes.CurrentTimeZone.ID;
            // For each table row, scans the 1-based RDO collection in order and stops at the first
            // zone whose bias matches. The checks for the local zone and Tokyo run in the same
            // scan and keep the first index each finds.
            for (int i = 0; i < timezone_info.Count; i++)
                for (int j = 1; j <= rdotimes.Count; j++)
                {
                    if (nTimezoneTaipeiIdx == -1 && rdotimes[j].ID == localtimeZoneName)
                    {
                        nTimezoneTaipeiIdx = j;
                        Log.Write(LogLevel.INFO, "{0} {1} {2}", rdotimes.CurrentTimeZone.Name, localtimeZoneName, rdotimes.CurrentTimeZone.Bias * 60);
                    }
                    if (nTimezoneTokyoIdx == -1 && rdotimes[j].ID == "Tokyo Standard Time")
                    {
                        nTimezoneTokyoIdx = j;
                        Log.Write(LogLevel.INFO, "{0} {1} {2}", rdotimes[j].Name, rdotimes[j].ID, rdotimes[j].Bias*60);
                    }
                    // Bias is in minutes with the opposite sign of the offset, so Bias * -60 gives
                    // seconds east of UTC. For example, a bias of -480 becomes 28800.
                    if (rdotimes[j].Bias*-60 == timezone_info[i].nOffset)
                    {
                        timezone_info[i].nRDOIdx = j;
                        break;
                    }
                }

            // The UTC+9 row takes the Tokyo Standard Time index, which is -1 if that zone was not
            // found.
            timezone_info.Find(x => x.nOffset == 32400/*Timezon Tokyo*/).nRDOIdx = nTimezoneTokyoIdx;
            if (rdotimes.CurrentTimeZone.Bias * -60 != 28800) // local zone is not UTC+8: take a UTC+8 zone
                nTimezoneTaipeiIdx = timezone_info.Find(x => x.nOffset == 28800/*Timezone Taipei*/).nRDOIdx;
            // Rows with no matching RDO zone keep their preset index.
            bInit = true;
        }
        #endregion
    }

    
}
