using System;
using System.Collections.Generic;
using System.Reflection;

namespace OutlookCalendarSync2
{
    public static class Constant
    {
        // the settings folder, which CalendarTool and ChooseInstall -r use too
        public static readonly string appPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\OutlookSync";
        /// <summary>
        /// All four files sit in appPath, and MainWindow deletes them together when settings are
        /// cleared.
        /// </summary>
        public static readonly string confFile = appPath + @"\conf";
        public static readonly string accountFile = appPath + @"\account";
        public static readonly string syncFile = appPath + @"\sync";
        public static readonly string mapIDFile = appPath + @"\idmap";
        /// <summary>
        /// Shown in the tray tooltip and written to the log at start.
        /// </summary>
        public static readonly string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public const string ProductName = "Mail2000 Outlook Calendar Sync";
        // minutes between two syncs, listed in the tray menu; Conf.nSyncIntervalIndex picks one
        public static readonly int[] syncInterval = { 5, 10, 15, 30, 60, 120 };
        // shown name, language name (lang/<name>.xaml)
        public static readonly List<Tuple<string, string>> languages = new List<Tuple<string, string>>
        {
            new Tuple<string, string>("繁體中文", "zh-TW"),
            new Tuple<string, string>("English", "en-US")
        };
        /// <summary>
        /// Must match the lang file that loadLanguage falls back to when another language fails to
        /// load.
        /// </summary>
        public const string defaultLang = "zh-TW";
    }

    /// <summary>
    /// Init is the default value, so a new MainWindow starts in Init without setting it. Only Sync
    /// enables hiding to the tray and saving on close.
    /// </summary>
    public enum RunningStatus
    {
        Init,
        SettingAccount,
        SettingSyncCalendar,
        Sync
    }
}
