using System;
using System.Collections.Generic;
using System.IO;
using Redemption;
using Utility;
using Xunit;

namespace OutlookCalendarSync.Tests
{
    // An Outlook calendar folder of the Redemption stand-in, mapped in a fresh IDMap to the personal GALLALIA calendar "5"
    public abstract class OutlookCalendarTest : IDisposable
    {
        protected readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        protected readonly RDOFolder _folder;
        protected readonly GALLALIACalendar _calendar;

        protected OutlookCalendarTest()
        {
            Directory.CreateDirectory(_dir);
            RDOUtil.Profile = "Outlook";
            // maps FormatConvert's zone table onto the machine's zones, as the program's first +08:00 event does
            Assert.NotEqual(-1, FormatConvert.TimezoneTaipeiIdx);
            IDMap.setFilepath(Path.Combine(_dir, "map"));
            IDMap.loadFromFile();

            GALLALIACalendar main = new GALLALIACalendar(Tuple.Create("1", GALLALIACalendarType.PERSONAL))
            {
                Type = GALLALIACalendarType.PERSONAL,
                nPerm = (int)GALLALIACalendarRight.WRITE
            };
            RDOUtil.importGALLALIACalendar(main, true);
            RDOFolder outlookCalendar = RDOUtil.getGALLALIACalendarByEntryID(IDMap.GALLALIACalendarIDToEntryID("1", GALLALIACalendarType.PERSONAL));
            _folder = outlookCalendar.Folders.Add("Work " + Path.GetFileName(_dir));

            _calendar = new GALLALIACalendar(Tuple.Create("5", GALLALIACalendarType.PERSONAL))
            {
                Type = GALLALIACalendarType.PERSONAL,
                sDisplayName = "Work",
                nPerm = (int)GALLALIACalendarRight.WRITE
            };
            // Calendar 5 is mapped by hand, without an import, so its IDMap entry starts with no
            // events.
            IDMap.addCalendar(_folder.EntryID, _calendar.sID, _calendar.Type, _folder.Name);
        }

        public virtual void Dispose()
        {
            _folder.Delete();
            Directory.Delete(_dir, true);
        }

        protected List<RDOAppointmentItem> Items()
        {
            List<RDOAppointmentItem> items = new List<RDOAppointmentItem>();
            foreach (RDOAppointmentItem item in _folder.Items)
                items.Add(item);
            return items;
        }

        protected RDOAppointmentItem Item(string subject)
        {
            // Gives the first appointment with that subject, or null when none has it.
            return Items().Find(x => x.Subject == subject);
        }

        protected RDOAppointmentItem NewItem(string subject, DateTime start)
        {
            RDOAppointmentItem item = (RDOAppointmentItem)_folder.Items.Add();
            item.Subject = subject;
            item.Start = start;
            item.Duration = 60;
            // Without this Save, Items() would not list the new appointment.
            item.Save();
            return item;
        }

        protected static GALLALIAEvent Event(string json)
        {
            // Single quotes become double quotes, so the JSON can be written unescaped, but no
            // value may contain an apostrophe.
            return Util.Deserialize<GALLALIAEvent>(json.Replace('\'', '"'));
        }
    }
}
