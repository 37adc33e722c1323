/*
 * Lets the user edit App.Settings and choose App.TreeMapSorting. The constructor binds the window
 * to the settings and checks the radio button that matches the current sort order. Closing writes
 * the checked button back.
 */
using System.Windows;

namespace PelsaNo.DriveSpaceMapper
{
    /// <summary>
    /// Interaction logic for Configuration.xaml
    /// </summary>
    public partial class Configuration : Window
    {
        public Configuration()
        {
            InitializeComponent();

            // Bindings in the window resolve against App.Settings; the sort order is not bound, so
            // it is mapped to the radio buttons by hand below.
            this.DataContext = App.Settings;

            switch (App.TreeMapSorting)
            {
                case TreeMapSortBy.Date:
                    this.rbTreeMapSortDateTime.IsChecked = true;
                    break;
                case TreeMapSortBy.Name:
                    this.rbTreeMapSortName.IsChecked = true;
                    break;
                case TreeMapSortBy.Size:
                    this.rbTreeMapSortSize.IsChecked = true;
                    break;
                default:
                    break;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // If neither Date nor Name is checked, Size is written, so closing always stores one
            // of the three orders.
            if (this.rbTreeMapSortDateTime.IsChecked == true)
                App.TreeMapSorting = TreeMapSortBy.Date;
            else if (this.rbTreeMapSortName.IsChecked == true)
                App.TreeMapSorting = TreeMapSortBy.Name;
            else
                App.TreeMapSorting = TreeMapSortBy.Size;

            this.Close();
        }
    }
}
