/*
 * Data contract for the user's calendar preferences, all received as strings under the server's
 * key names. getPublicMetas is the only logic: it turns the comma-separated public calendar meta
 * string into (name, number) pairs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Utility
{
    /// <summary>
    /// ユーザー設定
    /// </summary>
    [DataContract]
    public class GALLALIAPreference
    {
        /// <summary>
        /// アクティブな日程ID
        /// </summary>
        [DataMemberAttribute(Name = "active_calendar")]
        public string sActiveCalendar;
        /// <summary>
        /// 文字列「1」で祝日を表示
        /// </summary>
        [DataMemberAttribute(Name = "cal_show_holiday")]
        public string sShowHoliday;
        /// <summary>
        /// 文字列「1」で旧暦の日表示
        /// </summary>
        [DataMemberAttribute(Name = "cal_show_lunar")]
        public string sShowLunar;
        /// <summary>
        /// 週の開始時間(時)(初期時刻）
        /// </summary>
        [DataMemberAttribute(Name = "cal_view_bgn")]
        public string sViewBegin;
        /// <summary>
        /// (0-day 1-week 2-month)初期ディスプレイ
        /// </summary>
        [DataMemberAttribute(Name = "cal_view_default")]
        public string sViewDefault;
        /// <summary>
        /// 週の終了時間(時)(初期時刻）
        /// </summary>
        [DataMemberAttribute(Name = "cal_view_end")]
        public string sViewEnd;
        /// <summary>
        /// 週の開始日(0-日、1-月)
        /// </summary>
        [DataMemberAttribute(Name = "cal_wkst")]
        public string sWkst;
        /// <summary>
        /// 現在のメタを総計
        /// </summary>
        [DataMemberAttribute(Name = "default_flag")]
        public string sDefaultFlag;
        /// <summary>
        /// 公開の日程表のメタを出力
        /// </summary>
        [DataMemberAttribute(Name = "pub_cal_meta")]
        public string sPublicCalendarMeta;
        /// <summary>
        /// x ビット目は公開な日程を意味する
        /// </summary>
        [DataMemberAttribute(Name = "public_flag")]
        public string sPublicFlag;
        /// <summary>
        /// 編集可能な時間帯
        /// </summary>
        [DataMemberAttribute(Name = "schedule_calendar")]
        public string sScheduleCalendar;
        /// <summary>
        /// 時間別プライバシーモード
        /// </summary>
        [DataMemberAttribute(Name = "schedule_privacy")]
        public string sSchedulePrivacy;
        /// <summary>
        /// x ビット目はサブスクライブした日程を意味する
        /// </summary>
        [DataMemberAttribute(Name = "subscribed_flag")]
        public string sSubscribedFlag;

        /// <summary>
        /// Public metaのリストを返します
        /// </summary>
        /// <returns></returns>
        public List<Tuple<string, int>> getPublicMetas(string domain = "") {
            // Null is returned when there is no meta string; an empty list is returned when none
            // of its items has the name=number form.
            if (string.IsNullOrEmpty(sPublicCalendarMeta)) return null;
            List<Tuple<string, int>> tuples = new List<Tuple<string, int>>();

            // Each comma-separated item has every "domain" substring replaced by the argument,
            // then is split on "=". Items with exactly two parts are kept and their second part is
            // parsed as an integer, which throws if it is not numeric. For example,
            // "team.domain=5" with domain "corp" gives ("team.corp", 5).
            string[] strlist = sPublicCalendarMeta.Split(",".ToCharArray());
            if (strlist == null) return null;
            foreach (string str in strlist) {
                string[] slist = str.Replace("domain", domain).Split("=".ToCharArray());
                if (slist != null && slist.Length == 2) {
                    tuples.Add(new Tuple<string, int>(slist[0], Convert.ToInt32(slist[1])));
                }
            }
            return tuples;
        }
    }
}
