/*
 * Declares notification kinds, calendar kinds and appointment format flags.
 */
namespace Utility
{
    public enum NotifyType : int {
        Create = 0,
        Delete = 1,
        Modify = 2
    };

    public enum GALLALIACalendarType : int
    {
        PERSONAL = 0,
        SHARED = 1,
        PUBLIC = 2,
        ERROR = 3
    };

    /// <summary>
    /// Each member is a single bit, so members combine by OR: an all-day appointment with an alarm
    /// is FMT_ALLDAY | HAS_ALARM, which is 0x42.
    /// </summary>
    public enum AppointmentType : int
    {
        FMT_FLOAT = 0x1,
        FMT_ALLDAY = 0x2,
        FMT_DATE = 0x4,
        HAS_ROUTINE = 0x8,
        HAS_EXDATE = 0x10,
        HAS_RDATE = 0x20,
        HAS_ALARM = 0x40,
        HAS_ATTENDEE = 0x80,
        HAS_RESOURCE = 0x100
    }
}
