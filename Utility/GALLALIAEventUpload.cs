/*
 * Builds the parameters for uploading an event, either from a Redemption appointment read out of
 * Outlook or from an event fetched from the server. The appointment constructor turns the time
 * zone bias, reminder, recipients, recurrence pattern and exceptions into this object's fields,
 * while the GALLALIAEvent constructor copies the server's values across. isMainEntryEqual compares
 * two such objects on their core fields so a caller can tell whether an event changed.
 * getParamString writes everything as key=value pairs and returns null until feeds and calendar_id
 * are set, and neither constructor sets them, so the caller must fill both in first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Redemption;

namespace Utility {
    /// <summary>
    /// Fields are public and named after the upload keys. The comments beside them list keys the
    /// server accepts; several of those keys, such as alarm_num, are computed in getParamString
    /// rather than stored here.
    /// </summary>
    public class GALLALIAEventUploadObject : GALLALIAUploadObject {
        //feeds: 种子（更新时），string 可選
        public string feeds;
        //calendar_id: 行程ID ,integer 必填
        public string calendar_id;
        //allday: 是否全天事件, boolean 必填
        public bool allday;
        //dtstart: 开始时间, datetime 必填
        public DateTime dtstart;
        //dtend: 结束时间, datetime 必填
        public DateTime dtend;
        //description: 事件描述（更新时）, string 可選
        public string description;
        //summary: 事件标题, string 必填
        public string summary;
        //location: 事件位置, string 必填
        public string location;
        //offset : dtstart和dtend的时区偏差（让时间可以转换成UTC）, integer 必填
        public string offset;
        //send_mail_file : 是否傳送 file, boolean 選填
        //send_meeting_mail: 是否傳送會議通知信, boolean 必填
        public bool send_meeting_mail;
        //lang: 通知信語言, string 必填
        public string lang;
        //timezone_dtstart: dtstart所屬時區, string 必填
        public string timezone_dtstart;
        //timezone_dtend: dtend所屬時區, string 必填
        public string timezone_dtend;
        //-----------------------------------------以下為可選附加資料
        //alarm_num: alarm event數量, integer 必填（必須依內容填入數字，當沒有alarm event時填入0）
        //routine_rule: 繰り返しルール, GALLALIARoutineRule 可选
        public GALLALIARoutineRule routine_rule;
        //alarms: alarm event list, List<GALLALIAAlarm> List<GALLALIAAlarm> 必填（可以是空的list）
        public List<GALLALIAAlarm> alarms;
        //attendee_num: attendee數量, integer 選填（沒有attendee時設為0）
        //attendees: 出席者, List<GALLALIAAttendee> 選填（沒有attendee時設為null）
        public List<GALLALIAAttendee> attendees;
        //has_rrule: 是否為循環行程, integer 選填 （設為"true"，非循環行動設為"false"）
        //freq: 週期規則, string  循環行程為必填
        //interval: 週期系數, integer  循環行程為必填
        //by_second: 單天中的秒, string  循環行程選填
        //by_minute: 單小時中的分鐘, string  循環行程選填
        //by_hour: 單天中的時間, string  循環行程選填
        //by_day: 每月中的週, ex.2009年10月的第一個星期五和最後一個星期一, string  循環行程選填
        //by_weekno: 週數, string  循環行程選填
        //by_month: 每年中的月, string  循環行程選填
        //by_setpos: 週期事件產生的時間點, string  循環行程選填
        //count: 循環持續到幾次, integer  循環行程「以一定次數結束」時，此項為「必填」，其他循環規則不需填寫
        //until: 循環持續到某日, datestring  循環行程按照「某日結束」時，此項為「必填」，其他循環規則不需填寫
        //exdate_num: 循環行程的例外事件數量, integer  循環行程會有此項。若沒有，可以參照出席者，設為「0」或整項不填寫
        //exdate1...exdateN: 循環行程的例外事件列式, datestring  若循環行程有例外事件，才需要此項，並且count須寫exdate_num
        //exdates : 除外日 ,List<GALLALIAExdate>
        public List<GALLALIAExdate> exdates;

        /// <summary>
        /// Both lists start empty, so getParamString can read their Count without a null check.
        /// </summary>
        public GALLALIAEventUploadObject() {
            alarms = new List<GALLALIAAlarm>();
            attendees = new List<GALLALIAAttendee>();
        }
        /// <summary>
        /// Reads a Redemption appointment. Start and end are taken in their own time zones, and the
        /// zone's bias supplies the offset.
        /// </summary>
        public GALLALIAEventUploadObject(RDOAppointmentItem item) {
            alarms = new List<GALLALIAAlarm>();
            attendees = new List<GALLALIAAttendee>();
            allday = item.AllDayEvent;
            dtstart = item.StartInStartTimeZone;
            dtend = item.EndInEndTimeZone;
            description = item.Body;
            summary = item.Subject;
            location = item.Location;
            //TZID=(UTC+08:00) Beijing, Chongquing, Hong Kong, Kuaka, Urumqi 
            //以anchor為計算方式。ex.當地時間為2012/8/10的UTC-8，那麼呼叫這個API的結果是8/11 13:38也就是-8小時。
            offset = (item.StartTimeZone.Bias*-60).ToString();
            send_meeting_mail = false;
            lang = "tw";
            // Zones whose ID contains "Taipei" get a fixed name. Every other zone gets a name
            // derived from the same offset in seconds, followed by "@" and that offset, so both
            // ends always carry the start zone.
            if (item.StartTimeZone.ID.Contains("Taipei")) {
                timezone_dtstart = "Asia/Taipei@28800";
                timezone_dtend = "Asia/Taipei@28800";
            } else {
                timezone_dtstart = FormatConvert.convertOffsetToGALLALIATimeZoneName(item.StartTimeZone.Bias*-60) + "@" + offset;
                timezone_dtend = FormatConvert.convertOffsetToGALLALIATimeZoneName(item.StartTimeZone.Bias * -60) + "@" + offset;
            }
            // An alarm is added only when a reminder is switched on and its lead time is zero or
            // more minutes. It is a single display alarm with repeat 1.
            if (item.ReminderMinutesBeforeStart >= 0 && item.ReminderSet) {
                GALLALIAAlarm alarm = new GALLALIAAlarm();
                alarm.nBeforeMinute = item.ReminderMinutesBeforeStart;
                alarm.nAction = AlarmAction.DISPLAY;
                alarm.nRepeat = 1;
                alarms.Add(alarm);
            }
            // Each recipient becomes an attendee with a mailto: address. Role 1 goes to To
            // recipients and role 2 to every other type, such as CC.
            if (item.Recipients.Count != 0) {
                foreach (RDORecipient recipient in item.Recipients) {
                    GALLALIAAttendee attendee = new GALLALIAAttendee();
                    attendee.sAttendee_cn = recipient.Name;
                    attendee.sAttendee = "mailto:"+recipient.Address;
                    // For example, a recipient of type olCC is given role 2.
                    attendee.nAttendee_role = recipient.Type == (int)rdoMailRecipientType.olTo?1:2;
                    attendees.Add(attendee);
                }
            }
            // Only recurring appointments get a routine_rule; a null rule later makes
            // getParamString skip every rrule key.
            if (item.IsRecurring) {
                routine_rule = new GALLALIARoutineRule();
                RDORecurrencePattern pattern = item.GetRecurrencePattern();
                switch (pattern.RecurrenceType) {
                    // A daily pattern with a weekday mask (every weekday) also sends by_day; a
                    // plain every-N-days pattern has a zero mask and sends no by_day.
                    case rdoRecurrenceType.olRecursDaily:
                        routine_rule.sFrequency = "DAILY";
                        if(pattern.DayOfWeekMask != 0)
                            routine_rule.sByDay =FormatConvert.convertWeekMaskToDayString(pattern.DayOfWeekMask);
                        break;
                    case rdoRecurrenceType.olRecursMonthly:
                        routine_rule.sFrequency = "MONTHLY";
                        routine_rule.sByMonthday = Convert.ToString(pattern.DayOfMonth);
                        break;
                    // The Nth weekday of a month, for example the second Tuesday. Outlook's
                    // Instance 5 means the last such weekday, so it becomes -1 in by_setpos.
                    case rdoRecurrenceType.olRecursMonthNth:
                        routine_rule.sFrequency = "MONTHLY";
                        routine_rule.sByDay = FormatConvert.convertWeekMaskToDayString(pattern.DayOfWeekMask);
                        routine_rule.sBySetpos = Convert.ToString(pattern.Instance==5?-1:pattern.Instance);
                        break;
                    case rdoRecurrenceType.olRecursWeekly:
                        routine_rule.sFrequency = "WEEKLY";
                        routine_rule.sByDay = FormatConvert.convertWeekMaskToDayString(pattern.DayOfWeekMask);
                        break;
                    case rdoRecurrenceType.olRecursYearly:
                        routine_rule.sFrequency = "YEARLY";
                        routine_rule.sByMonth = Convert.ToString(pattern.MonthOfYear);
                        routine_rule.sByMonthday = Convert.ToString(pattern.DayOfMonth);
                        break;
                    // Same Nth-weekday mapping as the monthly case, with by_month added, for
                    // example the last Friday of month 11.
                    case rdoRecurrenceType.olRecursYearNth:
                        routine_rule.sFrequency = "YEARLY";
                        routine_rule.sByMonth = Convert.ToString(pattern.MonthOfYear);
                        routine_rule.sByDay = FormatConvert.convertWeekMaskToDayString(pattern.DayOfWeekMask);
                        routine_rule.sBySetpos = Convert.ToString(pattern.Instance == 5 ? -1 : pattern.Instance);
                        break;
                }
                // The interval is copied for every pattern kind. nCount 0 and nUntil -1 act as
                // "not set" markers, and getParamString leaves out count and until while they hold
                // these values.
                routine_rule.nInterval = pattern.Interval;
                routine_rule.nCount = 0;
                routine_rule.nUntil = -1;
                // Any other end kind, such as no end date, keeps both markers and so sends no end.
                switch (pattern.PatternEndKind) {
                    case rdoRecurrenceEndKind.rekEndByDate:
                        routine_rule.nUntil = Util.datetime2Timestamp(pattern.EndTime);
                        break;
                    case rdoRecurrenceEndKind.rekEndAfterOccurrences:
                        routine_rule.nCount = pattern.Occurrences;
                        break;
                }
                 // Redemption collections are indexed from 1, so the loop runs from 1 to Count
                 // inclusive. Each exception keeps its original date but takes the series start
                 // time of day. For example, a series starting at 09:30 with an exception on day D
                 // gives D at 09:30 as a timestamp.
                 if (pattern.Exceptions.Count != 0) {
                        exdates = new List<GALLALIAExdate>();
                        for (int i = 1; i <= pattern.Exceptions.Count; i++) {
                            GALLALIAExdate exdate = new GALLALIAExdate();
                            exdate.nExdate = Util.datetime2Timestamp(
                                pattern.Exceptions[i].OriginalDate.Date.AddSeconds(
                                (item.Start -item.Start.Date).TotalSeconds));
                            exdates.Add(exdate);
                        }
                 }
            }
        }
        /// <summary>
        /// Copies a server event. alarms, exdates and routine_rule are assigned the same list and
        /// rule objects the event holds, so changing them here also changes the event.
        /// </summary>
        public GALLALIAEventUploadObject(GALLALIAEvent detail) {
            attendees = new List<GALLALIAAttendee>();
            exdates = new List<GALLALIAExdate>();
            allday = detail.bIsAllday;
            dtstart = detail.getStartTime();
            dtend = detail.getEndTime();
            description = detail.sDescription;
            summary = detail.sSummary;
            location = detail.sLocation;
            // The offset string is copied unchanged, so getParamString's Convert.ToInt32(offset)
            // depends on the server having sent a numeric string.
            offset = detail.sOffset;
            send_meeting_mail = false;
            lang = "tw";
            timezone_dtstart = detail.sTimezone;
            timezone_dtend = detail.sTimezone;

            alarms = detail.Alarms;
            exdates = detail.Exdates;
            routine_rule = detail.RoutineRules;
        }

       /// <summary>
       /// 主要入口選項是否相等
       /// </summary>
       /// <param name="obj"></param>
       /// <returns></returns>
        public bool isMainEntryEqual(GALLALIAEventUploadObject obj) {
            if ( allday != obj.allday) return false;
            if (dtstart != obj.dtstart) return false;
            if (dtend != obj.dtend) return false;
            // Text comparisons go through Util.isStringEqual, while the offset is compared with
            // plain string equality.
            if ( !Util.isStringEqual(description , obj.description)) return false;
            if (!Util.isStringEqual(summary, obj.summary)) return false;
            if (!Util.isStringEqual(location, obj.location)) return false;
            if (offset != obj.offset) return false;
            // Two rules match only when their frequency text is equal and isEqualRoutine accepts
            // them for that frequency. If the text does not parse as a RoutineType, type keeps its
            // default value. When just one side has a rule, the objects differ.
            if (routine_rule != null && obj.routine_rule != null) {
                RoutineType type;
                Enum.TryParse(routine_rule.sFrequency, out type);
                if (routine_rule.sFrequency != obj.routine_rule.sFrequency || !routine_rule.isEqualRoutine(obj.routine_rule, type))
                    return false;
            } else if (routine_rule != null || obj.routine_rule != null) {
                return false;
            }
            // Exception lists must have the same count, and each timestamp here must appear
            // somewhere in the other list. A null list equals only a null list, so an empty list
            // and a null list differ.
            if (exdates != null && obj.exdates != null) {
                if (exdates.Count != obj.exdates.Count)
                    return false;
                foreach (GALLALIAExdate exdate in exdates) {
                    if (obj.exdates.Count(x => x.nExdate == exdate.nExdate) == 0)
                        return false;
                }
            } else if (exdates != null || obj.exdates != null) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 追加が必要な引数を取得する
        /// </summary>
        /// <returns></returns>
        public override String getParamString() {
            StringBuilder sb = new StringBuilder();
            // Returns null when either key is missing or empty, which callers must handle.
            if (String.IsNullOrEmpty(feeds) || String.IsNullOrEmpty(calendar_id)) return null;
            sb.Append("feeds=" + feeds);
            sb.Append("&calendar_id=" + calendar_id);
            sb.Append(appendBoolString("allday", allday));

            // All-day events send dates only, such as 20120810. Timed events send date and time
            // with a literal T, such as 20120810T093000, both taken from the local values held
            // here.
            if (allday) {
                sb.Append(appendStrString("dtstart", dtstart.ToString("yyyyMMdd")));
                sb.Append(appendStrString("dtend", dtend.ToString("yyyyMMdd")));
            } else {
                sb.Append(appendStrString("dtstart", dtstart.ToString("yyyyMMddTHHmmss")));
                sb.Append(appendStrString("dtend", dtend.ToString("yyyyMMddTHHmmss")));
            }

            

            sb.Append(appendStrString("description", description));
            sb.Append(appendStrString("summary", summary));
            sb.Append(appendStrString("location", location));
            sb.Append(appendStrString("offset", offset));
            sb.Append(appendBoolString("send_meeting_mail", send_meeting_mail));
            sb.Append(appendStrString("lang", lang));
            sb.Append(appendStrString("timezone_dtstart", timezone_dtstart));
            sb.Append(appendStrString("timezone_dtend", timezone_dtend));
            // With no alarms, alarm_num is left out entirely. Otherwise alarms are numbered from 1
            // in the order they appear in the list.
            if (alarms.Count != 0) {
                sb.Append(appendIntString("alarm_num", alarms.Count));
                for (int i = 0; i < alarms.Count; i++) {
                    sb.Append(appendAlarmString(alarms[i], i + 1));
                }
            }
            // Attendees follow the same rule: attendee_num appears only when the list is not
            // empty, and entries are numbered from 1.
            if (attendees.Count != 0) {
                sb.Append(appendIntString("attendee_num", attendees.Count));
                for (int i = 0; i < attendees.Count; i++) {
                    sb.Append(appendAttendeeString(attendees[i], i + 1));
                }
            }
            //Routine Rules
            if (routine_rule != null) {
                sb.Append(appendStrString("has_rrule", "true"));
                sb.Append(appendStrString("freq", routine_rule.sFrequency));
                sb.Append(appendIntString("interval", routine_rule.nInterval));
                sb.Append(appendStrString("by_second", routine_rule.sBySecond));
                sb.Append(appendStrString("by_minute", routine_rule.sByMinute));
                sb.Append(appendStrString("by_hour", routine_rule.sByHour));
                sb.Append(appendStrString("by_day", routine_rule.sByDay));
                sb.Append(appendStrString("by_weekno", routine_rule.sByWeekno));
                sb.Append(appendStrString("by_monthday", routine_rule.sByMonthday));
                sb.Append(appendStrString("by_yearday", routine_rule.sByYearday));
                sb.Append(appendStrString("by_month", routine_rule.sByMonth));
                sb.Append(appendStrString("by_setpos", routine_rule.sBySetpos));
                // count is sent only for an "end after N occurrences" rule, where nCount is above
                // 0.
                if (routine_rule.nCount != 0) {
                    sb.Append(appendIntString("count", routine_rule.nCount));
                }
                // until is stored as a timestamp and turned back into local time with the event's
                // offset before formatting. Because of this, offset must parse as an integer
                // whenever until is present.
                if (routine_rule.nUntil != -1) {
                    sb.Append(appendStrString("until", Util.timestamp2Datetime(routine_rule.nUntil, Convert.ToInt32(offset)).ToString("yyyyMMddTHHmmss")));
                }

            }
            //Exdate
            if (exdates != null) {
                sb.Append(appendIntString("exdate_num", exdates.Count));
            for (int i = 0; i < exdates.Count; i++)
                    if (allday)
                        sb.Append(appendStrString("exdate" + (i + 1).ToString(), Util.timestamp2Datetime(exdates[i].nExdate, Convert.ToInt32(offset)).ToString("yyyyMMdd")));
                    else
                        sb.Append(appendStrString("exdate" + (i + 1).ToString(), Util.timestamp2Datetime(exdates[i].nExdate, Convert.ToInt32(offset)).ToString("yyyyMMddTHHmmss")));
            }
            return sb.ToString();
        }
    }
}
