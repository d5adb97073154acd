/*
 * Two unrelated parts: a property bag of compose fields, and static helpers that email a
 * notification about a calendar event to the account's own address. The three public
 * SendNotification overloads each extract a summary, a calendar or folder name and, for Create
 * only, the body, and pass them to one private method. That method loads a language-specific HTML
 * template, fills it with localized action words from the WPF application resources, and sends it
 * over SMTP on port 25. If that fails, it retries once with the account's credentials and SSL.
 */
using System;
using System.Linq;
using System.Windows;
using System.Net;
using System.Net.Mail;
using System.ComponentModel;
using System.IO;

namespace Utility {
    //type is used in compose
    public class GALLALIAMail {
        public int attcheck { get; set; }
        public int attcount { get; set; }
        public int newdraft { get; set; }
        public int BgnBound { get; set; }
        public int UseSign { get; set; }
        public int draft { get; set; }
        public int preview { get; set; }
        public int sended { get; set; }
        public int force { get; set; }
        public int cpid { get; set; }
        public string charset { get; set; }
        public int from { get; set; }
        public int MGEncZip { get; set; }
        public int MGEncPdf { get; set; }
        public int MailType { get; set; }
        public int bMakeContact { get; set; }
        public int rcptdet_checked { get; set; }
        public int pdata_checked { get; set; }
        public int preview_alert { get; set; }
        public String FromText { get; set; }
        public String tox { get; set; }
        public String mailSubject { get; set; }
        public int rmdraft { get; set; }
        public int od_year { get; set; }
        public int od_mon { get; set; }
        public int od_day { get; set; }
        public int od_hour { get; set; }
        public int od_min { get; set; }
        public String mailText { get; set; }
        public int EndBound { get; set; }

        #region notification
        /// <summary>
        /// send notification to user
        /// </summary>
        /// <param name="stDetail">schedule detail</param>
        /// <param name="calendar">parent calendar</param>
        /// <param name="nType">notification type </param>
        /// <param name="stAccSetting">AcountSetting</param>
        /// <returns>send result</returns>
        public static bool SendNotification( GALLALIAEvent stDetail,GALLALIACalendar calendar, NotifyType nType, AccountSetting stAccSetting)
        {
            // The description is included only for Create; Modify and Delete notices carry an
            // empty extra block.
            return SendNotification(stAccSetting, nType, stDetail.sSummary, calendar.sDisplayName, nType == NotifyType.Create ? stDetail.sDescription:"");
        }

        /// <summary>
        /// send notification to user
        /// </summary>
        /// <param name="stItem">schedule detail</param>
        /// <param name="calendar">parent calendar</param>
        /// <param name="nType">notification type</param>
        /// <param name="stAccSetting">AcountSetting</param>
        /// <returns>send result</returns>
        public static bool SendNotification(Redemption.RDOAppointmentItem stItem, GALLALIACalendar calendar, NotifyType nType, AccountSetting stAccSetting)
        {
            return SendNotification(stAccSetting, nType, stItem.Subject, calendar.sDisplayName, nType == NotifyType.Create ? stItem.Body : "");
        }

        /// <summary>
        /// send notification to user
        /// </summary>
        /// <param name="stItem">schedule detail</param>
        /// <param name="folder">parent folder </param>
        /// <param name="nType">notification type</param>
        /// <param name="stAccSetting">AcountSetting</param>
        /// <returns>send result</returns>
        public static bool SendNotification(Redemption.RDOAppointmentItem stItem, Redemption.RDOFolder folder, NotifyType nType, AccountSetting stAccSetting) 
        {
            // Same as the other overloads, but the parent name comes from the Outlook folder
            // instead of a GALLALIACalendar.
            return SendNotification(stAccSetting, nType, stItem.Subject, folder.Name, nType == NotifyType.Create ? stItem.Body : "");
        }
      
