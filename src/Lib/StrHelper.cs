/*
 * Splits text into sentence-like segments on a set of ASCII and full-width punctuation marks,
 * keeping only segments that contain Chinese characters.
 */
using System;
using System.Collections.Generic;

namespace VideoMaker.Lib
{
    public class StrHelper
    {
        public static bool HasChinese(string str)
        {
            char[] characterArray = str.ToCharArray();

            for (int i = 0; i < characterArray.Length; i++)
            {
                // Tests the range starting at U+4E00, the CJK Unified Ideographs block.
                if (characterArray[i] >= 0x4e00 && characterArray[i] <= 0x9fbb)
                {
                    return true;
                }
            }
            return false;
        }
        public static List<string> Split(string s)
        {
            List<string> segments = new List<string>() {
                  ";",
                "…",
                "!","；","。","！","?","？" ,"，"};
            List<string> output = new List<string>();
            string content = "";
            for (int i = 0; i < s.Length; i++)
            {
                string e = s[i].ToString();
                // A mark splits only when at least 4 characters are buffered; otherwise it stays
                // in the text. For example, "你好吗？我很好，谢谢你们。" gives ["你好吗？我很好", "谢谢你们"].
                if (segments.Contains(e) && content.Length >= 4)
                {
                    if (content.Replace("\r", "").Replace("\n", "").Replace(" ", "").Length > 0)
                    {
                        // "!" and "?" marks, in either width, are kept on the segment; the other
                        // marks are dropped.
                        if (e == "!" || e == "！" || e == "?" || e == "？")
                        {
                            if (HasChinese(content))
                            {
                                // Line breaks are removed but spaces stay; a segment with no
                                // Chinese is discarded together with its mark.
                                output.Add(content.Replace("\r", "").Replace("\n", "") + e);
                            }
                        }
                        else
                        {
                            if (HasChinese(content))
                            {
                                output.Add(content.Replace("\r", "").Replace("\n", ""));
                            }
                        }
                    }
                    content = "";
                }
                else
                {
                    content += e;
                }
            }
            // Text after the last split mark is kept under the same rules, minus the length check.
            if (content.Length > 0 && content.Replace("\r", "").Replace("\n", "").Replace(" ", "").Length > 0 && HasChinese(content))
            {
                output.Add(content.Replace("\r", "").Replace("\n", ""));
            }
            return output;
        }
    }
}
