using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Utility;

namespace OutlookCalendarSync.Tests
{
    // The GALLALIA server stand-in started on a free loopback port with the test's data, and GALLALIAUtil logged in to it
    // as me@example.com, whose personal calendar "5" is mapped to the test's Outlook folder
    public abstract class ServerTest : OutlookCalendarTest
    {
        protected const string Data = @"{'users': [
            {'email': 'me@example.com', 'password': 'secret',
             'default': [{'id': '1', 'access_name': 'me', 'display_name': '', 'perm': 7, 'metadata': 0, 'mod_time': 10},
                         {'id': '5', 'access_name': 'work', 'display_name': 'Work', 'perm': 7, 'metadata': 0, 'mod_time': 10, 'events': [
                {'id': 51, 'last_mod': 20, 'dtstart': 1767603600, 'dtend': 1767607200, 'offset': '3600', 'info': 216,
                 'summary': 'Standup', 'description': 'Daily', 'location': 'Room 1', 'organizer': 'mailto:me@example.com', 'timezone': 'Europe/Paris@3600',
                 'rrule': {'freq': 'WEEKLY', 'interval': 2, 'by_day': 'MO,WE', 'count': 0, 'until': 1772323200},
                 'alarm': [{'action': 'DISPLAY', 'trigger': '-600', 'repeat': 1}],
                 'attendee': [{'attendee': 'mailto:ann@example.com', 'attendee_cn': 'Ann', 'attendee_role': 2}],
                 'exdate': [{'exdate': 1768208400}]}]}],
             'subscribed': [{'id': '7', 'access_name': 'team', 'display_name': 'Team', 'calendar_id': '3', 'publisher': 'boss@example.com', 'perm': 1, 'metadata': 0, 'mod_time': 10}],
             'public': [{'id': '9', 'access_name': 'holidays', 'display_name': 'Holidays', 'perm': 1, 'metadata': 1, 'mod_time': 10}]},
            {'email': 'form@example.com', 'password': 'secret', 'api': false},
            {'email': 'boss@example.com', 'password': 'secret',
             'default': [{'id': '3', 'access_name': 'boss', 'display_name': 'Boss', 'perm': 7, 'metadata': 0, 'mod_time': 10}]}]}";

        private readonly Process _server;
        protected readonly string _host;

        protected ServerTest()
        {
            // Port 0 lets the system pick a free port, which is read back and then released so the
            // server can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _host = "http://127.0.0.1:" + port;

            string dataFile = Path.Combine(_dir, "data.json");
            File.WriteAllText(dataFile, Data.Replace('\'', '"'));
            _server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GALLALIAServer.exe") + "\" " + port + " \"" + dataFile + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Without this wait, the login below could reach the port before the server listens on
            // it.
            _server.StandardOutput.ReadLine(); // listening
            LogIn("me@example.com", "secret");
        }

        public override void Dispose()
        {
            _server.Kill();
            _server.WaitForExit();
            base.Dispose();
        }

        protected bool LogIn(string email, string password)
        {
            // The account is loaded first, and login's result is returned so tests can also try
            // other users or wrong passwords.
            GALLALIAUtil.loadAccountSetting(new AccountSetting { sEmail = email, sPassword = password, sHost = _host, sProfile = "Outlook" });
            return GALLALIAUtil.login(true);
        }
    }
}
