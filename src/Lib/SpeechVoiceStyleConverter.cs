/*
 * Converts a speech style name into a Chinese display label for WPF bindings, looking the name up
 * in a fixed table. Lookup lowercases the value first, so "Cheerful" and "cheerful" give the same
 * label.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace VideoMaker.Lib
{
    public class SpeechVoiceStyleConverter : System.Windows.Markup.MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Keys are lowercase English style names, because Convert lowercases the value before
        /// looking it up.
        /// </summary>
        private  Dictionary<string, string> en_cn = new Dictionary<string, string>() {
            {"depressed","沮丧的"},
            {"fearful","担心"},
            {"assistant","助理"},
            {"chat","聊天"},
            {"customerservice","客服"},
            {"newscast","新闻播报"},
            {"angry","生气"},
            {"cheerful","愉快"},
            {"sad","伤心"},
            {"excited","激动"},
            {"friendly","友好"},
            {"terrified","惊慌"},
            {"shouting","喊叫"},
            {"unfriendly","不友好"},
            {"whispering","窃窃私语" },
            { "hopeful","充满希望"},
            { "calm","平静"},
            {"disgruntled","不满"},
            {"serious","严肃"},
            {"gentle","温和"},
            {"affectionate","深情"},
            {"embarrassed","尴尬"},
            {"envious","羡慕" }
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || (string)value == "")
            {
                // Returning UnsetValue makes the binding use its FallbackValue, or the property
                // default when there is none.
                return DependencyProperty.UnsetValue;
            }
            else if (en_cn.ContainsKey(value.ToString().ToLower()))
            {
                return en_cn[value.ToString().ToLower()];
            }
            else
            {
                // Names not in the table pass through unchanged, so new styles still display in
                // English.
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
