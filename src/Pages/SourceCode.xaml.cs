/*
 * A page hosted in the main window's message area. Its close button asks the main window to close
 * it, and its load handler does nothing.
 */
using static VideoMaker.Model;
using System.Windows.Controls;

namespace VideoMaker.Pages
{
    /// <summary>
    /// SourceCode.xaml 的交互逻辑
    /// </summary>
    public partial class SourceCode : UserControl
    {
        public bool success = false;
        /// <summary>
        /// Kept from the constructor so the close handler can call back into the owning window.
        /// </summary>
        private MainWindow mainWindow;

        public SourceCode(MainWindow mWindow)
        {
            InitializeComponent();
            mainWindow = mWindow;
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void Btn_Close_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mainWindow.CloseMessageControl();
        }
    }
}
