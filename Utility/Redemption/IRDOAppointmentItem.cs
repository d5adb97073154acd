/*
 * Declares the COM interop shape of a Redemption appointment item so .NET code can call it. It
 * extends the mail and MAPI-property interfaces and binds each member to a dispatch ID. Strings
 * cross as BSTR, loose arguments as VARIANT (UnmanagedType.Struct) and object-valued properties as
 * COM interfaces. With TypeIdentifier, the runtime matches this interface to the COM type by its
 * Guid rather than by the assembly that declares it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Redemption
{
  [ComImport]
  [Guid("4959BA11-F9D0-4E57-AA7E-125636EEE44A")]
  [TypeIdentifier]
  public interface IRDOAppointmentItem : IRDOMail, _MAPIProp
  {
    /// <summary>
    /// Property-tag indexer exposed under the name Fields. Both get and set share dispatch ID 3,
    /// and the tag is passed as a VARIANT, so it can be a number or a string.
    /// </summary>
    [IndexerName("Fields")]
    object this[[In][MarshalAs(UnmanagedType.Struct)] object PropTag] { [DispId(3)][return: MarshalAs(UnmanagedType.Struct)] get; [DispId(3)][param: In][param: MarshalAs(UnmanagedType.Struct)] set; }

    [DispId(6)]
    void Save();

    string EntryID { [DispId(201)][return: MarshalAs(UnmanagedType.BStr)] get; }

    string Subject { [DispId(0)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0)][param: In][param: MarshalAs(UnmanagedType.BStr)] set; }

    string Body { [DispId(11)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(11)][param: In][param: MarshalAs(UnmanagedType.BStr)] set; }

    int BodyFormat { [DispId(12)] get; [DispId(12)][param: In] set; }

    System.DateTime LastModificationTime { [DispId(29)] get; }

    bool ReminderOverrideDefault { [DispId(43)] get; [DispId(43)][param: In] set; }

    bool ReminderSet { [DispId(45)] get; [DispId(45)][param: In] set; }

    System.DateTime ReminderTime { [DispId(47)] get; [DispId(47)][param: In] set; }

    /// <summary>
    /// DeleteFlags is optional; leaving it out sends a missing-argument VARIANT to the COM side.
    /// </summary>
    [DispId(55)]
    void Delete([In][Optional][MarshalAs(UnmanagedType.Struct)] object DeleteFlags);

    /// <summary>
    /// Recipients and the other interface-typed properties are marshaled as COM interface pointers,
    /// not as IDispatch.
    /// </summary>
    RDORecipients Recipients { [DispId(77)][return: MarshalAs(UnmanagedType.Interface)] get; [DispId(77)][param: In][param: MarshalAs(UnmanagedType.Interface)] set; }

    object Parent { [DispId(82)][return: MarshalAs(UnmanagedType.IDispatch)] get; }

    bool AllDayEvent { [DispId(1610874880)] get; [DispId(1610874880)][param: In] set; }

    int Duration { [DispId(1610874888)] get; [DispId(1610874888)][param: In] set; }

    System.DateTime End { [DispId(1610874890)] get; [DispId(1610874890)][param: In] set; }

    /// <summary>
    /// EndInEndTimeZone and StartInStartTimeZone are declared separately from End and Start, and
    /// are paired with the EndTimeZone and StartTimeZone objects.
    /// </summary>
    System.DateTime EndInEndTimeZone { [DispId(1610874892)] get; [DispId(1610874892)][param: In] set; }

    RDOTimeZone EndTimeZone { [DispId(1610874894)][return: MarshalAs(UnmanagedType.Interface)] get; [DispId(1610874894)][param: In][param: MarshalAs(UnmanagedType.Interface)] set; }

    /// <summary>
    /// Read-only: this interface offers no setter to change whether the item recurs.
    /// </summary>
    bool IsRecurring { [DispId(1610874903)] get; }

    string Organizer { [DispId(1610874925)][return: MarshalAs(UnmanagedType.BStr)] get; }

    int ReminderMinutesBeforeStart { [DispId(1610874927)] get; [DispId(1610874927)][param: In] set; }

    System.DateTime Start { [DispId(1610874946)] get; [DispId(1610874946)][param: In] set; }

    System.DateTime StartInStartTimeZone { [DispId(1610874948)] get; [DispId(1610874948)][param: In] set; }

    RDOTimeZone StartTimeZone { [DispId(1610874950)][return: MarshalAs(UnmanagedType.Interface)] get; [DispId(1610874950)][param: In][param: MarshalAs(UnmanagedType.Interface)] set; }

    /// <summary>
    /// Returns the recurrence pattern as a COM interface, which the caller reads for repeating
    /// appointments.
    /// </summary>
    [DispId(1610874955)]
    [return: MarshalAs(UnmanagedType.Interface)]
    RDORecurrencePattern GetRecurrencePattern();

    string Location { [DispId(1610874953)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1610874953)][param: In][param: MarshalAs(UnmanagedType.BStr)] set; }
  }
}
