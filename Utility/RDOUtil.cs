/*
 * Mirrors calendars and events from the GALLALIA server into Outlook through a single shared
 * Redemption RDO session, which is opened when Profile is assigned. The import methods look up
 * each server calendar or event in IDMap to decide whether to create a new Outlook folder or item
 * or to rewrite the one recorded there, and they write the new Outlook entry IDs and timestamps
 * back into IDMap. Calendar-level calls must run before event-level calls, because event imports
 * need the parent calendar's CalendarID already in IDMap. All methods are static and report
 * failure through the shared errorNum field as well as a bool result.
 */
using Redemption;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Windows;

namespace Utility
{
    /// <summary>
    /// Holds no instance state: every member is static and shares _session and errorNum. Most
    /// public operations set errorNum to SUCCESS on entry and to a specific code on failure, so a
    /// caller must read errorNum right after a false return, before the next call overwrites it.
    /// </summary>
    public class RDOUtil
    {
        /// <summary>
        /// error
        /// </summary>
        public static RDOUtilError errorNum = RDOUtilError.SUCCESS;

        /// <summary>
        /// session
        /// </summary>
        private static RDOSession _session = null;

        /// <summary>
        /// profile name
        /// </summary>
        private static string _profile;

        /// <summary>
        /// profile name. It is useless with Outlook now.
        /// </summary>
        public static String Profile
        {
            // Returns the stored name, which is null after a failed logon because the setter
            // clears it.
            get
            {
                return _profile;
            }

            // Assigning a profile always tears down any existing session and logs on again, even
            // when the same name is assigned twice.
            set
            {
                _profile = value;

                // Errors from logging off the old session are swallowed so that a broken session
                // cannot block opening a new one.
                try
                {
                    if (null != _session)
                    {
                        _session.Logoff();
                    }
                }
                catch
                { }

                // Logon takes the profile name and five optional arguments, all passed as
                // Missing.Value. On success errorNum is left as it was, so a failure code from an
                // earlier call is not cleared here.
                try
                {
                    //Create a new RDO session object
                    _session = new RDOSession();

                    //logon to outlook profile
                    _session.Logon(_profile, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                }
                catch
                {
                    //occur exception if no outlook setting
                    _session = null;
                    // Clearing the profile makes importGALLALIACalendar fail its blank-profile
                    // check with ERR_NEED_PROFILE until a working profile is assigned.
                    _profile = null;
                    errorNum = RDOUtilError.ERR_INVALID_PROFILE;

                    // Logs the requested value, because _profile has already been cleared at this
                    // point.
                    Log.Write(Utility.LogLevel.ERROR, "Create session of profile {0} fail.", value);
                }
            }
        }

        #region Calendar

        /// <summary>
        /// Import gallalia calendar
        /// 1.if specified id in gallaliaCalendars can be found exactly in outlook's calendar list,
        /// import event to this calendar.
        /// 2.if not, create a new calendar then import event to it.
        /// </summary>
        /// <param name="M2Kcalendar">Specified gallalia calnedar</param>
        /// <param name="bUseDefaultCalendar">default calendar is used to save events</param>
        /// <returns>sucess or fail</returns>
        static public bool importGALLALIACalendar(GALLALIACalendar M2Kcalendar, bool bUseDefaultCalendar = false)
        {
            // Calendar import entry point. It checks arguments, then delegates to
            // addGALLALIACalendar or modifyGALLALIACalendar, both of which assume _session is
            // non-null, so the checks below must run first.
            RDOUtil.errorNum = RDOUtilError.SUCCESS;

            if (M2Kcalendar == null)
            {
                RDOUtil.errorNum = RDOUtilError.ERR_PARAM;
                return false;
            }

            // Unlike the event imports, this method needs both a non-blank profile name and a live
            // session, and both failures map to ERR_NEED_PROFILE.
            if (String.IsNullOrWhiteSpace(RDOUtil.Profile))
            {
                RDOUtil.errorNum = RDOUtilError.ERR_NEED_PROFILE;
                return false;
            }

            if (!checkSession())
            {
                RDOUtil.errorNum = RDOUtilError.ERR_NEED_PROFILE;
                return false;
            }

            //Already sync to outlook
            string sEntryID = IDMap.GALLALIACalendarIDToEntryID(M2Kcalendar.sID, M2Kcalendar.Type);

            #region Sync
            // An empty entry ID means IDMap has no Outlook folder for this server calendar and
            // type yet. The add path creates the folder and registers it, while the modify path
            // relies on the IDMap entry found here.
            if (String.IsNullOrWhiteSpace(sEntryID))
            {
                return addGALLALIACalendar(M2Kcalendar, bUseDefaultCalendar);
            }
            else
            {                
                return modifyGALLALIACalendar(M2Kcalendar, bUseDefaultCalendar);
            }
            #endregion
        }

        /// <summary>
        /// Add gallalia event into outlook. NEED call in Main Thread
        /// </summary>
        /// <param name="M2Kevent">(in)gallalia event with calendar id.</param>
        /// <returns></returns>
        public static bool importGALLALIAEvent(GALLALIAEvent M2Kevent)
        {
            // Imports a single event. It finds the parent calendar through the event's calendar ID
            // and the type derived from its feed string, then adds or rewrites the Outlook item.
            RDOUtil.errorNum = RDOUtilError.SUCCESS;

            if (M2Kevent == null)
            {
                RDOUtil.errorNum = RDOUtilError.ERR_PARAM;
                return false;
            }

            if (!checkSession())
            {
                RDOUtil.errorNum = RDOUtilError.ERR_NEED_PROFILE;
                return false;
            }

            CalendarID cID;
            // The calendar type is derived from sFeeds, so the same sCalendarID under a different
            // feed type resolves to a different CalendarID entry.
            cID = IDMap.getCalendarID(M2Kevent.sCalendarID, GALLALIACalendar.getCalendarTypeFromFeed(M2Kevent.sFeeds));
            if (cID == null)
            {
                RDOUtil.errorNum = RDOUtilError.ERR_INVALID_PARENT_CALENDAR;
                return false;
            }

            //already copy to outlook
            string sEntryID = IDMap.GALLALIAEventIDToEntryID(M2Kevent.nID, cID);
            // No mapped entry ID means the event was never copied to Outlook, so a new item is
            // created in the parent calendar folder.
            if (String.IsNullOrEmpty(sEntryID))
            {
                return addEventIntoCalendarById(M2Kevent, cID.sRDOEntryID);
            }
            else
            {
                //try to update item
                bool b = modifyGALLALIAEventInCalendar(M2Kevent, sEntryID, cID.sRDOEntryID);
                // If IDMap has an entry ID but the Outlook item can no longer be found (for
                // example, the user deleted it), the event is recreated instead of failing. Any
                // other failure code is returned as is.
                if (b == false && RDOUtil.errorNum == RDOUtilError.ERR_MISSING_ITEM)
                {
                    return addEventIntoCalendarById(M2Kevent, cID.sRDOEntryID);
                }
                else
                    return b;
            }
        }

        /// <summary>
        /// import gallalia events
        /// </summary>
        /// <param name="M2Kevents">gallalia events</param>
        /// <param name="calendar">calendar to import</param>
        /// <param name="worker">used to update progressbar</param>
        /// <returns></returns>
        public static bool importGALLALIAEvents(List<GALLALIAEvent> M2Kevents, GALLALIACalendar calendar, int nNewestModifyTime = -1, BackgroundWorker worker = null)
        {
            // Bulk import for one calendar. Events are filtered to those changed since the last
            // sync once the calendar has been fully synced, then each is added or rewritten.
            // Progress is reported over the first half (0–50) of the worker's range.
            RDOUtil.errorNum = RDOUtilError.SUCCESS;

            //1. checkout param
            if ((M2Kevents == null) || (calendar == null))
            {
                RDOUtil.errorNum = RDOUtilError.ERR_PARAM;
                Log.Write(LogLevel.ERROR, "Error input in importGALLALIAEvents");
                return false;
            }

            if (!checkSession())
            {
                RDOUtil.errorNum = RDOUtilError.ERR_NEED_PROFILE;
                Log.Write(LogLevel.ERROR, "Should set profile");
                return false;
            }

            // A missing CalendarID and a CalendarID without an Outlook entry ID both fail here
            // with ERR_INVALID_PARENT_CALENDAR, before Outlook is touched.
            CalendarID cID = IDMap.getCalendarID(calendar.sID, calendar.Type);
            string sEntryID = cID == null ? null : cID.sRDOEntryID;
            if (String.IsNullOrEmpty(sEntryID))
            {
                RDOUtil.errorNum = RDOUtilError.ERR_INVALID_PARENT_CALENDAR;
                Log.Write(LogLevel.ERROR, "Parent calendar doesn't exist in ID map ({0})", sEntryID);
                return false;
            }
            //parent calendar
            RDOFolder rpCalendar = RDOUtil.getGALLALIACalendarByEntryID(sEntryID);
            // IDMap may still name a folder that has since been removed from Outlook, so presence
            // in the map is not enough.
            if (rpCalendar == null)
            {
                RDOUtil.errorNum = RDOUtilError.ERR_MISSING_CALENDAR;
                Log.Write(LogLevel.ERROR, "Parent calendar doesn't exist in outlook ({0})", sEntryID);
                return false;
            }

            //2. update all events in gallalia calendar
            int nPercent = 0;
            int nFinish = 0;

            // Before the first complete pass (bFullSynced false) every event is processed.
            // Afterwards only events with nLastModifyTime greater than nNewestModifyTime are
            // processed. With the default of -1, any event whose time is 0 or more passes the
            // filter.
            List<GALLALIAEvent> listUpdate = cID.bFullSynced ? M2Kevents.FindAll(item => item.nLastModifyTime > nNewestModifyTime) : M2Kevents;

            // This tuple travels as the userState of every progress report so the listener can
            // tell which calendar the percentage belongs to.
            Tuple<string, GALLALIACalendarType> t = new Tuple<string, GALLALIACalendarType>(calendar.sID, calendar.Type);

            foreach (var item in listUpdate)
            {
                //update IDMap's max event's modify time
                if (item.nLastModifyTime > IDMap.nMaxEventModifyTime)
                {
                    // Keeps a running maximum of server modification times across all imports. It
                    // is updated before the add or modify, so it advances even for events that
                    // then fail.
                    IDMap.nMaxEventModifyTime = item.nLastModifyTime;
                }

                //find the event in ID map
                EventID eID = IDMap.getEventID(item.nID, cID.sGALLALIACalendarID, cID.nType);
                string sRDOEntryID = IDMap.GALLALIAEventIDToEntryID(item.nID, cID);

                // No Outlook entry ID for this event means it has not been copied yet, so a new
                // appointment is created in rpCalendar.
                if (string.IsNullOrEmpty(sRDOEntryID))
                {
                    if (addEventIntoCalendar(item, rpCalendar))
                    {
                        // nFinish counts only successful adds and modifies. It drives both the
                        // periodic save below and the final debug log.
                        nFinish++;
                        //save IDMAP to file every 100 events
                        if (nFinish % 100 == 0)
                        {
                            // Writes the map to disk at every 100th successful add (100, 200, …).
                            // Successful modifies also raise nFinish, so a save happens when the
                            // combined count crosses a multiple of 100 on an add.
                            Utility.IDMap.saveIDMapToFile();
                        }
                    }
                }
                else
                {
                    //if modification fail
                    if (!modifyGALLALIAEventInCalendar(item, sRDOEntryID, rpCalendar))
                    {
                        // The mapped Outlook item is gone. What happens next depends on whether
                        // this user may delete the event on the server.
                        if (RDOUtil.errorNum == RDOUtilError.ERR_MISSING_ITEM)
                        {
                            //jump over read-only calendar. and need to delete it now.
                            if ((calendar.Right == GALLALIACalendarRight.READ) ||
                                (calendar.Right == GALLALIACalendarRight.WRITE_SELF && !item.sOrganizer.Contains(GALLALIAUtil.getAccountSetting().sEmail)))
                            {
                                // With read-only rights, or write-own-only rights on an event
                                // organised by someone else, the deletion in Outlook cannot be
                                // applied to the server. The stale mapping is therefore dropped
                                // and the event re-added from server data, and a Delete
                                // notification is sent.
                                Log.Write(LogLevel.INFO, "User has no right to remove event '{0}' in '{1}'",
                                    item.sSummary, calendar.sDisplayName);

                                //删除ID映射表的钩子
                                IDMap.removeEvent(eID);
                                //找到这个item重新加到一次
                                addEventIntoCalendar(item, rpCalendar);

                                GALLALIAMail.SendNotification(item, calendar, NotifyType.Delete, GALLALIAUtil.getAccountSetting());
                            }
                            else
                            {
                                // The user could have deleted this event on the server, so the
                                // missing item is only logged and the mapping is left in place.
                                Log.Write(LogLevel.INFO, "Cannot update a removed event in "
                                    + sRDOEntryID + "in calendar" + calendar.sDisplayName);
                            }
                        }
                        else
                            Log.Write(Utility.LogLevel.INFO, "Cannot modify event "
                                    + sRDOEntryID + "in calendar" + calendar.sDisplayName);
                    }
                    else
                    {
                        nFinish++;
                    }
                }
                // nPercent counts every processed event, successful or not, so progress always
                // reaches the end of the list.
                nPercent++;
                if (worker != null)
                {
                    // Integer maths scales the position into 0–50. For example, with 10 events,
                    // after the 5th one 5*100/10/2 = 25. The loop body runs only when the list is
                    // non-empty, so Count is never zero here.
                    worker.ReportProgress(nPercent * 100 / listUpdate.Count / 2, t);
                }
            }
            // With an empty update list, the loop never runs, yet the calendar is still marked as
            // fully synced and the method returns true.
            Log.Write(LogLevel.DEBUG,
                    "Try to import {0} events in {1}, and finish {2} events",
                    listUpdate.Count, calendar.sDisplayName, nFinish);

            if (worker != null)
            {
                // Sends the end of this half explicitly, since integer rounding can leave the last
                // in-loop report below 50.
                worker.ReportProgress(50, t);
            }

            // From now on, later calls process only events newer than nNewestModifyTime (see the
            // filter above). The flag is set even if individual events failed, because those
            // failures are only logged.
            cID.bFullSynced = true;
            return true;
        }
        /// <summary>
        /// Modify calendar
        /// </summary>
        /// <param name="M2Kcalendar"></param>
        /// <param name="bUseDefaultCalendar"></param>
        /// <returns></returns>
        public static bool modifyGALLALIACalendar(GALLALIACalendar M2Kcalendar, bool bUseDefaultCalendar = false)
        {
            // Updates an existing Outlook folder from server metadata. It expects the calendar to
            // be in IDMap already, which importGALLALIACalendar guarantees by calling it only when
            // an entry ID was found.
            RDOUtil.errorNum = RDOUtilError.SUCCESS;

            // The lookup result is dereferenced directly below without a null check.
            CalendarID cID = IDMap.getCalendarID(M2Kcalendar.sID, M2Kcalendar.Type);

            //主日历不更新修改时间
            if (M2Kcalendar.Type == GALLALIACalendarType.PERSONAL && M2Kcalendar.nModifyTime <= cID.nLastModifyTime)
            {
                // Personal calendars whose server modify time is not newer than the recorded one
                // are skipped entirely, without touching Outlook. Other calendar types are always
                // refreshed.
                return true;
            }

            string sEntryID = cID.sRDOEntryID;
            RDOFolder rCalendar = getGALLALIACalendarByEntryID(sEntryID);
            if (rCalendar == null)
            {
                RDOUtil.errorNum = RDOUtilError.ERR_MISSING_CALENDAR;
                return false;
            }
            // When events go into Outlook's default calendar, that folder's name and description
            // are not overwritten with server data.
            if (!bUseDefaultCalendar)
            {
                copyDataFromGallaliaCalendar(M2Kcalendar, rCalendar);
            }

            //if metadata change, change every event's reminder properties
            if (cID.nMetadata != M2Kcalendar.nMetadata)
            {
                cID.nMetadata = M2Kcalendar.nMetadata;
                foreach (RDOAppointmentItem item in rCalendar.Items)
                {
                    item.ReminderOverrideDefault = true;
                    if (cID.nMetadata == 0)
                    {
                        item.ReminderSet = true;
                    }
                    else
                    {
                        item.ReminderSet = false;
                    }
                    // Each item is saved one at a time, so a failure partway leaves earlier items
                    // changed while cID.nMetadata already holds the new value.
                    item.Save();
                    // a reminder change of ours, not the user's: the next sync has nothing of it to upload
                    EventID eventID = IDMap.EntryIDToGALLALIAEventID(item.EntryID, M2Kcalendar.sID, M2Kcalendar.Type);
                    if (eventID != null)
                        eventID.nLastSyncTime = Util.datetime2Timestamp(item.LastModificationTime);
                }
            }

            // The folder is saved and the new modify time recorded only after all item updates, so
            // the skip check above sees the new time on the next call.
            rCalendar.Save();
            cID.nLastModifyTime = M2Kcalendar.nModifyTime;

            //update name at outlook
            cID.sDisplayNameAtOutlook = rCalendar.Name;
            return true;
        }

        /// <summary>
        /// Remove calendar by rdo id
        /// </summary>
        /// <param name="entryID">rdo entry id</param>
        /// <returns></returns>
        public static bool removeGALLALIACalendar(string entryID)
        {
            // Deletes an Outlook calendar folder by entry ID and removes its IDMap entry. Only
            // direct subfolders of the default calendar are searched, so the default calendar
            // itself can never be removed here.
            RDOUtil.errorNum = RDOUtilError.SUCCESS;

            if (!checkSession())
            {
                RDOUtil.errorNum = RDOUtilError.ERR_NEED_PROFILE;
                return false;
            }

            RDOFolder rCalendar = _session.GetDefaultFolder(rdoDefaultFolders.olFolderCalendar);

            RDOFolder rRemoveCalendar = null;
            foreach (RDOFolder folder in rCalendar.Folders)
            {
                if (folder.EntryID == entryID)
                {
                    rRemoveCalendar = folder;
                    break;
                }
            }

            if (rRemoveCalendar != null)
            {
                // The Outlook folder is deleted first and IDMap is updated only afterwards, so an
                // exception from Delete leaves the map unchanged.
                rRemoveCalendar.Delete();
                //remove entryid.
                IDMap.removeCalendar(entryID, true);
            }
            else
            {
                // An ID that matches no subfolder yields ERR_INVALID_ID and a false result, and
                // IDMap is not touched.
                RDOUtil.errorNum = RDOUtilError.ERR_INVALID_ID;
            }

            if (RDOUtil.errorNum != RDOUtilError.SUCCESS)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Modify RDOItem accroding to a m2ks
        /// </summary>
        /// <param name="M2Kevent">item in gallalia events</param>
        /// <param name="eventEntryID">rdo entryid; if null, use m2kevent.nid</param>
        /// <param name="calendarEntryID">calendar entryid</param>
        /// <param name="undo">recover event in backup</param>
        /// <returns></returns>
        public static bool modifyGALLALIAEventInCalendar(GALLALIAEvent M2Kevent, string eventEntryID, string calendarEntryID, bool undo = false)
        {
            // Resolves the calendar folder from its entry ID and passes it to the overload. If the
            // folder cannot be found, a null folder is passed, and the lookup there fails with
            // ERR_MISSING_ITEM.
            RDOUtil.errorNum = RDOUtilError.SUCCESS;

            RDOFolder rCalendar = getGALLALIACalendarByEntryID(calendarEntryID);

            return modifyGALLALIAEventInCalendar(M2Kevent, eventEntryID, rCalendar, undo);
        }

        /// <summary>
        /// Modify event in calendar
        /// </summary>
        /// <param name="M2Kevent"></param>
        /// <param name="eventEntryID">rdo entryid; if null, use m2kevent.nid</param>
        /// <param name="calendar"></param>
        /// <param name="undo">recover event in backup</param>
        /// <returns></returns>
        public static bool modifyGALLALIAEventInCalendar(GALLALIAEvent M2Kevent, string eventEntryID, RDOFolder calendar, bool undo = false)
        {
            // Rewrites an Outlook appointment from a server event. It does not edit in place: it
            // deletes the old item and creates a new one, so the Outlook entry ID changes and
            // IDMap is updated to match.
            RDOUtil.errorNum = RDOUtilError.SUCCESS;

            RDOAppointmentItem rOldItem = getAppointmentInCalendar(eventEntryID, calendar);
            if (rOldItem == null)
            {
                // This exact code is what importGALLALIAEvent and importGALLALIAEvents test to
                // decide whether to recreate the item.
                RDOUtil.errorNum = RDOUtilError.ERR_MISSING_ITEM;
                return false;
            }

            //check version
            //remove old item
            //add new item
            EventID eventID = null;
            try
            {
                eventID = IDMap.getEventID(M2Kevent.nID, M2Kevent.sCalendarID, GALLALIACalendar.getCalendarTypeFromFeed(M2Kevent.sFeeds));
            }
            catch
            {
                // A failed IDMap lookup returns false while errorNum still holds SUCCESS from the
                // reset above.
                return false;
            }
            // If IDMap has no EventID for this event, the method returns true without changing
            // Outlook.
            if (eventID != null)
            {
                // Only a strictly newer server modification time triggers the rewrite. undo forces
                // it regardless, for restoring an event from its backup copy.
                if (M2Kevent.nLastModifyTime > eventID.nLastModifyTime || undo)
                {
                    rOldItem.Delete();

                    // The replacement is added to the given calendar folder, not necessarily the
                    // folder the old item was found in.
                    RDOAppointmentItem rNewItem = (RDOAppointmentItem)calendar.Items.Add();

                    // hasAlarm is !undo, so a restored event is written without its server alarms
                    // and with the reminder switched off.
                    copyDataFromEventToRDOItem(M2Kevent, rNewItem, !undo);

                    eventID.nLastModifyTime = M2Kevent.nLastModifyTime;
                    // copyDataFromEventToRDOItem has already saved the item, so
                    // LastModificationTime and EntryID read here belong to the new item.
                    eventID.nLastSyncTime = Util.datetime2Timestamp(rNewItem.LastModificationTime);
                    eventID.sRDOEntryID = rNewItem.EntryID;

                    Log.Write(LogLevel.DEBUG, "modify event '{0}' to outlook '{1}'", rNewItem.Subject, calendar.Name);
                }
            }
            return true;
        }

        /// <summary>
        /// Remove GALLALIA event in gallalia calendar
        /// </summary>
        /// <param name="calendar_entryID"></param>
        /// <param name="entryID">rdo type</param>
        /// <returns></returns>
        public static bool removeGALLALIAEvent(string calendar_entryID, string entryID)
        {
            // Looks up the folder by entry ID, then scans its items for a matching EntryID and
            // deletes it. IDMap is left unchanged; callers that need the mapping removed do it
            // themselves.
            RDOUtil.errorNum = RDOUtilError.SUCCESS;

            if (!checkSession())
            {
                RDOUtil.errorNum = RDOUtilError.ERR_NEED_PROFILE;
                return false;
            }

            RDOFolder calendar = getGALLALIACalendarByEntryID(calendar_entryID);
            if (calendar == null)
            {
                RDOUtil.errorNum = RDOUtilError.ERR_MISSING_CALENDAR;
                return false;
            }
            RDOAppointmentItem remove_item = null;
            // A linear scan over all items in the folder. The overload below uses Items.Find for
            // the same lookup.
            foreach (RDOAppointmentItem item in calendar.Items)
            {
                if (item.EntryID == entryID)
                {
                    remove_item = item;
                    break;
                }
            }
            if (remove_item != null)
            {
                remove_item.Delete();
            }
            else
            {
                RDOUtil.errorNum = RDOUtilError.ERR_INVALID_ID;
            }

            if (RDOUtil.errorNum != RDOUtilError.SUCCESS)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Deletes one appointment by entry ID using an RDO SQL-style Find query. Any failure,
        /// including a Find that returns null and so makes Delete throw, is reported as
        /// ERR_RDO_ERROR.
        /// </summary>
        public static bool removeGALLALIAEvent(string entryID, RDOFolder calendar)
        {
            if (string.IsNullOrEmpty(entryID) || calendar == null)
            {
                errorNum = RDOUtilError.ERR_PARAM;
                return false;
            }

            try
            {
                // Single quotes in the ID are doubled so the value stays inside the quoted literal
                // of the query.
                RDOAppointmentItem rEvent = (RDOAppointmentItem)calendar.Items.Find(string.Format("SELECT * from Folder WHERE EntryID = '{0}'", entryID.Replace("'", "''")));
                rEvent.Delete();
            }
            catch
            {
                errorNum = RDOUtilError.ERR_RDO_ERROR;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes many events. With inSameCalendar, every event is assumed to live in the first
        /// event's parent folder, which is resolved only once. Otherwise each event's own parent is
        /// resolved per call.
        /// </summary>
        public static bool removeGALLALIAEvents(List<EventID> eventIDs, bool inSameCalendar = true)
        {
            bool b = true;
            int nFinish = 0;

            //1. checkout param
            if (eventIDs == null)
            {
                errorNum = RDOUtilError.ERR_PARAM;
                return false;
            }
            else if(eventIDs.Count == 0)
            {
                // An empty list succeeds without touching Outlook or errorNum.
                return true;
            }

            // Failures do not stop the loop: each failure clears b, and the remaining events are
            // still attempted.
            if (!inSameCalendar)
            {
                //each eventMIGHT in different calendar.
                foreach (var item in eventIDs)
                {
                    // This branch deletes only the Outlook items and leaves the IDMap entries in
                    // place.
                    if (removeGALLALIAEvent(item.stParent.sRDOEntryID, item.sRDOEntryID))
                    {
                        ++nFinish;
                    }
                    else
                    {
                        b = false;
                    }
                }
                Log.Write(Utility.LogLevel.DEBUG,
               string.Format("Try to delete {0} events, and finish {1} events",
               eventIDs.Count, nFinish));
                return b;
            }
            else
            {
                // If the first event's parent cannot be found, rpCalendar is null and every
                // removal below fails with ERR_PARAM.
                RDOFolder rpCalendar = getGALLALIACalendarByEntryID(eventIDs[0].stParent.sRDOEntryID);

                foreach (var item in eventIDs)
                {
                    if (removeGALLALIAEvent(item.sRDOEntryID, rpCalendar))
                    {
                        // The mapping is dropped only after the Outlook item was deleted, so a
                        // failed delete keeps the event mapped.
                        IDMap.removeEvent(item);
                        ++nFinish;
                    }
                    else
                    {
                        b = false;
                    }
                }

                Log.Write(Utility.LogLevel.DEBUG,
                string.Format("Try to delete {0} events in {1}, and finish {2} events",
                eventIDs.Count, rpCalendar == null ? null : rpCalendar.Name, nFinish));

                return b;
            }
        }

        #endregion

        #region others

        /// <summary>
        /// Get profile list on computer
        /// </summary>
        /// <returns>profiles on calendar</returns>
        public static List<String> getProfiles()
        {
            // Reads the profile names known to this machine through the current session, or
            // through a fresh unlogged-on session when none exists yet. This makes it usable
            // before any Profile is set.
            RDOUtil.errorNum = RDOUtilError.SUCCESS;

            RDOProfiles rProfiles = (_session ?? new RDOSession()).Profiles;

            List<string> sList = new List<string>();

            // RDO collections are indexed from 1, so the loop runs from 1 to Count inclusive.
            for (int i = 1; i <= rProfiles.Count; i++)
            {
                sList.Add(rProfiles[i]);
            }
            return sList;
        }

        /// <summary>
        /// Get all time zones output ouotlook
        /// </summary>
        /// <returns></returns>
        public static RDOTimeZones getAllTimeZones()
        {
            // Time zones are available only after a successful logon, and the method returns null
            // otherwise.
            if (null == _session)
            {
                return null;
            }

            return _session.TimeZones;
        }

        /// <summary>
        /// 获取指定 RDO 日历的日程列表
        /// </summary>
        /// <param name="entryID"></param>
        /// <returns>日程列表。日程对象的属性即是 RDO 属性列表中定义的属性值</returns>
        public static RDOItems getAppointmentsInCalendar(string entryID)
        {
            // Returns the items of the default calendar or one of its direct subfolders. It
            // returns null when there is no session or no folder matches.
            RDOUtil.errorNum = RDOUtilError.SUCCESS;

            if (!checkSession())
            {
                RDOUtil.errorNum = RDOUtilError.ERR_NEED_PROFILE;
                return null;
            }

            RDOFolder RDOCalendar = _session.GetDefaultFolder(rdoDefaultFolders.olFolderCalendar);

            RDOFolder rCalendar = null;

            RDOItems rItems = null;

            // The default calendar is checked first because it is not among its own Folders.
            if (RDOCalendar.EntryID == entryID)
                rCalendar = RDOCalendar;
            else
            {
                // Deeper nested folders are not searched. Folders is re-read on each comparison,
                // with 1-based indexing.
                for (int l = 1; l <= RDOCalendar.Folders.Count; l++)
                {
                    if (RDOCalendar.Folders[l].EntryID == entryID)
                    {
                        rCalendar = RDOCalendar.Folders[l];
                        break;
                    }
                }
            }

            if (rCalendar != null)
            {
                rItems = rCalendar.Items;
            }
            return rItems;
        }

        /// <summary>
        /// Check whether calendar with entryid exists
        /// </summary>
        /// <param name="entryID"></param>
        /// <returns></returns>
        public static bool isGALLALIACalendarExist(string entryID)
        {
            // Uses the same default-calendar-then-direct-subfolders search as
            // getGALLALIACalendarByEntryID, so a missing session or an empty ID also reports
            // false.
            RDOFolder rCalendar = getGALLALIACalendarByEntryID(entryID);
            if (rCalendar != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Remove all gallalia calendar from outlook
        /// </summary>
        public static void removeAllGALLALIACalendar()
        {
            // Deletes every direct subfolder of the default calendar whose Description is the
            // marker written by copyDataFromGallaliaCalendar. The default calendar itself also
            // receives the marker in addGALLALIACalendar, but it is never a subfolder here, so it
            // is never deleted.
            if (_session == null)
            {
                RDOUtil.errorNum = RDOUtilError.ERR_NEED_PROFILE;
                return;
            }

            try
            {
                RDOFolder rCalendar = _session.GetDefaultFolder(rdoDefaultFolders.olFolderCalendar);

                RDOFolders rFolders = rCalendar.Folders;
                foreach (RDOFolder folderTemp in rFolders)
                {
                    if (folderTemp.Description == "mail2000")
                    {
                        folderTemp.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Remove all gallalia calendar fail: " + ex.Message);
            }
        }

        /// <summary>
        /// Clear usage reference in RDOUtil
        /// This fuction must be call when programe exits,
        /// and no other datas in RDO can destroy.
        /// </summary>
        public static void Clear()
        {
            // After this, checkSession fails until Profile is assigned again. If Logoff throws,
            // _session stays as it was.
            if (null != _session)
            {
                try
                {
                    _session.Logoff();
                    _session = null;
                }
                catch
                { }
            }
        }

        /// <summary>
        /// 除去Name后缀的编号
        /// </summary>
        /// <param name="nameAtOutlook"></param>
        /// <returns></returns>
        public static string getOriginName(string nameAtOutlook, GALLALIACalendarType type)
        {
            // Strips the localised type suffix that getNameInOutlook appends, then any trailing
            // numbering in parentheses. For example, "Work (2) - <personal suffix>" becomes "Work
            // (2)" and then "Work ", keeping the space before the parentheses. A name with no
            // numbering is trimmed instead.
            String originName = nameAtOutlook;
            switch (type)
            {
                case GALLALIACalendarType.PERSONAL:
                    // The suffix text comes from WPF application resources, so Application.Current
                    // must exist when this runs.
                    originName = nameAtOutlook.Replace(" - " + Application.Current.TryFindResource("personalCalendar"), ""); break;
                case GALLALIACalendarType.PUBLIC:
                    originName = nameAtOutlook.Replace(" - " + Application.Current.TryFindResource("publicCalendar"), ""); break;
                case GALLALIACalendarType.SHARED:
                    originName = nameAtOutlook.Replace(" - " + Application.Current.TryFindResource("sharedCalendar"), ""); break;
            }
            //remove (*)
            MatchCollection matchResults = Regex.Matches(originName, @"(\(\d+\) *)$");
            if (matchResults.Count == 0)
                return originName.Trim();
            foreach (Match match in matchResults)
            {
                // Replace removes every occurrence of the matched text in the name, not only the
                // one at the end.
                originName = originName.Replace(match.Value, "");
            }
            return originName;
        }

        /// <summary>
        /// Get calendar by entryid, return null if none found
        /// </summary>
        /// <param name="entryID"></param>
        /// <returns></returns>
        public static RDOFolder getGALLALIACalendarByEntryID(string entryID)
        {
            // Returns null without touching Outlook when there is no session or the ID is null or
            // empty.
            if (_session == null || string.IsNullOrEmpty(entryID))
            {
                return null;
            }

            // The default calendar is matched first and fetched again for the return value.
            if (entryID == _session.GetDefaultFolder(rdoDefaultFolders.olFolderCalendar).EntryID)
                return _session.GetDefaultFolder(rdoDefaultFolders.olFolderCalendar);

            RDOFolders calendars = _session.GetDefaultFolder(rdoDefaultFolders.olFolderCalendar).Folders;

            RDOFolder calendar = null;

            // Only direct subfolders of the default calendar are searched. The first folder with
            // an equal EntryID is returned.
            foreach (RDOFolder folder in calendars)
            {
                if (folder.EntryID == entryID)
                {
                    calendar = folder;
                    break;
                }
            }

            return calendar;
        }

        /// <summary>
        /// Get appointment in calendar
        /// </summary>
        /// <param name="eventEntryID">rdo id of appointment</param>
        /// <returns></returns>
        private static RDOAppointmentItem getAppointmentInCalendar(string eventEntryID, RDOFolder calendar)
        {
            // Any exception, including one from a null calendar, becomes a null result, which
            // modifyGALLALIAEventInCalendar reports as ERR_MISSING_ITEM.
            try
            {
                // A null entry ID is replaced by an empty string, and quotes are doubled so the ID
                // stays inside the query literal.
                RDOAppointmentItem appointment = (RDOAppointmentItem)calendar.Items.Find
                    (string.Format("SELECT * from Folder WHERE EntryID = '{0}'", (eventEntryID ?? string.Empty).Replace("'", "''")));
                return appointment;
            }
            catch
            {
                return null;
            }
        }

        #endregion

        #region imported
        /// <summary>
        /// Add gallalia event into outlook. this method NEED be called in main thread
        /// </summary>
        /// <param name="M2Kevent">gallalia event</param>
        /// <param name="entryID">calendar entry id</param>
        /// <returns></returns>
        private static bool addEventIntoCalendarById(GALLALIAEvent M2Kevent, string entryID)
        {
            // Adds one server event to the calendar folder with the given entry ID and records the
            // new item in IDMap. It reports ERR_INVALID_ID for an unknown folder and ERR_RDO_ERROR
            // for any Outlook failure.
            RDOUtil.errorNum = RDOUtilError.SUCCESS;

            if (M2Kevent == null)
            {
                RDOUtil.errorNum = RDOUtilError.ERR_PARAM;
                return false;
            }

            RDOFolder calendar = getGALLALIACalendarByEntryID(entryID);

            CalendarID cID;
            // The parent CalendarID supplies the calendar right and the IDs that IDMap.addEvent
            // needs.
            cID = IDMap.getCalendarID(M2Kevent.sCalendarID, GALLALIACalendar.getCalendarTypeFromFeed(M2Kevent.sFeeds));
            if (cID == null)
            {
                RDOUtil.errorNum = RDOUtilError.ERR_MISSING_CALENDAR;
                return false;
            }

            #region operate rdo

            if (calendar == null)
            {
                RDOUtil.errorNum = RDOUtilError.ERR_INVALID_ID;
            }
            else
            {
                try
                {
                    // Create a new appointment
                    RDOAppointmentItem item = (RDOAppointmentItem)calendar.Items.Add();

                    // Alarms are copied only when the user's right on the calendar is not READ.
                    copyDataFromEventToRDOItem(M2Kevent, item, cID.nRight != GALLALIACalendarRight.READ);

                    // copyDataFromEventToRDOItem has already saved the item, so the EntryID and
                    // LastModificationTime read from here on are the stored values.
                    int nModifyTime = Util.datetime2Timestamp(item.LastModificationTime);

                    // IDMap keeps both clocks: the server's nLastModifyTime and Outlook's own
                    // modification time as a timestamp.
                    IDMap.addEvent(item.EntryID, M2Kevent.nID, cID.sGALLALIACalendarID, cID.nType, M2Kevent.nLastModifyTime, nModifyTime);
                }
                catch 
                {
                    // If the failure happened after Items.Add, the new appointment may already
                    // exist in Outlook without an IDMap entry.
                    RDOUtil.errorNum = RDOUtilError.ERR_RDO_ERROR;
                }
            }
            #endregion

            if (RDOUtil.errorNum != RDOUtilError.SUCCESS)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Same steps as addEventIntoCalendarById, but it takes the folder itself so bulk imports
        /// resolve it only once, and it logs each failure and success.
        /// </summary>
        private static bool addEventIntoCalendar(GALLALIAEvent M2Kevent, RDOFolder calendar)
        {
            RDOUtil.errorNum = RDOUtilError.SUCCESS;

            if (M2Kevent == null)
            {
                RDOUtil.errorNum = RDOUtilError.ERR_PARAM;
                Log.Write(Utility.LogLevel.ERROR, "param error");
                return false;
            }

            CalendarID cID;
            cID = IDMap.getCalendarID(M2Kevent.sCalendarID, GALLALIACalendar.getCalendarTypeFromFeed(M2Kevent.sFeeds));
            if (cID == null)
            {
                RDOUtil.errorNum = RDOUtilError.ERR_MISSING_CALENDAR;
                return false;
            }

            if (calendar == null)
            {
                RDOUtil.errorNum = RDOUtilError.ERR_INVALID_ID;
                Log.Write(Utility.LogLevel.ERROR, "calendar null");
            }
            else
            {
                try
                {
                    // Create a new appointment
                    RDOAppointmentItem item = (RDOAppointmentItem)calendar.Items.Add();

                    // Read-only calendars get no alarms.
                    copyDataFromEventToRDOItem(M2Kevent, item, cID.nRight != GALLALIACalendarRight.READ);

                    int nModifyTime = Util.datetime2Timestamp(item.LastModificationTime);
                    

                    IDMap.addEvent(item.EntryID, M2Kevent.nID, cID.sGALLALIACalendarID, cID.nType, M2Kevent.nLastModifyTime, nModifyTime);

                    Log.Write(LogLevel.DEBUG, "Add event '{0}' to outlook '{1}'", item.Subject, calendar.Name);
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and turned into ERR_RDO_ERROR, so one bad event does
                    // not stop the caller's loop.
                    Utility.Log.Write(Utility.LogLevel.ERROR, "Exception in add event message:" + ex.Message);
                    RDOUtil.errorNum = RDOUtilError.ERR_RDO_ERROR;
                }
            }

            if (RDOUtil.errorNum != RDOUtilError.SUCCESS)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// copy data from GALLALIA event to RDO item
        /// </summary>
        /// <param name="GALLALIAEvent">GALLALIA event</param>
        /// <param name="item">RDO item</param>
        /// <return>sucess or not</return>
        private static bool copyDataFromEventToRDOItem(GALLALIAEvent GALLALIAEvent, RDOAppointmentItem item, bool hasAlarm = true)
        {

            // Writes every field of the server event into the appointment, including time,
            // recurrence, text, organizer, attendees, reminder and excluded dates, and finishes
            // with Save. The order matters: the recurrence pattern is built from Duration, which
            // is set first, and excluded dates need the pattern in place.
            if (item == null || GALLALIAEvent == null)
            {
                return false;
            }

            if (GALLALIAEvent.bIsAllday)
            {
                // All-day events use whole days. Duration is in minutes, so a one-day event gives
                // 1440. They are placed in the local time zone.
                item.AllDayEvent = true;
                item.Start = GALLALIAEvent.getStartDay();
                item.End = GALLALIAEvent.getEndDay();
                item.Duration = Convert.ToInt32((item.End - item.Start).TotalMinutes);
                item.StartTimeZone = _session.TimeZones.CurrentTimeZone;
                item.EndTimeZone = _session.TimeZones.CurrentTimeZone;
            }
            else
            {
                item.AllDayEvent = false;
                // Server times are in seconds, so the difference is divided by 60 to give minutes.
                // For example, 1 hour is 3600 / 60 = 60.
                item.Duration = (GALLALIAEvent.nDtend - GALLALIAEvent.nDtstart) / 60;
                // sOffset is parsed as an integer and mapped to an RDO time zone index. Setting
                // StartInStartTimeZone afterwards interprets the start in that zone.
                item.StartTimeZone = _session.TimeZones[FormatConvert.getTimezoneIdxFromOffset(Convert.ToInt32(GALLALIAEvent.sOffset))];
                item.EndTimeZone = _session.TimeZones[FormatConvert.getTimezoneIdxFromOffset(Convert.ToInt32(GALLALIAEvent.sOffset))];
                item.StartInStartTimeZone = GALLALIAEvent.getStartTime();
            }


            //set rountine
            if (GALLALIAEvent.bIsRoutine)
            {
                RDORecurrencePattern rrp = item.GetRecurrencePattern();

                // Occurrences is set before the end kind is chosen, then set again below when the
                // rule is count-based.
                rrp.Occurrences = GALLALIAEvent.RoutineRules.nCount;
                // A missing or non-positive interval falls back to 1.
                rrp.Interval = GALLALIAEvent.RoutineRules.nInterval > 0 ? GALLALIAEvent.RoutineRules.nInterval : 1;
                rrp.Duration = item.Duration;

                //no count & end, means routing forever
                if (GALLALIAEvent.RoutineRules.nUntil == -1 && GALLALIAEvent.RoutineRules.nCount == 0)
                {
                    rrp.NoEndDate = true;
                }
                else
                {
                    rrp.NoEndDate = false;
                }

                if (!rrp.NoEndDate)
                {
                    // With no count the rule ends on the until timestamp, converted with the
                    // event's offset. Otherwise it ends after nCount occurrences.
                    if (GALLALIAEvent.RoutineRules.nCount == 0)
                    {
                        rrp.PatternEndKind = rdoRecurrenceEndKind.rekEndByDate;
                        rrp.EndTime = Util.timestamp2Datetime(GALLALIAEvent.RoutineRules.nUntil, Convert.ToInt32(GALLALIAEvent.sOffset));
                    }
                    else
                    {
                        rrp.PatternEndKind = rdoRecurrenceEndKind.rekEndAfterOccurrences;
                        rrp.Occurrences = GALLALIAEvent.RoutineRules.nCount;
                    }
                }

                //set start time
                if (GALLALIAEvent.bIsAllday)
                {
                    // For all-day events the start comes from the sDstart date string, not from
                    // the timestamp.
                    rrp.StartTime = Convert.ToDateTime(GALLALIAEvent.sDstart);
                }
                else
                {
                    //use long integer to set Start time for unchange timezone info
                    //if need daylight frequent will change timezone, set item starttime and item endtime
                    rrp.StartTime = Util.timestamp2Datetime(GALLALIAEvent.nDtstart, Convert.ToInt32(GALLALIAEvent.sOffset));
                }

                #region Routines

                switch (GALLALIAEvent.getTypeofRoutine())
                {
                    case RoutineType.DAILY:
                        {
                            rrp.RecurrenceType = rdoRecurrenceType.olRecursDaily;
                            // A day-of-week mask is applied only for intervals of 1 or less.
                            // Larger daily intervals repeat every N days with no weekday filter.
                            if (GALLALIAEvent.RoutineRules.nInterval <= 1)
                            {
                                rrp.DayOfWeekMask = FormatConvert.convertDayStringToWeekMask(GALLALIAEvent.RoutineRules.sByDay);
                            }

                        }; break;

                    case RoutineType.WEEKLY:
                        {
                            rrp.RecurrenceType = rdoRecurrenceType.olRecursWeekly;
                            rrp.DayOfWeekMask = FormatConvert.convertDayStringToWeekMask(GALLALIAEvent.RoutineRules.sByDay);
                        }; break;

                    case RoutineType.MONTHLY:
                        {
                            // A set position chooses an "Nth weekday of the month" pattern.
                            // Without one, the rule repeats on a fixed day of the month.
                            if (!string.IsNullOrEmpty(GALLALIAEvent.RoutineRules.sBySetpos))
                            {
                                rrp.RecurrenceType = rdoRecurrenceType.olRecursMonthNth;
                                rrp.DayOfWeekMask = FormatConvert.convertDayStringToWeekMask(GALLALIAEvent.RoutineRules.sByDay);
                                int nInstance = Convert.ToInt32(GALLALIAEvent.RoutineRules.sBySetpos);
                                // A set position of -1 is mapped to 5, the RDO instance value
                                // meaning the last such weekday. For example, "last Friday" gives
                                // Instance 5.
                                rrp.Instance = nInstance == -1 ? 5 : nInstance;
                            }
                            else
                            {
                                rrp.RecurrenceType = rdoRecurrenceType.olRecursMonthly;
                                rrp.DayOfMonth = Convert.ToInt32(GALLALIAEvent.RoutineRules.sByMonthday);
                            }

                        }; break;
                    case RoutineType.YEARLY:
                        {
                            // The yearly rules mirror the monthly ones, adding the month of year
                            // from sByMonth.
                            if (!string.IsNullOrEmpty(GALLALIAEvent.RoutineRules.sBySetpos))
                            {
                                rrp.RecurrenceType = rdoRecurrenceType.olRecursYearNth;
                                rrp.MonthOfYear = Convert.ToInt32(GALLALIAEvent.RoutineRules.sByMonth);
                                rrp.DayOfWeekMask = FormatConvert.convertDayStringToWeekMask(GALLALIAEvent.RoutineRules.sByDay);
                                int nInstance = Convert.ToInt32(GALLALIAEvent.RoutineRules.sBySetpos);
                                rrp.Instance = nInstance == -1 ? 5 : nInstance;
                            }
                            else
                            {
                                rrp.RecurrenceType = rdoRecurrenceType.olRecursYearly;
                                rrp.MonthOfYear = Convert.ToInt32(GALLALIAEvent.RoutineRules.sByMonth);
                                rrp.DayOfMonth = Convert.ToInt32(GALLALIAEvent.RoutineRules.sByMonthday);
                            }
                        }; break;
                    // Unrecognised routine types keep whatever recurrence type the pattern had
                    // when it was fetched.
                    default:
                        break;
                }
                #endregion
            }



            item.Subject = GALLALIAEvent.sSummary;
            item.Location = GALLALIAEvent.sLocation;

            item.Body = GALLALIAEvent.sDescription;
            // BodyFormat 1 is assigned as a raw number rather than an enum member.
            item.BodyFormat = 1;

            // Fix the orgnizer issue of shared event.
            item["http://schemas.microsoft.com/mapi/proptag/0x0042001F"] = GALLALIAEvent.sOrganizer.Replace("mailto:","");

            #region Set Attendees
            //keep attendees as origin
            copyAttendeesFromEventToRDOItem(item, GALLALIAEvent);
            #endregion

            bool bReminder = false;
            #region Set Alarm
            GALLALIACalendarType type = GALLALIACalendar.getCalendarTypeFromFeed(GALLALIAEvent.sFeeds);
            // Personal events always get reminders. Shared and public events get them only when
            // the organizer string contains the account's own e-mail. Any other type gets none.
            switch (type)
            {
                case GALLALIACalendarType.PERSONAL:
                    bReminder = true;
                    break;
                case GALLALIACalendarType.SHARED:
                case GALLALIACalendarType.PUBLIC:
                    //shared event, only owner can set alarm
                    if(GALLALIAEvent.sOrganizer.Contains(GALLALIAUtil.getAccountSetting().sEmail))
                        bReminder = true;
                    break;
                default:
                    break;
            }
            //jump over read-only calendar
            if (hasAlarm && bReminder != false)
            {
                // Reminders are copied from the server only when the caller allows alarms and the
                // type rule above agrees. Otherwise the reminder is explicitly turned off.
                copyAlarmFromEventToRDOItem(item, GALLALIAEvent);
            }
            else
            {
                item.ReminderOverrideDefault = true;
                item.ReminderSet = false;
            }
            #endregion

            #region Exdate
            // Excluded dates are applied only when the event has a list. They take effect only for
            // recurring items.
            if (GALLALIAEvent.Exdates != null)
            {
                copyExdateFromEventToRDOItem(item, GALLALIAEvent);
            }
            #endregion
            // This single final save commits everything set above. Callers read EntryID and
            // LastModificationTime only after it.
            item.Save();
            return true;
        }

        /// <summary>
        /// copy attendees info from rdo appointment item to m2kevent
        /// </summary>
        /// <param name="item">source item</param>
        /// <param name="GALLALIAEvent">des event</param>
        /// <returns></returns>
        private static bool copyAttendeesFromEventToRDOItem(RDOAppointmentItem item, GALLALIAEvent GALLALIAEvent)
        {
            if (item == null || GALLALIAEvent == null)
            {
                return false;
            }
            // A null Attendees list leaves the item's existing recipients untouched, while an
            // empty list clears them.
            if (GALLALIAEvent.Attendees == null) //必须返回true，因为可能company事件确实没有参与者
            {
                return true;
            }
            RDORecipients rRecipients = item.Recipients;
            // Existing recipients are cleared first so the item ends up with exactly the event's
            // attendees.
            rRecipients.Clear();
            
            foreach (GALLALIAAttendee attendee in GALLALIAEvent.Attendees)
            {
                rdoMailRecipientType type = rdoMailRecipientType.olTo;
                // Role 2 becomes CC, and role 1 or any other value stays To.
                switch (attendee.nAttendee_role)
                {
                    case 1: type = rdoMailRecipientType.olTo; break;
                    case 2: type = rdoMailRecipientType.olCC; break;
                }
                // When there is no common name, the address is used as the display name as well.
                // The "mailto:" prefix is stripped in both places.
                if (String.IsNullOrEmpty(attendee.sAttendee_cn))
                    rRecipients.AddEx(attendee.sAttendee.Replace("mailto:", ""), attendee.sAttendee.Replace("mailto:", ""), "SMTP", type);
                else
                    rRecipients.AddEx(attendee.sAttendee_cn, attendee.sAttendee.Replace("mailto:", ""), "SMTP", type);
            }
            item.Save();
            return true;
        }

        /// <summary>
        /// copy alarm info from rdo appointment item to m2kevent
        /// </summary>
        /// <param name="item">source item</param>
        /// <param name="GALLALIAEvent">des event</param>
        /// <returns></returns>
        private static bool copyAlarmFromEventToRDOItem(RDOAppointmentItem item, GALLALIAEvent GALLALIAEvent)
        {
            // Only DISPLAY alarms are applied. If there are several, each overwrites the reminder
            // fields, so the last one in the list wins. A non-null list with no DISPLAY alarm
            // leaves the reminder settings as they were.
            if (item == null || GALLALIAEvent == null)
            {
                errorNum = RDOUtilError.ERR_PARAM;
                return false;
            }

            // Null Alarms explicitly turns the reminder off rather than leaving Outlook's default.
            if (GALLALIAEvent.Alarms == null)
            {
                item.ReminderOverrideDefault = true;
                item.ReminderSet = false;
                return true;
            }

            foreach (var alarm in GALLALIAEvent.Alarms)
            {
                if (alarm.nAction == AlarmAction.DISPLAY)
                {
                    try
                    {
                        item.ReminderOverrideDefault = true;
                        item.ReminderSet = true;
                        item.ReminderMinutesBeforeStart = alarm.nBeforeMinute;
                        // ReminderTime is set from the alarm's absolute begin time, converted with
                        // the event's offset, after the relative minutes.
                        item.ReminderTime = Util.timestamp2Datetime(
                            alarm.nBeginTime, Convert.ToInt32(GALLALIAEvent.sOffset));
                    }
                    catch (Exception ex)
                    {
                        // One bad alarm is logged and skipped, so the rest of the event is still
                        // written.
                        Log.Write(LogLevel.ERROR, "Set alarm error (min:" + alarm.nBeforeMinute + "): " + ex.Message);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// copy exdate info from rdo appointment item to m2kevent
        ///rdoitem is master one>gallaliaItem
        /// </summary>
        /// <param name="item">source item</param>
        /// <param name="GALLALIAEvent">des event</param>
        /// <returns></returns>
        private static bool copyExdateFromEventToRDOItem(RDOAppointmentItem item, GALLALIAEvent GALLALIAEvent)
        {
            // Deletes the occurrence of the master recurring item on each excluded date. A
            // non-recurring item has no pattern, and nothing is done.
            if (item.GetRecurrencePattern() == null)
                return false;

            DateTime exdateTime;
            RDOAppointmentItem rExdateApp;
            foreach (var exdate in GALLALIAEvent.Exdates)
            {
                // Each excluded timestamp is converted with the event's offset and then reduced to
                // its calendar date, since GetOccurence is called with midnight of that day.
                exdateTime = Util.timestamp2Datetime(exdate.nExdate, Convert.ToInt32(GALLALIAEvent.sOffset));
                try
                {
                    rExdateApp = (RDOAppointmentItem)item.GetRecurrencePattern().GetOccurence(new DateTime(exdateTime.Year, exdateTime.Month, exdateTime.Day));
                    if (rExdateApp != null)
                    {
                        // Deleting an occurrence turns it into an exception of the master item, so
                        // that date no longer appears in Outlook.
                        rExdateApp.Delete();
                    }
                }
                catch
                {
                    //A date in gallalia is removed in outlook, but it wasn't received mail notification
                    Log.Write(LogLevel.ERROR, string.Format("Event id={0} in calendar={1} will not happen on {2}({3})",
                        GALLALIAEvent.nID, GALLALIAEvent.sCalendarID, exdateTime.ToShortDateString(), exdate.nExdate));
                }
            }
            return true;
        }

        /// <summary>
        /// add gallalia calendar to outlook
        /// </summary>
        /// <param name="M2Kcalendar">calendar which will be add</param>
        /// <param name="bUseDefaultCalendar">whether default calendar is used to save events in gallalia calendar</param>
        private static bool addGALLALIACalendar(GALLALIACalendar M2Kcalendar, bool bUseDefaultCalendar = false)
        {
            // Creates the Outlook folder for a server calendar and registers it in IDMap. When a
            // name collides or IDMap rejects the entry, it retries with the next numbered name
            // from getNameInOutlook.
            RDOUtil.errorNum = RDOUtilError.SUCCESS;

            RDOFolder calendars = _session.GetDefaultFolder(rdoDefaultFolders.olFolderCalendar);

            RDOFolder newCalendar = null;
            int nsequence = 0;

            //import to Main Calendar, and this calendar is default calendar in outlook
            if (bUseDefaultCalendar && M2Kcalendar.sID == "1" && M2Kcalendar.Type == GALLALIACalendarType.PERSONAL)
            {
                newCalendar = calendars;
                newCalendar.Description = "mail2000";

                if (null != IDMap.addCalendar(newCalendar.EntryID, newCalendar.Name, M2Kcalendar))
                {
                    return true;
                }
                else
                {
                    Log.Write(LogLevel.ERROR, "Cannot set default calendar as sync target");
                    return false;
                }
            }

            // nsequence grows on each retry. For example, a collision on name 0 makes the next
            // attempt use getNameInOutlook(1).
            while (true)
            {
                try
                {
                    // Create a new RDO calendar
                    newCalendar = calendars.Folders.Add(M2Kcalendar.getNameInOutlook(nsequence));
                    copyDataFromGallaliaCalendar(M2Kcalendar, newCalendar);

                    #region idmap
                    //add into idmap
                    if (null != IDMap.addCalendar(newCalendar.EntryID, newCalendar.Name, M2Kcalendar))
                    {
                        return true;
                    }
                    else
                    {
                        ++nsequence;
                        continue;
                    }
                    #endregion
                }
                catch (COMException e)
                {
                    #region exception
                    // A name collision from MAPI is retried with the next sequence number.
                    // errorNum is set to ERR_COLLISION_CALENDAR, but a later success returns true
                    // straight away.
                    if (e.ErrorCode == (int)MAPICode.MAPI_E_COLLISION)
                    {
                        nsequence++;
                        Log.Write(LogLevel.INFO, "Fail when adding calendar {0}, due to same name",
                            M2Kcalendar.sDisplayName);
                        RDOUtil.errorNum = RDOUtilError.ERR_COLLISION_CALENDAR;
                        continue;
                    }
                    else
                    {
                        Log.Write(LogLevel.ERROR, "Fail when adding calendar {0}, (MAPICode:{1})",
                            M2Kcalendar.sDisplayName, e.ErrorCode);
                        // Any other COM error ends the loop, and the method returns false.
                        // Exceptions that are not COMException propagate to the caller.
                        RDOUtil.errorNum = RDOUtilError.ERR_RDO_ERROR;
                        break;
                    }
                    #endregion
                }
            }
            if (RDOUtil.errorNum != RDOUtilError.SUCCESS)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// copy data from GALLALIA calendar to RDO item
        /// </summary>
        /// <param name="GALLALIACalendar">GALLALIA calendar info</param>
        /// <param name="item">RDO item</param>
        /// <returns>sucess or not</returns>
        private static bool copyDataFromGallaliaCalendar(GALLALIACalendar GALLALIACalendar, RDOFolder item)
        {
            // Renames the Outlook folder only when its base name differs from the server display
            // name, then writes the marker description that removeAllGALLALIACalendar looks for,
            // and saves.
            if (GALLALIACalendar == null)
            {
                Log.Write(Utility.LogLevel.ERROR, "Cannot copy data from NULL GALLALIACalendar");
                return false;
            }
            else if (item == null)
            {
                Log.Write(Utility.LogLevel.ERROR, "Cannot copy data into NULL");
                return false;
            }
            bool bUpdate = false;
            if (String.IsNullOrWhiteSpace(item.Name))
            {
                bUpdate = true;
            }
            else
            {
                #region move name
                String origName;
                // The base name is everything before the character preceding the last '-'. For
                // example, "Work - Personal" has '-' at index 5, so characters 0–3 give "Work".
                if (item.Name.LastIndexOf("-") >= 0)
                    origName = item.Name.Substring(0, item.Name.LastIndexOf("-") - 1);
                else
                    origName = item.Name;
                #endregion

                if (origName != GALLALIACalendar.sDisplayName)
                {
                    bUpdate = true;
                }
            }
            if (bUpdate)
            {
                // Outlook may adjust a name it cannot use as given, so the loop assigns
                // getNameInOutlook(i) and reads it back. It moves to the next number until the
                // stored name matches. Because i++ runs in the comparison, the first try is 0,
                // then 1, and so on.
                int i = 0;
                do
                {
                    item.Name = GALLALIACalendar.getNameInOutlook(i);
                }
                while (item.Name != GALLALIACalendar.getNameInOutlook(i++));
            }
            // This marker is written on every call, including calls where the name was left
            // unchanged.
            item.Description = "mail2000";
            item.Save();
            return true;
        }

        /// <summary>
        /// Check profile setting fot BC, not suit for outlook
        /// </summary>
        /// <returns></returns>
        private static bool checkProfile()
        {
            // Succeeds only when the current Profile name appears among the machine's profiles.
            // The comparison is exact and case-sensitive.
            List<string> list = RDOUtil.getProfiles();

            if (list.Count(x => x == Profile) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks only that a session object exists, not that its logon is still valid.
        /// </summary>
        private static bool checkSession()
        {
            if (_session == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// copy one RDO non-recurring Appoinment Item to another
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public static bool copyDataFromRDOItemToRDOItemWithoutRecur(RDOAppointmentItem source, RDOAppointmentItem target)
        {
            // Copies the non-recurrence fields of one appointment onto another and saves the
            // target. Time zones are set first so the start is read in the right zone afterwards.
            if (source == null || target == null)
            {
                return false;
            }

            target.StartTimeZone = source.StartTimeZone;
            target.EndTimeZone = source.EndTimeZone;

            target.AllDayEvent = source.AllDayEvent;
            // All-day items copy Start, End and Duration. Timed items copy Duration and the start
            // in the start zone, from which the end follows.
            if (source.AllDayEvent)
            {
                target.Start = source.Start;
                target.End = source.End;
                target.Duration = source.Duration;
            }
            else
            {
                target.Duration = source.Duration;
                target.StartInStartTimeZone = source.StartInStartTimeZone;
            }

            target.Subject = source.Subject;
            target.Location = source.Location;

            target.Body = source.Body;
            target.BodyFormat = source.BodyFormat;

            // The source's Organizer value is written into the same MAPI property that
            // copyDataFromEventToRDOItem uses.
            target["http://schemas.microsoft.com/mapi/proptag/0x0042001F"] = source.Organizer;

            // Recipients are replaced only when the source has some, so a source without
            // recipients leaves the target's list unchanged.
            if (source.Recipients != null && source.Recipients.Count != 0)
            {
                RDORecipients rRecipients = target.Recipients;
                rRecipients.Clear();

                rdoMailRecipientType type;
                foreach (RDORecipient recipient in source.Recipients)
                {
                    type = rdoMailRecipientType.olTo;
                    // CC recipients are kept as CC, and every other type, such as BCC, becomes To.
                    switch (recipient.Type)
                    {
                        case (int)rdoMailRecipientType.olTo: type = rdoMailRecipientType.olTo; break;
                        case (int)rdoMailRecipientType.olCC: type = rdoMailRecipientType.olCC; break;
                    }
                    rRecipients.AddEx(recipient.Name, recipient.Address, "SMTP", type);
                }
            }

            // ReminderOverrideDefault is always set so the copied on or off state is honoured.
            // Minutes are copied only when the reminder is on.
            target.ReminderOverrideDefault = true;
            target.ReminderSet = source.ReminderSet;
            if (target.ReminderSet)
            {
                target.ReminderMinutesBeforeStart = source.ReminderMinutesBeforeStart;
            }

            target.Save();
            return true;
        }
        #endregion

    }
}
