// Stand-in for the GALLALIA (Mail2000) mail server's login and calendar service, which these machines can't reach.
// It serves only the calls that Utility's GALLALIAUtil makes, on 127.0.0.1, from a data file of users and their
// calendars per feed (see sample-data.json), and keeps the events in memory: every answer is worked out from
// the data and the requests. Start: mono GALLALIAServer.exe PORT DATAFILE
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;

namespace GALLALIAServer
{
    class Program
    {
        // GALLALIAResultNo
        const int SUCCESS = 0, ERR_SESSION = -100, ERR_REQUEST_DATA = -101, ERR_DATA = -102, ERR_PERM = -104, ERR_METHOD = -105, ERR_URI = -106;
        // AppointmentType
        const int FMT_ALLDAY = 0x2, HAS_ROUTINE = 0x8, HAS_EXDATE = 0x10, HAS_ALARM = 0x40, HAS_ATTENDEE = 0x80;
        const string Feeds = "/cgi-bin/cal/calsrv/feeds/default/";
        static readonly string[] FeedNames = { "default", "subscribed", "public" };
        static readonly string[] RuleFields = { "freq", "by_day", "by_hour", "by_minute", "by_month", "by_monthday", "by_second", "by_setpos", "by_yearday" };
        static readonly DateTime Epoch = new DateTime(1970, 1, 1);
        static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        static readonly Dictionary<string, Dictionary<string, object>> Users = new Dictionary<string, Dictionary<string, object>>();
        static readonly Dictionary<string, string> Sessions = new Dictionary<string, string>(); // token -> email
        static int LastMod, LastID;

        static void Main(string[] args)
        {
            Load(File.ReadAllText(args[1]));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("GALLALIA stand-in on http://127.0.0.1:{0}/", args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string answer;
                try
                {
                    answer = Handle(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    answer = Result(ERR_REQUEST_DATA);
                }
                try
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(answer);
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message); // the client is gone: serve the next one
                }
            }
        }

        // {"users": [{"email", "password", "api" (false: no API login), "default": [calendar], "subscribed": [...], "public": [...]}]}
        // calendar: what the feed lists (id, access_name, display_name, perm, metadata, mod_time; calendar_id and publisher
        // for subscribed ones, whose events are the publisher's calendar's) and its "events", as the server answers them
        static void Load(string data)
        {
            foreach (Dictionary<string, object> user in (object[])((Dictionary<string, object>)Json.DeserializeObject(data))["users"])
                Users[(string)user["email"]] = user;
            foreach (Dictionary<string, object> calendar in Users.Values.SelectMany(user => FeedNames.SelectMany(feed => Calendars(user, feed))))
            {
                object events;
                calendar["events"] = calendar.TryGetValue("events", out events) ? ((object[])events).Cast<Dictionary<string, object>>().ToList() : new List<Dictionary<string, object>>();
                LastMod = Math.Max(LastMod, Int(calendar, "mod_time"));
                foreach (Dictionary<string, object> e in Events(calendar))
                {
                    LastMod = Math.Max(LastMod, Int(e, "last_mod"));
                    LastID = Math.Max(LastID, Int(e, "id"));
                }
            }
            foreach (Dictionary<string, object> subscribed in Users.Values.SelectMany(user => Calendars(user, "subscribed")))
            {
                Dictionary<string, object> publisher;
                if (subscribed.ContainsKey("publisher") && Users.TryGetValue((string)subscribed["publisher"], out publisher))
                {
                    Dictionary<string, object> origin = Calendars(publisher, "default").FirstOrDefault(x => Equals(x["id"], subscribed["calendar_id"]));
                    if (origin != null)
                        subscribed["events"] = origin["events"];
                }
            }
        }

        static string Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            NameValueCollection query = request.QueryString;
            if (path == "/cgi-bin/cgi_api" && query["API_NAME"] == "Core.Login")
            {
                Dictionary<string, object> user = Find(query["user_id"], query["password"]);
                bool api = user != null && !Equals(Value(user, "api"), false);
                return Json.Serialize(new Dictionary<string, object> { { "data", api ? NewSession(user, request.Url.Host) : "" } });
            }
            if (path == "/cgi-bin/login")
            {
                Dictionary<string, object> user = Find(query["USERID"], query["PASSWD"]);
                if (user != null)
                    response.AppendCookie(new Cookie("key", NewSession(user, request.Url.Host), "/"));
                return "<html></html>";
            }

