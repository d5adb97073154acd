/*
 * Keeps a static registry linking Outlook calendars and items, keyed by RDO entry ID, to GALLALIA
 * calendar and event IDs. Each CalendarID in the shared list holds its own list of EventID
 * entries. Calendars are matched either by entry ID or by the pair of GALLALIA ID and type. The
 * registry persists to filepath + "_calendar", plus one events file per calendar built by
 * getMappingFilePath. Callers set the path, call loadFromFile before any lookup, and call
 * saveIDMapToFile to persist. Before loading, the list is null: methods that catch exceptions
 * return null or false, and the rest throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.IO;

namespace Utility
{
    [DataContract]
    public class IDMap
    {
        /// <summary>
        /// Base path used when saving and by getMappingFilePath. loadFromFile may override it for a
        /// single load without changing it.
        /// </summary>
        static string filepath;
        /// <summary>
        /// Null until loadFromFile runs, or until a deserialized file yields null, which is then
        /// replaced by an empty list.
        /// </summary>
        static List<CalendarID> CalendarIDMapList;
        public static CalendarID getCalendarID(string sCalendarID, GALLALIACalendarType nType)
        {
            try
            {
                // Returns the first match, or null when there is none or the list is not loaded.
                return CalendarIDMapList.Find(x => x.sGALLALIACalendarID == sCalendarID && x.nType == nType);
            }
            catch
            {
                return null;
            }
        }

        public static List<Tuple<string, GALLALIACalendarType>> getAllCalendarIDTuple()
        {
            List<Tuple<string, GALLALIACalendarType>> cloneID = new List<Tuple<string, GALLALIACalendarType>>();
            // The returned pairs form a separate list, so calendars can be removed while iterating
            // it. Throws if the registry is not loaded.
            CalendarIDMapList.ForEach(item => cloneID.Add(new Tuple<string, GALLALIACalendarType>(item.sGALLALIACalendarID, item.nType)));
            return cloneID;
        }

        public static EventID getEventID(int nEventID, string sCalendarID, GALLALIACalendarType stType)
        {
            // When the calendar is unknown, or its event list is null, the resulting exception is
            // caught and null is returned.
            CalendarID stparent = getCalendarID(sCalendarID, stType); 
            try
            {
                return stparent.stEventIDs.Find(x => x.nGALLALIAEventID == nEventID);
            }
            catch
            {
                return null;
            }
        }

        public static List<EventID> getEventListOfCalendar(string sCalendarID, GALLALIACalendarType stType)
        {
            CalendarID stparent = getCalendarID(sCalendarID, stType);
            if (stparent == null) return null;
            // Creates the event list on first use, so anything the caller adds to the returned
            // list is held by the calendar.
            if (stparent.stEventIDs == null) stparent.stEventIDs = new List<EventID>();
            return stparent.stEventIDs;
        }

        public static List<EventID> getEventListOfCalendar(CalendarID calendarID)
        {
            // Unlike the overload above, this returns null when the calendar has no event list
            // yet.
            return calendarID.stEventIDs;
        }

        /// <summary>
        /// Find-or-create. A calendar matching by entry ID or by ID-and-type is returned unchanged:
        /// its name, right and times are not updated from M2Kcalendar.
        /// </summary>
        public static CalendarID addCalendar(string entryID, string displayNameAtOutlook, GALLALIACalendar M2Kcalendar)
        {
            CalendarID newCalendarID = null;
            try
            {
                newCalendarID = CalendarIDMapList.Find(x => x.sRDOEntryID == entryID || (x.sGALLALIACalendarID == M2Kcalendar.sID && x.nType == M2Kcalendar.Type));
            }
            catch (ArgumentNullException) { }
            catch (Exception e)
            {
                Log.Write(LogLevel.ERROR, "Exception: " + e.Message);
                return null;
            }
            
            if (newCalendarID == null)
            {
                // The new entry is registered before its events are loaded. When no events file
                // exists, sMappingFile and stEventIDs stay unset until saveIDMapToFile or the lazy
                // creation in getEventListOfCalendar and addEvent fills them.
                newCalendarID = new CalendarID();
                newCalendarID.sRDOEntryID = entryID;
                newCalendarID.sDisplayNameAtOutlook = displayNameAtOutlook;
                newCalendarID.sGALLALIACalendarID = M2Kcalendar.sID;
                newCalendarID.nType = M2Kcalendar.Type;
                newCalendarID.nMetadata = M2Kcalendar.nMetadata;
                newCalendarID.nRight = M2Kcalendar.Right;
                newCalendarID.nLastModifyTime = M2Kcalendar.nModifyTime;
                newCalendarID.bFullSynced = false;
                CalendarIDMapList.Add(newCalendarID);
                string mappingfile = getMappingFilePath(newCalendarID);
                if (Util.CheckFileExist(mappingfile))
                {
                    newCalendarID.sMappingFile = mappingfile;
                    // Empty or unparsable content leaves an empty event list instead of failing
                    // the add.
                    string content = Util.readFromFile(newCalendarID.sMappingFile, false);
                    try
                    {
                        if (!string.IsNullOrEmpty(content))
                        {
                            newCalendarID.stEventIDs = Util.Deserialize<List<EventID>> (content);
                            Log.Write(LogLevel.DEBUG, "IDMap load event from file " + newCalendarID.sMappingFile);
                        }
                        else
                            newCalendarID.stEventIDs = new List<EventID>();

                    }catch
                    {
                        newCalendarID.stEventIDs = new List<EventID>();
                    }

                }
            }
            return newCalendarID;

        }

        /// <summary>
        /// Same find-or-create as the overload above, built from explicit values. nLastModifyTime
        /// is not set here.
        /// </summary>
        public static CalendarID addCalendar(string entryID, string calendarID, GALLALIACalendarType type, string displayNameAtOutlook, GALLALIACalendarRight right = GALLALIACalendarRight.WRITE, int metadata = 1)
        {
            CalendarID newCalendarID = null;
            try
            {
                newCalendarID = CalendarIDMapList.Find(x => x.sRDOEntryID == entryID || (x.sGALLALIACalendarID == calendarID && x.nType == type));
            }
            catch (ArgumentNullException) { }
            catch (Exception e)
            {
                Log.Write(LogLevel.ERROR, "Exception: " + e.Message);
                return null;
            }

            if (newCalendarID == null)
            {
                newCalendarID = new CalendarID();
                newCalendarID.sRDOEntryID = entryID;
                newCalendarID.sGALLALIACalendarID = calendarID;
                newCalendarID.nType = type;
                newCalendarID.sDisplayNameAtOutlook = displayNameAtOutlook;
                newCalendarID.nMetadata = metadata;
                newCalendarID.nRight = right;
                newCalendarID.bFullSynced = false;
                CalendarIDMapList.Add(newCalendarID);
                string mappingfile = getMappingFilePath(newCalendarID);
                if (Util.CheckFileExist(mappingfile))
                {
                    newCalendarID.sMappingFile = mappingfile;
                    string content = Util.readFromFile(newCalendarID.sMappingFile, false);
                    try
                    {
                        if (!string.IsNullOrEmpty(content))
                        {
                            newCalendarID.stEventIDs = Util.Deserialize<List<EventID>>(content);
                            Log.Write(LogLevel.DEBUG, "IDMap load event from file " + newCalendarID.sMappingFile);
                        }
                        else
                            newCalendarID.stEventIDs = new List<EventID>();

                    }
                    catch
                    {
                        newCalendarID.stEventIDs = new List<EventID>();
                    }

                }
            }
            return newCalendarID;
        }


        /// <summary>
        /// Find-or-create within one calendar. An existing entry matches by entry ID, or by event
        /// ID under the same parent. It is returned without updating its times or ExDates. Returns
        /// null when the calendar is not registered.
        /// </summary>
        public static EventID addEvent(string entryID, int eventID, string calendarID, GALLALIACalendarType type, int last_modify_time, int last_sync_time, List<int> ex_dates = null)
        {
            CalendarID stparent = getCalendarID(calendarID, type);
            if (stparent == null) return null;
            EventID newEventID = null;
            if (stparent.stEventIDs == null)
                stparent.stEventIDs = new List<EventID>();
            try
            {
                newEventID = stparent.stEventIDs.Find(x => x.sRDOEntryID == entryID || (x.nGALLALIAEventID == eventID && x.stParent.sRDOEntryID == stparent.sRDOEntryID));
            }
            catch (Exception e)
            {
                Log.Write(LogLevel.ERROR, "Exception: " + e.Message);
                return null;
            }
            if (newEventID == null)
            {
                newEventID = new EventID();
                newEventID.sRDOEntryID = entryID;
                newEventID.nGALLALIAEventID = eventID;
                newEventID.stParent = stparent;
                newEventID.nLastModifyTime = last_modify_time;
                newEventID.nLastSyncTime = last_sync_time;
                // The caller's list is stored as given, not copied, so later changes to it show in
                // the entry.
                if (ex_dates != null) newEventID.ExDates = ex_dates;
                else newEventID.ExDates = new List<int>();
                stparent.stEventIDs.Add(newEventID);
            }
            return newEventID;
        }

        /// <summary>
        /// Deletes the events file first, then every registry entry with the same entry ID. A null
        /// id raises an exception that becomes false.
        /// </summary>
        public static bool removeCalendar(CalendarID id, bool bDeleteMapfile = true)
        {
            try
            {
                // remove mapfile
                if (bDeleteMapfile) Util.deleteFile(id.sMappingFile);

                // remove calendarID
                CalendarIDMapList.RemoveAll(x => x.sRDOEntryID == id.sRDOEntryID);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool removeCalendar(string calendarID, GALLALIACalendarType type, bool bDeleteMapfile = true)
        {
            try
            {
                // An unknown ID-and-type pair makes Find return null, and reading sRDOEntryID on
                // it throws, which gives false. The entry-ID overload's own result is not passed
                // on.
                string entryid = CalendarIDMapList.Find(x => x.sGALLALIACalendarID == calendarID && x.nType == type).sRDOEntryID;
                removeCalendar(entryid, bDeleteMapfile);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool removeCalendar(Tuple<string, GALLALIACalendarType> tuple, bool bDeleteMapfile = true)
        {
            return removeCalendar(tuple.Item1, tuple.Item2, bDeleteMapfile);
        }

        public static bool removeCalendar(string RDOentryID, bool bDeleteMapfile = true)
        {
            try
            {
                // An unknown entry ID passes null on, and the CalendarID overload reports false.
                CalendarID id = CalendarIDMapList.Find(x => x.sRDOEntryID == RDOentryID);
                return removeCalendar(id, bDeleteMapfile);
            }
            catch
            {
                return false;
            }
        }

        public static bool removeEvent(EventID eventID)
        {
            // The parent is looked up again in the registry by ID and type. The result is true
            // whether or not anything was removed. A null eventID or stParent throws out of this
            // method.
            CalendarID stparent = getCalendarID(eventID.stParent.sGALLALIACalendarID, eventID.stParent.nType);
            if (stparent != null && stparent.stEventIDs != null)
                stparent.stEventIDs.RemoveAll(x => x.sRDOEntryID == eventID.sRDOEntryID);
            return true;
        }


        /// <summary>
        /// With bSameParent, the parent of the first entry is resolved once and every entry is
        /// removed from it. Otherwise each entry is removed through removeEvent. Null or empty
        /// input returns true. The result is false if any removal threw.
        /// </summary>
        public static bool removeEvents (List<EventID> eventIDs, bool bSameParent = false)
        {
            bool ret = true;
            if (eventIDs == null) return true;
            if (eventIDs.Count == 0) return true;
            // Runs outside the try, so a first entry with a null stParent throws to the caller.
            CalendarID parent = getCalendarID(eventIDs[0].stParent.sGALLALIACalendarID, eventIDs[0].stParent.nType);
            foreach (EventID eventID in eventIDs)
            {                
                try
                {
                    if (bSameParent)
                    {
                        if (parent != null && parent.stEventIDs != null)
                            parent.stEventIDs.RemoveAll(x => x.sRDOEntryID == eventID.sRDOEntryID);
                    }
                    else
                    {
                        removeEvent(eventID);
                    }
                    ret &= true;
                }
                catch (Exception e)
                {
                    Log.Write(LogLevel.ERROR, "remove event fail from event ID fail {0} {1} exception:{2}",
                       eventID.nGALLALIAEventID, eventID.sRDOEntryID, e.Message);
                    ret = false;
                }               
            }
            return ret;
        }

        /// <summary>
        /// Mapping outlook calendar id to GALLALIA calendar id
        /// </summary>
        public static CalendarID EntryIDToGallaliaCalendarID(string entryID)
        {
            // Null when no calendar has that entry ID, or when the registry is not loaded.
            try
            {
                return CalendarIDMapList.Find(x => x.sRDOEntryID == entryID);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Mapping GALLALIA calendar id to outlook calendar id entry id
        /// </summary>
        public static string GALLALIACalendarIDToEntryID(string calendarID, GALLALIACalendarType type)
        {
            try
            {
                // An unknown pair throws on .sRDOEntryID, which is caught, and null is returned.
                return CalendarIDMapList.Find(x => x.sGALLALIACalendarID == calendarID && x.nType == type).sRDOEntryID;
            }
            catch
            {
                return null;
            }
        }

        public static string GALLALIACalendarIDToEntryID(Tuple<string, GALLALIACalendarType> tuple)
        {
            return GALLALIACalendarIDToEntryID(tuple.Item1, tuple.Item2);
        }

        /// <summary>
        /// Mapping entry id to GALLALIA id
        /// </summary>
        public static EventID EntryIDToGALLALIAEventID(string sEntryID, string sParentCalendarID, GALLALIACalendarType stParentType)
        {
            try
            {
                CalendarID stParent = getCalendarID(sParentCalendarID, stParentType);
                // The search covers only the given calendar's events. An unknown calendar gives
                // null.
                return stParent.stEventIDs.Find(x => x.sRDOEntryID == sEntryID);
            }
            catch
            {
                return null;
            }
        }

        public static string GALLALIAEventIDToEntryID(int nEventID, CalendarID stParent)
        {
            try
            {
                // Also requires the event's parent entry ID to equal stParent's. A missing event
                // gives null.
                return stParent.stEventIDs.Find(x => x.stParent.sRDOEntryID == stParent.sRDOEntryID && x.nGALLALIAEventID == nEventID).sRDOEntryID;
            }
            catch
            {
                return null;
            }
        }

        public static List<int> getExDateEventIDs(EventID stEventID)
        {
            return getExDateEventIDs(stEventID.nGALLALIAEventID, stEventID.stParent.sGALLALIACalendarID, stEventID.stParent.nType);
        }

        public static List<int> getExDateEventIDs(int nEventID, string sParentCalendarID, GALLALIACalendarType stParentType)
        {
            try
            {
                CalendarID stParent = getCalendarID(sParentCalendarID, stParentType);
                // Besides the event ID, the event's own parent ID and type must equal the
                // requested ones. When nothing matches, found is null, the read throws, and null
                // is returned after logging.
                EventID found = stParent.stEventIDs.Find(x => x.nGALLALIAEventID == nEventID && x.stParent.sGALLALIACalendarID == sParentCalendarID && x.stParent.nType == stParentType);
                return found.ExDates;
            }
            catch
            {
                Log.Write(LogLevel.ERROR, "Cannot get exDate before event add into eventIDMapList");
                return null;
            }
        }

        public static bool addExDateOfEvent(EventID stEventID, int exDateEventID)
        {
            return addExDateOfEvent(stEventID.nGALLALIAEventID, stEventID.stParent.sGALLALIACalendarID, stEventID.stParent.nType, exDateEventID);
        }

        public static bool addExDateOfEvent(int nEventID, string sParentCalendarID, GALLALIACalendarType stParentType, int exDateEventID)
        {
            try
            {
                CalendarID stParent = getCalendarID(sParentCalendarID, stParentType);
                EventID found = stParent.stEventIDs.Find(x => x.nGALLALIAEventID == nEventID && x.stParent.sGALLALIACalendarID == sParentCalendarID && x.stParent.nType == stParentType);
                // Duplicates are not checked, so adding the same ID twice stores it twice.
                found.ExDates.Add(exDateEventID);
                return true;
            }
            catch
            {
                Log.Write(LogLevel.ERROR, "Add exDate before event add into eventIDMapList");
                return false;
            }
        }

        /// <summary>
        /// Reports a lookup exception and a missing event the same way, with a log entry and false.
        /// A null exDateEventIDs, or a null ExDates, throws out of this method.
        /// </summary>
        public static bool addExDatesOfEvent(int nEventID, string sParentCalendarID, GALLALIACalendarType stParentType, List<int> exDateEventIDs)
        {
            EventID found = null;
            CalendarID stParent;
            
            try
            {
                stParent = getCalendarID(sParentCalendarID, stParentType);
                found = stParent.stEventIDs.Find(x => x.nGALLALIAEventID == nEventID && x.stParent.sGALLALIACalendarID == sParentCalendarID && x.stParent.nType == stParentType); 
            }
            catch
            {
                Log.Write(LogLevel.ERROR, "Add exDate before event add into eventIDMapList");
                return false;
            }

            if (found == null)
            {
                Log.Write(LogLevel.ERROR, "Add exDate before event add into eventIDMapList");
                return false;
            }

            foreach (int exDateEventID in exDateEventIDs)
            {
                found.ExDates.Add(exDateEventID);
            }
            return true;
        }

        public static bool removeExDateOfEvent(EventID stEventID, int exDateEventID)
        {
            return removeExDateOfEvent(stEventID.nGALLALIAEventID, stEventID.stParent.sGALLALIACalendarID, stEventID.stParent.nType, exDateEventID);
        }

        public static bool removeExDateOfEvent(int eventID, string sParentCalendarID, GALLALIACalendarType stParentType, int exDateEventID)
        {
            try
            {
                CalendarID stParent = getCalendarID(sParentCalendarID, stParentType);
                EventID found = stParent.stEventIDs.Find(x => x.nGALLALIAEventID == eventID && x.stParent.sGALLALIACalendarID == sParentCalendarID && x.stParent.nType == stParentType);
                // List.Remove drops only the first occurrence. A value that is not present still
                // returns true.
                found.ExDates.Remove(exDateEventID);
                return true;
            }
            catch
            {
                Log.Write(LogLevel.ERROR, "Cannot remove exDate before event add into eventIDMapList");
                return false;
            }
        }

        /// <summary>
        /// Set path for load and saving IDMap dynamically
        /// </summary>
        public static void setFilepath(string path)
        {
            filepath = path;
        }

        public static bool loadFromFile(string path = null)
        {
            // This local shadows the static field, so a path given here is used for this load
            // only, and saving still uses the static filepath.
            string filepath = string.IsNullOrEmpty(path) ? IDMap.filepath : path;
            if (string.IsNullOrEmpty(filepath))
            {
                Log.Write(LogLevel.ERROR, "Cannot get IDMap path");
                return false;
            }
            bool bAllSuccess = true;
            string sIDMapContent = Util.readFromFile(filepath + "_calendar", false);
            try
            {
                // An empty or unreadable calendar file leaves an empty registry and returns false.
                if (!string.IsNullOrEmpty(sIDMapContent))
                {
                    CalendarIDMapList = Util.Deserialize<List<CalendarID>>(sIDMapContent);
                    Log.Write(LogLevel.DEBUG, "IDMap load calendar from file " + filepath + "_calendar");
                }
                else
                {
                    CalendarIDMapList = new List<CalendarID>();
                    bAllSuccess = false;
                }
            }
            catch
            {
                CalendarIDMapList = new List<CalendarID>();
                bAllSuccess = false;
            }
            if (CalendarIDMapList == null) CalendarIDMapList = new List<CalendarID>();
            Log.Write(LogLevel.DEBUG, "finish check calendar IDMap");
            // An empty registry resets everything: the calendar file, every *_events file in the
            // same directory, and, through RDOUtil, all GALLALIA calendars.
            if (CalendarIDMapList.Count == 0)
            {
                Util.deleteFile(filepath + "_calendar");
                string dir = Path.GetDirectoryName(filepath);
                string[] files = Directory.GetFiles(dir, "*_events");
                foreach (string file in files) Util.deleteFile(file);
                RDOUtil.removeAllGALLALIACalendar();
                bAllSuccess = false;
            }

            foreach (CalendarID id in CalendarIDMapList)
            {
                // Each calendar's events are read from the path recorded in the calendar file. An
                // empty events file gives an empty list without failing. A parse error gives an
                // empty list and makes the result false.
                string sEventIDMapContent = Util.readFromFile(id.sMappingFile, false);
                try
                {
                    if (!string.IsNullOrEmpty(sEventIDMapContent))
                    {
                        id.stEventIDs = Util.Deserialize<List<EventID>>(sEventIDMapContent);
                        Log.Write(LogLevel.DEBUG, "IDMap load event from file " + id.sMappingFile);
                    }
                    else
                        id.stEventIDs = new List<EventID>();

                }
                catch
                {
                    id.stEventIDs = new List<EventID>();
                    bAllSuccess = false;
                }
            }
            return bAllSuccess;
        }

        /// <summary>
        /// Writes every calendar's events first, then the calendar list. sMappingFile is recomputed
        /// from the current filepath before the list is serialized, so the saved list points at the
        /// files just written. A failed write makes the result false, but the remaining writes
        /// still run.
        /// </summary>
        public static bool saveIDMapToFile()
        {
            if (string.IsNullOrEmpty(filepath))
            {
                Log.Write(LogLevel.ERROR, "Cannot get IDMap path");
                return false;
            }

            bool bAllSuccess = true;
            // A registry that was never loaded writes nothing and reports true.
            if (CalendarIDMapList != null)
            {
                foreach (var item in CalendarIDMapList)
                {
                    string str = Util.Serialize<List<EventID>>(item.stEventIDs);
                    item.sMappingFile = getMappingFilePath(item);
                    bAllSuccess &= Util.writeToFile(str, item.sMappingFile, false);
                }
                string str2 = Util.Serialize<List<CalendarID>>(CalendarIDMapList);
                bAllSuccess &= Util.writeToFile(str2, filepath + "_calendar", false);

            }
            return bAllSuccess;
        }

        /// <summary>
        /// Uses the filepath argument rather than the static path. Throws if the registry is not
        /// loaded. Any failed delete makes the result false.
        /// </summary>
        public static bool clearIDMapFile(string filepath)
        {
            bool bAllSuccess = true;
            CalendarIDMapList.Clear();
            bAllSuccess &= Util.deleteFile(filepath + "_calendar");
            string dir = Path.GetDirectoryName(filepath);
            string[] files = Directory.GetFiles(dir, "*_events");
            foreach (string file in files)
            {
                bAllSuccess &= Util.deleteFile(file);
            }
            return bAllSuccess;
        }

        static string getMappingFilePath(CalendarID id)
        {
            // With filepath "dir\idmap" and entry ID "00AB", this gives "dir\idmap_00AB_events",
            // which matches the *_events pattern used when clearing.
            return filepath + "_" + id.sRDOEntryID + "_events";
        }

        public static int nMaxEventModifyTime = -1; 
    }
}
