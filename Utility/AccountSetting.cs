/*
 * Holds one account's sign-in settings and moves them to and from a file through Util's
 * serializer. The six private fields carry the data-contract attributes, so they are what gets
 * written. The public properties wrap those fields, and sAccount, sDomain and sMailServer are
 * derived from the email and host. loadFromFile and cloneConfig copy values field by field into
 * the existing instance instead of replacing it. saveToFile leaves the password out of the written
 * text unless bRememberPass is set.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Security;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Utility
{
    /// <summary>
    /// Only members marked DataMember are serialized, so the computed properties below are never
    /// written and are rebuilt from _sEmail and _sHost after a load.
    /// </summary>
    [DataContractAttribute]
    public class AccountSetting
    {
        #region Member variable
        [DataMemberAttribute]
        private string _sPasswd;
        [DataMemberAttribute]
        private string _sHost;
        [DataMemberAttribute]
        private string _sProfile;
        [DataMemberAttribute]
        private string _sLang;
        [DataMemberAttribute]
        private string _sEmail;
        [DataMemberAttribute]
        private bool _bRememberPass;
        public string sAccount
        {
            // Returns the part before the first '@'. An email with no '@' yields the whole string,
            // and a null email yields null.
            get{ return _sEmail == null? null : _sEmail.Split('@')[0]; }
        }
        public string sDomain
        {
            get
            {
                if (_sEmail == null)
                    return null;
                string[] parts = _sEmail.Split('@');
                // An email with no '@' has no domain. With more than one '@', only the text
                // between the first and second is returned.
                return parts.Length > 1 ? parts[1] : null;
            }
        }
        public string sMailServer { get { return _sHost;}}
        public string sEmail { get { return _sEmail; } set { _sEmail = value; } }
        public string sPassword{ get { return _sPasswd; } set { _sPasswd = value; } }
        public string sHost { get { return _sHost; } set { _sHost = value; } }
        public string sProfile { get { return _sProfile; } set { _sProfile = value; } }
        public string sLanguage { get { return _sLang; } set { _sLang = value; } }
        public bool bRememberPass { get { return _bRememberPass; } set { _bRememberPass = value; } }
        /// <summary>
        /// True only when account, domain, host and profile are non-blank and the password is
        /// non-empty. A password made only of spaces passes, and language and bRememberPass are not
        /// checked. An email without '@' fails here because sDomain is null.
        /// </summary>
        public bool bValidate
        {
            get
            {
                if(string.IsNullOrWhiteSpace(sAccount)
                    ||string.IsNullOrEmpty(sPassword)
                    ||string.IsNullOrWhiteSpace(sHost)
                    ||string.IsNullOrWhiteSpace(sProfile)
                    ||string.IsNullOrWhiteSpace(sDomain)
                )
                    return false;
                else
                    return true;
            }
        }
        #endregion

        #region Public method

        public AccountSetting()
        {
            setDefault();
        }

        /// <summary>
        /// Unlike the parameterless constructor, this skips setDefault. If the load fails, every
        /// field keeps its type default, including a null language instead of the default one.
        /// </summary>
        public AccountSetting(string filepath)
        {
            loadFromFile(filepath);
        }

        public bool loadFromFile(string path)
        {
            // A missing file returns false and leaves the current values untouched.
            if (!File.Exists(path))
                return false;
            string setting = Util.readFromFile(path,true);
            if (setting != null)
            {
                try
                {
                    // Deserializing into a separate instance and then copying means a parse
                    // failure, caught below, leaves this object unchanged.
                    AccountSetting temp = Util.Deserialize<AccountSetting>(setting);
                    sEmail = temp.sEmail;
                    sPassword = temp.sPassword;
                    sHost = temp.sHost;
                    sProfile = temp.sProfile;
                    sLanguage = temp._sLang;
                    bRememberPass = temp.bRememberPass;
                    return true;
                }
                catch
                {
                    return false;
                }                
            }
            else
                return false;
        }

        public bool saveToFile(string path)
        {
            // The password is blanked only for the serialize call and restored before writing, so
            // the in-memory value survives even when it is not saved.
            string OrgPasswd = _sPasswd;
            if (!bRememberPass)
                _sPasswd = "";
            string text = Util.Serialize(this);
            _sPasswd = OrgPasswd;
            return Util.writeToFile(text, path,true);
        }

        /// <summary>
        /// Copies the six stored fields. The derived properties follow on their own because they
        /// read _sEmail and _sHost.
        /// </summary>
        public void cloneConfig(AccountSetting config)
        {
            this.sEmail = config.sEmail;
            this.sPassword = config.sPassword;
            this.sHost = config.sHost;
            this.sProfile = config.sProfile;
            this.sLanguage = config._sLang;
            this.bRememberPass = config.bRememberPass;
        }
        #endregion

        #region Private method
        /// <summary>
        /// Everything except the language starts empty, so a fresh instance fails bValidate until
        /// email, password, host and profile are set.
        /// </summary>
        private void setDefault()
        {
            _sEmail = null;
            _sPasswd = null;
            _sHost = null;
            _sProfile = null;
            _sLang = "zh-TW";
            _bRememberPass = false;
        }
        #endregion
    }

}