            Cookie key = request.Cookies["key"];
            string email;
            if (key == null || !Sessions.TryGetValue(key.Value, out email))
                return Result(ERR_SESSION);
            Dictionary<string, object> me = Users[email];
            NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());

            if (path == Feeds)
                return Result(SUCCESS);
            if (path == "/cgi-bin/cal/calsrv/api/default/preference")
                return Answer("preference", new Dictionary<string, object> { { "pub_cal_meta", PublicMetas(me) } });
            if (path == "/cgi-bin/cal/calsrv/api/default/utilities/getPublishToken")
                return PublishToken(string.IsNullOrEmpty(query["owner"]) ? email : query["owner"], query["id_list[]"]);

            Match match = Regex.Match(path, "^" + Feeds + @"(default|subscribed|public)/([^/]*)(/events/(\d*))?$");
            if (!match.Success)
                return Result(ERR_URI);
            string feed = match.Groups[1].Value;
            if (match.Groups[2].Value == "")
                return request.HttpMethod == "GET" ? Answer("calendars", Calendars(me, feed).Select(x => Listed(x, feed)).ToList()) : Result(ERR_METHOD);
            Dictionary<string, object> calendar = Calendars(me, feed).FirstOrDefault(x => (string)x["id"] == match.Groups[2].Value);
            if (calendar == null)
                return Result(ERR_DATA);
            if (!match.Groups[3].Success)
                return request.HttpMethod == "PUT" ? Rename(calendar, feed, form["display_name"]) : Result(ERR_METHOD);

            List<Dictionary<string, object>> events = Events(calendar);
            if (match.Groups[4].Value == "")
            {
                switch (request.HttpMethod)
                {
                    case "GET":
                        return Answer("events", events.Select(x => Stamped(x, calendar, feed)).ToList());
                    case "POST":
                        if (!CanWrite(calendar, null, email))
                            return Result(ERR_PERM);
                        Dictionary<string, object> added = EventFromForm(form, ++LastID, "mailto:" + email);
                        events.Add(added);
                        return Answer("event", Stamped(added, calendar, feed));
                    default:
                        return Result(ERR_METHOD);
                }
            }
            int index = events.FindIndex(x => Int(x, "id").ToString() == match.Groups[4].Value);
            if (index < 0)
                return Result(ERR_DATA);
            if (!CanWrite(calendar, events[index], email))
                return Result(ERR_PERM);
            switch (request.HttpMethod)
            {
                case "PUT":
                    events[index] = EventFromForm(form, Int(events[index], "id"), (string)events[index]["organizer"]);
                    return Answer("event", Stamped(events[index], calendar, feed));
                case "DELETE":
                    events.RemoveAt(index);
                    return Result(SUCCESS);
                default:
                    return Result(ERR_METHOD);
            }
        }

        static Dictionary<string, object> Find(string email, string password)
        {
            Dictionary<string, object> user;
            return email != null && Users.TryGetValue(email, out user) && (string)user["password"] == password ? user : null;
        }

        // the token's third part is the host the client logs in to (the cookie's domain)
        static string NewSession(Dictionary<string, object> user, string host)
        {
            string token = Guid.NewGuid().ToString("N") + ":" + user["email"] + ":" + host;
            Sessions[token] = (string)user["email"];
            return token;
        }

        static List<Dictionary<string, object>> Calendars(Dictionary<string, object> user, string feed)
        {
            object calendars = Value(user, feed);
            return calendars == null ? new List<Dictionary<string, object>>() : ((object[])calendars).Cast<Dictionary<string, object>>().ToList();
        }

        static List<Dictionary<string, object>> Events(Dictionary<string, object> calendar)
        {
            return (List<Dictionary<string, object>>)calendar["events"];
        }

        // a public calendar's metadata is the user's own: the preference gives it, the feed doesn't
        static Dictionary<string, object> Listed(Dictionary<string, object> calendar, string feed)
        {
            Dictionary<string, object> listed = calendar.Where(x => x.Key != "events" && !(feed == "public" && x.Key == "metadata")).ToDictionary(x => x.Key, x => x.Value);
            listed["feeds"] = feed;
            return listed;
        }

        static string PublicMetas(Dictionary<string, object> user)
        {
            string domain = ((string)user["email"]).Split('@').Last();
            return string.Join(",", Calendars(user, "public").Select(x => ((string)x["id"]).Replace(domain, "domain") + "=" + Int(x, "metadata")));
        }

        static string PublishToken(string owner, string id)
        {
            Dictionary<string, object> user;
            if (id == null || !Users.TryGetValue(owner, out user) || !Calendars(user, "default").Any(x => (string)x["id"] == id))
                return Result(ERR_DATA);
            return Answer("token", Convert.ToBase64String(Encoding.UTF8.GetBytes(owner + "/" + id)).TrimEnd('='));
        }

        static string Rename(Dictionary<string, object> calendar, string feed, string name)
        {
            if (string.IsNullOrEmpty(name))
                return Result(ERR_REQUEST_DATA);
            calendar["display_name"] = name;
            calendar["mod_time"] = ++LastMod;
            return Answer("calendar", Listed(calendar, feed));
        }

        // WRITE (7) writes every event, WRITE_SELF (3) new ones and the user's own, READ (1) none
        static bool CanWrite(Dictionary<string, object> calendar, Dictionary<string, object> e, string email)
        {
            int perm = Int(calendar, "perm");
            return (perm & 4) != 0 || ((perm & 2) != 0 && (e == null || (string)e["organizer"] == "mailto:" + email));
        }

        static Dictionary<string, object> Stamped(Dictionary<string, object> e, Dictionary<string, object> calendar, string feed)
        {
            Dictionary<string, object> stamped = new Dictionary<string, object>(e);
            stamped["calendar_id"] = calendar["id"];
            stamped["feeds"] = feed;
            return stamped;
        }

        // the form of GALLALIAEventUploadObject.getParamString: local times at the given offset
        static Dictionary<string, object> EventFromForm(NameValueCollection form, int id, string organizer)
        {
            int offset = int.Parse(form["offset"] ?? "0");
            int info = 0;
            Dictionary<string, object> e = new Dictionary<string, object>
            {
                { "id", id }, { "last_mod", ++LastMod }, { "organizer", organizer },
                { "summary", form["summary"] }, { "description", form["description"] }, { "location", form["location"] },
                { "offset", offset.ToString() }, { "timezone", form["timezone_dtstart"] },
                { "dtstart", Utc(form["dtstart"], offset) }, { "dtend", Utc(form["dtend"], offset) }
            };
            if (form["allday"] == "true")
            {
                info |= FMT_ALLDAY;
                e["dstart"] = Local(form["dtstart"]).ToString("yyyy-MM-dd");
                e["dend"] = Local(form["dtend"]).ToString("yyyy-MM-dd");
            }
            int alarms = int.Parse(form["alarm_num"] ?? "0");
            if (alarms > 0)
            {
                info |= HAS_ALARM;
                e["alarm"] = Enumerable.Range(1, alarms).Select(n => new Dictionary<string, object>
                {
                    { "action", form["alarm_action" + n] },
                    { "trigger", Regex.Replace(form["alarm_trigger" + n] ?? "PT0S", @"^(-?)PT(\d+)S$", "$1$2") },
                    { "repeat", int.Parse(form["alarm_repeat" + n] ?? "0") }
                }).ToList();
            }
            int attendees = int.Parse(form["attendee_num"] ?? "0");
            if (attendees > 0)
            {
                info |= HAS_ATTENDEE;
                e["attendee"] = Enumerable.Range(1, attendees).Select(n => new Dictionary<string, object>
                {
                    { "attendee", form["attendee" + n] },
                    { "attendee_cn", form["attendee_cn" + n] },
                    { "attendee_role", form["attendee_role" + n] == "REQ-PARTICIPANT" ? 1 : 2 }
                }).ToList();
            }
            if (form["has_rrule"] == "true")
            {
                info |= HAS_ROUTINE;
                Dictionary<string, object> rule = RuleFields.Where(x => form[x] != null).ToDictionary(x => x, x => (object)form[x]);
                rule["byweekno"] = form["by_weekno"];
                rule["interval"] = int.Parse(form["interval"] ?? "1");
                rule["count"] = int.Parse(form["count"] ?? "0");
                rule["until"] = form["until"] == null ? -1 : Utc(form["until"], offset);
                e["rrule"] = rule;
            }
            int exdates = int.Parse(form["exdate_num"] ?? "0");
            if (exdates > 0)
            {
                info |= HAS_EXDATE;
                e["exdate"] = Enumerable.Range(1, exdates).Select(n => new Dictionary<string, object> { { "exdate", Utc(form["exdate" + n], offset) } }).ToList();
            }
            e["info"] = info;
            return e;
        }

        static DateTime Local(string time)
        {
            return DateTime.ParseExact(time, new[] { "yyyyMMdd", "yyyyMMddTHHmmss" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        static int Utc(string time, int offset)
        {
            return (int)(Local(time) - Epoch).TotalSeconds - offset;
        }

        static object Value(Dictionary<string, object> map, string key)
        {
            object value;
            return map.TryGetValue(key, out value) ? value : null;
        }

        static int Int(Dictionary<string, object> map, string key)
        {
            return Convert.ToInt32(Value(map, key) ?? 0);
        }

        static string Result(int rspCode)
        {
            return Json.Serialize(new Dictionary<string, object> { { "rspCode", rspCode } });
        }

        static string Answer(string name, object value)
        {
            return Json.Serialize(new Dictionary<string, object> { { "rspCode", SUCCESS }, { name, value } });
        }
    }
}
