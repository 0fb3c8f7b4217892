/*
 * Maps a bound value to a result by walking a list of When/Then cases declared as XAML content.
 * Both sides are compared case-insensitively as strings, and the first case that matches wins.
 */
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Markup;


namespace VideoMaker.Lib
{
    /// <summary>
    /// 直接量转换
    /// </summary>
    [ContentProperty("Cases")]
    public class SwitchConverter : IValueConverter
    {
        /// <summary>
        /// Cases are checked in list order, so their order in XAML decides which one applies.
        /// </summary>
        private List<SwitchConverterCase> _cases;
        /// <summary>
        /// 所有分支
        /// </summary>
        public List<SwitchConverterCase> Cases
        {
            get { return _cases; }
            set { _cases = value; }
        }

        public SwitchConverter()
        {
            _cases = new List<SwitchConverterCase>();
        }

        /// <summary>
        /// 直接转换
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            object result = null;

            // A null value becomes the text "null", so a case with When="null" can match it.
            if (value == null)
                value = "null";

            if (_cases != null && _cases.Count > 0)
            {
                for (int i = 0; i < _cases.Count; i++)
                {
                    SwitchConverterCase item = _cases[i];
                    // A case without When matches anything and ends the search, so any case listed
                    // after it is never reached.
                    if (item.When == null)//如果没有设置条件，默认转换为此
                    {
                        result = item.Then;
                        break;
                    }
                    if (value == item || value.ToString().ToUpper() == item.When.ToString().ToUpper())
                    {
                        result = item.Then;
                        break;
                    }
                }
            }
            // The result is null when no case matches or the list is empty.
            return result;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// 直接量转换分支
    /// </summary>
    [System.Windows.Markup.ContentProperty("Then")]
    public class SwitchConverterCase
    {
        private string _when;
        private object _then;

        /// <summary>
        /// 条件
        /// </summary>
        public string When
        {
            get { return _when; }
            set { _when = value; }
        }

        /// <summary>
        /// 分之
        /// </summary>
        public object Then
        {
            get { return _then; }
            set { _then = value; }
        }

        public SwitchConverterCase() { }

        public SwitchConverterCase(string when, object then)
        {
            _then = then;
            _when = when;
        }


        public override string ToString()
        {
            return string.Format("When={0}; Then={1}", When, Then);
        }
    }
}