        /// <summary>
        /// send notification
        /// </summary>
        /// <param name="stAccSetting">account setting</param>
        /// <param name="nType">send notification type</param>
        /// <param name="sEventSummary">event summary</param>
        /// <param name="sParentCalendar">parent calendar name</param>
        /// <param name="sData">append data in the mail content</param>
        /// <returns>send result</returns>
        private static bool SendNotification(AccountSetting stAccSetting, NotifyType nType, string sEventSummary, string sParentCalendar, string sData = "")
        {
            String strTemplate = "";
            // A missing account or an empty calendar name is logged and rejected before any file
            // or network access.
            if (stAccSetting == null || string.IsNullOrEmpty(sParentCalendar))
            {
                Log.Write(LogLevel.ERROR, "error param");
                return false;
            }
            try {
            // Only "zh-TW" selects the Chinese template; any other language gets the English one.
            // The paths are relative, so they resolve against the process's current directory.
            if (stAccSetting.sLanguage == "zh-TW")
                strTemplate = File.ReadAllText("letter_template/NotificationMailCHT.txt");
            else
                strTemplate = File.ReadAllText("letter_template/NotificationMailENG.txt");
            } catch (Exception e) {
                Log.Write(LogLevel.ERROR, "load template fail: {0}", e.Message);
                return false;
            }
            string sActionName, sPostActionName;
            String address = stAccSetting.sEmail;
            // Each action has a follow-up phrase for the template: Create pairs with the delete
            // text, Modify and Delete with the redo text, and any other type leaves both empty.
            // TryFindResource returns null for a missing key, which string.Format then writes as
            // empty text.
            switch (nType)
            {
                case NotifyType.Create:
                    sActionName =  Application.Current.TryFindResource("msgCreate") as string;
                    sPostActionName  = Application.Current.TryFindResource("msgDelete") as string;
                    break;
                case NotifyType.Modify:
                    sActionName = Application.Current.TryFindResource("msgModify") as string;
                    sPostActionName = Application.Current.TryFindResource("msgRedo") as string;
                    break;
                case NotifyType.Delete:
                    sActionName = Application.Current.TryFindResource("msgDelete") as string;
                    sPostActionName = Application.Current.TryFindResource("msgRedo") as string;
                    break;
                default:
                    sActionName = "";
                    sPostActionName = "";
                    break;
            }
            
            MailAddress fromAddress;
            MailAddress toAddress;
            MailMessage minfo;
            try {
                // The notice is sent from and to the same account address. An invalid address
                // throws here and is caught below.
                fromAddress = new MailAddress(stAccSetting.sEmail);
                toAddress = new MailAddress(stAccSetting.sEmail);
                minfo = new MailMessage(fromAddress,toAddress);
                minfo.Subject = string.Format(Application.Current.TryFindResource("formatNotifyTitle") as string,
                    sActionName);
                minfo.IsBodyHtml = true;
                // Template placeholders are filled in order: {0} action, {1} calendar name, {2}
                // follow-up action, {3} event summary, {4} extra data. Literal braces in the
                // template must be doubled or Format throws.
                minfo.Body = string.Format(strTemplate, sActionName, sParentCalendar, sPostActionName,
                    sEventSummary, sData);
            } catch (Exception e) {
                Log.Write(LogLevel.ERROR, "set message fail:{0}", e.Message);
                return false;
            }

            SmtpClient client = new SmtpClient();
            client.Host = stAccSetting.sHost.Replace("https://", "").Replace("http://", "");
            client.Port = 25;
            // The first send is anonymous and unencrypted. Only when it throws is a second send
            // made with the account's user name, password and SSL.
            try {
                client.Send(minfo);
            } catch (Exception e) {
                Log.Write(LogLevel.ERROR, "send mail fail due to {0}", e.Message);
                try {
                    NetworkCredential NetworkCred = new NetworkCredential();
                    NetworkCred.UserName = stAccSetting.sEmail;
                    NetworkCred.Password = stAccSetting.sPassword;
                    client.Credentials = NetworkCred;
                    client.EnableSsl = true;
                    client.Send(minfo);
                } catch (Exception e1) {
                    Log.Write(LogLevel.ERROR, "send mail fail again due to {1}", e.Message, e1.Message);
                    return false;
                }
            } finally {
                // Client and message are disposed after both attempts, whichever way the send
                // ended.
                client.Dispose();
                minfo.Dispose();
            }
            return true;
        }

        //generated by delegate
        private static void smtp_SendCompleted(object sender, AsyncCompletedEventArgs e) {
            Log.Write(LogLevel.INFO, "Send mail result:" + e.Error.ToString());
        }
        #endregion
    }
}
