/*
 * Holds the calendar-sync settings and persists them as JSON: the chosen calendars as (name,
 * calendar type) pairs, the sync mode and an interval index. The mode is stored as a string and
 * translated through a mode-to-string dictionary on each get and set. Loading reads the file,
 * deserializes a second instance and copies its three settings into this one. Saving serializes
 * this instance whole, including the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Utility
{
  [DataContract]
  public class SyncCalendarSetting
  {
    [DataMember]
    private string sSyncMode;
    [DataMember]
    public List<Tuple<string, GALLALIACalendarType>> SyncCalendars { get; set; }
    /// <summary>
    /// The getter does a reverse lookup. An unknown or null string yields the default KeyValuePair,
    /// so its Key is the enum's default value. The setter throws KeyNotFoundException for any mode
    /// missing from syncStringPair.
    /// </summary>
    public GALLALIASyncMode SyncMode
    {
      get
      {
        return syncStringPair.FirstOrDefault(x => x.Value == this.sSyncMode).Key;
      }
      set
      {
        this.sSyncMode = syncStringPair[value];
      }
    }
    [DataMember]
    public int nSyncIntervalIndex;
    /// <summary>
    /// Serialized with the object. DataContractJsonSerializer does not run constructors, so a
    /// deserialized instance has this map only if the JSON carries it, and its SyncMode getter
    /// depends on that.
    /// </summary>
    [DataMember]
    private Dictionary<GALLALIASyncMode, string> syncStringPair;

    public SyncCalendarSetting()
    {
      this.syncStringPair = new Dictionary<GALLALIASyncMode, string>()
      {
        {GALLALIASyncMode.MainGALLALIA, "GALLALIA"},
        {GALLALIASyncMode.MainOutlook, "Outlook"},
        {GALLALIASyncMode.ShowConflict, "Conflict"},
      };
      this.SyncCalendars = new List<Tuple<string, GALLALIACalendarType>>();
      this.SyncMode = GALLALIASyncMode.MainGALLALIA;
      this.nSyncIntervalIndex = 0;
    }

    /// <summary>
    /// Unlike the parameterless constructor, this one does not set SyncMode. If loading fails,
    /// sSyncMode stays null and SyncMode reads as the enum's default value.
    /// </summary>
    public SyncCalendarSetting(string filepath)
    {
      this.syncStringPair = new Dictionary<GALLALIASyncMode, string>()
      {
        {GALLALIASyncMode.MainGALLALIA, "GALLALIA"},
        {GALLALIASyncMode.MainOutlook, "Outlook"},
        {GALLALIASyncMode.ShowConflict, "Conflict"},
      };
      this.SyncCalendars = new List<Tuple<string, GALLALIACalendarType>>();
      this.loadFromFile(filepath);
    }

    /// <summary>
    /// Returns false when the file is missing, unreadable or blank, because readFromFile then
    /// yields null. Deserialization exceptions are not caught and reach the caller.
    /// </summary>
    public bool loadFromFile(string path)
    {
      string json = Util.readFromFile(path);
      if (string.IsNullOrWhiteSpace(json))
        return false;
      SyncCalendarSetting setting = Util.Deserialize<SyncCalendarSetting>(json);
      this.cloneSetting(setting);
      return true;
    }

    public bool saveToFile(string path)
    {
      string setting = Util.Serialize(this);
      return Util.writeToFile(setting, path);
    }

    /// <summary>
    /// A setting counts as valid only if at least one calendar is selected; mode and interval are
    /// not checked.
    /// </summary>
    public bool Validate()
    {
      if (this.SyncCalendars.Count <= 0) return false;
      return true;
    }

    /// <summary>
    /// SyncCalendars is assigned by reference, so both objects then share one list. SyncMode passes
    /// through the source's getter and this setter, so the string is remapped through the
    /// dictionary.
    /// </summary>
    public void cloneSetting(SyncCalendarSetting setting)
    {
      this.SyncCalendars = setting.SyncCalendars;
      this.SyncMode = setting.SyncMode;
      this.nSyncIntervalIndex = setting.nSyncIntervalIndex;
    }
  }
}
