using System.Windows;

namespace PelsaNo.DriveSpaceMapper
{
    /// <summary>
    /// Interaction logic for UnhandledExceptionFeedback.xaml
    /// </summary>
    public partial class UnhandledExceptionFeedback : Window
    {
        /// <summary>
        /// InitializeComponent loads the layout declared in UnhandledExceptionFeedback.xaml.
        /// </summary>
        public UnhandledExceptionFeedback()
        {
            InitializeComponent();
        }
    }
}
