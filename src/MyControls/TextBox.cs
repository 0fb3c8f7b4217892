namespace VideoMaker.MyControls
{
    /// <summary>
    /// 输入框：the pages use only Text and TextChanged, which it keeps from the WPF TextBox.
    /// </summary>
    public class TextBox : System.Windows.Controls.TextBox
    {
    }
}
