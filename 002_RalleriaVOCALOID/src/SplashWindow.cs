using System;
using System.Windows;
using System.Reflection;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// Splash window which must be shown when the plugin is launching.
    /// </summary>
    public partial class SplashWindow : Window
    {
        private static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(SplashWindow));

        private static readonly DependencyProperty CopyrightProperty =
            DependencyProperty.Register("Copyright", typeof(string), typeof(SplashWindow));

        /// <summary>
        /// Get or set the loading message.
        /// </summary>
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// Get or set the copyright text.
        /// </summary>
        public string Copyright
        {
            get { return (string)GetValue(CopyrightProperty); }
            set { SetValue(CopyrightProperty, value); }
        }

        /// <summary>
        /// Construct an instance of SplashWindow.
        /// </summary>
        public SplashWindow()
        {
            InitializeComponent();

            this.DataContext = this;
            this.Icon = Assets.Icon;
            xImage.Source = Assets.Splash;

            // version
            Assembly assembly = Assembly.GetExecutingAssembly();
            // A missing assembly version becomes an empty string rather than null.
            string ver = assembly.GetName().Version?.ToString() ?? string.Empty;
            int minorEndIndex = ver.LastIndexOf('.');
            xVersion.Content = string.Concat("Version ", ver.AsSpan(0, minorEndIndex));

            // copyright
            object[] copyright = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            // Uses the first AssemblyCopyrightAttribute declared on the executing assembly itself;
            // inherited attributes are excluded.
            Copyright = ((AssemblyCopyrightAttribute)copyright[0]).Copyright;
        }
    }
}
