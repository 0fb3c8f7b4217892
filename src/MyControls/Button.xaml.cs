/*
 * A user control that acts as a styled button. Dependency properties hold its text, SVG data,
 * sizes, brushes and content alignment. The constructor sets the DataContext to the control itself
 * so its XAML binds straight to those properties. Clicks on the inner element arrive at
 * Button_Click and are raised again as the control's own bubbling Click routed event, which is
 * what consumers subscribe to. Background, BorderBrush, Foreground and Height are separate
 * registrations that hide the inherited members of the same names, so setting them does not change
 * the base control's own properties of those names.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VideoMaker.MyControls
{
    /// <summary>
    /// Button.xaml 的交互逻辑
    /// </summary>
    public partial class Button : UserControl
    {
        /// <summary>
        /// Defaults to Center when not set.
        /// </summary>
        public static readonly DependencyProperty ContentAlignmentProperty = DependencyProperty.Register("ContentAlignment", typeof(HorizontalAlignment), typeof(Button), new PropertyMetadata(HorizontalAlignment.Center));


        public HorizontalAlignment ContentAlignment
        {
            get { return (HorizontalAlignment)GetValue(ContentAlignmentProperty); }
            set { SetValue(ContentAlignmentProperty, value); }
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(Button), new PropertyMetadata(null)
            );

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        /// <summary>
        /// One default brush instance in the metadata is shared by every Button that does not set
        /// its own Background.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register(
            "Background",
            typeof(Brush),
            typeof(Button), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(55, 61, 69)))
            );

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register(
            "BorderBrush",
            typeof(Brush),
            typeof(Button), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(55, 61, 69)))
            );

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        public static readonly DependencyProperty SvgDataProperty = DependencyProperty.Register(
            "SvgData",
            typeof(string),
            typeof(Button), new PropertyMetadata(null));

        public string SvgData
        {
            get { return (string)GetValue(SvgDataProperty); }
            set
            {
                SetValue(SvgDataProperty, value);
            }
        }
        /// <summary>
        /// Registered as an int with a default of 32, unlike the inherited FrameworkElement.Height,
        /// which is a double. It is a separate value and does not drive layout height itself.
        /// </summary>
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register(
            "Height",
            typeof(int),
            typeof(Button), new PropertyMetadata(32));

        /// <summary>
        /// SvgHeight and SvgWidth both default to 16, so the icon area is square unless either is
        /// set.
        /// </summary>
        public static readonly DependencyProperty SvgHeightProperty = DependencyProperty.Register(
            "SvgHeight",
            typeof(int),
            typeof(Button), new PropertyMetadata(16));

        public int Height
        {
            get { return (int)GetValue(HeightProperty); }
            set
            {
                SetValue(HeightProperty, value);
            }
        }

        public int SvgHeight
        {
            get { return (int)GetValue(SvgHeightProperty); }
            set
            {
                SetValue(SvgHeightProperty, value);
            }
        }

        public static readonly DependencyProperty SvgWidthProperty = DependencyProperty.Register(
            "SvgWidth",
            typeof(int),
            typeof(Button), new PropertyMetadata(16));

        public int SvgWidth
        {
            get { return (int)GetValue(SvgWidthProperty); }
            set
            {
                SetValue(SvgWidthProperty, value);
            }
        }

        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register(
            "Foreground",
            typeof(Brush),
            typeof(Button), new PropertyMetadata(new SolidColorBrush(Colors.White))
            );

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        /// <summary>
        /// The default matches Foreground (white), so hovering changes nothing visible unless this
        /// is set.
        /// </summary>
        public static readonly DependencyProperty Foreground_HoverProperty = DependencyProperty.Register(
            "Foreground_Hover",
            typeof(Brush),
            typeof(Button), new PropertyMetadata(new SolidColorBrush(Colors.White))
            );

        public Brush Foreground_Hover
        {
            get { return (Brush)GetValue(Foreground_HoverProperty); }
            set { SetValue(Foreground_HoverProperty, value); }
        }

        public Button()
        {
            InitializeComponent();
            // This replaces any DataContext inherited from the parent. As a result, a binding set
            // on a Button instance from outside without an explicit Source or ElementName resolves
            // against the Button itself, not the surrounding view model.
            this.DataContext = this;
        }

        /// <summary>
        /// Subscribing with += registers the handler for ClickEvent on this element, so handlers
        /// set in code or XAML receive the re-raised event.
        /// </summary>
        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }
        public new void Focus()
        {
            FindName("textBlock");
        }
        /// <summary>
        /// 定义路由事件ClickEvent
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click"
             , RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Button));

        /// <summary>
        /// Raises a new ClickEvent with this control as its source. The event then bubbles to
        /// ancestors, which can handle it as this Button's click rather than as the inner
        /// element's.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(ClickEvent);
            this.RaiseEvent(args);//激活引发RouteEvent事件
        }
    }
}
