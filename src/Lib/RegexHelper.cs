/*
 * Runs a regular expression against text and returns its matches with duplicates and empty matches
 * removed, in first-seen order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace VideoMaker.Lib
{
    public class RegexHelper
    {
        /// <summary>
        /// 返回匹配到的唯一数据
        /// </summary>
        /// <param name="regex"></param>
        /// <param name="html"></param>
        /// <returns></returns>
        public static string GetValue(string regex, string html)
        {
            // GetValues never returns an empty list, so this returns the first distinct match, or
            // "" when nothing matched.
            var vals = GetValues(regex, html);
            if (vals.Count() > 0)
            {
                return vals.First();
            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// 返回匹配到的数组
        /// </summary>
        /// <param name="regex"></param>
        /// <param name="html"></param>
        /// <returns></returns>
        public static List<string> GetValues(string regex, string html)
        {
            List<string> list = new List<string>();
            // Matching ignores case.
            Regex oRegex = new Regex(regex, RegexOptions.IgnoreCase);
            MatchCollection oMatch = oRegex.Matches(html);
            for (int i = 0; i < oMatch.Count; i++)
            {
                string val = oMatch[i].Value;
                // The pattern \d+ on "12 a 12 34" gives ["12", "34"]; a repeat and zero-length
                // matches are skipped.
                if (val.Length > 0 && !list.Contains(val))
                    list.Add(oMatch[i].Value);
            }
            if (list.Count == 0)//无匹配数据，防止返回空列表
                list.Add("");
            return list;
        }
    }
}
