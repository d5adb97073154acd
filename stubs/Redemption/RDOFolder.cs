// Stand-in for Redemption's RDO folders and item collections (Outlook's MAPI store, which these machines lack):
// folders and appointments held in memory. Only the members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Redemption
{
    public class RDOFolder
    {
        private string _name;

        public RDOFolder(string name, RDOFolders parent)
        {
            _name = name;
            ParentFolders = parent;
            EntryID = Guid.NewGuid().ToString("N").ToUpper();
            Folders = new RDOFolders();
            Items = new RDOItems(this);
        }

        internal RDOFolders ParentFolders { get; private set; }

        public string EntryID { get; private set; }

        // a name that a sibling already has is not taken
        public string Name
        {
            get { return _name; }
            set
            {
                if (ParentFolders == null || ParentFolders.Find(value) == null)
                    _name = value;
            }
        }

        public string Description { get; set; }

        public RDOFolders Folders { get; private set; }

        public RDOItems Items { get; private set; }

        /// <summary>
        /// This stub's Save does nothing, since the folder lives only in memory; Redemption's
        /// RDOFolder.Save writes changed properties to the MAPI store.
        /// </summary>
        public void Save()
        {
        }

        public void Delete()
        {
            if (ParentFolders != null)
                ParentFolders.Remove(this);
        }
    }

    public class RDOFolders : IRDOFolders
    {
        private readonly List<RDOFolder> _folders = new List<RDOFolder>();

        public int Count { get { return _folders.Count; } }

        public RDOFolder this[object Index] { get { return _folders[Convert.ToInt32(Index) - 1]; } }

        public RDOFolder Add(string Name, object Type = null)
        {
            if (Find(Name) != null)
                throw new COMException("A folder named " + Name + " already exists", (int)MAPICode.MAPI_E_COLLISION);
            RDOFolder folder = new RDOFolder(Name, this);
            _folders.Add(folder);
            return folder;
        }

        public IEnumerator GetEnumerator()
        {
            return _folders.ToArray().GetEnumerator();
        }

        internal RDOFolder Find(string name)
        {
            return _folders.Find(x => x.Name == name);
        }

        internal void Remove(RDOFolder folder)
        {
            _folders.Remove(folder);
        }
    }

    public class RDOItems : IRDOItems
    {
        private static readonly Regex _entryIDFilter = new Regex(@"EntryID\s*=\s*'((?:[^']|'')*)'");
        private readonly List<RDOAppointmentItem> _items = new List<RDOAppointmentItem>();
        private readonly RDOFolder _folder;

        public RDOItems(RDOFolder folder)
        {
            _folder = folder;
        }

        public int Count { get { return _items.Count; } }

        // the new appointment joins the folder at its first Save()
        public RDOMail Add(object Type = null)
        {
            return new RDOAppointmentItem(_folder);
        }

        /// <summary>
        /// Only an EntryID = '...' clause of the filter is read here, with doubled quotes
        /// unescaped; Redemption's Find takes a SQL-like restriction over any item property.
        /// </summary>
        public RDOMail Find(string Filter)
        {
            string entryID = _entryIDFilter.Match(Filter).Groups[1].Value.Replace("''", "'");
            return _items.Find(x => x.EntryID == entryID);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.ToArray().GetEnumerator();
        }

        internal void Join(RDOAppointmentItem item)
        {
            _items.Add(item);
        }

        internal void Remove(RDOAppointmentItem item)
        {
            _items.Remove(item);
        }
    }
}
