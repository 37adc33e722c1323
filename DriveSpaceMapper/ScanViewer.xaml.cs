using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using PelsaNo.DriveSpaceMapper.Indexer;
using PelsaNo.DriveSpaceMapper.TreeMap;
using System.Windows.Input;
using System.IO;
using System.Xml;

namespace PelsaNo.DriveSpaceMapper
{
    /// <summary>
    /// Interaction logic for ScanViewer.xaml
    /// </summary>
    public partial class ScanViewer : UserControl, IDisposable
    {
        /// <summary>
        /// The first member, tvScan, is the enum default, so mLastFocused starts as tvScan before
        /// any control gets focus.
        /// </summary>
        enum LastFocusedControl{ tvScan, lvTop10, lvList, pcChart, tmTreeMap }  //used to tell where the last right-click took place
        /// <summary>
        /// Assigned only in StartScanning. CanExecuteRefresh, PauseResume, IsPaused, IsFinished,
        /// Dispose and the timer handler all dereference it, so StartScanning must run first.
        /// </summary>
        Indexer.Indexer mIndexer;       //performs the actual indexing
        Timer mTimer;                   //times the refreshing of the drive/folder in progress
        RoutedCommand mCmdTreeSelect;   //routed command for open-in-new-tab context menu
        RoutedCommand mCmdTreeInformation;  //routed command for properties context menu
        RoutedCommand mCmdTreeDelete;       //routed command for delete context menu
        RoutedCommand mCmdTreeRefresh;      //routed command for refresh context menu
        RoutedCommand mCmdBack;             //routed command to go back in tree navigation

        MainWindow mCallback;           //calback provided by main window to perform actions on the main window, such as adding a tab
        /// <summary>
        /// These positions count every entry in the treemap and pie chart context menus, separators
        /// included. Both menus must keep the same layout, because CreateCommands uses the same
        /// index for each.
        /// </summary>
        const int CONTEXTMENU_INDEX_NEWTAB = 2;     //index of "Open in new tab" in context menu
        const int CONTEXTMENU_INDEX_REFRESH = 3;    //index of "refresh" in context menu
        const int CONTEXTMENU_INDEX_PROPERTIES = 5; //index of "properties" in context menu
        const int CONTEXTMENU_INDEX_DELETE = 7;     //index of "delete" in context menu

        /// <summary>
        /// Occurs when the scanning process is finished
        /// </summary>
        public event ScanningFinishedEventHander ScanningFinished;

        /// <summary>
        /// Every command (refresh, new tab, properties, delete) acts on the selection of the
        /// control named here, not on the control that raised the command.
        /// </summary>
        LastFocusedControl mLastFocused;    //indicates which of the controls that support context menus was last focused

        /// <summary>
        /// Creates a new ScanViewer
        /// </summary>
        /// <param name="callback">reference to MainWindow</param>
        public ScanViewer(MainWindow callback)
        {
            // InitializeComponent must come first, because CreateCommands reaches into the named
            // XAML elements and their context menus.
            this.InitializeComponent();
            CreateTimer();      //refreshes items in progress
            CreateCommands();   //commands used in context menus, etc
            
            mCallback = callback;   //save this for later
            
            //context menus are attached here, the context menus of pcchart and treemap get their commands
            //assigned in CreateCommands
            lvTop10.ContextMenu = cmTreeViewItemViewModel;
            lvList.ContextMenu = cmTreeViewItemViewModel;
            
            tvScan.Focus();
      
            //the tag property is used to track whether this control has focus
            tvScan.Tag = true;
            lvTop10.Tag = false;
            lvList.Tag = false;
        }

        #region Commands

        /// <summary>
        /// Creates routed commands to be used in context menus, etc. - done this way instead of event handlers since it is much easier to manage
        /// </summary>
        private void CreateCommands()
        {
            mCmdTreeDelete = new RoutedCommand();
            CommandBinding cb = new CommandBinding(mCmdTreeDelete, OnExecuteDelete, OnCanExecuteDelete);
            this.CommandBindings.Add(cb);
            this.cmItemDelete.Command = mCmdTreeDelete;
            //this is so that keyboard shortcuts can still work when the other controls are focused
            MenuItem cmItemDelete = this.tmTreeMap.ContextMenu.Items[CONTEXTMENU_INDEX_DELETE] as MenuItem;
            cmItemDelete.Command = mCmdTreeDelete;
            cmItemDelete = this.pcChart.ContextMenu.Items[CONTEXTMENU_INDEX_DELETE] as MenuItem;
            cmItemDelete.Command = mCmdTreeDelete;

            mCmdTreeInformation = new RoutedCommand();
            cb = new CommandBinding(mCmdTreeInformation, OnExecuteInformation, OnCanExecuteInformation);
            this.CommandBindings.Add(cb);
            this.cmItemInformation.Command = mCmdTreeInformation;
            MenuItem cmItemInformation = this.tmTreeMap.ContextMenu.Items[CONTEXTMENU_INDEX_PROPERTIES] as MenuItem;
            cmItemInformation.Command = mCmdTreeInformation;
            cmItemInformation = this.pcChart.ContextMenu.Items[CONTEXTMENU_INDEX_PROPERTIES] as MenuItem;
            cmItemInformation.Command = mCmdTreeInformation;

            mCmdTreeRefresh = new RoutedCommand();
            cb = new CommandBinding(mCmdTreeRefresh, OnExecuteRefresh, OnCanExecuteRefresh);
            this.CommandBindings.Add(cb);
            this.cmItemRefresh.Command = mCmdTreeRefresh;
            MenuItem cmItemRefresh = this.tmTreeMap.ContextMenu.Items[CONTEXTMENU_INDEX_REFRESH] as MenuItem;
            cmItemRefresh.Command = mCmdTreeRefresh;
            cmItemRefresh = this.pcChart.ContextMenu.Items[CONTEXTMENU_INDEX_REFRESH] as MenuItem;
            cmItemRefresh.Command = mCmdTreeRefresh;

            mCmdTreeSelect= new RoutedCommand();
            cb = new CommandBinding(mCmdTreeSelect, OnExecuteSelect, OnCanExecuteSelect);
            this.CommandBindings.Add(cb);
            this.cmItemSelect.Command = mCmdTreeSelect;
            MenuItem cmItemSelect = this.tmTreeMap.ContextMenu.Items[CONTEXTMENU_INDEX_NEWTAB] as MenuItem;
            cmItemSelect.Command = mCmdTreeSelect;
            cmItemSelect = this.pcChart.ContextMenu.Items[CONTEXTMENU_INDEX_NEWTAB] as MenuItem;
            cmItemSelect.Command = mCmdTreeSelect;

            mCmdBack = new RoutedCommand();
            cb = new CommandBinding(mCmdBack, OnExecuteBack);
            this.CommandBindings.Add(cb);
            // Both bindings are on the UserControl, so Alt+Left and Backspace navigate back
            // whichever child control has focus, unless that child handles the key first.
            KeyBinding kb = new KeyBinding(mCmdBack, Key.Left, ModifierKeys.Alt);
            this.InputBindings.Add(kb);
            kb = new KeyBinding(mCmdBack, Key.Back, ModifierKeys.None);
            this.InputBindings.Add(kb);
        }

