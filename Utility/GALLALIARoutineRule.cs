/*
 * Maps a recurrence rule's JSON members (by_day, freq, interval, until, count and others) onto
 * typed properties through data-contract attributes, and decides whether two rules describe the
 * same repetition. The comparison checks by-day only for daily rules, then interval, until and
 * count.
 */
using System.Runtime.Serialization;

namespace Utility
{
  [DataContract]
  public class GALLALIARoutineRule
  {
    [DataMember(Name = "by_day")]
    public string sByDay { get; set; }
    [DataMember(Name = "by_hour")]
    public string sByHour { get; set; }
    [DataMember(Name = "by_minute")]
    public string sByMinute { get; set; }
    [DataMember(Name = "by_month")]
    public string sByMonth { get; set; }
    [DataMember(Name = "by_monthday")]
    public string sByMonthday { get; set; }
    [DataMember(Name = "by_second")]
    public string sBySecond { get; set; }
    [DataMember(Name = "by_setpos")]
    public string sBySetpos { get; set; }
    [DataMember(Name = "byweekno")]
    public string sByWeekno { get; set; }
    [DataMember(Name = "by_yearday")]
    public string sByYearday { get; set; }
    [DataMember(Name = "count")]
    public int nCount { get; set; }
    [DataMember(Name = "event_id")]
    public int nEventID { get; set; }
    [DataMember(Name = "freq")]
    public string sFrequency { get; set; }
    [DataMember(Name = "id")]
    public int nID { get; set; }
    [DataMember(Name = "interval")]
    public int nInterval { get; set; }
    [DataMember(Name = "until")]
    public int nUntil { get; set; }
    [DataMember(Name = "wkst")]
    public string sWkst { get; set; }

    /// <summary>
    /// Compares only part of the rule: sByDay counts only when type is DAILY, and every other type
    /// goes straight to the numeric checks. Frequency, month, week and other by-fields are never
    /// compared. isStringEqual treats null and "" as equal, so a missing by_day matches an empty
    /// one. The rule argument must be non-null.
    /// </summary>
    public bool isEqualRoutine(GALLALIARoutineRule rule, RoutineType type)
    {
      switch (type)
      {
        case RoutineType.DAILY:
          if (!Util.isStringEqual(this.sByDay, rule.sByDay)) return false;
          break;
      }
      if (this.nInterval != rule.nInterval) return false;
      if (this.nUntil != rule.nUntil) return false;
      if (this.nCount != rule.nCount) return false;
      return true;
    }
  }
}
