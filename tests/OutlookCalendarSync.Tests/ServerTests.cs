/*
 * These tests drive GALLALIAUtil against a local server that the ServerTest base prepares with a
 * signed-in session, a target calendar in _calendar and one seeded event. They cover login,
 * listing calendars by feed type and reading events, then round trips where Outlook items built
 * with Redemption are added, changed and removed on the server. IDMap links server event ids to
 * Outlook entry ids. modifyEvent and removeEvent take the EventID that IDMap.addEvent returns, so
 * that record must be made right after the add.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Redemption;
using Utility;
using Xunit;

namespace OutlookCalendarSync.Tests
{
    // GALLALIAUtil against the server stand-in
    public class ServerTests : ServerTest
    {
        /// <summary>
        /// Re-reads the target calendar on every call and picks the first event with that summary.
        /// List.Find returns null when none matches, so a missing event fails at the next member
        /// access.
        /// </summary>
        private GALLALIAEvent ServerEvent(string summary)
        {
            return GALLALIAUtil.getEventsOfCalendar(_calendar).Find(x => x.sSummary == summary);
        }

        [Fact]
        public void LoginTakesTheAPITokenElseTheFormAndFailsOnAWrongPassword()
        {
            // Before any LogIn call the calendar list already comes back non-null, so the session
            // set up by the base class is in use.
            Assert.NotNull(GALLALIAUtil.getCalendarsByType(GALLALIACalendarType.PERSONAL));

            Assert.True(LogIn("form@example.com", "secret"));
            // The form login replaces that session, and this account has no personal calendars, so
            // the list is empty rather than null.
            Assert.Empty(GALLALIAUtil.getCalendarsByType(GALLALIACalendarType.PERSONAL));

            Assert.False(LogIn("me@example.com", "wrong"));
        }

        [Fact]
        public void TheCalendarsOfTheThreeFeedsComeWithTheirRightsAndMetadata()
        {
            List<GALLALIACalendar> personal = GALLALIAUtil.getCalendarsByType(GALLALIACalendarType.PERSONAL);
            // The order of the list is the server's order, so index 1 is calendar "5", the one the
            // other tests write to.
            Assert.Equal(new[] { "1", "5" }, personal.ConvertAll(x => x.sID));
            Assert.Equal("Work", personal[1].sDisplayName);
            Assert.Equal(GALLALIACalendarRight.WRITE, personal[1].Right);
            Assert.Equal(GALLALIACalendarType.PERSONAL, personal[1].Type);

            GALLALIACalendar shared = Assert.Single(GALLALIAUtil.getCalendarsByType(GALLALIACalendarType.SHARED));
            // Shared calendars are checked through sCalendarID and their owner, not through sID.
            Assert.Equal("3", shared.sCalendarID);
            Assert.Equal("boss@example.com", shared.sOwner);
            Assert.Equal(GALLALIACalendarRight.READ, shared.Right);
            Assert.Equal(GALLALIACalendarType.SHARED, shared.Type);

            GALLALIACalendar holidays = Assert.Single(GALLALIAUtil.getCalendarsByType(GALLALIACalendarType.PUBLIC));
            Assert.Equal(1, holidays.nMetadata);
        }

        [Fact]
        public void TheEventsOfACalendarAreReadWhole()
        {
            GALLALIAEvent e = Assert.Single(GALLALIAUtil.getEventsOfCalendar(_calendar));

            Assert.Equal(51, e.nID);
            Assert.Equal("5", e.sCalendarID);
            // The event carries only its feed string, and the calendar type is derived from it.
            Assert.Equal(GALLALIACalendarType.PERSONAL, GALLALIACalendar.getCalendarTypeFromFeed(e.sFeeds));
            Assert.Equal(new DateTime(2026, 1, 5, 10, 0, 0), e.getStartTime());
            Assert.Equal(new DateTime(2026, 1, 5, 11, 0, 0), e.getEndTime());
            Assert.Equal("Daily", e.sDescription);
            Assert.True(e.bIsRoutine);
            Assert.Equal(RoutineType.WEEKLY, e.getTypeofRoutine());
            Assert.Equal(2, e.RoutineRules.nInterval);
            Assert.Equal("MO,WE", e.RoutineRules.sByDay);
            // The until time, like the exdate below, is compared as raw timestamp seconds.
            Assert.Equal(1772323200, e.RoutineRules.nUntil);
            Assert.Equal(AlarmAction.DISPLAY, Assert.Single(e.Alarms).nAction);
            Assert.Equal(10, e.Alarms[0].nBeforeMinute);
            Assert.Equal("Ann", Assert.Single(e.Attendees).sAttendee_cn);
            Assert.Equal(2, e.Attendees[0].nAttendee_role);
            Assert.Equal(1768208400, Assert.Single(e.Exdates).nExdate);
            // a calendar chosen by its id and type, as the sync setting keeps it, reads its own feed
            Assert.Empty(GALLALIAUtil.getEventsOfCalendar(new GALLALIACalendar(Tuple.Create("7", GALLALIACalendarType.SHARED))));
            // one the server refuses
            GALLALIAUtil.ErrorNo = GALLALIAErrorNum.SUCCESS;
            Assert.Null(GALLALIAUtil.getEventsOfCalendar(new GALLALIACalendar(Tuple.Create("99", GALLALIACalendarType.PERSONAL))));
            Assert.Equal(GALLALIAErrorNum.ERR_RESPONSE, GALLALIAUtil.ErrorNo);
        }

        [Fact]
        public void AnOutlookItemIsAddedModifiedAndRemovedOnTheServer()
        {
            RDOAppointmentItem item = NewItem("Lunch", new DateTime(2026, 1, 20, 12, 0, 0));
            item.Location = "Cafe";
            item.Duration = 45;
            item.ReminderSet = true;
            item.ReminderMinutesBeforeStart = 5;
            item.Recipients.AddEx("Bob", "bob@example.com", "SMTP", 1);
            item.Save();

            GALLALIAEventBase added = GALLALIAUtil.addEventFromOutlook(_calendar, item);
            // The returned EventID is what modifyEvent and removeEvent act on later, so it has to
            // be recorded before either of them is called.
            EventID id = IDMap.addEvent(item.EntryID, added.nID, "5", GALLALIACalendarType.PERSONAL, added.nLastModifyTime, Util.datetime2Timestamp(item.LastModificationTime));
            GALLALIAEvent onServer = ServerEvent("Lunch");
            Assert.Equal(added.nID, onServer.nID);
            Assert.Equal(Util.datetime2Timestamp(item.Start), onServer.nDtstart);
            // Duration is in minutes while the server stores start and end in seconds: 45 minutes
            // gives an end 2700 seconds after the start.
            Assert.Equal(45 * 60, onServer.nDtend - onServer.nDtstart);
            Assert.Equal("Cafe", onServer.sLocation);
            // No organizer was set on the item, so the server gets the signed-in account with a
            // mailto: prefix.
            Assert.Equal("mailto:me@example.com", onServer.sOrganizer);
            Assert.Equal(5, Assert.Single(onServer.Alarms).nBeforeMinute);
            Assert.Equal("mailto:bob@example.com", Assert.Single(onServer.Attendees).sAttendee);
            // The recipient added with type 1 arrives as attendee role 1.
            Assert.Equal(1, onServer.Attendees[0].nAttendee_role);

            item.Subject = "Long lunch";
            item.Duration = 90;
            item.Save();
            Assert.True(GALLALIAUtil.modifyEvent(id, item));
            onServer = ServerEvent("Long lunch");
            Assert.Equal(added.nID, onServer.nID);
            Assert.Equal(90 * 60, onServer.nDtend - onServer.nDtstart);
            // modifyEvent copies the server's new modify time into the mapped EventID, so the next
            // comparison doesn't see a change.
            Assert.Equal(onServer.nLastModifyTime, id.nLastModifyTime);

            Assert.True(GALLALIAUtil.removeEvent(id));
            // Only the seeded event is left, which shows the delete hit just the added one.
            Assert.Equal("Standup", Assert.Single(GALLALIAUtil.getEventsOfCalendar(_calendar)).sSummary);
        }

        [Fact]
        public void AChangedOccurrenceIsUploadedAsAnEventOfItsOwnAndAnExdateOfItsMaster()
        {
            RDOAppointmentItem item = NewItem("Sprint", new DateTime(2026, 1, 6, 9, 0, 0));
            RDORecurrencePattern pattern = item.GetRecurrencePattern(); // daily, no end
            item.Save();
            RDOAppointmentItem occurrence = (RDOAppointmentItem)pattern.GetOccurence(new DateTime(2026, 1, 8));
            occurrence.Subject = "Sprint review";
            occurrence.Start = new DateTime(2026, 1, 8, 14, 0, 0);
            occurrence.Save();

            GALLALIAEventBase master = GALLALIAUtil.addEventFromOutlook(_calendar, item);

            GALLALIAEvent onServer = ServerEvent("Sprint");
            Assert.Equal(master.nID, onServer.nID);
            Assert.Equal(RoutineType.DAILY, onServer.getTypeofRoutine());
            // A pattern with no end is sent as an until of -1.
            Assert.Equal(-1, onServer.RoutineRules.nUntil);
            // The exdate is the occurrence's original 9:00 start, not its new 14:00 start, so the
            // master no longer produces that day.
            Assert.Equal(Util.datetime2Timestamp(new DateTime(2026, 1, 8, 9, 0, 0)), Assert.Single(onServer.Exdates).nExdate);
            GALLALIAEvent moved = ServerEvent("Sprint review");
            Assert.False(moved.bIsRoutine);
            Assert.Equal(Util.datetime2Timestamp(occurrence.Start), moved.nDtstart);
            // The moved occurrence gets its own IDMap entry pointing at its own Outlook item,
            // found by its new subject.
            Assert.Equal(Items().Find(x => x.Subject == "Sprint review").EntryID, IDMap.getEventID(moved.nID, "5", GALLALIACalendarType.PERSONAL).sRDOEntryID);
            Assert.Null(pattern.Exceptions[1].Item);
        }

        [Fact]
        public void ACalendarIsRenamedAndASharedOneGetsItsPublishURL()
        {
            CalendarID calendarID = IDMap.getCalendarID("5", GALLALIACalendarType.PERSONAL);
            GALLALIACalendar work = GALLALIAUtil.getCalendarsByType(GALLALIACalendarType.PERSONAL).Find(x => x.sID == "5");

            Assert.True(GALLALIAUtil.modifyCalendarName(calendarID, work, "Projects"));

            work = GALLALIAUtil.getCalendarsByType(GALLALIACalendarType.PERSONAL).Find(x => x.sID == "5");
            Assert.Equal("Projects", work.sDisplayName);
            // A successful rename stores the server's modify time on the CalendarID.
            Assert.Equal(work.nModifyTime, calendarID.nLastModifyTime);
            Assert.True(work.nModifyTime > 10);
            GALLALIACalendar missing = new GALLALIACalendar(Tuple.Create("99", GALLALIACalendarType.PERSONAL)) { sDisplayName = "Old" };
            Assert.False(GALLALIAUtil.modifyCalendarName(calendarID, missing, "New"));
            // A rename of a calendar the server doesn't know returns false and leaves the local
            // display name as it was.
            Assert.Equal("Old", missing.sDisplayName);

            GALLALIACalendar team = GALLALIAUtil.getCalendarsByType(GALLALIACalendarType.SHARED)[0];
            // The publish URL must be built on the same host and carry a non-empty token query.
            Assert.Matches("^" + _host + "/cgi-bin/cal/ical_publish/icalendar.ics\\?token=.+", GALLALIAUtil.getICSURL(team));
        }

        [Fact]
        public void FormValuesReachTheServerWhole()
        {
            CookieContainer cookies = new CookieContainer();
            // A form login gives the cookies that the raw PUT calls below send.
            Util.POST(_host + "/cgi-bin/login?USERID=me@example.com&PASSWD=secret", "", ref cookies);
            string url = _host + "/cgi-bin/cal/calsrv/feeds/default/default/5";

            // Non-ASCII text has to arrive intact. Index 1 is calendar "5".
            Util.PUT(url, "display_name=仕事", cookies);
            Assert.Equal("仕事", GALLALIAUtil.getCalendarsByType(GALLALIACalendarType.PERSONAL)[1].sDisplayName);
            // The object form must encode & and =, or the server would split the value into extra
            // fields.
            Util.PUT(url, new { display_name = "R&D = 1" }, cookies);
            Assert.Equal("R&D = 1", GALLALIAUtil.getCalendarsByType(GALLALIACalendarType.PERSONAL)[1].sDisplayName);
        }

        [Fact]
        public void AWriteToAReadOnlyCalendarFails()
        {
            GALLALIACalendar team = GALLALIAUtil.getCalendarsByType(GALLALIACalendarType.SHARED)[0];

            // The shared calendar has only READ rights, so the add returns null and the failure
            // shows up in ErrorNo.
            Assert.Null(GALLALIAUtil.addEventFromOutlook(team, NewItem("Lunch", new DateTime(2026, 1, 20, 12, 0, 0))));
            Assert.Equal(GALLALIAErrorNum.ERR_RESPONSE, GALLALIAUtil.ErrorNo);
        }
    }
}
