// Stand-in for Redemption's RDO session (the Outlook MAPI host these machines lack): each profile has an
// in-memory store holding its calendar folder; the time zones are the machine's. Only the members the project calls.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Redemption
{
    public class RDOSession : IRDOSession
    {
        private static readonly Dictionary<string, RDOFolder> _stores = new Dictionary<string, RDOFolder>();
        /// <summary>
        /// The profile list is fixed to the single name Outlook here; Redemption's Profiles lists
        /// the MAPI profiles set up on the machine.
        /// </summary>
        private static readonly RDOProfiles _profiles = new RDOProfiles("Outlook");
        private RDOFolder _calendar;

        public RDOProfiles Profiles { get { return _profiles; } }

        public RDOTimeZones TimeZones { get { return RDOTimeZones.Machine; } }

        /// <summary>
        /// Password, ShowDialog, NewSession, ParentWindowHandle and NoMail are ignored in this
        /// stub; in Redemption, ShowDialog can bring up the profile picker.
        /// </summary>
        public void Logon(object ProfileName = null, object Password = null, object ShowDialog = null,
            object NewSession = null, object ParentWindowHandle = null, object NoMail = null)
        {
            string name = ProfileName as string;
            if (string.IsNullOrEmpty(name))
                name = _profiles[1];
            else if (!_profiles.Contains(name))
                throw new COMException("Profile " + name + " not found", (int)MAPICode.MAPI_E_NOT_FOUND);

            lock (_stores)
            {
                if (!_stores.TryGetValue(name, out _calendar))
                {
                    _calendar = new RDOFolder("Calendar", null);
                    _stores.Add(name, _calendar);
                }
            }
        }

        public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType)
        {
            // only the calendar folder stands in
            return _calendar;
        }

        public void Logoff()
        {
            _calendar = null;
        }
    }

    public class RDOProfiles
    {
        private readonly List<string> _names;

        public RDOProfiles(params string[] names)
        {
            _names = new List<string>(names);
        }

        public int Count { get { return _names.Count; } }

        public string this[object Index] { get { return _names[Convert.ToInt32(Index) - 1]; } }

        internal bool Contains(string name)
        {
            return _names.Contains(name);
        }
    }

    public class RDOTimeZones
    {
        internal static readonly RDOTimeZones Machine = new RDOTimeZones();
        private readonly List<RDOTimeZone> _zones = new List<RDOTimeZone>();

        // the machine's zones, its own zone first
        private RDOTimeZones()
        {
            _zones.Add(new RDOTimeZone(TimeZoneInfo.Local));
            foreach (TimeZoneInfo info in TimeZoneInfo.GetSystemTimeZones())
            {
                if (info.Id != TimeZoneInfo.Local.Id)
                    _zones.Add(new RDOTimeZone(info));
            }
        }

        public int Count { get { return _zones.Count; } }

        public RDOTimeZone this[object Index] { get { return _zones[Convert.ToInt32(Index) - 1]; } }

        public RDOTimeZone CurrentTimeZone { get { return _zones[0]; } }
    }

    public class RDOTimeZone
    {
        public RDOTimeZone(TimeZoneInfo info)
        {
            ID = info.Id;
            Name = info.DisplayName;
            Bias = -(int)info.BaseUtcOffset.TotalMinutes;
        }

        public string ID { get; private set; }

        public string Name { get; private set; }

        // minutes: UTC = local time + Bias
        public int Bias { get; private set; }
    }
}
