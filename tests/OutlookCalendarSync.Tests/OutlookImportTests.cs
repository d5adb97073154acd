/*
 * Exercises the server-to-Outlook side of the sync. Server events given as JSON are imported into
 * the test's Outlook subfolder and checked field by field, then replaced, removed and stored
 * through IDMap, with error codes read from RDOUtil.errorNum after failing calls. Further checks
 * cover uploads built from Outlook items, the mapping of UTC offsets to server zone names and
 * machine zones, and how AccountSetting and the sync-calendar setting are written to and read from
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Redemption;
using Utility;
using Xunit;

namespace OutlookCalendarSync.Tests
{
    // The server-to-Outlook side of the sync: RDOUtil and IDMap over the Redemption stand-in
    public class OutlookImportTests : OutlookCalendarTest
    {
        // 2026-01-01 10:00 UTC, at +01:00
        private const string Timed = "{'id':11,'calendar_id':'5','feeds':'default','last_mod':100,'dtstart':1767261600,'dtend':1767265200,"
            + "'offset':'3600','info':0,'summary':'Review','location':'Room 1','organizer':'mailto:me@example.com'}";
        /// <summary>
        /// 1767571200 is 2026-01-05 00:00 UTC and dtend is one day later; the item's Start and End
        /// come out as the dstart and dend dates.
        /// </summary>
        private const string AllDay = "{'id':12,'calendar_id':'5','feeds':'default','last_mod':100,'dtstart':1767571200,'dtend':1767657600,"
            + "'offset':'3600','info':2,'dstart':'2026-01-05','dend':'2026-01-06','summary':'Holiday','organizer':'mailto:me@example.com'}";
        // Mondays from 2026-01-05 09:00 UTC, but not 2026-01-12
        private const string Weekly = "{'id':13,'calendar_id':'5','feeds':'default','last_mod':100,'dtstart':1767603600,'dtend':1767607200,"
            + "'offset':'3600','info':216,'summary':'Standup','organizer':'mailto:me@example.com',"
            + "'rrule':{'freq':'WEEKLY','interval':1,'by_day':'MO','count':0,'until':-1},"
            + "'alarm':[{'action':'DISPLAY','trigger':'-600','repeat':1}],"
            + "'attendee':[{'attendee':'mailto:a@example.com','attendee_cn':'Ann','attendee_role':1},{'attendee':'mailto:b@example.com','attendee_role':2}],"
            + "'exdate':[{'exdate':'1768208400'}]}";

        [Fact]
        public void ImportMakesTheOutlookItemsOfTheServerEvents()
        {
            Assert.True(RDOUtil.importGALLALIAEvents(new List<GALLALIAEvent> { Event(Timed), Event(AllDay), Event(Weekly) }, _calendar));

            RDOAppointmentItem timed = Item("Review");
            Assert.False(timed.AllDayEvent);
            // dtstart is 10:00 UTC and the offset of 3600 seconds is +01:00, so the item starts at
            // 11:00 in its own zone, whose Bias is -60; dtend minus dtstart is 3600 seconds, a
            // 60-minute Duration.
            Assert.Equal(new DateTime(2026, 1, 1, 11, 0, 0), timed.StartInStartTimeZone);
            Assert.Equal(-60, timed.StartTimeZone.Bias);
            Assert.Equal(60, timed.Duration);
            Assert.Equal("Room 1", timed.Location);
            // The mailto: prefix is dropped from the organizer.
            Assert.Equal("me@example.com", timed.Organizer);

            RDOAppointmentItem allDay = Item("Holiday");
            Assert.True(allDay.AllDayEvent);
            Assert.Equal(new DateTime(2026, 1, 5), allDay.Start);
            Assert.Equal(new DateTime(2026, 1, 6), allDay.End);

            RDOAppointmentItem weekly = Item("Standup");
            RDORecurrencePattern pattern = weekly.GetRecurrencePattern();
            Assert.True(weekly.IsRecurring);
            // by_day MO gives mask 2, and count 0 with until -1 leaves the pattern without an end
            // date.
            Assert.Equal(2 /*Monday*/, pattern.DayOfWeekMask);
            Assert.True(pattern.NoEndDate);
            // The exdate 1768208400 is dtstart 1767603600 plus 604800 seconds, one week:
            // 2026-01-12 09:00 UTC, which becomes a deleted occurrence with no item of its own.
            Assert.Equal(1, pattern.Exceptions.Count);
            Assert.Equal(new DateTime(2026, 1, 12), pattern.Exceptions[1].OriginalDate.Date);
            Assert.Null(pattern.Exceptions[1].Item);
            Assert.True(weekly.ReminderSet);
            // The alarm trigger of -600 seconds becomes a reminder 10 minutes before the start.
            Assert.Equal(10, weekly.ReminderMinutesBeforeStart);
            List<string> recipients = new List<string>();
            foreach (RDORecipient recipient in weekly.Recipients)
                recipients.Add(recipient.Name + " " + recipient.Address + " " + recipient.Type);
            // An attendee without attendee_cn gets its address as its name, and attendee_role
            // carries over as the recipient type.
            Assert.Equal(new[] { "Ann a@example.com 1", "b@example.com b@example.com 2" }, recipients);

            List<EventID> ids = IDMap.getEventListOfCalendar("5", GALLALIACalendarType.PERSONAL);
            Assert.Equal(3, ids.Count);
            // Each imported event gets an IDMap entry under calendar 5, tying its server id to the
            // Outlook EntryID.
            Assert.Equal(weekly.EntryID, ids.Find(x => x.nGALLALIAEventID == 13).sRDOEntryID);
        }

        [Fact]
        public void ANewerServerVersionReplacesItsItemAndAnOlderOneOnlyWhenUndoing()
        {
            RDOUtil.importGALLALIAEvents(new List<GALLALIAEvent> { Event(Timed) }, _calendar);

            // Only last_mod contains 100 in the Timed text, so this raises it to 200 and renames
            // the event.
            RDOUtil.importGALLALIAEvents(new List<GALLALIAEvent> { Event(Timed.Replace("100", "200").Replace("Review", "Review 2")) }, _calendar, 100);
            // A single item afterwards shows the newer version replaced the first one instead of
            // joining it; IDMap holds that item's EntryID and time 200.
            RDOAppointmentItem item = Assert.Single(Items());
            Assert.Equal("Review 2", item.Subject);
            EventID id = IDMap.getEventID(11, "5", GALLALIACalendarType.PERSONAL);
            Assert.Equal(item.EntryID, id.sRDOEntryID);
            Assert.Equal(200, id.nLastModifyTime);

            // The older Timed event, last_mod 100, is not applied over the item at 200 unless the
            // fourth argument is true.
            RDOUtil.modifyGALLALIAEventInCalendar(Event(Timed), item.EntryID, _folder.EntryID);
            Assert.Equal("Review 2", Assert.Single(Items()).Subject);
            RDOUtil.modifyGALLALIAEventInCalendar(Event(Timed), item.EntryID, _folder.EntryID, true);
            Assert.Equal("Review", Assert.Single(Items()).Subject);
        }

        [Fact]
        public void RemoveTakesTheItemsAndTheirIDMapEntries()
        {
            RDOUtil.importGALLALIAEvents(new List<GALLALIAEvent> { Event(Timed), Event(AllDay) }, _calendar);

            // Removing event 11 takes its Outlook item and its IDMap entry and leaves event 12's.
            Assert.True(RDOUtil.removeGALLALIAEvents(new List<EventID> { IDMap.getEventID(11, "5", GALLALIACalendarType.PERSONAL) }));

            Assert.Equal("Holiday", Assert.Single(Items()).Subject);
            Assert.Equal(12, Assert.Single(IDMap.getEventListOfCalendar("5", GALLALIACalendarType.PERSONAL)).nGALLALIAEventID);

            // an event of a calendar no longer in Outlook
            EventID stale = new EventID { sRDOEntryID = "gone", stParent = new CalendarID { sRDOEntryID = "gone" } };
            Assert.False(RDOUtil.removeGALLALIAEvents(new List<EventID> { stale }));
            Assert.False(RDOUtil.removeGALLALIAEvents(new List<EventID> { stale }, false));
            Assert.Equal(RDOUtilError.ERR_MISSING_CALENDAR, RDOUtil.errorNum);
        }

        [Fact]
        public void TheIDMapComesBackFromItsFiles()
        {
            RDOUtil.importGALLALIAEvents(new List<GALLALIAEvent> { Event(Timed), Event(AllDay) }, _calendar);
            string entryID = IDMap.getEventID(12, "5", GALLALIACalendarType.PERSONAL).sRDOEntryID;

            // Saving, then dropping calendar 5 from memory, means the checks below can only pass
            // on what loadFromFile read back.
            Assert.True(IDMap.saveIDMapToFile());
            IDMap.removeCalendar("5", GALLALIACalendarType.PERSONAL, false);
            Assert.True(IDMap.loadFromFile());

            Assert.Equal(_folder.EntryID, IDMap.GALLALIACalendarIDToEntryID("5", GALLALIACalendarType.PERSONAL));
            Assert.Equal(2, IDMap.getEventListOfCalendar("5", GALLALIACalendarType.PERSONAL).Count);
            Assert.Equal(entryID, IDMap.getEventID(12, "5", GALLALIACalendarType.PERSONAL).sRDOEntryID);
        }

        [Fact]
        public void AnUnknownProfileLeavesNoSession()
        {
            RDOUtil.Profile = "Nobody";

            Assert.Null(RDOUtil.Profile);
            Assert.Equal(RDOUtilError.ERR_INVALID_PROFILE, RDOUtil.errorNum);
            Assert.False(RDOUtil.importGALLALIAEvents(new List<GALLALIAEvent> { Event(Timed) }, _calendar));
            Assert.Contains("Outlook", RDOUtil.getProfiles());
        }

        [Fact]
        public void ImportIntoACalendarMissingFromTheIDMapFails()
        {
            // Calendar 99 has no IDMap entry, so no Outlook folder is found for it.
            GALLALIACalendar unmapped = new GALLALIACalendar(Tuple.Create("99", GALLALIACalendarType.PERSONAL));

            Assert.False(RDOUtil.importGALLALIAEvents(new List<GALLALIAEvent> { Event(Timed) }, unmapped));
            Assert.Equal(RDOUtilError.ERR_INVALID_PARENT_CALENDAR, RDOUtil.errorNum);
        }

        [Fact]
        public void TheUploadsOfOneRecurringItemAreEqualUntilItsRuleChanges()
        {
            RDOAppointmentItem item = NewItem("Sprint", new DateTime(2026, 1, 6, 9, 0, 0));
            // The pattern is fetched before the Save, so the uploads below are built from a
            // recurring item.
            RDORecurrencePattern pattern = item.GetRecurrencePattern();
            item.Save();
            GALLALIAEventUploadObject upload = new GALLALIAEventUploadObject(item);

            // Uploads from the unchanged item compare equal; once Interval becomes 2, a new upload
            // differs from the first, which keeps the values read when it was built.
            Assert.True(upload.isMainEntryEqual(new GALLALIAEventUploadObject(item)));
            pattern.Interval = 2;
            Assert.False(upload.isMainEntryEqual(new GALLALIAEventUploadObject(item)));

            // a server event whose alarm fires after its start
            upload = new GALLALIAEventUploadObject(Event(Weekly.Replace("'-600'", "'600'"))) { feeds = "default", calendar_id = "5" };
            Assert.Contains("&alarm_trigger1=PT600S&", upload.getParamString());
        }

        [Fact]
        public void AnOffsetIsGivenTheServerZoneOfThatOffset()
        {
            // 7 * 3600 is +07:00 and 3 * 3600 + 1800 is +03:30, each given its own server zone
            // name.
            Assert.Equal("Asia/Bangkok", FormatConvert.convertOffsetToGALLALIATimeZoneName(7 * 3600));
            Assert.Equal("Asia/Tehran", FormatConvert.convertOffsetToGALLALIATimeZoneName(3 * 3600 + 1800));
            // The index found for +08:00 picks a machine zone whose Bias is -480 minutes, since
            // UTC = local + Bias.
            Assert.Equal(-8 * 60, RDOUtil.getAllTimeZones()[FormatConvert.getTimezoneIdxFromOffset(8 * 3600)].Bias);
        }
    }

    public class AccountSettingTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file, which a test writes over or reads as it is;
        /// Dispose deletes it.
        /// </summary>
        private readonly string _file = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(_file);
        }

        /// <summary>
        /// The password is saved and read back only when remembered, and otherwise loads as empty;
        /// the accented letter checks that non-ASCII text survives the file.
        /// </summary>
        [Theory]
        [InlineData(true, "sécret")]
        [InlineData(false, "")]
        public void TheAccountIsSavedEncryptedWithThePasswordOnlyWhenRemembered(bool remember, string passwordBack)
        {
            AccountSetting setting = new AccountSetting
            {
                sEmail = "me@example.com",
                sPassword = "sécret",
                sHost = "http://127.0.0.1:8080",
                sProfile = "Outlook",
                bRememberPass = remember
            };
            Assert.True(setting.saveToFile(_file));
            // The email does not appear as plain text in the file, so the saved content is encoded
            // rather than written as is.
            Assert.DoesNotContain("me@example.com", File.ReadAllText(_file));

            AccountSetting loaded = new AccountSetting(_file);
            Assert.Equal("me@example.com", loaded.sEmail);
            Assert.Equal("http://127.0.0.1:8080", loaded.sHost);
            Assert.Equal("Outlook", loaded.sProfile);
            Assert.Equal(remember, loaded.bRememberPass);
            Assert.Equal(passwordBack, loaded.sPassword);
            // Saving leaves the object's own password as it was.
            Assert.Equal("sécret", setting.sPassword);
        }

        [Fact]
        public void SettingsThatCantBeWrittenOrAreEmptyAreNotTakenAsGood()
        {
            // The path lies inside a folder that doesn't exist, so saving reports false.
            Assert.False(new AccountSetting { sEmail = "me@example.com" }.saveToFile(Path.Combine(_file + ".missing", "account")));

            // The empty temporary file loads without error, yet the setting it gives fails the
            // check.
            Assert.True(GALLALIAUtil.loadSyncCalendarSetting(_file));
            Assert.False(GALLALIAUtil.checkSyncCalendarSetting());
        }
    }
}
