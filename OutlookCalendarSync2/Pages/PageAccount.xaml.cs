/*
 * Collects and checks the settings for one account: email, server URL, password, the
 * remember-password flag, display language and a mail profile read through Redemption. The
 * constructors store any existing AccountSetting and the main window, and Initialize wires
 * focus-loss checks that turn borders red or black. On Loaded, the combos are filled and a stored
 * setting is copied into the controls. The caller's Validate runs checkParams, compares the fields
 * with the stored setting to set the reload and relogin flags, then writes the controls back into
 * the setting.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Net.Mail;
using Utility;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Redemption;


namespace OutlookCalendarSync2
{
    /// <summary>
    /// PageAccount.xaml 的互動邏輯
    /// </summary>
    public partial class PageAccount : System.Windows.Controls.Page
    {
        /// <summary>
        /// Null means a new account; Validate creates it on the first successful pass.
        /// </summary>
        public AccountSetting stAccountSetting = null;

        /// <summary>
        /// Both flags are cleared at the start of each Validate. bNeedReload is set when the
        /// profile, host or email differs from the stored setting. bNeedRelogin is set when the
        /// host, email or password differs.
        /// </summary>
        public bool bNeedReload = false;
        public bool bNeedRelogin = false;
        public bool bNeedRestart = false;

        /// <summary>
        /// Reads the checkbox's current state, not the stored setting.
        /// </summary>
        public bool bRememberPass { get { return checkRememberPass.IsChecked == true; } }

        public string sInitLang = null;
        public string sAccount = null;
        public string sDomain = null;
        MainWindow _stMain;
        // init page without account setting
        public PageAccount(ref MainWindow stMain)
        {
            InitializeComponent();
            // Initialize only subscribes handlers, so it can run before _stMain is set; the
            // handlers that use _stMain run after construction.
            Initialize();
            _stMain = stMain;
        }

        // init page with account setting
        public PageAccount(AccountSetting stSetting, ref MainWindow stMain)
        {
            InitializeComponent();
            stAccountSetting = stSetting;
            _stMain = stMain;
            Initialize();
        }

        public void Initialize()
        {
            // The host and account handlers can also set the red border. The password and combo
            // handlers only clear it once the field is valid.
            tbAccount.LostFocus += tbAccount_LostFocus;
            tbHost.LostFocus += tbHost_LostFocus;
            pbPasswd.LostFocus += pbPasswd_LostFocus;
            comboProfile.LostFocus += comboProfile_LostFocus;
            comboLang.LostFocus += comboLang_LostFocus;

            this.Loaded += PageAccount_Loaded;
        }

        private void comboLang_LostFocus(object sender, RoutedEventArgs e)
        {
            if(comboLang.SelectedIndex >= 0)
                comboLang.BorderBrush = getNormalBorder();
        }

        private void comboProfile_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboProfile.SelectedIndex >= 0)
                comboProfile.BorderBrush = getNormalBorder();
        }

        private void pbPasswd_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrWhiteSpace(pbPasswd.Password))
                pbPasswd.BorderBrush = getNormalBorder();
        }

        private void tbHost_LostFocus(object sender, RoutedEventArgs e)
        {
            Uri u = null;
            if (!String.IsNullOrWhiteSpace(tbHost.Text) && Uri.TryCreate(tbHost.Text, UriKind.Absolute, out u))
                tbHost.BorderBrush = getNormalBorder();
            else
                tbHost.BorderBrush = getAlertBorder();
        }

        private void PageAccount_Loaded(object sender, RoutedEventArgs e)
        {
            setComboLanguage();
            setComboProfile();
            // Moves keyboard focus to the first focusable control on the page.
            this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

            if (stAccountSetting != null)
            {
                tbHost.Text = stAccountSetting.sHost;
                tbAccount.Text = stAccountSetting.sEmail;
                pbPasswd.Password = stAccountSetting.sPassword;
                checkRememberPass.IsChecked = stAccountSetting.bRememberPass;

                // The language handler is already attached at this point, so selecting the stored
                // language reloads resources in that language. An unknown stored language gives -1
                // and falls back to the second entry.
                int index = comboLang.Items.IndexOf(langNameToShowName(stAccountSetting.sLanguage));
                if (index != -1)
                    comboLang.SelectedIndex = index;
                else
                    comboLang.SelectedIndex = 1;

                // The stored profile name is looked up among the combo items; if it is absent, the
                // second item is selected.
                index = comboProfile.Items.IndexOf(stAccountSetting.sProfile);
                if (index != -1)
                    comboProfile.SelectedIndex = index;
                else
                    comboProfile.SelectedIndex = 1;

                comboHttp.SelectedIndex = stAccountSetting.sHost != null && stAccountSetting.sHost.StartsWith("https://")?1:0;
            }
        }

        private void tbAccount_LostFocus(object sender, RoutedEventArgs e)
        {
            try 
            {
                // MailAddress throws for empty or malformed text, and the catch turns that into a
                // red border.
                var address = new MailAddress(tbAccount.Text).Address;
                tbAccount.BorderBrush = getNormalBorder();
                if (String.IsNullOrWhiteSpace(tbHost.Text))
                {
                    string[] parts = tbAccount.Text.Split("@".ToCharArray());
                    tbHost.Text = "http://" + parts[1];
                }
            }
            catch
            {
                tbAccount.BorderBrush = getAlertBorder();
            }
            
        }

        /// <summary>
        /// Re-reads each label by resource key after the main window swaps language resources. A
        /// missing key leaves the label null. It also renames the main window's Next button.
        /// </summary>
        private void reloadLanguageResource()
        {
            labelAccount.Text = this.TryFindResource("labelAccount") as string;
            labelM2KURL.Text = this.TryFindResource("labelURL") as string;
            labelPasswd.Text = this.TryFindResource("labelPasswd") as string;
            checkRememberPass.Content = this.TryFindResource("labelRememberPass") as string;
            labelLang.Text = this.TryFindResource("labelLanguage") as string;
            labelProfile.Text = this.TryFindResource("labelProfile") as string;
            this.txtTitle.Text = this.TryFindResource("Setting") as string;
            this.txtDetail.Content = this.TryFindResource("labelAccountDetail") as string;
            _stMain.btnNext.Content = this.TryFindResource("labelNext") as string;
        }
        private void setComboLanguage()
        {
            // Constant.languages holds (display name, language name) pairs, and the combo shows
            // the display names. An unknown default yields -1, so nothing is selected and
            // checkParams flags the combo.
            int iDefaultIndex = 0;
            foreach (Tuple<string, string> item in Constant.languages)
                comboLang.Items.Add(item.Item1);
            
            try
            {
                iDefaultIndex = comboLang.Items.IndexOf(langNameToShowName(Constant.defaultLang));
            }
            catch
            {
                Log.Write(LogLevel.WARNING, "Wrong default language: " + Constant.defaultLang);
            }
            
            comboLang.SelectedIndex = iDefaultIndex;
            // Attached after the default selection so that the first assignment does not trigger a
            // language load.
            comboLang.SelectionChanged += (object s, SelectionChangedEventArgs args) => 
            {
                // Maps the shown display name back to its language name; the items come from the
                // same list, so the lookup matches.
                _stMain.loadLanguage(Constant.languages.Find(x => x.Item1 == comboLang.SelectedItem.ToString()).Item2);
                reloadLanguageResource();
            };
        }

        private void setComboProfile()
        {
            try
            {
                // Profiles are indexed from 1 to Count. With no profiles, or on a COM error, a
                // message is shown and the main window is closed.
                var rdoSession = new RDOSession();
                RDOProfiles profiles = rdoSession.Profiles;

                for (int i = 1; i <= profiles.Count; ++i)
                    comboProfile.Items.Add(profiles[i]);

                if (profiles.Count == 0)
                {
                    System.Windows.MessageBox.Show(this.TryFindResource("msgGetProfileFail") as string);
                    _stMain.RealClose(false);
                }
                    
            }
            catch (COMException e)
            {
                Log.Write(LogLevel.WARNING, "Fail to get profiles error msg:" + e.Message);
                System.Windows.MessageBox.Show(this.TryFindResource("msgGetProfileFail") as string);
                _stMain.RealClose(false);
            }

            comboProfile.SelectedIndex = 0;
        }

        /// <summary>
        /// Find returns null for an unknown language name, so reading Item1 throws; the catch turns
        /// that into null, which IndexOf then reports as -1.
        /// </summary>
        private string langNameToShowName(string langName)
        {
            try
            {
                return Constant.languages.Find(x => x.Item2 == langName).Item1;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns false without touching the stored setting when any field is invalid. A new
        /// setting is filled and returns true with both flags left false.
        /// </summary>
        public bool Validate()
        {
            bNeedReload = false;
            bNeedRelogin = false;
            if (!checkParams())
                return false;

            if (stAccountSetting == null)
            {
                stAccountSetting = new AccountSetting();
                copyDataToSetting();
                return true;
            }
            
            if (stAccountSetting.sProfile != comboProfile.SelectedItem.ToString())
                bNeedReload = true;
            // A language change sets no reload flag because SelectionChanged has already applied
            // it live.
            if (stAccountSetting.sLanguage != Constant.languages.Find(x => x.Item1 == comboLang.SelectedItem.ToString()).Item2)
            {
                Log.Write(LogLevel.INFO, "Change language from {0} to {1}", 
                    stAccountSetting.sLanguage, 
                    Constant.languages.Find(x => x.Item1 == comboLang.SelectedItem.ToString()).Item2);
                stAccountSetting.sLanguage = Constant.languages.Find(x => x.Item1 == comboLang.SelectedItem.ToString()).Item2;
            }
                

            if (stAccountSetting.sHost != this.tbHost.Text ||
                stAccountSetting.sEmail != this.tbAccount.Text)
            {
                bNeedReload = true;
                bNeedRelogin =  true;
            }
                

            // A password change needs only a new login, not a reload.
            if (stAccountSetting.sPassword != this.pbPasswd.Password)
                bNeedRelogin = true;

            copyDataToSetting();
            return true;
        }

        /// <summary>
        /// Reads all values from the controls. If the language lookup fails, a warning is logged
        /// and the previous language is kept.
        /// </summary>
        private void copyDataToSetting()
        {
            if (stAccountSetting == null)
                return;

            stAccountSetting.sEmail = tbAccount.Text;
            stAccountSetting.sPassword = pbPasswd.Password;
            stAccountSetting.sHost = tbHost.Text;
            stAccountSetting.sProfile = this.comboProfile.SelectedItem.ToString();
            stAccountSetting.bRememberPass = checkRememberPass.IsChecked == true;

            try
            {
                stAccountSetting.sLanguage = Constant.languages.Find(x => x.Item1 == comboLang.SelectedItem.ToString()).Item2;
            }
            catch
            {
                Log.Write(LogLevel.WARNING, "Error when get language setting");
            }
            
        }

        /// <summary>
        /// Every check runs without an early return, so all invalid fields turn red in one pass.
        /// The result is true only if each check passes. comboHttp only needs some selection.
        /// </summary>
        private bool checkParams()
        {
            bool bRt = true;
            bRt &= checkComboValid(comboHttp);
            bRt &= checkComboValid(comboLang);
            bRt &= checkComboValid(comboProfile);
            // email check
            if (String.IsNullOrWhiteSpace(tbAccount.Text))
            {
                // Empty text also makes MailAddress throw below, so bRt stays false either way.
                tbAccount.BorderBrush = getAlertBorder();
                bRt = false;
            }
            try
            {
                var address = new MailAddress(tbAccount.Text).Address;
                tbAccount.BorderBrush = getNormalBorder();
            }
            catch
            {
                tbAccount.BorderBrush = getAlertBorder();
                bRt = false;
            }

            // gallalia url check
            if (String.IsNullOrWhiteSpace(tbHost.Text))
            {
                bRt = false;
                tbHost.BorderBrush = getAlertBorder();
            }
            else
            {
                // Uses Contains, so a scheme appearing anywhere in the text suppresses the prefix.
                if (!tbHost.Text.Contains("https://") && !tbHost.Text.Contains("http://"))
                    tbHost.Text = "http://"+tbHost.Text;
                tbHost.BorderBrush = getNormalBorder();
            }

            // password check
            if (String.IsNullOrWhiteSpace(pbPasswd.Password))
            {
                bRt = false;
                pbPasswd.BorderBrush = getAlertBorder();
            }
            else
            {
                pbPasswd.BorderBrush = getNormalBorder();
            }
            return bRt;
        }

        private bool checkComboValid(ComboBox comboBox)
        {
            if (comboBox.SelectedIndex == -1)
            {
                comboBox.BorderBrush = getAlertBorder();
                return false;
            }
            else
            {
                comboBox.BorderBrush = getNormalBorder();
                return true;
            }
        }
        #region Colors

        /// <summary>
        /// Each call allocates a new brush.
        /// </summary>
        private System.Windows.Media.SolidColorBrush getAlertBorder() { return getBorder(System.Windows.Media.Colors.Red); }

        private System.Windows.Media.SolidColorBrush getNormalBorder() { return getBorder(System.Windows.Media.Colors.Black); }

        private System.Windows.Media.SolidColorBrush getBorder(System.Windows.Media.Color color)
        {
            return new System.Windows.Media.SolidColorBrush(color);
        }

        #endregion
    }
}
