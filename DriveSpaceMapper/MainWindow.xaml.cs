using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace PelsaNo.DriveSpaceMapper
{
    /// <summary>
    /// The main window: lists the fixed drives and holds a tab for each scan.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Constructors

        public MainWindow()
        {
            InitializeComponent();

            // The drive list is read once, when the window is built.
            lvDrives.ItemsSource = Drives.GetSearchableDrives();

            // Filled at application startup. Each argument opens its own scanning tab.
            if (App.CommandlineArguments != null)
            {
                foreach (string path in App.CommandlineArguments)
                {
                    AddTab(path);
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds and selects a tab that scans the given drive or folder
        /// </summary>
        /// <param name="name">path to scan</param>
        public void AddTab(string name)
        {
            // Each tab owns its own viewer and indexer.
            ScanViewer viewer = new ScanViewer(this);
            TabItem tab = new TabItem();
            tab.Header = name;
            tab.Content = viewer;
            tcScans.Items.Add(tab);
            tab.IsSelected = true;

            // Scanning starts only after the tab is added and selected.
            viewer.StartScanning(new Indexer.Indexer(name));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The ScanViewer of the selected tab, or null when the drive list is selected
        /// </summary>
        private ScanViewer SelectedViewer
        {
            // SelectedContent is a ScanViewer only on scan tabs.
            get { return tcScans.SelectedContent as ScanViewer; }
        }

        /// <summary>
        /// The drive chosen in the drive list, or null
        /// </summary>
        private CataloggerDriveInfo SelectedDrive
        {
            get { return lvDrives.SelectedItem as CataloggerDriveInfo; }
        }

        /// <summary>
        /// Asks for the file to export to; null when cancelled or no scan tab is selected
        /// </summary>
        private string AskExportFile(string filter)
        {
            // Checked before the dialog, so no file is asked for without a scan tab to export.
            if (SelectedViewer == null)
            {
                return null;
            }
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = filter;
            // ShowDialog returns bool?; only true counts as confirmed, and false or null gives
            // null.
            return dlg.ShowDialog(this) == true ? dlg.FileName : null;
        }

        #endregion

        #region Menu Handlers

        private void mnuExportCsv_Click(object sender, RoutedEventArgs e)
        {
            string fileName = AskExportFile("CSV files (*.csv)|*.csv");
            if (fileName != null)
            {
                SelectedViewer.ExportCSV(fileName);
            }
        }

        private void mnuExportXml_Click(object sender, RoutedEventArgs e)
        {
            string fileName = AskExportFile("XML files (*.xml)|*.xml");
            if (fileName != null)
            {
                SelectedViewer.ExportXml(fileName);
            }
        }

        private void mnuCloseTab_Click(object sender, RoutedEventArgs e)
        {
            ScanViewer viewer = SelectedViewer;
            if (viewer != null)
            {
                // Only scan tabs can be closed this way. The viewer is disposed before its tab
                // leaves the control.
                viewer.Dispose();
                tcScans.Items.Remove(tcScans.SelectedItem);
            }
        }

        private void mnuExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void mnuScan_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedDrive != null)
            {
                // A scan of a drive starts at its root directory.
                AddTab(SelectedDrive.RootDirectory);
            }
        }

        private void mnuDriveHealth_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedDrive != null)
            {
                SMARTDriveInformation dlg = new SMARTDriveInformation(SelectedDrive);
                dlg.Owner = this;
                dlg.ShowDialog();
            }
        }

        private void mnuOptions_Click(object sender, RoutedEventArgs e)
        {
            Configuration dlg = new Configuration();
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        private void mnuAbout_Click(object sender, RoutedEventArgs e)
        {
            AboutDlg dlg = new AboutDlg();
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        #endregion
    }
}
