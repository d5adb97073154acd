/*
 * Declares embedded COM interop types for part of the Redemption library: a session interface plus
 * the enums its members and callers use. Each type carries a TypeIdentifier so the runtime can
 * treat it as equivalent to the same-named type in the Redemption type library. The interface adds
 * a ComImport Guid and a dispatch id on each member, covering logon, logoff, default-folder lookup
 * and the time zone and profile collections.
 */
using System;
using System.Runtime.InteropServices;

namespace Redemption
{
    [ComImport, TypeIdentifier, Guid("E54C5168-AA8C-405F-9C14-A4037302BD9D")]
    public interface IRDOSession
    {
        /// <summary>
        /// Every argument is optional and marshalled as a VARIANT; C# fills omitted ones with
        /// Type.Missing, so a caller may pass only a profile name, for example.
        /// </summary>
        [DispId(4)]
        void Logon([In, Optional, MarshalAs(UnmanagedType.Struct)] object ProfileName,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object Password,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object ShowDialog,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object NewSession,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object ParentWindowHandle,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object NoMail);
        /// <summary>
        /// The folder kind is an rdoDefaultFolders value, such as olFolderCalendar (9), and the
        /// folder comes back as a COM interface pointer.
        /// </summary>
        [DispId(7)]
        [return: MarshalAs(UnmanagedType.Interface)]
        RDOFolder GetDefaultFolder([In] rdoDefaultFolders FolderType);
        [DispId(18)]
        void Logoff();
        /// <summary>
        /// Read-only property; its getter, like that of Profiles, is reached through its own
        /// dispatch id.
        /// </summary>
        RDOTimeZones TimeZones
        {
            [DispId(1610743831)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        RDOProfiles Profiles
        {
            [DispId(1610743832)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// Values are HRESULTs: the negative MAPI_E_ members have the severity bit set and mark
    /// failures, while the positive MAPI_W_ members are success codes with a warning, so a caught
    /// COM error's HResult can be compared against a member cast to int.
    /// </summary>
    [TypeIdentifier("2d5e2d34-bed5-4b9f-9793-a31e26e6806e", "Redemption.MAPICode")]
    public enum MAPICode
    {
        MAPI_E_ACCOUNT_DISABLED = -2147221212,
        MAPI_E_AMBIGUOUS_RECIP = -2147219712,
        MAPI_E_BAD_CHARWIDTH = -2147221245,
        MAPI_E_BAD_COLUMN = -2147221224,
        MAPI_E_BAD_VALUE = -2147220735,
        MAPI_E_BUSY = -2147221237,
        MAPI_E_CALL_FAILED = -2147467259,
        MAPI_E_CANCEL = -2147220223,
        MAPI_E_COLLISION = -2147219964,
        MAPI_E_COMPUTED = -2147221222,
        MAPI_E_CORRUPT_DATA = -2147221487,
        MAPI_E_CORRUPT_STORE = -2147219968,
        MAPI_E_DECLINE_COPY = -2147220730,
        MAPI_E_DISK_ERROR = -2147221226,
        MAPI_E_END_OF_SESSION = -2147220992,
        MAPI_E_EXTENDED_ERROR = -2147221223,
        MAPI_E_FAILONEPROVIDER = -2147221219,
        MAPI_E_FOLDER_CYCLE = -2147221408,
        MAPI_E_HAS_FOLDERS = -2147219959,
        MAPI_E_HAS_MESSAGES = -2147219958,
        MAPI_E_INTERFACE_NOT_SUPPORTED = -2147467262,
        MAPI_E_INVALID_ACCESS_TIME = -2147221213,
        MAPI_E_INVALID_BOOKMARK = -2147220475,
        MAPI_E_INVALID_ENTRYID = -2147221241,
        MAPI_E_INVALID_OBJECT = -2147221240,
        MAPI_E_INVALID_PARAMETER = -2147024809,
        MAPI_E_INVALID_TYPE = -2147220734,
        MAPI_E_INVALID_WORKSTATION_ACCOUNT = -2147221214,
        MAPI_E_LOGON_FAILED = -2147221231,
        MAPI_E_MISSING_REQUIRED_COLUMN = -2147220990,
        MAPI_E_NETWORK_ERROR = -2147221227,
        MAPI_E_NO_ACCESS = -2147024891,
        MAPI_E_NO_RECIPIENTS = -2147219961,
        MAPI_E_NO_SUPPORT = -2147221246,
        MAPI_E_NO_SUPPRESS = -2147219966,
        MAPI_E_NON_STANDARD = -2147219962,
        MAPI_E_NOT_ENOUGH_DISK = -2147221235,
        MAPI_E_NOT_ENOUGH_MEMORY = -2147024882,
        MAPI_E_NOT_ENOUGH_RESOURCES = -2147221234,
        MAPI_E_NOT_FOUND = -2147221233,
        MAPI_E_NOT_IN_QUEUE = -2147219967,
        MAPI_E_NOT_INITIALIZED = -2147219963,
        MAPI_E_NOT_ME = -2147220222,
        MAPI_E_OBJECT_CHANGED = -2147221239,
        MAPI_E_OBJECT_DELETED = -2147221238,
        MAPI_E_PASSWORD_CHANGE_REQUIRED = -2147221216,
        MAPI_E_PASSWORD_EXPIRED = -2147221215,
        MAPI_E_SESSION_LIMIT = -2147221230,
        MAPI_E_STORE_FULL = -2147219956,
        MAPI_E_STRING_TOO_LONG = -2147221243,
        MAPI_E_SUBMITTED = -2147219960,
        MAPI_E_TABLE_EMPTY = -2147220478,
        MAPI_E_TABLE_TOO_BIG = -2147220477,
        MAPI_E_TIMEOUT = -2147220479,
        MAPI_E_TOO_BIG = -2147220731,
        MAPI_E_TOO_COMPLEX = -2147221225,
        MAPI_E_TYPE_NO_SUPPORT = -2147220733,
        MAPI_E_UNABLE_TO_ABORT = -2147221228,
        MAPI_E_UNABLE_TO_COMPLETE = -2147220480,
        MAPI_E_UNCONFIGURED = -2147221220,
        MAPI_E_UNEXPECTED_ID = -2147220729,
        MAPI_E_UNEXPECTED_TYPE = -2147220732,
        MAPI_E_UNKNOWN_CPID = -2147221218,
        MAPI_E_UNKNOWN_ENTRYID = -2147220991,
        MAPI_E_UNKNOWN_FLAGS = -2147221242,
        MAPI_E_UNKNOWN_LCID = -2147221217,
        MAPI_E_USER_CANCEL = -2147221229,
        MAPI_E_VERSION = -2147221232,
        MAPI_E_WAIT = -2147220224,
        /// <summary>
        /// Warning codes start here; being positive, they pass a plain non-negative success check
        /// and can be told apart only by exact value.
        /// </summary>
        MAPI_W_APPROX_COUNT = 263298,	
        MAPI_W_CANCEL_MESSAGE = 263552,	
        MAPI_W_ERRORS_RETURNED = 263040,	
        MAPI_W_NO_SERVICE = 262659,	
        MAPI_W_PARTIAL_COMPLETION = 263808,	
        MAPI_W_POSITION_CHANGED = 263297
}

    /// <summary>
    /// Members without an initializer take the previous value plus one, so olFolderOutbox is 4,
    /// olFolderSentMail 5 and olFolderInbox 6.
    /// </summary>
    [Guid("0710311C-A3F3-4CF1-9407-87439D38C544"), TypeIdentifier("2d5e2d34-bed5-4b9f-9793-a31e26e6806e", "Redemption.rdoDefaultFolders")]
    public enum rdoDefaultFolders
    {
        olFolderDeletedItems = 3,
        olFolderOutbox,
        olFolderSentMail,
        olFolderInbox,
        /// <summary>
        /// Contacts, Journal, Notes and Tasks follow as 10 to 13.
        /// </summary>
        olFolderCalendar = 9,
        olFolderContacts,
        olFolderJournal,
        olFolderNotes,
        olFolderTasks,
        olFolderDrafts = 16,
        /// <summary>
        /// olFolderConflicts through olFolderJunk count on from 18, giving 19 to 23.
        /// </summary>
        olPublicFoldersAllPublicFolders = 18,
        olFolderConflicts,
        olFolderSyncIssues,
        olFolderLocalFailures,
        olFolderServerFailures,
        olFolderJunk,
        olFolderRssSubscriptions = 25,
        olFolderToDo = 28,
        olFolderManagedEmail,
        /// <summary>
        /// olFolderSuggestedContacts needs its explicit 30; left implicit it would follow this
        /// member and become 9030.
        /// </summary>
        olPublicFoldersFavorites = 9029,
        olFolderSuggestedContacts = 30
    }

    /// <summary>
    /// Implicit numbering gives olOriginator 0, olTo 1, olCC 2 and olBCC 3.
    /// </summary>
    [TypeIdentifier("2d5e2d34-bed5-4b9f-9793-a31e26e6806e", "Redemption.rdoMailRecipientType")]
    public enum rdoMailRecipientType
    {
        olOriginator,
        olTo,
        olCC,
        olBCC
    }

    /// <summary>
    /// Values run 0 to 2 in declaration order, starting with rekNoEndDate at 0.
    /// </summary>
    [TypeIdentifier("2d5e2d34-bed5-4b9f-9793-a31e26e6806e", "Redemption.rdoRecurrenceEndKind")]
    public enum rdoRecurrenceEndKind
    {
        rekNoEndDate,
        rekEndAfterOccurrences,
        rekEndByDate
    }

    /// <summary>
    /// olRecursYearly is set to 5, leaving 4 unused, so olRecursYearNth becomes 6, and casting a
    /// stored 4 yields no named member.
    /// </summary>
    [TypeIdentifier("2d5e2d34-bed5-4b9f-9793-a31e26e6806e", "Redemption.rdoRecurrenceType")]
    public enum rdoRecurrenceType
    {
        olRecursDaily,
        olRecursWeekly,
        olRecursMonthly,
        olRecursMonthNth,
        olRecursYearly = 5,
        olRecursYearNth
    }
}
