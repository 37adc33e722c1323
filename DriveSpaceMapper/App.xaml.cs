/*
 * Holds the application-wide settings object and the command-line arguments as static state.
 * Application_Startup creates Settings and stores the arguments, the rest of the program reads
 * them through the static properties, and Application_Exit saves the settings.
 */
using System.Windows;
using System.Windows.Threading;
using PelsaNo.DriveSpaceMapper.Properties;

namespace PelsaNo.DriveSpaceMapper
{
    /// <summary>Interaction logic for the program.</summary>
    public partial class App : Application
    {
        private static Settings mSettings;
        
        internal static Settings Settings
        {
            get { return mSettings; }
            set { mSettings = value; }
        }

        /// <summary>
        /// Stored as the enum member's name string and parsed back on read, so an unknown stored
        /// name makes Enum.Parse throw. Both accessors need the settings that Startup creates.
        /// </summary>
        public static TreeMapSortBy TreeMapSorting
        {
            get { return (TreeMapSortBy)System.Enum.Parse(typeof(TreeMapSortBy), mSettings.TreeMapSortBy); }
            set { mSettings.TreeMapSortBy = value.ToString(); }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            mSettings.Save();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            mSettings = new Settings();
            CommandlineArguments = e.Args;
        }
        public static string[] CommandlineArguments { get; set; }

        /// <summary>Shows the unexpected-error window; the exception then goes on unhandled.</summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            new UnhandledExceptionFeedback().ShowDialog();
        }
    }
}
