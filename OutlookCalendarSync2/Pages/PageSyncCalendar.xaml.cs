/*
 * A wizard page that lists the server's personal, shared and public calendars as check boxes, and
 * stores the user's choices on Validate. The setting passed in is cloned into
 * stSyncCalendarSetting. The three lists are fetched on a background worker when the page first
 * loads, and the boxes are built when the worker completes. Validate turns the checked boxes and
 * the two mode boxes into the public fields the caller reads. If Validate runs before the lists
 * arrive, there are no boxes yet, so no calendar is chosen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Utility;

namespace OutlookCalendarSync2
{
    /// <summary>
    /// PageSyncCalendar.xaml 的互動邏輯: 選擇要同步的行事曆
    /// </summary>
    public partial class PageSyncCalendar : System.Windows.Controls.Page
    {
        public SyncCalendarSetting stSyncCalendarSetting = new SyncCalendarSetting();
        public bool bDefaultMode;
        public bool bOneWayMode;
        // 預設行事曆模式是否有變動
        public bool bChangeMode = false;

        private readonly bool _bCheckAll;
        /// <summary>
        /// The default mode as given, kept so Validate can tell whether the user changed it.
        /// </summary>
        private readonly bool _bGivenDefaultMode;
        private readonly List<CheckBox> _calendarChecks = new List<CheckBox>();

        // after a profile change: every calendar checked
        public PageSyncCalendar() : this(new SyncCalendarSetting(), false, false)
        {
            _bCheckAll = true;
        }

        public PageSyncCalendar(SyncCalendarSetting stSetting, bool bDefaultMode, bool bOneWayMode)
        {
            InitializeComponent();
            stSyncCalendarSetting.cloneSetting(stSetting);
            this.bDefaultMode = bDefaultMode;
            _bGivenDefaultMode = bDefaultMode;
            this.bOneWayMode = bOneWayMode;
            checkDefaultMode.IsChecked = bDefaultMode;
            checkOneWayMode.IsChecked = bOneWayMode;

            this.Loaded += PageSyncCalendar_Loaded;
        }

        private void PageSyncCalendar_Loaded(object sender, RoutedEventArgs e)
        {
            // Once boxes exist, a later Loaded (the page shown again) does not ask the server
            // again. If every list failed, no boxes exist and the next Loaded retries.
            if (_calendarChecks.Count != 0)
                return;

            // These are filled on the worker thread and read in RunWorkerCompleted, which runs
            // back on the UI thread, where the panels may be changed.
            List<GALLALIACalendar> personal = null, shared = null, pub = null;
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += delegate(Object s, DoWorkEventArgs o)
            {
                personal = GALLALIAUtil.getCalendarsByType(GALLALIACalendarType.PERSONAL);
                shared = GALLALIAUtil.getCalendarsByType(GALLALIACalendarType.SHARED);
                pub = GALLALIAUtil.getCalendarsByType(GALLALIACalendarType.PUBLIC);
            };
            bw.RunWorkerCompleted += delegate(Object s, RunWorkerCompletedEventArgs o)
            {
                // An unnamed personal or public calendar gets its label from a page resource. An
                // unnamed shared calendar keeps its empty name.
                addCalendarChecks(stackPersonal, personal, "defaultPersonalCalendar");
                addCalendarChecks(stackShared, shared, null);
                addCalendarChecks(stackPublic, pub, "publicCalendar");
            };
            bw.RunWorkerAsync();
        }

        // 每個行事曆一個勾選框, 已在設定中的行事曆預先勾選
        private void addCalendarChecks(StackPanel panel, List<GALLALIACalendar> calendars, string emptyNameKey)
        {
            // Null means the fetch failed: that group stays empty and the error number is logged.
            if (calendars == null)
            {
                Log.Write(LogLevel.ERROR, "Cannot get calendar from server ({0})", GALLALIAUtil.ErrorNo);
                return;
            }

            foreach (GALLALIACalendar calendar in calendars)
            {
                // The (ID, type) pair is stored in Tag for Validate. Tuple compares by value, so a
                // box is pre-checked only when the saved setting holds a pair with both the same
                // ID and the same type.
                Tuple<string, GALLALIACalendarType> tuple = new Tuple<string, GALLALIACalendarType>(calendar.sID, calendar.Type);
                CheckBox check = new CheckBox();
                // If the resource is missing or is not a string, the label is null.
                check.Content = string.IsNullOrEmpty(calendar.sDisplayName) && emptyNameKey != null
                    ? this.TryFindResource(emptyNameKey) as string : calendar.sDisplayName;
                check.Tag = tuple;
                check.Margin = new Thickness(4);
                check.IsChecked = _bCheckAll || stSyncCalendarSetting.SyncCalendars.Contains(tuple);
                panel.Children.Add(check);
                _calendarChecks.Add(check);
            }
        }

        public bool Validate()
        {
            // Boxes are read in the order they were added: personal, then shared, then public.
            stSyncCalendarSetting.SyncCalendars = _calendarChecks.Where(x => x.IsChecked == true)
                .Select(x => x.Tag as Tuple<string, GALLALIACalendarType>).ToList();
            bDefaultMode = checkDefaultMode.IsChecked == true;
            // Given true and now unchecked gives true; given true and left checked gives false.
            bChangeMode = bDefaultMode != _bGivenDefaultMode;
            bOneWayMode = checkOneWayMode.IsChecked == true;

            // The result is the setting's own check alone; the mode flags are stored even when it
            // fails.
            return stSyncCalendarSetting.Validate();
        }
    }
}
