// Stand-in for Redemption's RDO appointments, recipients and recurrence (Outlook's MAPI items, which these
// machines lack): in-memory items that keep Outlook's rules for times, occurrences and exceptions.
// Only the members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Redemption
{
    /// <summary>
    /// _MAPIProp, IRDOMail and RDOMail are empty in this stub, unlike in Redemption, where they
    /// carry the message's properties and methods such as Subject, Body and Save. Here
    /// RDOAppointmentItem declares the members it needs itself.
    /// </summary>
    public interface _MAPIProp
    {
    }

    public interface IRDOMail : _MAPIProp
    {
    }

    public class RDOMail : IRDOMail
    {
    }

    public class RDOAppointmentItem : RDOMail, IRDOAppointmentItem
    {
        private const string OrganizerTag = "http://schemas.microsoft.com/mapi/proptag/0x0042001F";
        private readonly Dictionary<object, object> _fields = new Dictionary<object, object>();
        private readonly RDOFolder _folder;
        private readonly RDOAppointmentItem _master;
        private readonly DateTime _originalDate;
        private RDORecurrencePattern _pattern;

        public RDOAppointmentItem(RDOFolder folder)
        {
            _folder = folder;
            Start = DateTime.Today;
            Duration = 30;
            StartTimeZone = RDOTimeZones.Machine.CurrentTimeZone;
            EndTimeZone = RDOTimeZones.Machine.CurrentTimeZone;
            ReminderMinutesBeforeStart = 15;
            Recipients = new RDORecipients();
            LastModificationTime = Now();
        }

        // an occurrence of a recurring item, on the given day
        internal RDOAppointmentItem(RDOAppointmentItem master, DateTime day) : this(master._folder)
        {
            _master = master;
            _originalDate = day.Date + master.Start.TimeOfDay;
            foreach (var field in master._fields)
                _fields.Add(field.Key, field.Value);
            Subject = master.Subject;
            Body = master.Body;
            BodyFormat = master.BodyFormat;
            Location = master.Location;
            AllDayEvent = master.AllDayEvent;
            StartTimeZone = master.StartTimeZone;
            EndTimeZone = master.EndTimeZone;
            Start = _originalDate;
            Duration = master.Duration;
            ReminderOverrideDefault = master.ReminderOverrideDefault;
            ReminderSet = master.ReminderSet;
            ReminderMinutesBeforeStart = master.ReminderMinutesBeforeStart;
            foreach (RDORecipient recipient in master.Recipients)
                Recipients.AddEx(recipient.Name, recipient.Address, "SMTP", recipient.Type);
        }

        public object this[object PropTag]
        {
            get { object value; return _fields.TryGetValue(PropTag, out value) ? value : null; }
            set { _fields[PropTag] = value; }
        }

        public string EntryID { get; private set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public int BodyFormat { get; set; }
        public string Location { get; set; }
        public DateTime LastModificationTime { get; private set; }
        public bool ReminderOverrideDefault { get; set; }
        public bool ReminderSet { get; set; }
        public DateTime ReminderTime { get; set; }
        public int ReminderMinutesBeforeStart { get; set; }
        public RDORecipients Recipients { get; set; }
        public object Parent { get { return _folder; } }
        public bool AllDayEvent { get; set; }
        public bool IsRecurring { get { return _pattern != null; } }
        public string Organizer { get { return this[OrganizerTag] as string; } }

        // Start is in Outlook's current time zone; moving it keeps the duration
        public DateTime Start { get; set; }
        public int Duration { get; set; }
        public DateTime End
        {
            get { return Start.AddMinutes(Duration); }
            set { Duration = (int)(value - Start).TotalMinutes; }
        }

        public RDOTimeZone StartTimeZone { get; set; }
        public RDOTimeZone EndTimeZone { get; set; }

        public DateTime StartInStartTimeZone
        {
            get { return Start.AddMinutes(RDOTimeZones.Machine.CurrentTimeZone.Bias - StartTimeZone.Bias); }
            set { Start = value.AddMinutes(StartTimeZone.Bias - RDOTimeZones.Machine.CurrentTimeZone.Bias); }
        }

        public DateTime EndInEndTimeZone
        {
            get { return End.AddMinutes(RDOTimeZones.Machine.CurrentTimeZone.Bias - EndTimeZone.Bias); }
            set { End = value.AddMinutes(EndTimeZone.Bias - RDOTimeZones.Machine.CurrentTimeZone.Bias); }
        }

        public RDORecurrencePattern GetRecurrencePattern()
        {
            if (_pattern == null)
                _pattern = new RDORecurrencePattern(this);
            return _pattern;
        }

        // a saved occurrence becomes an exception of its master; any other item joins its folder at its first save
        public void Save()
        {
            LastModificationTime = Now();
            if (_master != null)
            {
                _master._pattern.Exceptions.Set(_originalDate, this);
                _master.LastModificationTime = LastModificationTime;
            }
            else if (EntryID == null)
            {
                EntryID = Guid.NewGuid().ToString("N").ToUpper();
                _folder.Items.Join(this);
            }
        }

        // a deleted occurrence, or the item of an exception, leaves a deleted exception in its master
        public void Delete(object DeleteFlags = null)
        {
            if (_master != null)
            {
                _master._pattern.Exceptions.Set(_originalDate, null);
                _master.LastModificationTime = Now();
            }
            else
            {
                _folder.Items.Remove(this);
            }
        }

        private static DateTime Now()
        {
            DateTime now = DateTime.Now;
            return new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Local);
        }
    }

    public class RDORecipients : IRDORecipients
    {
        private readonly List<RDORecipient> _recipients = new List<RDORecipient>();

        public int Count { get { return _recipients.Count; } }

        /// <summary>
        /// AddressType is ignored in this stub, whereas Redemption uses it as the new recipient's
        /// address type.
        /// </summary>
        public RDORecipient AddEx(string Name, object Address = null, object AddressType = null, object Type = null)
        {
            RDORecipient recipient = new RDORecipient(Name, Address as string, Type == null ? 1 : Convert.ToInt32(Type));
            _recipients.Add(recipient);
            return recipient;
        }

        public void Clear()
        {
            _recipients.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return _recipients.ToArray().GetEnumerator();
        }
    }

    public class RDORecipient
    {
        public RDORecipient(string name, string address, int type)
        {
            Name = name;
            Address = address;
            Type = type;
        }

        public string Name { get; private set; }
        public string Address { get; private set; }
        // 1 To (required), 2 CC (optional)
        public int Type { get; private set; }
    }

    public class RDORecurrencePattern
    {
        private readonly RDOAppointmentItem _master;

        public RDORecurrencePattern(RDOAppointmentItem master)
        {
            _master = master;
            Interval = 1;
            Exceptions = new RDOExceptions();
        }

        public rdoRecurrenceType RecurrenceType { get; set; }
        public int Interval { get; set; }
        // olSunday 1, olMonday 2, ... olSaturday 64
        public int DayOfWeekMask { get; set; }
        public int DayOfMonth { get; set; }
        // 1 to 4, 5 the last
        public int Instance { get; set; }
        public int MonthOfYear { get; set; }
        public DateTime StartTime { get; set; }
        public int Duration { get; set; }
        public rdoRecurrenceEndKind PatternEndKind { get; set; }
        public DateTime EndTime { get; set; }
        public int Occurrences { get; set; }
        public RDOExceptions Exceptions { get; private set; }

        public bool NoEndDate
        {
            get { return PatternEndKind == rdoRecurrenceEndKind.rekNoEndDate; }
            set
            {
                if (value)
                    PatternEndKind = rdoRecurrenceEndKind.rekNoEndDate;
                else if (PatternEndKind == rdoRecurrenceEndKind.rekNoEndDate)
                    PatternEndKind = rdoRecurrenceEndKind.rekEndByDate;
            }
        }

        public RDOMail GetOccurence(DateTime StartDate)
        {
            DateTime day = StartDate.Date;
            if (!Occurs(day)
                || (PatternEndKind == rdoRecurrenceEndKind.rekEndByDate && day > EndTime.Date)
                || (PatternEndKind == rdoRecurrenceEndKind.rekEndAfterOccurrences && CountUntil(day) > Occurrences))
                throw new COMException("No occurrence on " + day.ToShortDateString(), (int)MAPICode.MAPI_E_NOT_FOUND);

            RDOException exception = Exceptions.Find(day);
            if (exception == null)
                return new RDOAppointmentItem(_master, day);
            if (exception.Item == null)
                throw new COMException("The occurrence on " + day.ToShortDateString() + " was deleted", (int)MAPICode.MAPI_E_OBJECT_DELETED);
            return exception.Item;
        }

        private int CountUntil(DateTime day)
        {
            int count = 0;
            for (DateTime d = _master.Start.Date; d <= day; d = d.AddDays(1))
            {
                if (Occurs(d))
                    count++;
            }
            return count;
        }

        private bool Occurs(DateTime day)
        {
            DateTime first = _master.Start.Date;
            if (day < first)
                return false;
            int every = Math.Max(Interval, 1);
            int days = (day - first).Days;
            int months = (day.Year - first.Year) * 12 + day.Month - first.Month;
            bool onWeekDay = (DayOfWeekMask & (1 << (int)day.DayOfWeek)) != 0;
            bool nth = onWeekDay && (Instance == 5 ? day.AddDays(7).Month != day.Month : (day.Day - 1) / 7 + 1 == Instance);
            switch (RecurrenceType)
            {
                case rdoRecurrenceType.olRecursDaily:
                    return DayOfWeekMask != 0 ? onWeekDay : days % every == 0;
                case rdoRecurrenceType.olRecursWeekly:
                    return onWeekDay && (days + (int)first.DayOfWeek) / 7 % every == 0;
                case rdoRecurrenceType.olRecursMonthly:
                    return months % every == 0 && day.Day == DayOfMonth;
                case rdoRecurrenceType.olRecursMonthNth:
                    return months % every == 0 && nth;
                case rdoRecurrenceType.olRecursYearly:
                    return (day.Year - first.Year) % every == 0 && day.Month == MonthOfYear && day.Day == DayOfMonth;
                case rdoRecurrenceType.olRecursYearNth:
                    return (day.Year - first.Year) % every == 0 && day.Month == MonthOfYear && nth;
                default:
                    return false;
            }
        }
    }

    public class RDOExceptions
    {
        private readonly List<RDOException> _exceptions = new List<RDOException>();

        public int Count { get { return _exceptions.Count; } }

        public RDOException this[object Index] { get { return _exceptions[Convert.ToInt32(Index) - 1]; } }

        internal RDOException Find(DateTime day)
        {
            return _exceptions.Find(x => x.OriginalDate.Date == day.Date);
        }

        internal void Set(DateTime originalDate, RDOAppointmentItem item)
        {
            RDOException exception = Find(originalDate);
            if (exception == null)
                _exceptions.Add(new RDOException(originalDate, item));
            else
                exception.Item = item;
        }
    }

    public class RDOException
    {
        public RDOException(DateTime originalDate, RDOAppointmentItem item)
        {
            OriginalDate = originalDate;
            Item = item;
        }

        public DateTime OriginalDate { get; private set; }
        // null when the occurrence was deleted
        public RDOAppointmentItem Item { get; internal set; }
    }
}
