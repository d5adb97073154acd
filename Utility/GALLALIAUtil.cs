/*
 * Keeps one static session with the calendar server and uses it to list calendars, read events,
 * and push Outlook appointments (read through Redemption) to the server as created, changed or
 * deleted events. Account and sync settings are loaded first. Login then sets the shared base URL,
 * domain and cookie container that later requests reuse. Several calls first probe the session
 * with checkCookie and log in again if the probe fails. They then build a feeds URL from the
 * calendar type's path segment and the calendar id, send the request and deserialize a
 * GALLALIAResult. Failures usually come back as null or false, often with the shared ErrorNo set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Utility
{
    public class GALLALIAUtil
    {
        /// <summary>
        /// Maps each calendar type to the feed path segment used in URLs and upload parameters, so
        /// SHARED gives .../feeds/default/subscribed/. A type missing here, such as ERROR, makes
        /// the indexer lookups below throw KeyNotFoundException; getCalendarsByType checks for the
        /// key first.
        /// </summary>
        private static Dictionary<GALLALIACalendarType, string> _typeString = new Dictionary<GALLALIACalendarType, string>()
        {
            {GALLALIACalendarType.PERSONAL,  "default"},
            {GALLALIACalendarType.SHARED,    "subscribed"},
            {GALLALIACalendarType.PUBLIC,    "public"}
        };

        /// <summary>
        /// Session cookies shared by every request; null before the first login and replaced by a
        /// fresh container on each full login.
        /// </summary>
        private static CookieContainer _cookies;
        private static SyncCalendarSetting _stSyncCalendarSetting;
        private static AccountSetting _stAccountSetting;
        /// <summary>
        /// Set only by login from the mail server address, so checkCookie and every URL builder
        /// depend on a login having run first.
        /// </summary>
        private static string _sBaseURL;
        private static string _sDomain;
        /// <summary>
        /// Last error code. The add and modify calls reset it to SUCCESS on entry, while other
        /// methods only overwrite it on failure, so it can still hold an older error.
        /// </summary>
        public static GALLALIAErrorNum ErrorNo = GALLALIAErrorNum.SUCCESS;

        public static bool login(bool force = false)
        {
            // Without loaded and validated account settings there is nothing to log in with.
            if (_stAccountSetting == null || !_stAccountSetting.bValidate) return false;
            // Reuses the current session unless forced. The null and empty checks also stop
            // checkCookie from running before _sBaseURL has been set.
            if (!force && _cookies != null && _cookies.Count != 0 && checkCookie()) return true;

            _sBaseURL = _stAccountSetting.sMailServer + "/cgi-bin/cal";
            _sDomain = _stAccountSetting.sDomain;

            _cookies = new CookieContainer();
            string sAPILoginURL = _stAccountSetting.sMailServer + "/cgi-bin/cgi_api?API_NAME=Core.Login&multi_login=1&user_id=" + _stAccountSetting.sEmail + "&password=" + Uri.EscapeDataString(_stAccountSetting.sPassword);
            
            string res = Util.GET(sAPILoginURL, null);
            if (res != null)
            {
                M2KAPIResult apiResult = Util.Deserialize<M2KAPIResult>(res);
                string token = apiResult.Token;
                if (!string.IsNullOrWhiteSpace(token))
                {
                    // The cookie's domain is the third colon-separated part of the token, so a
                    // token shaped a:b:c gives domain c; the token must have at least three parts.
                    Cookie cookie = new Cookie("key", token, null, token.Split(":".ToCharArray())[2]);
                    _cookies.Add(cookie);
                    Log.Write(LogLevel.INFO, "API Login success");
                    return true;
                }
            }
            // if can't use api to login, use html post to login
            Log.Write(LogLevel.INFO, "API Login failed");
            // Fallback form login: the same parameters go in the query string and in the POST
            // body, with the password escaped and a null password sent as empty.
            string sLoginParam = "keep_days=7.5&remember=&USERID=" + _stAccountSetting.sEmail + "&PASSWD=" + Uri.EscapeDataString(_stAccountSetting.sPassword ?? string.Empty);

            string sFormLoginURL = _stAccountSetting.sMailServer + "/cgi-bin/login?" + sLoginParam;
            res = Util.POST(sFormLoginURL, sLoginParam, ref _cookies);

            // Success is judged only by whether the server set any cookie; the response body in
            // res is not examined.
            if (_cookies.Count == 0)
            {
                Log.Write(LogLevel.INFO, "Login all failed");
                return false;
            }
            return true;
        }

        public static void loadSyncCalendarSetting(SyncCalendarSetting setting)
        {
            _stSyncCalendarSetting = setting;
        }

        /// <summary>
        /// Returns false and keeps any earlier setting when the file does not exist.
        /// </summary>
        public static bool loadSyncCalendarSetting(string filepath)
        {
            if (System.IO.File.Exists(filepath))
            {
                _stSyncCalendarSetting = new SyncCalendarSetting(filepath);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Also hands the account's profile to RDOUtil, and checkAccountSetting requires that
        /// profile to be non-null.
        /// </summary>
        public static void loadAccountSetting(AccountSetting config)
        {
            _stAccountSetting = config;
            RDOUtil.Profile = config.sProfile;
        }

        public static bool loadAccountSetting(string filepath)
        {
            if (System.IO.File.Exists(filepath))
            {
                _stAccountSetting = new AccountSetting(filepath);
                RDOUtil.Profile = _stAccountSetting.sProfile;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// True only with a profile set and a successful login, which may reuse the current session
        /// instead of logging in again.
        /// </summary>
        public static bool checkAccountSetting()
        {
            if (RDOUtil.Profile == null) return false;

            return login();
        }

        public static bool checkSyncCalendarSetting()
        {
            if (_stSyncCalendarSetting == null) return false;
            return _stSyncCalendarSetting.Validate();
        }

        public static AccountSetting getAccountSetting()
        {
            return _stAccountSetting;
        }

        public static SyncCalendarSetting getSyncCalendarSetting()
        {
            return _stSyncCalendarSetting;
        }

        public static List<GALLALIACalendar> getCalendarsByType(GALLALIACalendarType type)
        {
            // Returns null for a type with no feed segment instead of letting the lookup throw.
            if (!_typeString.ContainsKey(type))
                return null;

            return getCalendars(_typeString[type], type);
        }

        public static List<GALLALIAEvent> getEventsOfCalendar(GALLALIACalendar calendar)
        {
            // Probe the session and log in again only if the probe fails. The calendar-list, add
            // and modify calls repeat this pattern.
            if (!checkCookie())
            {
                if (!login())
                {
                    ErrorNo = GALLALIAErrorNum.ERR_NEED_AUTH;
                    return null;
                }
            }

            // For example, a PERSONAL calendar with id X gives
            // base/calsrv/feeds/default/default/X/events/.
            string sUrl = _sBaseURL + "/calsrv/feeds/default/" + _typeString[calendar.Type] + "/" + calendar.sID + "/events/";
            string sXML = Util.GET(sUrl, _cookies);

            // A reply without an events member makes the List constructor throw, which is caught
            // and reported like a parse error.
            try
            {
                GALLALIAResult rsp = Util.Deserialize<GALLALIAResult>(sXML);
                return new List<GALLALIAEvent>(rsp.Events);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Get events fail: {0}", ex.Message);
                ErrorNo = GALLALIAErrorNum.ERR_RESPONSE;
            }
            return null;
        }

        /// <summary>
        /// Uploads an Outlook appointment as a new event in the given calendar and returns the
        /// server's copy, or null with ErrorNo set.
        /// </summary>
        public static GALLALIAEventBase addEventFromOutlook(GALLALIACalendar calendar, Redemption.RDOAppointmentItem item)
        {
            ErrorNo = GALLALIAErrorNum.SUCCESS;
            if (!checkCookie())
            {
                if (!login())
                {
                    ErrorNo = GALLALIAErrorNum.ERR_NEED_AUTH;
                    return null;
                }
            }

            // Runs before the upload object is built, so that object is built from the item after
            // its exceptions have been split out and removed and the item has been saved.
            handleExdateEvent(IDMap.getCalendarID(calendar.sID, calendar.Type), item);

            GALLALIAEventUploadObject iob = new GALLALIAEventUploadObject(item);
            // The feed comes from the calendar object here; the CalendarID overload derives it
            // from the type instead.
            iob.feeds = calendar.sFeeds;
            iob.calendar_id = calendar.sID;
            string sParams = iob.getParamString();
            string sUrl = _sBaseURL + "/calsrv/feeds/default/" + _typeString[calendar.Type] + "/" + calendar.sID + "/events/";
            string rst = Util.POST(sUrl, sParams, _cookies);

            GALLALIAResult rsp = Util.Deserialize<GALLALIAResult>(rst);
            if (rsp.RspCode != GALLALIAResultNo.SUCCESS)
            {
                ErrorNo = GALLALIAErrorNum.ERR_RESPONSE;
                Log.Write(LogLevel.INFO, string.Format("Cannot add event into gallalia calendar id = {0}, RspCode = {1}", calendar.sID, rsp.RspCode.ToString()));
                return null;
            }
            Log.Write(LogLevel.DEBUG, "Add event '{0}' to gallalia '{1}({2})'", item.Subject, calendar.sDisplayName, calendar.sID);
            return rsp.Event;
        }

        /// <summary>
        /// Same upload, keyed by a stored CalendarID; handleExdateEvent also calls it for each
        /// exception copy it creates.
        /// </summary>
        public static GALLALIAEventBase addEventFromOutlook(CalendarID calendarID, Redemption.RDOAppointmentItem item)
        {
            ErrorNo = GALLALIAErrorNum.SUCCESS;

            if (!checkCookie())
            {
                if (!login())
                {
                    ErrorNo = GALLALIAErrorNum.ERR_NEED_AUTH;
                    return null;
                }
            }

            // For an exception copy that is not recurring, this nested call returns true at once.
            handleExdateEvent(calendarID, item);
            GALLALIAEventUploadObject iob = new GALLALIAEventUploadObject(item);
            iob.feeds = _typeString[calendarID.nType];
            iob.calendar_id = calendarID.sGALLALIACalendarID;

            string sParams = iob.getParamString();
            string sUrl = _sBaseURL + "/calsrv/feeds/default/" + _typeString[calendarID.nType] + "/" + calendarID.sGALLALIACalendarID + "/events/";
            string rst = Util.POST(sUrl, sParams, _cookies);

            GALLALIAResult rsp = Util.Deserialize<GALLALIAResult>(rst);
            if (rsp.RspCode != GALLALIAResultNo.SUCCESS)
            {
                ErrorNo = GALLALIAErrorNum.ERR_RESPONSE;
                Log.Write(LogLevel.INFO, string.Format("Cannot add event into gallalia calendar id = {0}, RspCode = {1}", calendarID.sGALLALIACalendarID, rsp.RspCode.ToString()));
                return null;
            }
            return rsp.Event;
        }

        public static bool removeEvent(EventID eventID)
        {
            // Deletes the server event named by eventID with the cookies as they stand, without a
            // session probe or re-login first.
            string sUrl = string.Format("{0}/calsrv/feeds/default/{1}/{2}/events/{3}",
                _sBaseURL, _typeString[eventID.stParent.nType], eventID.stParent.sGALLALIACalendarID, eventID.nGALLALIAEventID);

            // The feed, calendar id and event id are sent both in the URL path and as the request
            // body.
            string param = string.Format("feeds={0}&calendar_id={1}&id={2}", _typeString[eventID.stParent.nType], eventID.stParent.sGALLALIACalendarID, eventID.nGALLALIAEventID);
            string sXML = Util.DELETE(sUrl, param, _cookies);

            GALLALIAResult rsp = Util.Deserialize<GALLALIAResult>(sXML);

            // On success ErrorNo is left as it was.
            if (rsp.RspCode == GALLALIAResultNo.SUCCESS) return true;

            ErrorNo = GALLALIAErrorNum.ERR_RESPONSE;
            Log.Write(LogLevel.INFO, "Cannot delete event from gallalia eventID = " + eventID.nGALLALIAEventID + "in calendar id = " + eventID.stParent.sGALLALIACalendarID + ", RspCode = " + rsp.RspCode.ToString());
            return false;
        }

        /// <summary>
        /// Sends the appointment's current state over an existing server event with PUT and, on
        /// success, updates the timestamps of the passed EventID in place.
        /// </summary>
        public static bool modifyEvent(EventID eventID, Redemption.RDOAppointmentItem item)
        {
            ErrorNo = GALLALIAErrorNum.SUCCESS;
            if (!checkCookie())
            {
                if (!login())
                {
                    ErrorNo = GALLALIAErrorNum.ERR_NEED_AUTH;
                    return false;
                }
            }

            handleExdateEvent(eventID.stParent, item);

            GALLALIAEventUploadObject iob = new GALLALIAEventUploadObject(item);
            // The feed string comes from FormatConvert here rather than _typeString, and the same
            // value forms the URL below.
            iob.feeds = FormatConvert.convertGALLALIACalendarTypeToString(eventID.stParent.nType);
            iob.calendar_id = eventID.stParent.sGALLALIACalendarID;
            string sParams = iob.getParamString();
            string sUrl = _sBaseURL + "/calsrv/feeds/default/" + iob.feeds + "/" + iob.calendar_id + "/events/" + eventID.nGALLALIAEventID;
            string rst = Util.PUT(sUrl, sParams, _cookies);

            GALLALIAResult rsp = Util.Deserialize<GALLALIAResult>(rst);
            if (rsp.RspCode != GALLALIAResultNo.SUCCESS)
            {
                ErrorNo = GALLALIAErrorNum.ERR_RESPONSE;
                Log.Write(LogLevel.INFO, string.Format("Cannot add event into gallalia calendar id = {0}, RspCode = {1}", eventID.stParent.sGALLALIACalendarID, rsp.RspCode.ToString()));
                return false;
            }
            // Records the server's new modify time and the Outlook item's modification time,
            // converted by Util.datetime2Timestamp, on the passed EventID.
            eventID.nLastModifyTime = rsp.Event.nLastModifyTime;
            eventID.nLastSyncTime = Util.datetime2Timestamp(item.LastModificationTime);
            return true;
        }

        /// <summary>
        /// Renames a server calendar. The CalendarID and the calendar object change only after the
        /// server reports success.
        /// </summary>
        public static bool modifyCalendarName(CalendarID calendarID, GALLALIACalendar M2Kcalendar, string name)
        {
            // Built from the existing calendar so that only the display name differs; its feeds
            // and id also form the URL.
            GALLALIACalendarUploadObject iob = new GALLALIACalendarUploadObject(M2Kcalendar);
            iob.display_name = name;

            string sParams = iob.getParamString();
            string sUrl = _sBaseURL + "/calsrv/feeds/default/" + iob.feeds + "/" + iob.id;
            string rst = Util.PUT(sUrl, sParams, _cookies);

            // A null reply returns false without changing ErrorNo.
            if (rst == null)
            {
                Log.Write(LogLevel.INFO, string.Format("Cannot update calendar name from '{0}' to '{1}' duo to error in getParams()", M2Kcalendar.sDisplayName, name));
                return false;
            }

            GALLALIAResult rsp = Util.Deserialize<GALLALIAResult>(rst);
            if (rsp == null || rsp.RspCode != GALLALIAResultNo.SUCCESS)
            {
                ErrorNo = GALLALIAErrorNum.ERR_RESPONSE;
                if (rsp != null)
                {
                    Log.Write(LogLevel.INFO, string.Format("Cannot update calendar name from '{0}' to '{1}', RspCode = {2}", M2Kcalendar.sDisplayName, name, rsp.RspCode.ToString()));
                }
                return false;
            }
            calendarID.nLastModifyTime = rsp.Calendar.nModifyTime;
            M2Kcalendar.sDisplayName = name;
            return true;
        }

        public static GALLALIAPreference getPreference()
        {
            // Needs only a non-empty cookie container. The session is not probed or renewed here,
            // and the result is null without an error code if the reply lacks a preference member.
            if (_cookies == null || _cookies.Count == 0)
            {
                ErrorNo = GALLALIAErrorNum.ERR_NEED_AUTH;
                return null;
            }

            string sUrl = _sBaseURL + "/calsrv/api/default/preference";
            string sRsp = Util.GET(sUrl, _cookies);

            GALLALIAResult rsp = Util.Deserialize<GALLALIAResult>(sRsp);

            if (rsp == null)
            {
                ErrorNo = GALLALIAErrorNum.ERR_RESPONSE;
                return null;
            }
            return rsp.Preference;
        }

        // feed: default / subscribed / public
        public static GALLALIACalendarType getCalendarTypeFromFeed(string feed)
        {
            // Reverse lookup in _typeString: "subscribed" gives SHARED and "default" gives
            // PERSONAL. First throws for any other string, including null, and that case becomes
            // ERROR.
            try
            {
                return _typeString.First(x => x.Value == feed).Key;
            }
            catch
            {
                return GALLALIACalendarType.ERROR;
            }
        }

        public static string getICSURL(GALLALIACalendar calendar)
        {
            // Asks for a publish token using the calendar's owner and sCalendarID (not sID), then
            // builds the .ics URL from it. Returns null when the server reports failure.
            string sUrl = _sBaseURL + "/calsrv/api/default/utilities/getPublishToken";
            // id_list[] sends the calendar id as a one-element array parameter.
            string param = string.Format("owner={0}&id_list[]={1}", calendar.sOwner, calendar.sCalendarID);
            GALLALIAResult rsp = Util.Deserialize<GALLALIAResult>(Util.GET(sUrl + "?" + param, _cookies));

            if (rsp.RspCode == GALLALIAResultNo.SUCCESS)
            {
                return _sBaseURL + "/ical_publish/icalendar.ics?token=" + rsp.sToken;
            }
            return null;
        }

        /// <summary>
        /// Serves getCalendarsByType. Here type is the feed path segment and enumType the matching
        /// enum, which is stamped onto every returned calendar.
        /// </summary>
        private static List<GALLALIACalendar> getCalendars(string type, GALLALIACalendarType enumType)
        {
            if (!checkCookie())
            {
                if (!login())
                {
                    ErrorNo = GALLALIAErrorNum.ERR_NEED_AUTH;
                    return null;
                }
            }

            string sUrl = _sBaseURL + "/calsrv/feeds/default/" + type + "/";

            string sXML = Util.GET(sUrl, _cookies);

            GALLALIAResult rsp = null;
            try
            {
                rsp = Util.Deserialize<GALLALIAResult>(sXML);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Get calendar fail: {0}", ex.Message);
                ErrorNo = GALLALIAErrorNum.ERR_FORMAT;
                return null;
            }
            // Errors after a successful parse are logged as ERR_FORMAT, but the calendars are
            // still returned, possibly with only some of them typed or given metadata.
            try
            {
                foreach (GALLALIACalendar calendar in rsp.Calendars)
                {
                    calendar.Type = enumType;
                }
                // get metadata
                if (enumType == GALLALIACalendarType.PUBLIC)
                {
                    // Public calendars get extra metadata from the user's preferences, selected by
                    // the account's domain. getPreference relies on the cookies checked above.
                    GALLALIAPreference pref = getPreference();
                    if (pref != null)
                    {
                        // Each pair holds a calendar sID and its metadata value.
                        List<Tuple<string, int>> metas = pref.getPublicMetas(_sDomain);
                        if (metas != null && metas.Count > 0)
                        {
                            foreach (Tuple<string, int> meta in metas)
                            {
                                try
                                {
                                    // A pair whose id matches no returned calendar makes First
                                    // throw. It is logged, ErrorNo becomes ERR_PAIR, and the
                                    // remaining pairs are still applied.
                                    rsp.Calendars.First(x => x.sID == meta.Item1).nMetadata = meta.Item2;
                                }
                                catch (Exception ex)
                                {
                                    Log.Write(LogLevel.WARNING, "Error when getting preference of " + meta.Item1 + ". Exception:" + ex.Message);
                                    ErrorNo = GALLALIAErrorNum.ERR_PAIR;
                                }
                            }
                        }
                    }
                }
                return new List<GALLALIACalendar>(rsp.Calendars);
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, "Get calendar metadata fail: {0}", ex.Message);
                ErrorNo = GALLALIAErrorNum.ERR_FORMAT;
            }
            return new List<GALLALIACalendar>(rsp.Calendars);
        }

        /// <summary>
        /// Turns each modified occurrence of a recurring appointment into a standalone appointment
        /// in the same folder, uploads it, records it in IDMap, deletes the exception and finally
        /// saves the master. Returns false only for null arguments; a non-recurring item is left
        /// untouched.
        /// </summary>
        private static bool handleExdateEvent(CalendarID calendarID, Redemption.RDOAppointmentItem item)
        {
            if (calendarID == null || item == null) return false;
            if (!item.IsRecurring) return true;

            Redemption.RDOExceptions exceptions = item.GetRecurrencePattern().Exceptions;
            // Redemption collections are indexed from 1, so the loop runs from 1 to Count.
            for (int i = 1; i <= exceptions.Count; i++)
            {
                Redemption.RDOAppointmentItem exceptionItem = (Redemption.RDOAppointmentItem)exceptions[i].Item;
                // Exceptions without an item are skipped.
                if (exceptionItem != null)
                {
                    // The copy is saved before the upload so that it has an EntryID to store in
                    // IDMap.
                    Redemption.RDOAppointmentItem newItem = (Redemption.RDOAppointmentItem)((Redemption.RDOFolder)item.Parent).Items.Add(Type.Missing);
                    RDOUtil.copyDataFromRDOItemToRDOItemWithoutRecur(exceptionItem, newItem);
                    newItem.Save();
                    GALLALIAEventBase eventBase = addEventFromOutlook(calendarID, newItem);
                    if (eventBase != null)
                    {
                        // Maps the new item's EntryID to the server event id, calendar and server
                        // modify time, using the master item's modification time as the sync time.
                        IDMap.addEvent(newItem.EntryID, eventBase.nID, calendarID.sGALLALIACalendarID, calendarID.nType, eventBase.nLastModifyTime
                            , Util.datetime2Timestamp(item.LastModificationTime), null);
                        Log.Write(LogLevel.DEBUG, "Add a event from outlook which subject is {0} into calendar {1} and eventID={2}", item.Subject, calendarID.sGALLALIACalendarID, eventBase);
                    }
                    else
                    {
                        Log.Write(LogLevel.ERROR, "Cannot add a event from outlook which subject is {0} into calendar {1}", item.Subject, calendarID.sGALLALIACalendarID, eventBase);
                    }
                    // The exception is removed from the series whether or not its upload
                    // succeeded.
                    exceptionItem.Delete();
                }
            }
            // Saving the master persists the removal of the exceptions.
            item.Save();
            return true;
        }

        /// <summary>
        /// Probes the session by listing the feed root, and is true only for a parsed reply with a
        /// SUCCESS code. It builds the URL from _sBaseURL, so it is meaningful only after login has
        /// set that.
        /// </summary>
        private static bool checkCookie()
        {
            if (_cookies == null) return false;

            string sUrl = _sBaseURL + "/calsrv/feeds/default/";
            string sXML = Util.GET(sUrl, _cookies);
            GALLALIAResult rsp = Util.Deserialize<GALLALIAResult>(sXML);

            if (rsp == null) return false;
            if (rsp.RspCode != GALLALIAResultNo.SUCCESS) return false;

            return true;
        }
    }
}
