/*
 * Creates the settings folder if it is missing and sends the log there before the rest of startup
 * runs.
 */
using System.IO;
using System.Windows;
using Utility;

namespace OutlookCalendarSync2
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            Directory.CreateDirectory(Constant.appPath);
            Log.setLogFile(Constant.appPath + @"\log");
            base.OnStartup(e);
        }
    }
}