        /// <summary>
        /// When context menu Delete is clicked, executes this action
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnExecuteDelete(object sender, ExecutedRoutedEventArgs e)
        {
            ItemDelete();
        }

        /// <summary>
        /// Determines if "Delete" in the context menu should be enabled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCanExecuteDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.CanExecuteDelete;
        }

        /// <summary>
        /// WHen context menu Properties is clicked, executes this action
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnExecuteInformation(object sender, ExecutedRoutedEventArgs e)
        {
            ItemProperties();
        }

        /// <summary>
        /// Determines if Properties is enabled in the context menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCanExecuteInformation(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.CanExecuteProperties;
        }

        /// <summary>
        /// When Open in new tab is clicked, executes this action
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnExecuteSelect(object sender, ExecutedRoutedEventArgs e)
        {
            ItemOpenInNewTab();
        }

        /// <summary>
        /// Determines if "Open in new tab" should be enabled in context menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCanExecuteSelect(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.CanExecuteOpenInNewTab;
        }

        /// <summary>
        /// Triggers when context menu "Refresh" is clicked, executes this action
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnExecuteRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            ItemRefresh();
        }

        /// <summary>
        /// Determines if "Refresh" should be enabled in the context menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCanExecuteRefresh(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.CanExecuteRefresh;
        }

        /// <summary>
        /// Triggers when keyboard alt+left or backspace is pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnExecuteBack(object sender, ExecutedRoutedEventArgs e)
        {
            this.bcbBackTrack.ForceTrackBack();
        }

        /// <summary>
        /// Determines if Refresh should be enabled
        /// </summary>
        public Boolean CanExecuteRefresh
        {
            get
            {
                Boolean flag = false;
                // Refresh stays disabled for every view while the scan is paused.
                if (mIndexer.IsPaused)
                {
                    return false;
                }

                switch (this.mLastFocused)
                {     //even if the scanning in progress, something could be selected somehow?
                    case LastFocusedControl.tvScan:
                        flag = (this.tvScan.SelectedItem == null) ? false : true;
                        break;
                    case LastFocusedControl.lvTop10:
                        flag = (this.lvTop10.SelectedItem == null) ? false : true;
                        break;
                    case LastFocusedControl.lvList:
                        flag = (this.lvList.SelectedItem == null) ? false : true;
                        break;
                    case LastFocusedControl.pcChart:
                        flag = (this.pcChart.SelectedItem == null) ? false : true;
                        break;
                    case LastFocusedControl.tmTreeMap:
                        flag = (this.tmTreeMap.SelectedItem == null) ? false : true;
                        break;
                }

                return flag;
            }
        }

        /// <summary>
        /// Determines if Open in New tab should be enabled
        /// </summary>
        public Boolean CanExecuteOpenInNewTab
        {
            get
            {
                Boolean flag = false;
                switch (this.mLastFocused)
                {
                    case LastFocusedControl.tvScan:
                        if (tvScan.SelectedItem != null)
                        {
                            if ((tvScan.SelectedItem as TreeViewItemViewModel).Icon == IconIndex.GenericFolder)
                            {
                                // Only folders whose scan has finished can be opened in a new tab.
                                // Files and folders still being indexed are excluded.
                                if ((tvScan.SelectedItem as TreeViewItemViewModel).Status == ScanningStatus.Finished)
                                {   //cannot open in new tab something that's still being indexed
                                    flag = true;
                                }
                                else
                                {
                                    flag = false;
                                }
                            }
                            else
                            {
                                flag = false;
                            }
                        }
                        else
                        {
                            flag = false;
                        }
                        break;
                    case LastFocusedControl.lvTop10:
                        if (lvTop10.SelectedItem != null)
                        {
                            if ((lvTop10.SelectedItem as TreeViewItemViewModel).Icon == IconIndex.GenericFolder)
                            {
                                if ((lvTop10.SelectedItem as TreeViewItemViewModel).Status == ScanningStatus.Finished)
                                {   //cannot open in new tab something that's still being indexed
                                    flag = true;
                                }
                                else
                                {
                                    flag = false;
                                }
                            }
                            else
                            {
                                flag = false;
                            }
                        }
                        else
                        {
                            flag = false;
                        }
                        break;
                    case LastFocusedControl.lvList:
                        if (lvList.SelectedItem != null)
                        {   //can have folders
                            if ((lvList.SelectedItem as TreeViewItemViewModel).Icon == IconIndex.GenericFolder)
                            {
                                if ((lvList.SelectedItem as TreeViewItemViewModel).Status == ScanningStatus.Finished)
                                {   //cannot open in new tab something that's still being indexed
                                    flag = true;
                                }
                                else
                                {
                                    flag = false;
                                }
                            }
                            else
                            {
                                flag = false;
                            }
                        }
                        else
                        {
                            flag = false;
                        }
                        break;
                    case LastFocusedControl.pcChart:
                        if (pcChart.SelectedItem != null)
                        {   //can have folders
                            // Pie and treemap selections are wrappers, and the view model is
                            // carried in their Tag.
                            if ((pcChart.SelectedItem.Tag as TreeViewItemViewModel).Icon == IconIndex.GenericFolder)
                            {
                                if ((pcChart.SelectedItem.Tag as TreeViewItemViewModel).Status == ScanningStatus.Finished)
                                {   //cannot open in new tab something that's still being indexed
                                    flag = true;
                                }
                                else
                                {
                                    flag = false;
                                }
                            }
                            else
                            {
                                flag = false;
                            }
                        }
                        else
                        {
                            flag = false;
                        }
                        break;
                    case LastFocusedControl.tmTreeMap:
                        if (tmTreeMap.SelectedItem != null)
                        {   //can have folders
                            if ((tmTreeMap.SelectedItem.Tag as TreeViewItemViewModel).Icon == IconIndex.GenericFolder)
                            {
                                if ((tmTreeMap.SelectedItem.Tag as TreeViewItemViewModel).Status == ScanningStatus.Finished)
                                {   //cannot open in new tab something that's still being indexed
                                    flag = true;
                                }
                                else
                                {
                                    flag = false;
                                }
                            }
                            else
                            {
                                flag = false;
                            }
                        }
                        else
                        {
                            flag = false;
                        }
                        break;
                }

                return flag;
            }
        }

        /// <summary>
        /// Determines if Properties should be enabled
        /// </summary>
        public Boolean CanExecuteProperties
        {
            get
            {
                Boolean flag = false;

                switch (this.mLastFocused)
                {
                    case LastFocusedControl.tvScan:
                        flag = (this.tvScan.SelectedItem == null) ? false : true;
                        break;
                    case LastFocusedControl.lvTop10:
                        flag = (this.lvTop10.SelectedItem == null) ? false : true;
                        break;
                    case LastFocusedControl.lvList:
                        flag = (this.lvList.SelectedItem == null) ? false : true;
                        break;
                    case LastFocusedControl.pcChart:
                        flag = (this.pcChart.SelectedItem == null) ? false : true;
                        break;
                    case LastFocusedControl.tmTreeMap:
                        flag = (this.tmTreeMap.SelectedItem == null) ? false : true;
                        break;
                }

                return flag;
            }
        }
        
        /// <summary>
        /// Determines if Delete can be enabled
        /// </summary>
        public Boolean CanExecuteDelete
        {
            get
            {
                Boolean flag = false;
                switch (this.mLastFocused)
                {
                    case LastFocusedControl.tvScan:
                        if (tvScan.SelectedItem == null)
                        {
                            flag = false;
                        }
                        else
                        {
                            // Only the scanned root has no Parent, so the root drive or folder can
                            // never be deleted from the tree or lists.
                            if ((tvScan.SelectedItem as TreeViewItemViewModel).Parent == null)//don't allow deleting drive
                            {
                                flag = false;
                            }
                            else
                            {
                                flag = true;
                            }
                        }
                        break;
                    case LastFocusedControl.lvTop10:
                        if (lvTop10.SelectedItem == null)
                        {
                            flag = false;
                        }
                        else
                        {
                            if ((lvTop10.SelectedItem as TreeViewItemViewModel).Parent == null)//don't allow deleting drive
                            {
                                flag = false;
                            }
                            else
                            {
                                flag = true;
                            }
                        }
                        break;
                    case LastFocusedControl.lvList:
                        if (lvList.SelectedItem == null)
                        {
                            flag = false;
                        }
                        else
                        {
                            if ((lvList.SelectedItem as TreeViewItemViewModel).Parent == null)//don't allow deleting drive
                            {
                                flag = false;
                            }
                            else
                            {
                                flag = true;
                            }
                        }
                        break;
                    case LastFocusedControl.pcChart:
                        // Pie and treemap entries are built from the children of the item selected
                        // in tvScan, so they are never the root entry, and only a non-null
                        // selection is checked.
                        flag = (this.pcChart.SelectedItem == null) ? false : true;
                        break;
                    case LastFocusedControl.tmTreeMap:
                        flag = (this.tmTreeMap.SelectedItem == null) ? false : true;
                        break;
                }

                return flag;
            }
        }

        /// <summary>
        /// Refreshes whatever last provided a context menu (relative to ScanViewer.xaml)
        /// </summary>
        public void ItemRefresh()
        {
            switch (this.mLastFocused)
            {
                case LastFocusedControl.tvScan:
                    (tvScan.SelectedItem as TreeViewItemViewModel).Refresh();
                    break;
                case LastFocusedControl.lvTop10:
                    (lvTop10.SelectedItem as TreeViewItemViewModel).Refresh();
                    break;
                case LastFocusedControl.lvList:
                    (lvList.SelectedItem as TreeViewItemViewModel).Refresh();
                    break;
                case LastFocusedControl.pcChart:
                    (pcChart.SelectedItem.Tag as TreeViewItemViewModel).Refresh();
                    break;
                case LastFocusedControl.tmTreeMap:
                    (tmTreeMap.SelectedItem.Tag as TreeViewItemViewModel).Refresh();
                    // Among the views, only the treemap is redrawn explicitly after a refresh.
                    this.tmTreeMap.TriggerRedraw();
                    break;
            }
        }

        /// <summary>
        /// Does whatever last provided a valid context menu and is open in new tab
        /// </summary>
        public void ItemOpenInNewTab()
        {
            string name;
            switch (this.mLastFocused)
            {
                case LastFocusedControl.tvScan:
                    // AddTab receives the full path of the selected folder.
                    name = (tvScan.SelectedItem as TreeViewItemViewModel).FullName;
                    this.mCallback.AddTab(name);
                    break;
                case LastFocusedControl.lvTop10:
                    name = (lvTop10.SelectedItem as TreeViewItemViewModel).FullName;
                    this.mCallback.AddTab(name);
                    break;
                case LastFocusedControl.lvList:
                    name = (lvList.SelectedItem as TreeViewItemViewModel).FullName;
                    this.mCallback.AddTab(name);
                    break;
                case LastFocusedControl.pcChart:
                    name = (pcChart.SelectedItem.Tag as TreeViewItemViewModel).FullName;
                    this.mCallback.AddTab(name);
                    break;
                case LastFocusedControl.tmTreeMap:
                    name = (tmTreeMap.SelectedItem.Tag as TreeViewItemViewModel).FullName;
                    this.mCallback.AddTab(name);
                    break;
            }
        }

        /// <summary>
        /// Shows properties of whatever provided the last valid context menu
        /// </summary>
        public void ItemProperties()
        {
            TreeViewItemViewModel item;
            switch (this.mLastFocused)
            {
                case LastFocusedControl.tvScan:
                    item = this.tvScan.SelectedItem as TreeViewItemViewModel;
                    item.ShowAttributes();
                    break;
                case LastFocusedControl.lvTop10:
                    item = this.lvTop10.SelectedItem as TreeViewItemViewModel;
                    item.ShowAttributes();
                    break;
                case LastFocusedControl.lvList:
                    item = this.lvList.SelectedItem as TreeViewItemViewModel;
                    item.ShowAttributes();
                    break;
                case LastFocusedControl.pcChart:
                    item = this.pcChart.SelectedItem.Tag as TreeViewItemViewModel;
                    item.ShowAttributes();
                    break;
                case LastFocusedControl.tmTreeMap:
                    item = this.tmTreeMap.SelectedItem.Tag as TreeViewItemViewModel;
                    item.ShowAttributes();
                    break;
            }
        }

        /// <summary>
        /// Deletes whatever provided the last valid context menu
        /// </summary>
        public void ItemDelete()
        {
            // When ConfirmDelete is off, the delete goes ahead with no prompt.
            if (App.Settings.ConfirmDelete)
            {
                // The default button is No, so pressing Enter at the prompt cancels the delete.
                MessageBoxResult result = MessageBox.Show("Are you sure you want to delete the selection?", "Delete",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                if (result == MessageBoxResult.No)
                {
                    return;
                }
            }
            
            TreeViewItemViewModel item;
            switch (this.mLastFocused)
            {
                case LastFocusedControl.tvScan:
                    item = this.tvScan.SelectedItem as TreeViewItemViewModel;
                    item.Delete();
                    break;
                case LastFocusedControl.lvTop10:
                    item = this.lvTop10.SelectedItem as TreeViewItemViewModel;
                    item.Delete();
                    break;
                case LastFocusedControl.lvList:
                    item = this.lvList.SelectedItem as TreeViewItemViewModel;
                    item.Delete();
                    break;
                case LastFocusedControl.pcChart:
                    item = this.pcChart.SelectedItem.Tag as TreeViewItemViewModel;
                    item.Delete();
                    break;
                case LastFocusedControl.tmTreeMap:
                    TreeMapItem mapItem = this.tmTreeMap.SelectedItem;
                    // The treemap selection is cleared before the delete, so the redraw that
                    // follows does not keep the removed entry selected.
                    this.tmTreeMap.SelectedItem = null;
                    item = mapItem.Tag as TreeViewItemViewModel;
                    item.Delete();
                    this.tmTreeMap.TriggerRedraw();
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Instantiates the Timer
        /// </summary>
        private void CreateTimer()
        {
            // A 250 ms interval gives up to four refreshes of the top-10 list per second while
            // scanning.
            mTimer = new Timer(250);
            mTimer.Elapsed += new ElapsedEventHandler(mTimer_Elapsed);
            mTimer.AutoReset = false;       //don't reset automatically, since we can also stop it
            mTimer.Stop();                  //start in paused state (really don't need this)
        }

        /// <summary>
        /// Pauses or resumes - also updates the button caption
        /// </summary>
        public void PauseResume()
        {
            if (mIndexer.IsPaused)
            {
                mIndexer.Resume();
                // The caption names the action the button will take next, not the current state.
                btnPause.Content = "Pause";
            }
            else
            {
                mIndexer.PauseScan();
                btnPause.Content = "Resume";
            }
        }

        /// <summary>
        /// Indicates whether the scan is paused
        /// </summary>
        public Boolean IsPaused
        {
            get
            {
                return mIndexer.IsPaused;
            }
        }

        /// <summary>
        /// Indicates whether the scan has completed
        /// </summary>
        public Boolean IsFinished
        {
            get
            {
                return mIndexer.Results.Status == ScanningStatus.Finished;
            }
        }

        /// <summary>
        /// Pauses or resumes scan - jus calls PauseResume()
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            PauseResume();
        }

        /// <summary>
        /// Begins the scanning process, hooks into events, displays the details in the GUI, and adds the item to the top-level 
        /// (c:\ for drive)
        /// </summary>
        /// <param name="index"></param>
        internal void StartScanning(Indexer.Indexer index)
        {
            mIndexer = index;
            index.FolderScanned += new FolderScannedEventHandler(index_FolderScanned);
            index.ScanCompleted += new ScanCompletedEventHandler(index_ScanCompleted);             
            // BeginScan runs before the root view model and ItemsSource are set. This holds
            // because StartScanning runs on the UI thread and FolderScanned and ScanCompleted are
            // queued with BeginInvoke, so they run only after this method returns and
            // tvScan.Items[0] exists.
            index.BeginScan();

            // The root view model gets a null parent, which is what CanExecuteDelete relies on to
            // refuse deleting it.
            TreeViewItemViewModel root = new TreeViewItemViewModel(index.Results, null);
            root.Menu = this.cmTreeViewItemViewModel;

            List<TreeViewItemViewModel> rootItem = new List<TreeViewItemViewModel>();
            rootItem.Add(root);
            // A single-element list, so tvScan.Items[0] is always the scan root in the handlers
            // and exports.
            tvScan.ItemsSource = rootItem;
        }

        /// <summary>
        /// Indicates when the scan is completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void index_ScanCompleted(object sender, EventArgs e)
        {
            // ScanningFinished is raised on the UI thread, whatever thread raised ScanCompleted.
            // The in-progress panel is hidden before subscribers run.
            this.Dispatcher.BeginInvoke(new ScanCompletedEventHandler(delegate(object eventSender, EventArgs eventArgs)
            {
                this.gbScanInProgress.Visibility = Visibility.Collapsed;
                if (ScanningFinished != null)
                {
                    ScanningFinishedEventArgs args = new ScanningFinishedEventArgs();
                    this.ScanningFinished(this, args);
                }
            }),
            sender, e);
        }

        /// <summary>
        /// Updates the GUI whenever the indexer scanned a new folder
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void index_FolderScanned(object sender, FolderScannedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new FolderScannedEventHandler(delegate(object scannedSender, FolderScannedEventArgs scannedE)
                {
                    this.txtCurrentlyScanning.Text = scannedE.FolderScanned.FullName;
                    TreeViewItemViewModel root = this.tvScan.Items[0] as TreeViewItemViewModel;
                    // The root is expanded and selected only once, the first time a folder is
                    // reported while it is collapsed. Later reports only update the "currently
                    // scanning" text.
                    if (!root.IsExpanded)
                    {
                        root.IsExpanded = true;   //trigger a reload of the children, which shows the newly scanned info
                        root.IsSelected = true;   //this is a hack to make the newly scanned stuff show up                    
                    }
                }),
                sender, e);
        }

        /// <summary>
        /// Calls dispose on the underlying indexer and stops refreshing
        /// </summary>
        public void Dispose()
        {
            // The timer is disposed before the indexer, and a tick already in flight ends at the
            // caught ObjectDisposedException.
            mTimer.Dispose();
            mIndexer.Dispose();
        }
       
        private void pcChart_PieItemSelected(object sender, PieItemSelectedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                // The pie menu gets the selected pie entry itself, whereas the treemap menu gets
                // its entry's Tag. A null selection leaves the last focused control unchanged.
                this.pcChart.ContextMenu.DataContext = e.SelectedItem;
                mLastFocused = LastFocusedControl.pcChart;      
            }
        }

        private void tmTreeMap_SelectedItemChanged(object sender, TreeMapSelectedItemChangedEventArgs e)
        {
            // A cleared selection leaves mLastFocused and the menu's DataContext as they were.
            if (tmTreeMap.SelectedItem != null)
            {
                this.tmTreeMap.ContextMenu.DataContext = tmTreeMap.SelectedItem.Tag;
                mLastFocused = LastFocusedControl.tmTreeMap;
            }
        }

        #region TvScan interactions
        /// <summary>
        /// Triggered when the selected item on the tree view changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tvScan_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItemViewModel item = e.NewValue as TreeViewItemViewModel;
            if (item == null)
            {
                return;
            }

            //it may be the case that the file has zero children, we must specify this explicitly since
            //the parent is created as soon as its found, children are added later
            if (item.Icon == IconIndex.GenericFile)
            {   //just update the gui, don't do anything else
                this.txtCurrent.DataContext = item;    //need to tell current folder/drive which one is selected
                this.cmTreeViewItemViewModel.DataContext = item;
                return;
            }

            // An item selected without having been expanded still holds only its placeholder
            // child, so its children are loaded explicitly before the lists are filled.
            if (item.HasDummyChild)
            {   //this is necessary since if we don't expand it doesn't try to load children
                item.ForceLoadChildren();
            }
            ShowTop10(item);
            ShowFullList(item);
            
            // While scanning, the timer refreshes only the top-10 list of the item selected in
            // tvScan (see UpdateSelectedItem). The full list, pie chart and treemap are rebuilt
            // only when the selection changes.
            if (this.mIndexer.Results.Status != ScanningStatus.Finished)
            {    //only trigger the selected item refreshing if the scanning is in progress - when we finish this stuff no longer needs
                //to further update itself
                mTimer.Start();
            }

            //clear aspects of the piechart and treemap that we are not interested in
            pcChart.Items.Clear();
            tmTreeMap.Items.Clear(); 
           
            // The lock must cover both building the chart items and loading each child, because
            // the collection is enumerated throughout. Code that changes Children must take the
            // same lock for this to exclude it.
            lock (item.Children)
            {     //need a lock so that children don't disappear while we are looking at them
                foreach (TreeViewItemViewModel child in item.Children)
                {
                    // Loading one more level gives each pie and treemap item its own children,
                    // which those controls need in order to draw their icons.
                    child.ForceLoadChildren();  //this is necessary, if we don't do this atleast 1 level the piechart and 
                    //treemap won't have the icon/icons to draw themselves!
                    
                    //create new pie items and add them to the chart
                    PieItem pieItem = new PieItem(child);
                    pieItem.Tag = child;
                    pcChart.Items.Add(pieItem);

                    TreeMapItem mapItem = new TreeMapItem(child);
                    mapItem.LoadChildren();
                    mapItem.Tag = child;
                    tmTreeMap.Items.Add(mapItem);
                }
            }

            // The context menus are pointed at the selected item so their commands and bindings
            // refer to it. This is done after the charts are rebuilt.
            this.txtCurrent.DataContext = item;    //need to tell current folder/drive which one is selected
            this.cmTreeViewItemViewModel.DataContext = item;
            this.tmTreeMap.ContextMenu.DataContext = item;
            this.pcChart.ContextMenu.DataContext = item;
        }

        /// <summary>
        /// Called when the selected item on the top 10 list changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lvTop10_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lvTop10.SelectedItem != null)
            {
                this.txtCurrent.DataContext = lvTop10.SelectedItem;
                this.cmTreeViewItemViewModel.DataContext = lvTop10.SelectedItem;
            }
        }

        /// <summary>
        /// Called when the selected item on the full-list changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lvList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lvList.SelectedItem != null)
            {
                this.txtCurrent.DataContext = lvList.SelectedItem;
                this.cmTreeViewItemViewModel.DataContext = lvList.SelectedItem;
            }
        }
        #endregion       

        /// <summary>
        /// Whenever the scanning in progress items need to be updated - when we're done updating, trigger stop
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void mTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed fires on a thread-pool thread, so the work is marshalled to the UI thread.
            // Invoke is synchronous and AutoReset is false, so the next tick cannot begin until
            // this one has restarted the timer.
            this.Dispatcher.Invoke(new ElapsedEventHandler(delegate(object timerSender, ElapsedEventArgs timerArgs)
            {
                // Once the scan is finished the timer stops for good. Selecting another item does
                // not restart it, because of the check in tvScan_SelectedItemChanged.
                if (this.mIndexer.Results.Status == Indexer.ScanningStatus.Finished)
                {
                    mTimer.Stop();
                }
                else
                {   //keep triggering 
                    // Dispose disposes mTimer. A tick that reaches this point after the tab has
                    // closed gets ObjectDisposedException from Start, and that is swallowed so
                    // that no further ticks happen.
                    try
                    {
                        mTimer.Start();
                    }
                    catch (ObjectDisposedException) { }     //the tab was closed
                }

                TreeViewItemViewModel selected = tvScan.SelectedItem as TreeViewItemViewModel;
                if (selected != null)
                {
                    UpdateSelectedItem(selected);
                }
            }),
                sender, e);
        }

        
        private void UpdateSelectedItem(TreeViewItemViewModel treeViewItemViewModel)
        {
            ShowTop10(treeViewItemViewModel);
        }

        #region list Handlers

        /// <summary>
        /// Shows the full list of the specified viewmodel
        /// </summary>
        /// <param name="selected"></param>
        private void ShowFullList(TreeViewItemViewModel selected)
        {
            // The full list is bound directly to the live Children collection.
            this.lvList.ItemsSource = selected.Children;
        }

        /// <summary>
        /// Shows the top 10 items
        /// </summary>
        /// <param name="selected"></param>
        private void ShowTop10(TreeViewItemViewModel selected)
        {
            // The query is deferred and is evaluated each time lvTop10 enumerates its ItemsSource,
            // without the lock on Children. A folder with fewer than 10 children shows all of
            // them, and an empty folder shows an empty list.
            IEnumerable<TreeViewItemViewModel> top10 = selected.Children.OrderByDescending(c => c.FileSize).Take(10);
            this.lvTop10.ItemsSource = top10;

            // ShowTop10 also runs from the timer, so during a scan the back-track bar receives the
            // selected item on every tick as well as on selection changes.
            this.bcbBackTrack.AddItem(selected);
        }

        /// <summary>
        /// When an item on the top 10 list is double-clicked, navigates there (selects)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lvTop10_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lvTop10.SelectedItem == null)
            {
                return;
            }

            TreeViewItemViewModel item = lvTop10.SelectedItem as TreeViewItemViewModel;
            // Items still gathering names are not navigated to.
            if (item.Status == Indexer.ScanningStatus.GatheringNames)
            {
                return;
                //ignore selecting free space or a dir being scanned, this is handled inside TreeViewItemViewModel
            }

            if (item.HasDummyChild)
            {
                item.ForceLoadChildren();
            }
            //set selection so it goes there
            item.IsExpanded = true;
            item.IsSelected = true;
        }

        /// <summary>
        /// When an item on the full-list is double-clicked, navigates to it (selects)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lvList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TreeViewItemViewModel item = lvList.SelectedItem as TreeViewItemViewModel;
            if (item == null)
            {
                return;
            }

            // Items still gathering names are not navigated to.
            if (item.Status == Indexer.ScanningStatus.GatheringNames)
            {
                return;
                //ignore selecting free space or a dir being scanned, this is handled inside TreeViewItemViewModel
            }

            if (item.HasDummyChild)
            {
                item.ForceLoadChildren();
            }
            //set selection so it goes there
            item.IsExpanded = true;
            item.IsSelected = true;            
        }

        /// <summary>
        /// Called when an item on the piechart gets double-clicked - navigates to it (selects)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pcChart_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (pcChart.SelectedItem != null)
            {
                TreeViewItemViewModel item = pcChart.SelectedItem.Tag as TreeViewItemViewModel;
                // Files are skipped, because only folders can become the tree selection target.
                if (item.Icon == IconIndex.GenericFile)
                {   //not interested in it since it cannot expand:
                    return;
                }
                //set selection so it goes there
                item.IsExpanded = true;
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// Called when an item on the treemap gets double-clicked - navigates to it (selects)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tmTreeMap_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (tmTreeMap.SelectedItem != null)
            {
                TreeViewItemViewModel item = tmTreeMap.SelectedItem.Tag as TreeViewItemViewModel;
                // Files are skipped, because only folders can become the tree selection target.
                if (item.Icon == IconIndex.GenericFile)
                {   //not interested in it since it cannot expand:
                    return;
                }
                //set selection so it goes there
                item.IsExpanded = true;
                item.IsSelected = true;
            }
        }
        #endregion

        #region GotFocus/LostFocus handlers - useful for the context menus

        /// <summary>
        /// Indicates that the tvScan control has focus (for context menus, etc)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tvScan_GotFocus(object sender, RoutedEventArgs e)
        {
            mLastFocused = LastFocusedControl.tvScan;
        }

        /// <summary>
        /// Indicates that the top 10 listview control has been focused (for context menus, etc)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lvTop10_GotFocus(object sender, RoutedEventArgs e)
        {
            mLastFocused = LastFocusedControl.lvTop10;
        }

        /// <summary>
        /// Indicates that the full list listview control has been focused (for context menus, etc)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lvList_GotFocus(object sender, RoutedEventArgs e)
        {
            mLastFocused = LastFocusedControl.lvList;
        }

        /// <summary>
        /// Indicates that the PieChart has been focused (for context menus, etc)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pcChart_GotFocus(object sender, RoutedEventArgs e)
        {
            mLastFocused = LastFocusedControl.pcChart;
        }

        /// <summary>
        /// Indicates that the treemap has been focused (for context menus, etc)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tmTreeMap_GotFocus(object sender, RoutedEventArgs e)
        {
            mLastFocused = LastFocusedControl.tmTreeMap;
        }
        #endregion

        private void bcbBackTrack_TrackBackSelected(object sender, TreeViewItemViewModelSelectedEventArgs e)
        {
            TreeViewItemViewModel item = e.Item;
            
            // Same navigation rules as a double-click in the lists: items still gathering names
            // are ignored, and placeholder children are loaded first.
            if (item.Status == Indexer.ScanningStatus.GatheringNames)
            {
                return;
                //ignore selecting free space or a dir being scanned, this is handled inside TreeViewItemViewModel
            }
            
            if (item.HasDummyChild)
            {
                item.ForceLoadChildren();
            }
            //set selection so it goes there
            item.IsExpanded = true;
            item.IsSelected = true;
        }

        #region export: CSV, Xml
        /// <summary>
        /// Exports the current tree to CSV
        /// </summary>
        /// <param name="fileName"></param>
        internal void ExportCSV(String fileName)
        {
            StringBuilder builder = new StringBuilder();
            // With nothing in the tree, the method returns before any file is created or
            // overwritten.
            if (tvScan.Items.Count == 0)
            {
                return;
            }

            TreeViewItemViewModel item = tvScan.Items[0] as TreeViewItemViewModel;
            // Three header lines and a blank line come before the column row. The column row
            // separates names with ", ", so it is not quoted like the data rows.
            builder.AppendLine("Drive Space Mapper export generated on: " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToShortTimeString());
            builder.AppendLine("Selected source: " + item.FullName);
            builder.AppendLine();
            builder.AppendLine("File Path and name, File name, Size, Space Occupied, Date modified, Type (File|Folder)");
            ExportCSV(item.Item, builder);

            // File.CreateText replaces an existing file at this path.
            StreamWriter output = File.CreateText(fileName);
            output.Write(builder.ToString());
            output.Flush();
            output.Close();
            output.Dispose();
        }

        /// <summary>
        /// Recursively adds to the CSV builder for each item, 1 line per item
        /// </summary>
        /// <param name="root"></param>
        /// <param name="builder"></param>
        private void ExportCSV(ItemInfoBase root, StringBuilder builder)
        {
            // Items without a children collection end the recursion. The root itself gets no line
            // of its own in the CSV, only its descendants do.
            if (root.Children == null)
            {
                return;
            }

            // The lock is held while the whole subtree is written, so locks are taken parent
            // first, then child, down the tree. Each folder's own items are listed, followed by a
            // blank line, then each child's subtree. For example, for C:\ containing A and B, the
            // output is the lines for A and B, a blank line, then A's contents, then B's.
            lock (root.Children)
            {
                foreach (ItemInfoBase item in root.Children)
                {
                    builder.Append(CsvField(item.FullName));
                    builder.Append(",");
                    builder.Append(CsvField(item.Label));
                    builder.Append(",");
                    builder.Append(item.FileSize);
                    builder.Append(",");
                    builder.Append(item.OccupiedSpace);
                    builder.Append(",");
                    // The date uses the current culture's short date and time formats, so the text
                    // varies by machine.
                    builder.Append(item.DateModified.ToShortDateString() + " " + item.DateModified.ToShortTimeString());
                    builder.Append(",");
                    builder.Append((item.Icon == IconIndex.GenericFile) ? "File" : "Folder");
                    builder.AppendLine();
                }

                // The blank line separates one folder's group of items from the next group in the
                // output.
                builder.AppendLine();

                foreach (ItemInfoBase item in root.Children)
                {
                    ExportCSV(item, builder);
                }
            }
        }

        /// <summary>
        /// Quotes a CSV field, so that commas and quotes in it stay inside its column
        /// </summary>
        /// <param name="value"></param>
        private static string CsvField(string value)
        {
            // Wraps the value in double quotes and doubles any inner quote, so that commas stay
            // inside the column. For example, the value a"b,c becomes "a""b,c". The value must not
            // be null.
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Exports the current tree to Xml
        /// </summary>
        /// <param name="fileName"></param>
        internal void ExportXml(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            // With nothing in the tree, no file is written.
            if (tvScan.Items.Count == 0)
            {
                return;
            }

            TreeViewItemViewModel item = tvScan.Items[0] as TreeViewItemViewModel;
            XmlElement rootElement = doc.CreateElement("DriveSpaceMapper");
            XmlElement infoElement = doc.CreateElement("ScanInformation");
            XmlAttribute dtm = doc.CreateAttribute("DateTime");
            XmlAttribute loc = doc.CreateAttribute("Location");
            // The XML export uses the short date, while the CSV header uses the long date.
            dtm.InnerText = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
            loc.InnerText = item.FullName;
            infoElement.Attributes.Append(dtm);
            infoElement.Attributes.Append(loc);
            rootElement.AppendChild(infoElement);
            doc.AppendChild(rootElement);
            
            // Unlike the CSV export, the scanned root is written here as its own element. It is a
            // sibling of ScanInformation, and its descendants are nested under it.
            ExportXml(item.Item, doc, rootElement);

            // XmlDocument.Save overwrites an existing file at this path.
            doc.Save(fileName);
        }

        /// <summary>
        /// Recursively adds to the Xml document for each item
        /// </summary>
        /// <param name="itemInfoBase"></param>
        /// <param name="doc"></param>
        /// <param name="rootElement"></param>
        private void ExportXml(ItemInfoBase itemInfoBase, XmlDocument doc, XmlElement rootElement)
        {
            XmlElement childElement;
            // The element name comes from the runtime type (Indexer.FileInfo versus anything
            // else), whereas the CSV "Type" column comes from Icon.
            if (itemInfoBase is Indexer.FileInfo)
            {
                childElement = doc.CreateElement("File");
            }
            else
            {
                childElement = doc.CreateElement("Folder");
            }

            XmlAttribute fileSize = doc.CreateAttribute("FileSize");
            fileSize.InnerText = itemInfoBase.FileSize.ToString();

            XmlAttribute spaceOccupied = doc.CreateAttribute("SpaceOccupied");
            spaceOccupied.InnerText = itemInfoBase.OccupiedSpace.ToString();

            XmlAttribute fullName = doc.CreateAttribute("FullName");
            fullName.InnerText = itemInfoBase.FullName;

            XmlAttribute displayName = doc.CreateAttribute("Name");
            displayName.InnerText = itemInfoBase.Label;

            XmlAttribute status = doc.CreateAttribute("Status");
            status.InnerText = itemInfoBase.Status.ToString();

            // Attributes are written in this order, not in the order they were created: Name,
            // FileSize, SpaceOccupied, FullName, Status.
            childElement.Attributes.Append(displayName);
            childElement.Attributes.Append(fileSize);
            childElement.Attributes.Append(spaceOccupied);
            childElement.Attributes.Append(fullName);
            childElement.Attributes.Append(status);

            rootElement.AppendChild(childElement);
            if (itemInfoBase.Children != null)
            {
                // The parent's lock is held while each child locks its own collection, so the
                // whole subtree stays stable during the export.
                lock (itemInfoBase.Children)
                {
                    foreach (ItemInfoBase child in itemInfoBase.Children)
                    {
                        ExportXml(child, doc, childElement);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Navigates back when the mouse back button is pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // XButton1 is the mouse back button. Because this is a Preview (tunnelling) handler,
            // it runs before child controls see the press, and Handled stops them from acting on
            // it.
            if (e.XButton1 == MouseButtonState.Pressed)
            {
                this.bcbBackTrack.ForceTrackBack();
                e.Handled = true;
            }
        }        
    }

    /// <summary>
    /// Arguments of the ScanningFinished event
    /// </summary>
    public class ScanningFinishedEventArgs : EventArgs
    {
    }
}
