/*
 * Runs the application's main window as a setup wizard and a tray host. On load it checks that the
 * Redemption library can create a session. A BackgroundWorker then reads the configuration,
 * account, calendar and ID-map files, and its completion handler picks the first page: account
 * setup, calendar setup or the main sync page. The Next button and the Enter key move the wizard
 * on by validating the current page, storing its settings and starting another worker whose branch
 * depends on _nStatus. Once _nStatus reaches Sync, closing hides the window to a tray icon whose
 * menu pauses sync, changes the interval, toggles launch at startup and exits through RealClose.
 */
using IWshRuntimeLibrary;

using System;
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Forms;
using Utility;
using System.Windows.Input;
using System.Reflection;

namespace OutlookCalendarSync2
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// MainWindow_Closing cancels every close unless this is true, so only RealClose or the
        /// confirmation dialog during setup actually shuts the window.
        /// </summary>
        private bool _bRealClose = false;
        /// <summary>
        /// Set only through RealClose; when true, MainWindow_Closed deletes every settings file,
        /// clears the calendars and starts a fresh copy of the executable.
        /// </summary>
        private bool _bCleanAll = false;
        /// <summary>
        /// Selects the branch taken by bw_DoWork and bw_RunWorkerCompleted, and decides whether
        /// closing hides or prompts. The first worker is started before this is ever assigned, so
        /// that run uses the field's default value.
        /// </summary>
        private RunningStatus _nStatus;
        private AccountSetting _stAccountSetting;
        private SyncCalendarSetting _stSyncCalendarSetting;
        private Conf _stConf;
        /// <summary>
        /// These two flags are set to true only during the Init load, when the stored account and
        /// calendar settings pass their checks, and nothing here resets them. They decide which
        /// page comes after loading or after a successful login.
        /// </summary>
        private bool _bAccountPass;
        private bool _bSyncCalendarPass;
        private bool _bRememberPass;
        /// <summary>
        /// Set by the account worker when login fails, so the completion handler on the UI thread
        /// can show the error and return to the account page.
        /// </summary>
        private bool _bRetry;
        private bool _bCleanOutlook;
        private bool _bForceLogin;
        /// <summary>
        /// Skips the close prompts and the hide-to-tray path; used when startup cannot continue.
        /// </summary>
        private bool _bForceShutdown;

        /// <summary>
        /// A reference to this window, passed by ref into the pages so they can call back into it,
        /// for example RealClose or the icon toggles.
        /// </summary>
        private MainWindow _stSelf;

        private NotifyIcon _icon;

        public MainWindow()
        {
            // The event handlers are attached only in Initialize, which has not run yet, so this
            // early Close bypasses MainWindow_Closing and its prompts.
            if (this.checkDup())
            {
                System.Windows.MessageBox.Show(this.TryFindResource("msgDup") as string);
                this.Close();
                return;
            }

            InitializeComponent();
            this.Initialize();

            this._stSelf = this;
        }

        /// <summary>
        /// 檢查是否已經執行
        /// </summary>
        /// <returns></returns>
        private bool checkDup()
        {
            // Another process with the same executable name but a different Id counts as a running
            // copy. The current process matches its own name and is skipped by the Id comparison.
            string strProcessName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;

            foreach (System.Diagnostics.Process item in System.Diagnostics.Process.GetProcessesByName(strProcessName))
            {
                if (item.Id != System.Diagnostics.Process.GetCurrentProcess().Id)
                {
                    Log.Write(LogLevel.INFO, "Same process is running. pid({0})", item.Id);
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// 初始化介面
        /// </summary>
        public void Initialize()
        {
            // Window startup work is deferred to the Loaded handler so that the Frame and buttons
            // exist before navigation begins.
            this.Closing += MainWindow_Closing;
            this.Closed += MainWindow_Closed;
            this.btnNext.Click += new RoutedEventHandler(btnNext_Click);

            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
        }
        /// <summary>
        /// 初始化右下角Icon
        /// </summary>
        private void InitializeIcon()
        {
            // loadLanguage calls this again after a language change. Disposing the old icon first
            // keeps the tray to one icon, and the rebuilt menu picks up the newly loaded strings.
            if (this._icon != null)
            {
                this._icon.Visible = false;
                this._icon.Dispose();
                this._icon = null;
            }

            this._icon = new NotifyIcon();
            // The path is relative, so it resolves against the current working directory. The
            // startup shortcut sets that directory to the executable's folder.
            this._icon.Icon = new System.Drawing.Icon("./image/outlook-sync.ico");
            this._icon.Text = Constant.ProductName + " " + Constant.version;


            System.Windows.Forms.ContextMenu menu = new System.Windows.Forms.ContextMenu();

            System.Windows.Forms.MenuItem menuShowWindow = new System.Windows.Forms.MenuItem();
            menuShowWindow.Text = this.TryFindResource("msgShowMainWindow") as string;
            menuShowWindow.Index = 1;
            menuShowWindow.Click += _icon_DoubleClick;

            System.Windows.Forms.MenuItem menuSyncInterval = new System.Windows.Forms.MenuItem();
            menuSyncInterval.Text = this.TryFindResource("msgSyncInterval") as string;
            menuSyncInterval.Index = 2;

            System.Windows.Forms.MenuItem menuSyncPause = new System.Windows.Forms.MenuItem();
            menuSyncPause.Text = this.TryFindResource("msgSyncPause") as string;
            menuSyncPause.Index = 3;
            menuSyncPause.Click += new System.EventHandler(notifyPause_Click);

            // Repairs a stored interval of zero by moving the saved index up two places, falling
            // back to 0 if that runs past the table. For example, an index of 0 becomes 2 when
            // syncInterval has at least three entries; with only two entries it resets to 0. The
            // repaired value is saved at once.
            if (_stConf.nSyncInterval == 0)
            {
                _stConf.nSyncIntervalIndex += 2;
                if (_stConf.nSyncIntervalIndex < 0 || _stConf.nSyncIntervalIndex >= Constant.syncInterval.Length)
                    _stConf.nSyncIntervalIndex = 0;
                _stConf.nSyncInterval = Constant.syncInterval[_stConf.nSyncIntervalIndex];

                _stConf.saveToFile(Constant.confFile);
            }

            // Each submenu item's Index equals its position i in Constant.syncInterval, and
            // intervalItem_Click relies on that to map a click back to an interval.
            int nIndex = _stConf.nSyncIntervalIndex;
            for (int i = 0; i < Constant.syncInterval.Length; i++)
            {
                System.Windows.Forms.MenuItem menuItem = new System.Windows.Forms.MenuItem();
                menuItem.Click += new System.EventHandler(this.intervalItem_Click);
                // The as string cast applies to the whole concatenated text, and the text is
                // already a string.
                menuItem.Text = Constant.syncInterval[i].ToString() + " " + this.TryFindResource("msgMinutes") as string;

                if (nIndex == i)
                    menuItem.Checked = true;
                menuItem.Index = i;

                menuSyncInterval.MenuItems.Add(menuItem);
            }

            System.Windows.Forms.MenuItem menuRunAtStartup = new System.Windows.Forms.MenuItem();
            menuRunAtStartup.Text = this.TryFindResource("msgRunAtStartup") as string;
            menuRunAtStartup.Index = 4;
            menuRunAtStartup.Click += new System.EventHandler(notifyRunAtStartup_Click);
            menuRunAtStartup.Checked = this._stConf.bRunStartup;

            System.Windows.Forms.MenuItem menuExit = new System.Windows.Forms.MenuItem();
            menuExit.Text = this.TryFindResource("msgExit") as string;
            menuExit.Index = 5;
            menuExit.Click += new System.EventHandler(this.notifyExitWindow_Click);

            // The order of these Add calls sets the on-screen menu order: show, pause, interval,
            // startup, exit.
            menu.MenuItems.Add(menuShowWindow);
            menu.MenuItems.Add(menuSyncPause);
            menu.MenuItems.Add(menuSyncInterval);
            menu.MenuItems.Add(menuRunAtStartup);
            menu.MenuItems.Add(menuExit);

            this._icon.ContextMenu = menu;

            this._icon.DoubleClick += new System.EventHandler(this._icon_DoubleClick);
            this._icon.Visible = true;
        }
        /// <summary>
        /// Toggles the check mark, persists the choice, then creates or deletes the Startup-folder
        /// shortcut to match it.
        /// </summary>
        private void notifyRunAtStartup_Click(object sender, System.EventArgs e)
        {
            System.Windows.Forms.MenuItem item = sender as System.Windows.Forms.MenuItem;
            item.Checked = !item.Checked;

            this._stConf.bRunStartup = item.Checked;
            this._stConf.saveToFile(Constant.confFile);

            this.checkRunAtStartup();
        }
        private void notifyPause_Click(object sender, System.EventArgs e)
        {
            // Pausing only makes sense once PageMain is showing; on setup pages the click does
            // nothing and the check mark stays unchanged.
            if (this.MainFrame.Content.GetType() != typeof(PageMain))
                return;

            System.Windows.Forms.MenuItem item = sender as System.Windows.Forms.MenuItem;
            item.Checked = !item.Checked;

            PageMain frame = this.MainFrame.Content as PageMain;
            if (item.Checked)
            {
                frame.setSyncPause();
                // The grey icon marks the paused state in the tray, and unchecking restores the
                // normal icon.
                this._icon.Icon = new System.Drawing.Icon("./image/outlook-sync-grey.ico");
            }
            else
            {
                frame.setSyncStart();
                this._icon.Icon = new System.Drawing.Icon("./image/outlook-sync.ico");
            }
        }
        private void intervalItem_Click(object sender, System.EventArgs e)
        {
            // Changing the interval before setup finishes is refused with a message, because there
            // is no PageMain sync loop to update yet.
            if (this.MainFrame.Content.GetType() != typeof(PageMain))
            {
                System.Windows.MessageBox.Show(this.TryFindResource("msgAlertSettingTime") as string);
                return;
            }

            System.Windows.Forms.MenuItem item = sender as System.Windows.Forms.MenuItem;
            // The saved index comes from the clicked item's position. For example, item 1 stores
            // index 1, and syncInterval[1] becomes the new period.
            _stConf.nSyncIntervalIndex = item.Index;
            _stConf.saveToFile(Constant.confFile);

            System.Windows.Forms.MenuItem intervalMenu = item.Parent as System.Windows.Forms.MenuItem;
            // Clears every sibling's check mark so that only the chosen interval is shown as
            // selected.
            foreach(System.Windows.Forms.MenuItem i in intervalMenu.MenuItems)
            {
                i.Checked = false;
            }
            item.Checked = true;

            Log.Write(LogLevel.INFO, "Change interval of sync to " + item.Text);

            PageMain frame = this.MainFrame.Content as PageMain;
            // Sync is paused before the new TimeSpan is set and then restarted, so the new period
            // takes effect immediately. A table entry of 15 gives TimeSpan(0, 15, 0), which is
            // fifteen minutes.
            frame.setSyncPause();
            frame.setSyncInterval(new TimeSpan(0, Constant.syncInterval[item.Index], 0));
            frame.setSyncStart();
        }
        private void notifyExitWindow_Click(object sender, System.EventArgs e)
        {
            this.RealClose();
        }
        private void _icon_DoubleClick(object sender, System.EventArgs e)
        {
            // Show alone would leave a minimized window minimized; resetting WindowState and
            // calling Activate bring it to the front.
            this.Show();
            this.WindowState = WindowState.Normal;
            this.Activate();
        }
        /// <summary>
        /// 介面載入時執行
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Next stays hidden while loading; bw_RunWorkerCompleted makes it visible when a setup
            // page is shown.
            this.btnNext.Visibility = System.Windows.Visibility.Collapsed;

            this.KeyDown += new System.Windows.Input.KeyEventHandler((s, o) =>
            {
                if (o.Key == Key.Return)
                {
                    // Enter acts like the Next button. btnNext_Click ignores the press unless the
                    // account or calendar page is showing, and the null arguments are not used.
                    btnNext_Click(this.btnNext, null);
                }
            });

            this.MainFrame.Navigate(new PageLoading(this.TryFindResource("msgSettingLoading") as string));
            this.MainFrame.Navigating += new NavigatingCancelEventHandler((s, o) =>
            {
                Log.Write(LogLevel.INFO, "Navigating to page {0}", o.Content.GetType().ToString());
                // Only new navigations are allowed; back, forward and refresh requests are
                // cancelled, so the Frame moves only through explicit Navigate calls.
                if (o.NavigationMode != NavigationMode.New)
                    o.Cancel = true;
            });


            #region Check if Redemption is loaded
            try
            {
                // Creating a session is only a probe: if the Redemption COM component cannot be
                // created, the app cannot work, so it reports the cause and shuts down before any
                // settings are read.
                Redemption.RDOSession activeSession = new Redemption.RDOSession();
            }
            catch (Exception ex)
            {
                // A COM error naming CO_E_WRONGOSFORAPP gets the bitness message; any other
                // failure gets the generic library message.
                if (ex.Message.Contains("CO_E_WRONGOSFORAPP"))
                {
                    System.Windows.MessageBox.Show(this.TryFindResource("msgBitError") as string);
                }
                else
                {
                    System.Windows.MessageBox.Show(this.TryFindResource("msgLibError") as string);
                }

                this._bForceShutdown = true;
                this.RealClose();
                return;
            }
            #endregion

            // File loading runs off the UI thread. The completion handler, raised back on the UI
            // thread, applies the language and navigates.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            bw.RunWorkerAsync();
        }
        /// <summary>
        /// 介面關閉後動作
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Settings are written back only after the wizard has reached Sync, so values from a
            // half-finished setup are not persisted. This also saves the mode flags that
            // btnNext_Click copies into _stConf.
            if (_nStatus == RunningStatus.Sync)
            {
                _stConf.saveToFile(Constant.confFile);
                IDMap.saveIDMapToFile();
                GALLALIAUtil.getAccountSetting().saveToFile(Constant.accountFile);
                GALLALIAUtil.getSyncCalendarSetting().saveToFile(Constant.syncFile);
            }

            // Hides the tray icon so that it does not linger after the process exits.
            if (this._icon != null)
                this._icon.Visible = false;

            //刪除所有設定檔
            if (_bCleanAll)
            {
                IDMap.clearIDMapFile(Constant.mapIDFile);
                Utility.Util.deleteFile(Constant.confFile);
                Utility.Util.deleteFile(Constant.accountFile);
                Utility.Util.deleteFile(Constant.syncFile);
                RDOUtil.removeAllGALLALIACalendar();
                RDOUtil.Clear();

                // Starting the executable again after the wipe brings the user back to first-run
                // setup with no stored settings.
                System.Diagnostics.Process.Start(System.Windows.Forms.Application.ExecutablePath);
            }
        }
        /// <summary>
        /// 介面關閉前動作
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!this._bForceShutdown)
            {
                // During setup, closing asks for confirmation and either lets the window close or
                // cancels. Once syncing, a normal close only hides the window to the tray.
                if (this._nStatus != RunningStatus.Sync)
                {
                    if (System.Windows.MessageBoxResult.OK == System.Windows.MessageBox.Show(this.TryFindResource("msgConfigError") as string, "", MessageBoxButton.OKCancel))
                    {
                        this._bRealClose = true;
                    }
                    else
                    {
                        this._bRealClose = false;
                    }
                }
                else
                {
                    if (this._bRealClose == false)
                    {
                        this.Hide();
                        //縮小至系統列時顯示提示訊息訊息框
                        if (this._stConf.bShowMinimizeAlert == true)
                        {
                            // The dialog's checkbox result true turns the reminder off. The flag
                            // is saved when the window finally closes while in Sync.
                            bool? result = CheckMessageBox.show(this.TryFindResource("msgMinimizeToIconAlert") as string, this.TryFindResource("msgNoShowAgain") as string, Constant.ProductName);
                            if (result == true)
                                this._stConf.bShowMinimizeAlert = false;
                        }
                    }
                }
            }

            // A single line decides every case: closing goes ahead only when _bRealClose has been
            // set, either by RealClose or by the confirmation above.
            e.Cancel = !this._bRealClose;
        }
        /// <summary>
        /// 上一步按鈕
        /// </summary>
        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            switch (this._nStatus)
            {
                case RunningStatus.SettingSyncCalendar:
                    break;

                case RunningStatus.SettingAccount:
                    // Going back from the account step rebuilds the account page from the stored
                    // settings; the other states leave the page unchanged.
                    this.MainFrame.Navigate(new PageAccount(GALLALIAUtil.getAccountSetting(), ref this._stSelf));
                    break;

                default:
                    break;
            }

            btnNext.IsEnabled = true;
        }
        /// <summary>
        /// 下一步按鈕
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Flags from a previous attempt are cleared so that each click starts from a clean
            // state.
            this._bRetry = false;
            this._bCleanOutlook = false;
            this._bForceLogin = false;

            if (this.MainFrame.Content.GetType() == typeof(PageAccount))
            {
                PageAccount pageAccount = this.MainFrame.Content as PageAccount;
                // The status is set before validation, so a failed Validate still leaves _nStatus
                // on this step while the page stays put.
                this._nStatus = RunningStatus.SettingAccount;

                if (!pageAccount.Validate())
                    return;

                GALLALIAUtil.loadAccountSetting(pageAccount.stAccountSetting);
                this._bRememberPass = pageAccount.bRememberPass;
                this._bCleanOutlook = pageAccount.bNeedReload;
                this._bForceLogin   = pageAccount.bNeedRelogin;

                // Shows a loading page while the worker logs in; bw_RunWorkerCompleted replaces it
                // with the next page.
                this.MainFrame.Navigate(new PageLoading(this.TryFindResource("msgAccountSetting") as string));
            }
            else if (this.MainFrame.Content.GetType() == typeof(PageSyncCalendar))
            {
                PageSyncCalendar pageSync = this.MainFrame.Content as PageSyncCalendar;

                this._nStatus = RunningStatus.SettingSyncCalendar;
                if (!pageSync.Validate())
                    return;

                GALLALIAUtil.loadSyncCalendarSetting(pageSync.stSyncCalendarSetting);
                // The mode flags go into _stConf in memory only; MainWindow_Closed writes them to
                // disk once syncing.
                this._stConf.bDefaultMode = pageSync.bDefaultMode;
                this._stConf.bOneWayMode = pageSync.bOneWayMode;

                this.MainFrame.Navigate(new PageLoading());
            }
            else
            {
                return;
            }

            // Next is disabled while the worker runs, so repeated clicks or Enter presses cannot
            // start overlapping workers.
            btnNext.IsEnabled = false;

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            bw.RunWorkerAsync();
        }
        /// <summary>
        /// 背景執行
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            switch (this._nStatus)
            {
                case RunningStatus.Init:

                    #region 讀取設定檔與資料
                    try
                    {
                        this._stConf = new Conf();
                        // Any failure loading these three files aborts startup through the catch
                        // below.
                        this._stConf.loadFromFile(Constant.confFile);

                        this._stAccountSetting = new AccountSetting();
                        this._stAccountSetting.loadFromFile(Constant.accountFile);

                        this._stSyncCalendarSetting = new SyncCalendarSetting();
                        this._stSyncCalendarSetting.loadFromFile(Constant.syncFile);

                        // The ID map's path must be set before IDMap.loadFromFile runs further
                        // down.
                        IDMap.setFilepath(Constant.mapIDFile);
                        Log.Level = this._stConf.nLogLevel;

                        Log.Write(LogLevel.INFO, "Finish initialize, data directory: {0}", Constant.appPath);
                        Log.Write(LogLevel.INFO, "Version: {0}", Constant.version);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(LogLevel.DEBUG, "Exception: " + ex.Message);
                        // the window closes on its own thread, and nothing goes on without the settings
                        this._bForceShutdown = true;
                        this.Dispatcher.Invoke(new Action(() => this.RealClose()));
                        return;
                    }
                    #endregion

                    GALLALIAUtil.loadAccountSetting(this._stAccountSetting);
                    GALLALIAUtil.loadSyncCalendarSetting(this._stSyncCalendarSetting);
                    IDMap.loadFromFile();
                    // Runs on the worker thread once _stConf is loaded, creating or removing the
                    // startup shortcut to match bRunStartup.
                    this.checkRunAtStartup();
                    
                    if (GALLALIAUtil.checkAccountSetting())
                        this._bAccountPass = true;
                    if (GALLALIAUtil.checkSyncCalendarSetting())
                        this._bSyncCalendarPass = true;

                    break;


                case RunningStatus.SettingAccount:
                    // _bForceLogin comes from the account page. A failed login only sets _bRetry,
                    // and the UI thread shows the message later.
                    if (!GALLALIAUtil.login(_bForceLogin))
                    {
                        this._bRetry = true;
                    }
                    else
                    {
                        // The account file is rewritten only after a successful login.
                        GALLALIAUtil.getAccountSetting().saveToFile(Constant.accountFile);
                    }

                    Log.Write(LogLevel.INFO, "Finish setting of account");
                    break;


                case RunningStatus.SettingSyncCalendar:
                    GALLALIAUtil.getSyncCalendarSetting().saveToFile(Constant.syncFile);

                    Log.Write(LogLevel.INFO, "Finish setting of sync calendar");
                    break;


                default:
                    break;
            }
        }
        /// <summary>
        /// 背景完成動作
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            switch (this._nStatus)
            {
                case RunningStatus.Init:

                    // The language comes from the stored account setting. loadLanguage also builds
                    // the tray icon, so it must run after _stConf has been loaded in bw_DoWork.
                    this.loadLanguage(GALLALIAUtil.getAccountSetting().sLanguage);

                    //介面顯示給予uesr切換
                    if (this._bAccountPass == false)
                    {
                        this.MainFrame.Navigate(new PageAccount(GALLALIAUtil.getAccountSetting(), ref _stSelf));
                        this.btnNext.Visibility = System.Windows.Visibility.Visible;
                    }
                    else if (this._bSyncCalendarPass == false)
                    {
                        this.MainFrame.Navigate(new PageSyncCalendar(GALLALIAUtil.getSyncCalendarSetting(), this._stConf.bDefaultMode, this._stConf.bOneWayMode));
                        this.btnNext.Content = this.TryFindResource("btnStartSync") as string;
                        this.btnNext.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        this.MainFrame.Navigate(new PageMain(ref this._stConf, ref this._stSelf));
                        this.btnNext.Visibility = System.Windows.Visibility.Hidden;

                        this._nStatus = RunningStatus.Sync;
                    }

                    break;


                case RunningStatus.SettingAccount:
                    //因為background沒有辨法用messagebox，所以移到這裡
                    if (this._bRetry)
                    {
                        System.Windows.MessageBox.Show(this.TryFindResource("msgLoginFail") as string);
                        this.MainFrame.Navigate(new PageAccount(GALLALIAUtil.getAccountSetting(), ref _stSelf));

                        btnNext.IsEnabled = true;
                        break;
                    }

                    // After a successful login, the calendar step is skipped when its stored
                    // settings already passed at startup.
                    if (this._bSyncCalendarPass == true)
                    {
                        this.navigateToMain();
                    }
                    else
                    {
                        this.MainFrame.Navigate(new PageSyncCalendar(GALLALIAUtil.getSyncCalendarSetting(), this._stConf.bDefaultMode, this._stConf.bOneWayMode));

                        btnNext.IsEnabled = true;
                        btnNext.Content = this.TryFindResource("btnStartSync") as string;
                    }

                    break;

                case RunningStatus.SettingSyncCalendar:
                    if (this._bRetry)
                    {
                        this.MainFrame.NavigationService.GoBack();

                        btnNext.IsEnabled = true;
                        break;
                    }

                    this.navigateToMain();

                    break;


                default:
                    break;
            }
        }
        private void navigateToMain()
        {
            // Entering Sync changes closing into hiding and makes MainWindow_Closed save all
            // settings.
            this.MainFrame.Navigate(new PageMain(ref this._stConf, ref this._stSelf));
            this.btnNext.Visibility = System.Windows.Visibility.Hidden;

            this._nStatus = RunningStatus.Sync;
        }
        /// <summary>
        /// 讓此程式於開機時執行
        /// </summary>
        private void checkRunAtStartup()
        {
            // The shortcut lives in the current user's Startup folder, so Windows launches the app
            // at login while it exists.
            string linkPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup) + "\\OutlookCalendarSync.lnk";

            if (!this._stConf.bRunStartup)
            {
                Util.deleteFile(linkPath);
                return;
            }

            // An existing shortcut is left untouched and is not checked against the current
            // executable path.
            if( Util.CheckFileExist(linkPath) )
                return;

            createSelfLnkFile(linkPath);
        }
        private void createSelfLnkFile(string path)
        {
            // Uses the Windows Script Host COM shell to write a .lnk pointing at this assembly,
            // with its folder as the working directory so that relative paths such as the icon
            // files resolve.
            WshShell shell = new WshShell();
            IWshShortcut link = (IWshShortcut)shell.CreateShortcut(path);
            string executionPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            link.TargetPath = executionPath;
            link.WorkingDirectory = System.IO.Path.GetDirectoryName(executionPath);
            link.Save();
        }
        #region 語系轉換

        /// <summary>
        /// If lang/&lt;lang&gt;.xaml fails to load, zh-TW is used instead. The language dictionary
        /// replaces all merged dictionaries, then LayoutStyle.xaml is added after it on every call.
        /// </summary>
        public void loadLanguage(string lang = "zh-TW")
        {
            System.Windows.ResourceDictionary resource = null;
            try
            {
                resource
                    = System.Windows.Application.LoadComponent(new Uri(@"lang/" + lang + ".xaml", UriKind.Relative))
                    as ResourceDictionary;
            }
            catch
            {
                resource
                    = System.Windows.Application.LoadComponent(new Uri(@"lang/zh-TW.xaml", UriKind.Relative))
                    as ResourceDictionary;
            }

            if (resource != null)
            {
                if (System.Windows.Application.Current.Resources.MergedDictionaries.Count > 0)
                {
                    // Clearing drops the previous language and layout dictionaries, so switching
                    // languages does not stack duplicates.
                    System.Windows.Application.Current.Resources.MergedDictionaries.Clear();
                }

                System.Windows.Application.Current.Resources.MergedDictionaries.Add(resource);
            }

            System.Windows.Application.Current.Resources.MergedDictionaries.Add(
                System.Windows.Application.LoadComponent(new Uri(@"LayoutStyle.xaml", UriKind.Relative))
                    as ResourceDictionary);

            this.InitializeIcon();
        }
        #endregion
        /// <summary>
        /// The only way to close the window for real: it sets the flags that MainWindow_Closing and
        /// MainWindow_Closed read, then closes. Passing true also wipes all settings and restarts.
        /// </summary>
        public void RealClose(bool bCleanAllSetting = false)
        {
            this._bRealClose = true;
            this._bCleanAll = bCleanAllSetting;
            this.Close();
        }

        /// <summary>
        /// Shows or hides the existing tray icon without disposing it; _icon must already exist,
        /// which holds only after loadLanguage has run.
        /// </summary>
        public void DisableIcon()
        {
            this._icon.Visible = false;
        }

        public void EnableIcon()
        {
            this._icon.Visible = true;
        }
    }
}
