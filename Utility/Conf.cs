/*
 * Keeps the application's persisted settings as public data-contract fields and reads or writes
 * them through Util's serializer. The constructor supplies defaults. loadFromFile deserializes
 * into a temporary instance and copies it over the current one with cloneConf, so callers keep the
 * same object. A new setting has to be added both as a DataMember field and to cloneConf, or a
 * load will not carry it over.
 */
using System.Security;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Utility
{
    [DataContractAttribute]
    public class Conf
    {
        [DataMemberAttribute]
        public int nMaxGALLALIAModifyTime;
        [DataMemberAttribute]
        public int nLastSyncStartTime;
        [DataMemberAttribute]
        public LogLevel nLogLevel;
        [DataMemberAttribute]
        public bool bShowMinimizeAlert;
        [DataMemberAttribute]
        public int nSyncIntervalIndex;
        [DataMemberAttribute]
        public int nSyncInterval;
        [DataMemberAttribute]
        public bool bRunStartup;
        [DataMemberAttribute]
        public bool bDefaultMode;
        [DataMemberAttribute]
        public bool bOneWayMode;

        public Conf()
        {
            // Both time fields start at -1 rather than 0. nSyncIntervalIndex starts at 1 while
            // nSyncInterval starts at 0, and nothing here keeps those two consistent.
            nMaxGALLALIAModifyTime = -1;
            nLastSyncStartTime = -1;
            nLogLevel = LogLevel.INFO;
            bShowMinimizeAlert = true;
            nSyncIntervalIndex = 1;
            nSyncInterval = 0;
            bRunStartup = false;
            bDefaultMode = false;
            bOneWayMode = false;
        }

        public bool loadFromFile(string path)
        {
            // Passes false for the flag that AccountSetting passes as true to the same Util reader
            // and writer.
            string sConf = Util.readFromFile(path, false);
            // A null, empty or whitespace-only result returns false and keeps the current values.
            if (string.IsNullOrWhiteSpace(sConf))
                return false;
            // Unlike AccountSetting.loadFromFile there is no try here, so a deserialization
            // failure reaches the caller instead of returning false.
            Conf conf = Util.Deserialize<Conf>(sConf);
            cloneConf(conf);
            return true;
        }

        public bool saveToFile(string path)
        {
            string conf = Util.Serialize(this);
            return Util.writeToFile(conf, path, false);
        }

        /// <summary>
        /// Copies all nine fields by value, and conf must not be null.
        /// </summary>
        public void cloneConf(Conf conf)
        {
            this.nMaxGALLALIAModifyTime = conf.nMaxGALLALIAModifyTime;
            this.nLastSyncStartTime = conf.nLastSyncStartTime;
            this.nLogLevel = conf.nLogLevel;
            this.bShowMinimizeAlert = conf.bShowMinimizeAlert;
            this.nSyncIntervalIndex = conf.nSyncIntervalIndex;
            this.nSyncInterval = conf.nSyncInterval;
            this.bRunStartup = conf.bRunStartup;
            this.bDefaultMode = conf.bDefaultMode;
            this.bOneWayMode = conf.bOneWayMode;
        }

    }
}
