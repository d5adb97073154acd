/*
 * Main page of an Outlook calendar sync tool. It syncs calendars fetched through GALLALIAUtil with
 * Outlook folders handled by RDOUtil, and keeps the links between them in IDMap. A sync runs on a
 * BackgroundWorker. It can be started when the page loads, by a DispatcherTimer, by the sync
 * button, or on returning from settings. The _bSyncing flag makes any extra request a no-op while
 * a sync is running. Each calendar gets a progressText row in stackLog that fills as the worker
 * reports progress. The settings pages load into frameSetting, and gridMain slides sideways to
 * show them; OK applies the settings and slides back, often triggering a new sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Threading;
using Utility;

namespace OutlookCalendarSync2
{
    /// <summary>
    /// PageMain.xaml 的互動邏輯
    /// </summary>
    public partial class PageMain : Page
    {
        // 是否正在背景工作
        private bool _bSyncing;
        // 是否已暫停同步
        private bool _bPause;
        // 用來定時從伺服器同步資料
        private DispatcherTimer _stTimer;

        /// <summary>
        /// Shared with the caller and written back to Constant.confFile after a completed sync or a
        /// settings change, so this page and the main window see the same settings.
        /// </summary>
        private Utility.Conf _stConf;
        /// <summary>
        /// Used to close the window, to reset everything via RealClose, and passed on to
        /// PageAccount.
        /// </summary>
        private MainWindow _stMain;

        public PageMain(ref Utility.Conf stConf, ref MainWindow stMain)
        {
            // The button fields used below exist only after InitializeComponent, so the Click
            // handlers must be wired after this call.
            InitializeComponent();

            _stConf = stConf;
            _stMain = stMain;

            btnSyncSetting.Click += new RoutedEventHandler(btnSyncSetting_Click);
            btnSync.Click += new RoutedEventHandler(btnSync_Click);
            btnOK.Click += new RoutedEventHandler(btnOK_Click);
            btnFinish.Click += new RoutedEventHandler(btnFinish_Click);

            // Lets only brand-new navigations through, so back, forward and refresh cannot move
            // the settings frame away from the page set by this class.
            frameSetting.Navigating += delegate(Object s, NavigatingCancelEventArgs o)
            {
                if (o.NavigationMode != NavigationMode.New)
                {
                    o.Cancel = true;
                }
            };

            this.Loaded += new RoutedEventHandler(PageMain_Loaded);
        }

        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            _stMain.Close();
        }

        private void btnSync_Click(object sender, RoutedEventArgs e)
        {
            sync();
        }

        /// <summary>
        /// Runs each time the page is loaded. It shows the account, creates the timer once and
        /// starts an immediate sync.
        /// </summary>
        private void PageMain_Loaded(object sender, RoutedEventArgs e)
        {
            ShowAccInfo();

            if (_stTimer == null)
            {
                _stTimer = new DispatcherTimer();
            }
            // The timer period comes from the table entry at nSyncIntervalIndex, taken as minutes:
            // an entry of 30 gives a 30-minute period.
            _stTimer.Interval = new TimeSpan(0, Constant.syncInterval[_stConf.nSyncIntervalIndex], 0);
            _stTimer.Tick += new EventHandler(_stTimer_Tick);
            if (!_bPause)
            {
                _stTimer.Start();
            }

            // Syncs once right away, without waiting for the first tick.
            sync();
        }

        private void _stTimer_Tick(object sender, EventArgs e)
        {
            sync();
        }

        /// <summary>
        /// Starts one background sync and returns at once. Calls made while _bSyncing is true do
        /// nothing, so timer ticks and button clicks cannot overlap. The flag is cleared only in
        /// RunWorkerCompleted, which also runs when DoWork throws or returns early.
        /// </summary>
        private void sync()
        {
            if (_bSyncing)
            {
                return;
            }
            _bSyncing = true;

            Log.Write(LogLevel.INFO, "Start sync");

            //更新狀態
            disableButtons();
            // Old progress rows are dropped so the rows added in DoWork match this run only.
            stackLog.Children.Clear();
            // 紀錄開始同步的時間
            DateTime stStartTime = DateTime.Now;
            // Both times are overwritten inside DoWork; they start at the current time so the
            // lambdas can capture assigned locals.
            DateTime stEndTime = DateTime.Now;
            // Set only at the very end of DoWork. An early return or an exception leaves it false,
            // and the completion handler then skips saving sync times.
            bool bFinished = false;

            BackgroundWorker bw = new BackgroundWorker();
            bw.WorkerReportsProgress = true;
            // 做最主要的sync事件
            bw.DoWork += delegate(Object s, DoWorkEventArgs o)
            {
                // 在背景工作中開始同步
                stStartTime = DateTime.Now;

                List<GALLALIACalendar> personal_calendars = null; // M2K上的所有個人行事曆設定
                List<GALLALIACalendar> shared_calendars = null; // M2K上所有的分享行事曆設定
                List<GALLALIACalendar> public_calendars = null; // M2K上的所有公共行事曆

                // Tuples of calendar ID and type chosen for syncing, checked against what the
                // server returns and against IDMap.
                List<Tuple<string, GALLALIACalendarType>> syncCalendars = GALLALIAUtil.getSyncCalendarSetting().SyncCalendars; // 欲同步的行事曆名單
                // A snapshot of the calendars mapped before this run. Any of them left out of
                // syncCalendars at the end has its Outlook folder and mapping removed.
                List<Tuple<string, GALLALIACalendarType>> idmapCalendars = IDMap.getAllCalendarIDTuple(); // IDMap中的行事曆ID列表

                // ID中的行事曆對應的RDO行事曆被刪掉, 這時應刪除行事曆
                foreach (Tuple<string, GALLALIACalendarType> tuple in syncCalendars)
                {
                    // A chosen calendar whose mapped Outlook folder no longer exists loses its
                    // mapping here, before the server lists are read.
                    if (!RDOUtil.isGALLALIACalendarExist(IDMap.GALLALIACalendarIDToEntryID(tuple)))
                    {
                        IDMap.removeCalendar(tuple, true);
                        Log.Write(LogLevel.INFO, "Remove sync tuple {0} ({1})", tuple.Item1, tuple.Item2);
                    }
                }

                // 讀取所有行事曆
                personal_calendars = GALLALIAUtil.getCalendarsByType(GALLALIACalendarType.PERSONAL);
                // All three lists are fetched before any check, so a failure in any one stops the
                // whole run.
                shared_calendars = GALLALIAUtil.getCalendarsByType(GALLALIACalendarType.SHARED);
                public_calendars = GALLALIAUtil.getCalendarsByType(GALLALIACalendarType.PUBLIC);

                // 判斷讀取是否成功
                if (personal_calendars == null || shared_calendars == null || public_calendars == null)
                {
                    Log.Write(LogLevel.ERROR, "Cannot get calendar from server ({0})", GALLALIAUtil.ErrorNo);
                    // Leaves DoWork with bFinished still false, so no status or times are saved
                    // for this run.
                    return;
                }

                // 把M2K上已存在的行事曆印出來
                foreach (GALLALIACalendar calendar in personal_calendars)
                {
                    Log.Write(LogLevel.INFO, "Get personal calendar {0} ({1})", calendar.sDisplayName, calendar.sID);
                }
                foreach (GALLALIACalendar calendar in shared_calendars)
                {
                    Log.Write(LogLevel.INFO, "Get shared calendar {0} ({1})", calendar.sDisplayName, calendar.sID);
                }
                foreach (GALLALIACalendar calendar in public_calendars)
                {
                    Log.Write(LogLevel.INFO, "Get public calendar {0} ({1})", calendar.sDisplayName, calendar.sID);
                }

                // 要求同步的行事曆在同步畫面中顯示出來
                foreach (Tuple<string, GALLALIACalendarType> tuple in syncCalendars)
                {
                    // For each chosen calendar, the name shown on its progress row is looked up in
                    // the server list of the same type.
                    string calendarName = null;
                    // Find returns null when the server has no calendar with that ID, and reading
                    // sDisplayName then throws. The catch skips that calendar, so it gets no
                    // progress row.
                    try
                    {
                        switch (tuple.Item2)
                        {
                            case GALLALIACalendarType.PERSONAL:
                                // An empty name on a personal calendar falls back to the localized
                                // defaultPersonalCalendar resource.
                                calendarName = personal_calendars.Find(x => x.sID == tuple.Item1).sDisplayName;
                                if (string.IsNullOrEmpty(calendarName))
                                {
                                    calendarName =
                                            this.TryFindResource("defaultPersonalCalendar") as string;
                                }
                                break;
                            case GALLALIACalendarType.SHARED:
                                calendarName = shared_calendars.Find(x => x.sID == tuple.Item1).sDisplayName;
                                break;
                            case GALLALIACalendarType.PUBLIC:
                                calendarName = public_calendars.Find(x => x.sID == tuple.Item1).sDisplayName;
                                if (string.IsNullOrEmpty(calendarName))
                                {
                                    calendarName = this.TryFindResource("publicCalendar") as string;
                                }
                                break;
                        }
                    }
                    catch
                    {
                        continue;
                    }
                    // 更新同步進度條
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<string, string, GALLALIACalendarType>(
                                                addCalendarIntoStackLog
                                                ), calendarName, tuple.Item1, tuple.Item2);
                }

                // 進入正式同步
                syncCalendarsInList(syncCalendars, personal_calendars, bw, _stConf.bDefaultMode);
                syncCalendarsInList(syncCalendars, shared_calendars, bw);
                syncCalendarsInList(syncCalendars, public_calendars, bw);

                // 已在IDMap中被移除的行事曆, 刪除之
                syncCalendars.RemoveAll(x => (x.Item2 == GALLALIACalendarType.PERSONAL) &&
                    !personal_calendars.Exists(y => y.sID == x.Item1 && y.Type == x.Item2)
                );
                syncCalendars.RemoveAll(x => (x.Item2 == GALLALIACalendarType.SHARED) &&
                    !shared_calendars.Exists(y => y.sID == x.Item1 && y.Type == x.Item2)
                );
                syncCalendars.RemoveAll(x => (x.Item2 == GALLALIACalendarType.PUBLIC) &&
                    !public_calendars.Exists(y => y.sID == x.Item1 && y.Type == x.Item2)
                );
                foreach (Tuple<string, GALLALIACalendarType> tuple in idmapCalendars)
                {
                    // Tuple.Equals compares both ID and type, so a mapped calendar survives only
                    // if a chosen entry matches it exactly.
                    if (syncCalendars.Count((x) => x.Equals(tuple)) == 0)
                    {
                        RDOUtil.removeGALLALIACalendar(IDMap.GALLALIACalendarIDToEntryID(tuple));
                        IDMap.removeCalendar(tuple, true);
                    }
                }

                // 在背景工作中結束同步
                stEndTime = DateTime.Now;

                // 同步檔案在同步完成後就應該要更新
                IDMap.saveIDMapToFile();

                Log.Write(LogLevel.INFO, "End sync");
                // The completion handler reads this flag, and it is set only after IDMap has been
                // saved.
                bFinished = true;
            };
            // 背景工作結束後
            bw.RunWorkerCompleted += delegate(Object s, RunWorkerCompletedEventArgs o)
            {
                // An exception thrown in DoWork ends up in o.Error; it is logged, and the buttons
                // and flag below are still reset.
                if (o.Error != null)
                    Log.Write(LogLevel.ERROR, "Sync fail: {0}", o.Error.Message);
                // 同步未完成時, 不更新同步資訊
                if (bFinished)
                {
                    // 更新上次同步資訊
                    double dSecond = (stEndTime - stStartTime).TotalSeconds;
                    // formatStatus gets the start time and the duration in whole seconds: a run of
                    // 12.6 seconds shows as 13.
                    ShowStatus(string.Format(this.TryFindResource("formatStatus") as string,
                        stStartTime.ToShortTimeString(), Convert.ToInt32(dSecond)));

                    // 紀錄同步開始的時間
                    _stConf.nLastSyncStartTime = Util.datetime2Timestamp(stStartTime);

                    // 更新IDMap中最大的event modify time
                    _stConf.nMaxGALLALIAModifyTime = IDMap.nMaxEventModifyTime;

                    // 存同步資訊到檔案
                    _stConf.saveToFile(Constant.confFile);
                }

                // 把沒同步完全的行事曆往上移
                List<progressText> noErrorcalendars = new List<progressText>();
                List<progressText> errorcalendars = new List<progressText>();
                // Every row not at 100 percent is marked with bErrorStatus and moved to the top,
                // keeping its order. With rows A=100, B=40, C=100, the list becomes B, A, C.
                for (int i = 0; i < stackLog.Children.Count; i++)
                {
                    if ((stackLog.Children[i] as progressText).Progress != 100)
                    {
                        (stackLog.Children[i] as progressText).bErrorStatus = true;
                        errorcalendars.Add(stackLog.Children[i] as progressText);
                    }
                    else
                    {
                        (stackLog.Children[i] as progressText).bErrorStatus = false;
                        noErrorcalendars.Add(stackLog.Children[i] as progressText);
                    }
                }
                stackLog.Children.Clear();
                foreach (progressText progress in errorcalendars)
                {
                    stackLog.Children.Add(progress);
                }
                foreach (progressText progress in noErrorcalendars)
                {
                    stackLog.Children.Add(progress);
                }

                // 更新狀態
                _bSyncing = false;
                enableButtons();
            };
            // 同步進度條
            bw.ProgressChanged += delegate(Object s, ProgressChangedEventArgs o)
            {
                // 更新同步行事曆的進度
                Tuple<string, GALLALIACalendarType> IDTypeTuple = o.UserState as Tuple<string, GALLALIACalendarType>;
                for (int i = 0; i < stackLog.Children.Count; i++)
                {
                    if ((stackLog.Children[i] as progressText).sGALLALIACalendarID == IDTypeTuple.Item1 &&
                        (stackLog.Children[i] as progressText).stCalendarType == IDTypeTuple.Item2)
                    {
                        (stackLog.Children[i] as progressText).Progress = o.ProgressPercentage;

                        // Ends the handler after the first matching row; the error log below runs
                        // only when no row matched.
                        return;
                    }
                }
                Log.Write(LogLevel.ERROR, "Cannot find calendar id:{0} type:{1} in list",
                    IDTypeTuple.Item1, IDTypeTuple.Item2);
            };

            // 開始啦
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Walks one server list of calendars. A calendar chosen for syncing is imported into
        /// Outlook and has its name and events synced. An unchosen calendar that still has a
        /// mapping loses its Outlook folder and mapping. A null list does nothing.
        /// </summary>
        private void syncCalendarsInList(List<Tuple<string, GALLALIACalendarType>> syncCalendars,
                                        List<GALLALIACalendar> calendars, BackgroundWorker worker,
                                        bool bDefaultMode = false)
        {
            if (calendars == null)
            {
                return;
            }

            foreach (GALLALIACalendar calendar in calendars)
            {
                // Fills in an empty display name in place on the server object, for personal and
                // public calendars only, so later logs and imports see a name.
                if (string.IsNullOrEmpty(calendar.sDisplayName))
                {
                    if (calendar.Type == GALLALIACalendarType.PERSONAL)
                    {
                        calendar.sDisplayName =
                                this.TryFindResource("defaultPersonalCalendar") as string;
                    }
                    else if (calendar.Type == GALLALIACalendarType.PUBLIC)
                    {
                        calendar.sDisplayName = this.TryFindResource("publicCalendar") as string;
                    }
                }

                if (syncCalendars.Count(x => x.Item1 == calendar.sID && x.Item2 == calendar.Type) > 0)
                {
                    Log.Write(LogLevel.INFO, "Start sync calendar {0} ({1})", calendar.sDisplayName, calendar.sID);
                    // Import and name sync run outside the try, so an exception from them ends the
                    // whole background run. Only event syncing is caught per calendar.
                    RDOUtil.importGALLALIACalendar(calendar, bDefaultMode);
                    syncCalendarInfo(calendar, bDefaultMode);
                    try
                    {
                        syncEventsInCalendar(calendar, worker);
                    }
                    catch (Exception e)
                    {
                        Log.Write(LogLevel.ERROR, "Unhandling exception");
                        // Logs each stack frame's method and file line. The line number is 0 when
                        // no debug symbols are present.
                        var st = new StackTrace(e, true);
                        var frames = st.GetFrames();
                        for (int i = 0; i < frames.Length; ++i)
                        {
                            Log.Write(LogLevel.ERROR, "@ {0}:{1}", frames[i].GetMethod().Name,
                                frames[i].GetFileLineNumber());
                        }
                        // Goes on to the next calendar. This one never reports 100, so its row
                        // ends up flagged as an error.
                        continue;
                    }
                }
                else
                {
                    // Only a calendar that IDMap still maps to an Outlook entry has anything to
                    // remove.
                    string EntryID = IDMap.GALLALIACalendarIDToEntryID(calendar.sID, calendar.Type);
                    if (!string.IsNullOrEmpty(EntryID))
                    {
                        RDOUtil.removeGALLALIACalendar(EntryID);
                        IDMap.removeCalendar(EntryID, true);
                    }
                }
            }
        }

        // 同步一個行事曆中的事件: 先從伺服器到Outlook, 再從Outlook到伺服器(單向模式時不做)
        private void syncEventsInCalendar(GALLALIACalendar calendar, BackgroundWorker worker)
        {
            // A calendar with no IDMap entry, or whose events cannot be fetched, returns without
            // reporting progress, so its row stays below 100.
            CalendarID calendarID = IDMap.getCalendarID(calendar.sID, calendar.Type);
            if (calendarID == null)
            {
                Log.Write(LogLevel.ERROR, "Cannot get calendarID of {0}", calendar.sDisplayName);
                return;
            }

            List<GALLALIAEvent> events = GALLALIAUtil.getEventsOfCalendar(calendar);
            if (events == null)
            {
                Log.Write(LogLevel.ERROR, "Cannot get events of calendar {0} ({1})", calendar.sDisplayName, GALLALIAUtil.ErrorNo);
                return;
            }

            // 伺服器上已刪除的事件, 在Outlook中也刪除
            List<EventID> removedEventIDs = IDMap.getEventListOfCalendar(calendar.sID, calendar.Type)
                .FindAll(x => !events.Exists(y => y.nID == x.nGALLALIAEventID));
            RDOUtil.removeGALLALIAEvents(removedEventIDs);
            IDMap.removeEvents(removedEventIDs, true);
            // Passes the stored max modify time from the last completed sync, along with the
            // worker so the import can report progress.
            RDOUtil.importGALLALIAEvents(events, calendar, _stConf.nMaxGALLALIAModifyTime, worker);

            if (!_stConf.bOneWayMode)
            {
                AccountSetting account = GALLALIAUtil.getAccountSetting();
                // 上傳循環行程時會新增item, 所以先複製一份
                List<Redemption.RDOAppointmentItem> items = new List<Redemption.RDOAppointmentItem>();
                foreach (Redemption.RDOAppointmentItem item in RDOUtil.getAppointmentsInCalendar(calendarID.sRDOEntryID))
                {
                    items.Add(item);
                }

                foreach (Redemption.RDOAppointmentItem item in items)
                {
                    // No mapping for an Outlook entry means the appointment was created in Outlook
                    // since the last sync.
                    EventID eventID = IDMap.EntryIDToGALLALIAEventID(item.EntryID, calendar.sID, calendar.Type);
                    if (eventID == null)
                    {
                        // With no event yet, hasNoRight is true only for a read-only calendar. The
                        // user is notified and the Outlook item is deleted instead of being
                        // uploaded.
                        if (hasNoRight(calendar, null))
                        {
                            Log.Write(LogLevel.INFO, "User has no right to add event '{0}' in '{1}'", item.Subject, calendar.sDisplayName);
                            GALLALIAMail.SendNotification(item, calendar, NotifyType.Create, account);
                            item.Delete();
                            continue;
                        }
                        GALLALIAEventBase added = GALLALIAUtil.addEventFromOutlook(calendar, item);
                        if (added == null)
                        {
                            Log.Write(LogLevel.ERROR, "Cannot add event '{0}' into '{1}' ({2})", item.Subject, calendar.sDisplayName, GALLALIAUtil.ErrorNo);
                            // An add that fails leaves the item unmapped, so it is tried again on
                            // the next sync.
                            continue;
                        }
                        // Stores both the server modify time and the Outlook modification
                        // timestamp, so the item is not seen as changed on the next pass.
                        IDMap.addEvent(item.EntryID, added.nID, calendar.sID, calendar.Type, added.nLastModifyTime,
                            Util.datetime2Timestamp(item.LastModificationTime));
                    }
                    else if (Util.datetime2Timestamp(item.LastModificationTime) > eventID.nLastSyncTime)
                    {
                        GALLALIAEvent M2Kevent = events.Find(x => x.nID == eventID.nGALLALIAEventID);
                        // When the user may not edit this event, the Outlook item is overwritten
                        // with the server copy after the notification, which undoes the local
                        // edit. A mapped event missing from the fetched list goes straight to
                        // modifyEvent.
                        if (M2Kevent != null && hasNoRight(calendar, M2Kevent))
                        {
                            Log.Write(LogLevel.INFO, "User has no right to modify event '{0}' in '{1}'", M2Kevent.sSummary, calendar.sDisplayName);
                            GALLALIAMail.SendNotification(item, calendar, NotifyType.Modify, account);
                            RDOUtil.modifyGALLALIAEventInCalendar(M2Kevent, item.EntryID, calendarID.sRDOEntryID, true);
                        }
                        else if (!GALLALIAUtil.modifyEvent(eventID, item))
                        {
                            Log.Write(LogLevel.ERROR, "Cannot modify event '{0}' in '{1}' ({2})", item.Subject, calendar.sDisplayName, GALLALIAUtil.ErrorNo);
                        }
                    }
                }

                // Outlook中已刪除的事件
                List<string> entryIDs = new List<string>();
                // Appointments are read again after uploading, so items created during the upload
                // count as present.
                foreach (Redemption.RDOAppointmentItem item in RDOUtil.getAppointmentsInCalendar(calendarID.sRDOEntryID))
                {
                    entryIDs.Add(item.EntryID);
                }
                // Mapped events with no matching Outlook entry were deleted in Outlook.
                foreach (EventID eventID in IDMap.getEventListOfCalendar(calendar.sID, calendar.Type).FindAll(x => !entryIDs.Contains(x.sRDOEntryID)))
                {
                    GALLALIAEvent M2Kevent = events.Find(x => x.nID == eventID.nGALLALIAEventID);
                    // Without the right to delete, the mapping is dropped and the server event is
                    // imported into Outlook again, so it reappears. The user is notified of the
                    // refused delete.
                    if (M2Kevent != null && hasNoRight(calendar, M2Kevent))
                    {
                        Log.Write(LogLevel.INFO, "User has no right to remove event '{0}' in '{1}'", M2Kevent.sSummary, calendar.sDisplayName);
                        IDMap.removeEvent(eventID);
                        RDOUtil.importGALLALIAEvent(M2Kevent);
                        GALLALIAMail.SendNotification(M2Kevent, calendar, NotifyType.Delete, account);
                    }
                    else if (GALLALIAUtil.removeEvent(eventID))
                    {
                        // The mapping is dropped only once the server delete succeeds, so a failed
                        // delete is tried again next sync.
                        IDMap.removeEvent(eventID);
                    }
                    else
                    {
                        Log.Write(LogLevel.ERROR, "Cannot remove event {0} from '{1}' ({2})", eventID.nGALLALIAEventID, calendar.sDisplayName, GALLALIAUtil.ErrorNo);
                    }
                }
            }

            // Marks this calendar's row complete. Only this line reports 100 from here, so early
            // returns and exceptions leave the row flagged.
            worker.ReportProgress(100, new Tuple<string, GALLALIACalendarType>(calendar.sID, calendar.Type));
        }

        // 使用者沒有權限更動此行事曆(或他人發起的事件)
        private bool hasNoRight(GALLALIACalendar calendar, GALLALIAEvent M2Kevent)
        {
            // True for a read-only calendar, or for a WRITE_SELF calendar when the event's
            // organizer does not contain the account email. With WRITE_SELF and a null event it
            // returns false, so creating new events is allowed.
            return calendar.Right == GALLALIACalendarRight.READ ||
                (calendar.Right == GALLALIACalendarRight.WRITE_SELF && M2Kevent != null &&
                 !M2Kevent.sOrganizer.Contains(GALLALIAUtil.getAccountSetting().sEmail));
        }

        // 針對行事曆層級做的一些同步, 目前是指行事曆名稱的判斷
        private void syncCalendarInfo(Utility.GALLALIACalendar M2Kcalendar, bool bDefaultMode = false)
        {
            // Renames the server calendar after the Outlook folder when the folder was renamed in
            // Outlook. Null input, public calendars, and personal calendar "1" in default mode are
            // skipped.
            if (M2Kcalendar == null)
            {
                return;
            }

            // 公共行事曆不能更動名字
            if (M2Kcalendar.Type == GALLALIACalendarType.PUBLIC)
            {
                return;
            }

            // 不改預設行事曆的話就不要找
            if (M2Kcalendar.Type == GALLALIACalendarType.PERSONAL && M2Kcalendar.sID == "1")
            {
                if (bDefaultMode)
                {
                    return;
                }
            }

            // 開啟mapping table和RDO相對的行事曆
            CalendarID CalID = IDMap.getCalendarID(M2Kcalendar.sID,
                    GALLALIACalendar.getCalendarTypeFromFeed(M2Kcalendar.sFeeds));
            if (CalID == null)
            {
                Log.Write(LogLevel.ERROR, "Cannot get calendarID of {0}", M2Kcalendar.sDisplayName);
                return;
            }

            // 在Outlook端搜尋行事曆
            Redemption.RDOFolder folder = RDOUtil.getGALLALIACalendarByEntryID(CalID.sRDOEntryID);
            if (folder == null)
            {
                Log.Write(LogLevel.ERROR, "Cannot get RDOFolder of {0}", CalID.sGALLALIACalendarID);
                return;
            }

            // 若行事曆名稱不同, 那就改名字啊~
            if (CalID.sDisplayNameAtOutlook != folder.Name)
            {
                // The name sent to the server is the folder name passed through getOriginName with
                // the calendar type. The stored name is updated only when the server accepts the
                // change, so a failure is retried next time.
                if (GALLALIAUtil.modifyCalendarName(CalID, M2Kcalendar,
                        RDOUtil.getOriginName(folder.Name, CalID.nType)))
                {
                    CalID.sDisplayNameAtOutlook = folder.Name;
                }
            }

            return;
        }

        // 增加新進度條
        private void addCalendarIntoStackLog(string text, string GALLALIACalendarID, GALLALIACalendarType type)
        {
            // Each row starts at 0 and is found later by its ID and type when progress arrives.
            progressText newCalendar = new progressText();
            newCalendar.sGALLALIACalendarID = GALLALIACalendarID;
            newCalendar.stCalendarType = type;
            newCalendar.Text = text;
            newCalendar.Progress = 0;
            newCalendar.HorizontalAlignment = HorizontalAlignment.Stretch;
            newCalendar.Width = stackLog.Width;
            newCalendar.Margin = new Thickness(10, 5, 10, 5);
            stackLog.Children.Add(newCalendar);
        }

        // 清除設定(重整同步資訊)
        private void btnCleanSetting_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show(this.TryFindResource("msgCheckClean") as string,
                "", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                // Only after the user confirms with OK does the main window's RealClose run, with
                // true.
                _stMain.RealClose(true);
            }
        }

        #region 只有系統設定專用的東西

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            TranToMain(false);
        }

        /// <summary>
        /// Applies whichever settings page is shown in frameSetting. OK is disabled right away to
        /// block double clicks, and it is enabled again whenever the page stays open.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            btnOK.IsEnabled = false;
            if (frameSetting.Content.GetType() == typeof(PageAccount))
            {
                PageAccount page = frameSetting.Content as PageAccount;
                // 檢查輸入數值是否有誤
                if (!page.Validate())
                {
                    btnOK.IsEnabled = true;
                    return;
                }

                // 把設定覆蓋M2KAPI的設定(只有帳號設定)
                GALLALIAUtil.loadAccountSetting(page.stAccountSetting);

                // 有 profile 的修改時就要把同步行事曆設定取消全選，也等於最新設定不用重設這個設定
                if (page.bNeedReload)
                {
                    // A profile change clears every synced calendar from Outlook and wipes the
                    // saved mapping file, so syncing starts over.
                    RDOUtil.removeAllGALLALIACalendar();
                    IDMap.clearIDMapFile(Constant.mapIDFile);
                }

                // 若登入用設定有任何變動則要重新登入
                // 否則就回到主畫面
                if (page.bNeedRelogin)
                {
                    bool bLoginSuccess = false;
                    // The loading page covers the frame while the login runs off the UI thread;
                    // the result comes back through the captured bLoginSuccess.
                    frameSetting.Navigate(new PageLoading());
                    BackgroundWorker bgWorker = new BackgroundWorker();
                    bgWorker.DoWork += delegate(Object s, DoWorkEventArgs o)
                    {
                        if (GALLALIAUtil.login(true))
                        {
                            bLoginSuccess = true;
                        }
                    };

                    bgWorker.RunWorkerCompleted += delegate(Object s, RunWorkerCompletedEventArgs o)
                    {
                        btnOK.IsEnabled = true;
                        if (bLoginSuccess)
                        {
                            // 若使用者有修改profile的話則需要重設行事曆，要進Sync Calendar畫面並全選
                            if (page.bNeedReload)
                            {
                                // After a profile reset the user must choose calendars again, so
                                // the sync calendar page opens instead of the main view.
                                frameSetting.Navigate(new PageSyncCalendar());
                            }
                            else
                            {
                                TranToMain(true);
                            }
                        }
                        else
                        {
                            // A failed login reopens the account page with the values just
                            // entered, so the user can correct them.
                            frameSetting.Navigate(new PageAccount(page.stAccountSetting, ref _stMain));
                            MessageBox.Show(this.TryFindResource("msgLoginFail") as string);
                        }
                    };

                    bgWorker.RunWorkerAsync(true);
                }
                else
                {
                    TranToMain(true);
                }
            }
            else if (frameSetting.Content.GetType() == typeof(PageSyncCalendar))
            {
                PageSyncCalendar page = frameSetting.Content as PageSyncCalendar;
                // 檢查輸入數值是否有誤
                if (!page.Validate())
                {
                    btnOK.IsEnabled = true;
                    return;
                }

                // bChangeMode means the default-mode choice changed, which affects how personal
                // calendar "1" is handled.
                if (page.bChangeMode)
                {
                    if (page.bDefaultMode)
                    {
                        // Entering default mode deletes the Outlook folder for personal calendar
                        // "1" and its mapping. Leaving it removes the mapping with false as the
                        // second argument instead of true.
                        CalendarID calendarID = IDMap.
                            getCalendarID("1", GALLALIACalendarType.PERSONAL);
                        if (calendarID != null)
                        {
                            RDOUtil.removeGALLALIACalendar(calendarID.sRDOEntryID);
                        }
                        IDMap.removeCalendar(IDMap.getCalendarID("1", GALLALIACalendarType.PERSONAL), true);
                    }
                    else
                    {
                        IDMap.removeCalendar(IDMap.getCalendarID("1", GALLALIACalendarType.PERSONAL), false);
                    }
                }

                // 把設定覆蓋M2KAPI的設定(只有同步行事曆設定)
                GALLALIAUtil.loadSyncCalendarSetting(page.stSyncCalendarSetting);
                // Both mode flags are saved to the config file right away; the next sync reads
                // them from _stConf.
                _stConf.bDefaultMode = page.bDefaultMode;
                _stConf.bOneWayMode = page.bOneWayMode;
                _stConf.saveToFile(Constant.confFile);

                TranToMain(true);
            }
        }

        #endregion

        private void btnSyncSetting_Click(object sender, RoutedEventArgs e)
        {
            frameSetting.Content = new PageSyncCalendar(GALLALIAUtil.getSyncCalendarSetting(),
                                        _stConf.bDefaultMode, _stConf.bOneWayMode);
            TranToSetting();
        }

        private void btnAccountSetting_Click(object sender, RoutedEventArgs e)
        {
            frameSetting.Content = new PageAccount(GALLALIAUtil.getAccountSetting(), ref _stMain);
            TranToSetting();
        }

        /// <summary>
        /// Saves the current account and sync settings to their files, then slides the main grid
        /// 640 units left over one second. OK is enabled only when the slide ends.
        /// </summary>
        private void TranToSetting()
        {
            // 先存下同步行事曆設定
            GALLALIAUtil.getAccountSetting().saveToFile(Constant.accountFile);
            GALLALIAUtil.getSyncCalendarSetting().saveToFile(Constant.syncFile);

            disableButtons();
            gridMain.RenderTransform = new TranslateTransform();
            DoubleAnimation daAniTran = new DoubleAnimation(0, -640,
                TimeSpan.FromSeconds(1));
            daAniTran.EasingFunction = new QuinticEase
            {
                EasingMode = EasingMode.EaseInOut
            };

            daAniTran.Completed += delegate(Object s, EventArgs o)
            {
                btnOK.IsEnabled = true;
            };
            gridMain.RenderTransform.BeginAnimation(TranslateTransform.XProperty, daAniTran);
        }

        /// <summary>
        /// Slides the grid back from -640 to 0. Buttons are re-enabled, and when reSync is true a
        /// sync starts, only after the animation completes.
        /// </summary>
        private void TranToMain(bool reSync = false)
        {
            btnOK.IsEnabled = false;
            gridMain.RenderTransform = new TranslateTransform();
            DoubleAnimation daAniTran = new DoubleAnimation(-640, 0,
                TimeSpan.FromSeconds(1));
            daAniTran.EasingFunction = new QuinticEase
            {
                EasingMode = EasingMode.EaseInOut
            };

            daAniTran.Completed += delegate(Object s, EventArgs o)
            {
                enableButtons();
                if (reSync)
                {
                    sync();
                }
            };
            gridMain.RenderTransform.BeginAnimation(TranslateTransform.XProperty, daAniTran);
        }

        private void ShowStatus(string text)
        {
            // An empty or null text leaves the previous status on screen.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            tbStatus.Text = text;
            tbStatus.Opacity = 1;
        }

        // 顯示帳戶設定的資訊
        private void ShowAccInfo()
        {
            AccountSetting acc = GALLALIAUtil.getAccountSetting();

            tbAccInfo.Text = "";
            // Shows four label and value lines. The language line maps the stored language code
            // (Item2) to its display name (Item1) in Constant.languages.
            tbAccInfo.Text = string.Format("{0} {1}\n{2} {3}\n{4} {5}\n{6} {7}\n",
                this.TryFindResource("labelAccount") as string, acc.sEmail,
                this.TryFindResource("labelURL") as string, acc.sHost,
                this.TryFindResource("labelLanguage") as string,
                Constant.languages.FirstOrDefault(x => x.Item2 == acc.sLanguage).Item1,
                this.TryFindResource("labelProfile") as string, acc.sProfile);
        }

        /// <summary>
        /// These three methods use _stTimer, which is created in PageMain_Loaded, so they need the
        /// page to have loaded first.
        /// </summary>
        public void setSyncInterval(TimeSpan ts)
        {
            // Stopping before the change and starting after it restarts the countdown with the new
            // interval.
            _stTimer.Stop();
            _stTimer.Interval = ts;
            _stTimer.Start();
        }

        public void setSyncPause()
        {
            _stTimer.Stop();
        }

        public void setSyncStart()
        {
            _stTimer.Start();
        }

        /// <summary>
        /// Matches the exact type Button only, so other controls and Button subclasses in
        /// gridStatus are left as they are.
        /// </summary>
        private void disableButtons()
        {
            foreach (var com in gridStatus.Children)
            {
                if (com.GetType() == typeof(Button))
                {
                    ((Button)com).IsEnabled = false;
                }
            }
        }

        private void enableButtons()
        {
            foreach (var com in gridStatus.Children)
            {
                if (com.GetType() == typeof(Button))
                {
                    ((Button)com).IsEnabled = true;
                }
            }
        }
    }
}
