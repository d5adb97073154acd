/*
 * Data contracts that map the calendar server's reply fields onto properties: GALLALIAResult holds
 * each reply shape GALLALIAUtil reads, and M2KAPIResult holds the token from the login API.
 */
using System.Globalization;
using System.Runtime.Serialization;

namespace Utility
{
    #region structure for result

    // items are needed in deserialize
    [DataContract()]
    public class GALLALIAResult
    {
        /// <summary>
        /// Where GALLALIAUtil checks this code, any value other than SUCCESS counts as a failed
        /// request.
        /// </summary>
        [DataMember(Name = "rspCode")]
        public GALLALIAResultNo RspCode { get; set; }
        [DataMember(Name = "rspMsg")]
        public string sRspMsg { get; set; }

        /// <summary>
        /// A reply fills only some of these members. GALLALIAUtil reads just the one its request
        /// returns: Calendars for a list, Events for a feed, Event after an upload, Preference or
        /// sToken.
        /// </summary>
        [DataMember(Name = "calendars")]
        public GALLALIACalendar[] Calendars { get; set; }

        [DataMember(Name = "events")]
        public GALLALIAEvent[] Events { get; set; }
        [DataMember(Name = "event")]
        public GALLALIAEventBase Event { get; set; }

        [DataMember(Name = "token")]
        public string sToken { get; set; }

        [DataMember(Name = "preference")]
        public GALLALIAPreference Preference { get; set; }

        [DataMember(Name = "calendar")]
        public GALLALIACalendar Calendar { get; set; }
    }

    [DataContract()]
    public class M2KAPIResult
    {
        /// <summary>
        /// The login API returns its token in the "data" member, and login turns it into the cookie
        /// named key.
        /// </summary>
        [DataMember(Name = "data")]
        public string Token;
    }
    #endregion
}
