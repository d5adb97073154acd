/*
 * Defines serializable mapping records that link RDO entries to their GALLALIA counterparts. A
 * CalendarID holds one calendar's identifiers, type, rights and sync state. An EventID holds one
 * event's identifiers and times together with a reference to its parent CalendarID.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Utility
{
    [DataContractAttribute]
    public class CalendarID
    {
        #region public members
        [DataMemberAttribute]
        public string sRDOEntryID;
        [DataMemberAttribute]
        public string sGALLALIACalendarID;
        [DataMemberAttribute]
        public int nMetadata;
        [DataMemberAttribute]
        public GALLALIACalendarType nType;
        [DataMemberAttribute]
        public string sMappingFile;
        [DataMemberAttribute]
        public GALLALIACalendarRight nRight;
        [DataMemberAttribute]
        public int nLastModifyTime;
        [DataMemberAttribute]
        public string sDisplayNameAtOutlook;
        [DataMemberAttribute]
        public bool bFullSynced;
        /// <summary>
        /// This is not a data member, so it is neither serialized nor set by the constructor, and
        /// it stays null until assigned.
        /// </summary>
        public List<EventID> stEventIDs;
        #endregion

        public CalendarID()
        {
            sRDOEntryID = null;
            sGALLALIACalendarID = null;
            nMetadata = 0;
            // A new record starts with type ERROR, READ rights and -1 as its last modify time
            // until real values are filled in.
            nType = GALLALIACalendarType.ERROR;
            sMappingFile = null;
            nRight = GALLALIACalendarRight.READ;
            nLastModifyTime = -1;
            sDisplayNameAtOutlook = null;
            bFullSynced = false;
        }
    }

    [DataContractAttribute]
    public class EventID
    {
        #region public members
        [DataMemberAttribute]
        public string sRDOEntryID;
        [DataMemberAttribute]
        public int nGALLALIAEventID;
        /// <summary>
        /// The parent is serialized with each event. Its stEventIDs list is not a data member, so
        /// writing an event does not also write its sibling events.
        /// </summary>
        [DataMemberAttribute]
        public CalendarID stParent;
        [DataMemberAttribute]
        public int nLastModifyTime;
        [DataMemberAttribute]
        public int nLastSyncTime;
        /// <summary>
        /// No constructor sets this, so it is null on a new EventID.
        /// </summary>
        [DataMemberAttribute]
        public List<int> ExDates;
        #endregion
    }
}
