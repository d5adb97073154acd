/*
 * Data contracts for calendar events as the server sends them, with member names mapped to the
 * server's field names, plus helpers that turn raw values into usable ones. GALLALIAEventBase
 * holds the id, calendar id and last-modified stamp. GALLALIAEvent adds the rest of the event
 * fields and derives several values from them: local start and end times from epoch seconds plus
 * the string offset, dates for irregular events from date strings, the recurrence kind from the
 * rule's frequency text, and two flags read from bits of nInfo.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Utility
{
    /// <summary>
    /// Smallest set of event fields: the identifier, owning calendar and last change stamp, which
    /// GALLALIAEvent inherits.
    /// </summary>
    [DataContract]
    public class GALLALIAEventBase
    {
        /// <summary>
        /// 事件ID
        /// </summary>
        [DataMember(Name="id")]
        public int nID { get; set; }
        /// <summary>
        /// 日暦ID
        /// </summary>
        [DataMember(Name = "calendar_id")]
        public string sCalendarID { get; set; }
        /// <summary>
        /// 最後修正時間
        /// </summary>
        [DataMember(Name = "last_mod")]
        public int nLastModifyTime { get; set; }
    }

    /// <summary>
    /// Full event record. The time fields nDtstart, nDtend and nUntil-style values are integer
    /// seconds, and sOffset is a string of seconds that the helpers below add on.
    /// </summary>
    [DataContract]
    public class GALLALIAEvent :GALLALIAEventBase
    {
       /// <summary>
       /// 附属通知
       /// </summary>
       [DataMember(Name="alarm")]
       public List<GALLALIAAlarm> Alarms { get; set; }
       /// <summary>
       /// 出席者
       /// </summary>
       [DataMember(Name = "attendee")]
       public List<GALLALIAAttendee> Attendees { get; set; }
       /// <summary>
       /// 公開区分
       /// </summary>
       [DataMember(Name = "cls")]
       public int nCls { get; set; }
       /// <summary>
       /// 作成時間
       /// </summary>
       [DataMember(Name = "created")]
       public int nCreated { get; set; }
       /// <summary>
       /// 詳細
       /// </summary>
       [DataMember(Name = "description")]
       public string sDescription { get; set; }
       /// <summary>
       /// 終了時間
       /// </summary>
       [DataMember(Name = "dtend")]
       public int nDtend { get; set; }
       /// <summary>
       /// 作成時間
       /// </summary>
       [DataMember(Name = "dtstamp")]
       public int nDtstamp { get; set; }
       /// <summary>
       /// 開始時間
       /// </summary>
       [DataMember(Name = "dtstart")]
       public int nDtstart { get; set; }
       /// <summary>
       /// 期間
       /// </summary>
       [DataMember(Name = "duration")]
       public int nDuration { get; set; }
       /// <summary>
       /// 開始時間(字串)
       /// </summary>
       [DataMember(Name = "dstart")]
       public string sDstart { get; set; }
       /// <summary>
       /// 終了時間(字串)
       /// </summary>
       [DataMember(Name = "dend")]
       public string sDend { get; set; }
       /// <summary>
       /// 予約終了時間
       /// </summary>
       [DataMember(Name = "endtime")]
       public int nEndtime { get; set; }
       /// <summary>
       /// 除外
       /// </summary>
       [DataMember(Name = "exdate")]
       public List<GALLALIAExdate> Exdates { get; set; }
       /// <summary>
       /// feed
       /// </summary>
       [DataMember(Name = "feeds")]
       public string sFeeds { get; set; }
       /// <summary>
       /// 添付ファイル名
       /// </summary>
       [DataMember(Name = "file_name")]
       public string sFile_name { get; set; }
       /// <summary>
       /// ICSID
       /// </summary>
       [DataMember(Name = "ics_id")]
       public int nIcs_id { get; set; }
       /// <summary>
       /// 状態(bitmask)
       /// </summary>
       [DataMember(Name = "info")]
       public int nInfo { get; set; }
       /// <summary>
       /// 場所
       /// </summary>
       [DataMember(Name = "location")]
       public string sLocation { get; set; }
       /// <summary>
       /// GMTからの差分
       /// </summary>
       [DataMember(Name = "offset")]
       public string sOffset { get; set; }
       /// <summary>
       /// マスターメールアドレス
       /// </summary>
       [DataMember(Name = "organizer")]
       public string sOrganizer { get; set; }
       /// <summary>
       /// 優先度
       /// </summary>
       [DataMember(Name = "priority")]
       public int nPriority { get; set; }
       /// <summary>
       /// 繰り返し特殊日のリスト
       /// </summary>
       [DataMember(Name = "rdate")]
       public string sRdate { get; set; }
       /// <summary>
       /// リカレンスＩＤ
       /// </summary>
       [DataMember(Name = "recur_id")]
       public int nRecur_id { get; set; }
       /// <summary>
       /// 繰り返しルール
       /// </summary>
       [DataMember(Name = "rrule")]
       public GALLALIARoutineRule RoutineRules { get; set; }
       /// <summary>
       /// 連続的
       /// </summary>
       [DataMember(Name = "sequence")]
       public int nSequence { get; set; }
       /// <summary>
       /// 状態
       /// </summary>
       [DataMember(Name = "status")]
       public int nStatus { get; set; }
       /// <summary>
       /// 題名
       /// </summary>
       [DataMember(Name = "summary")]
       public string sSummary { get; set; }
       /// <summary>
       /// タイムゾーン
       /// </summary>
       [DataMember(Name = "timezone")]
       public string sTimezone { get; set; }
       /// <summary>
       /// 使用状況
       /// </summary>
       [DataMember(Name = "transp")]
       public int nTransp { get; set; }
       /// <summary>
       /// UID
       /// </summary>
       [DataMember(Name = "uid")]
       public string sUID { get; set; }
       /// <summary>
       /// URL
       /// </summary>
       [DataMember(Name = "url")]
       public string sURL { get; set; }

      /// <summary>
       /// UTCからのオフセットを考慮したローカルの開始時間を求める
      /// </summary>
      /// <returns></returns>
      public DateTime getStartTime() {
          // The epoch is built with an unspecified DateTimeKind, so the result is a plain
          // wall-clock value, not a UTC one. For example, nDtstart 3600 with sOffset "28800" gives
          // 1970-01-01 09:00. A null sOffset converts to 0 and adds nothing; non-numeric text
          // throws FormatException.
          DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);
          return epoch.AddSeconds(Convert.ToDouble(nDtstart)).AddSeconds(Convert.ToDouble(sOffset));
      }
      /// <summary>
      /// UTCからのオフセットを考慮したローカルの終了時間を求める
      /// </summary>
      /// <returns></returns>
      public DateTime getEndTime() {
          // Same arithmetic as getStartTime but on nDtend, so both ends share one offset. The
          // GALLALIAEventUploadObject built from this event reads both methods.
          DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);
          return epoch.AddSeconds(Convert.ToDouble(nDtend)).AddSeconds(Convert.ToDouble(sOffset)); 
      }

      /// <summary>
      /// 不定期の開始時間を取得
      /// </summary>
      /// <returns></returns>
      public DateTime getStartDay() {
          // An absent or empty date string gives DateTime.MinValue rather than throwing, so
          // callers must test for that value.
          if (string.IsNullOrEmpty(sDstart)) return default(DateTime);
          // Parsed with the current culture's date rules, so the text must match that culture or a
          // FormatException follows.
          return Convert.ToDateTime(sDstart);
      }

      /// <summary>
      /// 不定期の終了時間を取得
      /// </summary>
      /// <returns></returns>
      public DateTime getEndDay() {
          // Same handling as getStartDay: empty input yields DateTime.MinValue, any other text is
          // parsed with the current culture.
          if (string.IsNullOrEmpty(sDend)) return default(DateTime);
          return Convert.ToDateTime(sDend);
      }

      /// <summary>
      /// 繰り返しタイプを取得
      /// </summary>
      /// <returns></returns>
      public RoutineType getTypeofRoutine() {
          // RoutineRules must be set before this is called, because its sFrequency is read
          // directly. The match is exact and case-sensitive, so "weekly" in lower case is not
          // recognised.
          switch (RoutineRules.sFrequency) { 
              case"DAILY":
                  return RoutineType.DAILY;
              case"WEEKLY":
                  return RoutineType.WEEKLY;
              case"MONTHLY":
                  return RoutineType.MONTHLY;
              case"YEARLY":
                  return RoutineType.YEARLY;
          }
          // Reached for any other frequency text, including null or empty.
          return RoutineType.UNKNOWN;
      }

      /// <summary>
      /// その日は繰り返し予定か
      /// </summary>
      public  bool bIsRoutine
      {
          // Only the HAS_ROUTINE bit is tested, so other bits in nInfo do not affect the result;
          // an nInfo carrying both this bit and the all-day bit makes bIsRoutine and bIsAllday
          // both true.
          get { return (nInfo & (int)AppointmentType.HAS_ROUTINE) != 0; }
      }

      /// <summary>
      /// 終日予定か
      /// </summary>
      public bool bIsAllday
      {
          // Tested the same way as bIsRoutine, against the FMT_ALLDAY bit.
          get { return (nInfo & (int)AppointmentType.FMT_ALLDAY) != 0; }
      }
    }
}
