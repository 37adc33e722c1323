/*
 * Lays out TreeMapItem rectangles on a canvas in proportion to their OccupiedSpace, and nests
 * further TreeMapLevel instances inside the items down to App.Settings.TreeMapDepth. Changes to
 * Items, changes to an item's size or label, and canvas resizes all start a one-shot timer. When
 * the timer fires, the items are sorted and limited on the UI thread according to the App
 * settings, and then redrawn. A redraw releases the previous nested levels, computes the
 * rectangles row by row, and builds one Border and Grid per item. Only the top level (Depth 0)
 * gets icons, tooltips and click selection; a selection is shown as a translucent Border appended
 * to the item's Grid and is reported through SelectedItemChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PelsaNo.DriveSpaceMapper.Indexer;
using PelsaNo.DriveSpaceMapper.TreeMap;
using System.Collections.Specialized;
using System.Timers;

namespace PelsaNo.DriveSpaceMapper
{
    /// <summary>
    /// Interaction logic for TreeMapLevel.xaml
    /// </summary>
    public partial class TreeMapLevel : UserControl
    {
        public event TreeMapSelectedItemChangedHandler SelectedItemChanged;

        bool mStillScanning = true;
        /// <summary>
        /// One-shot countdown that coalesces redraws: a Start while the timer is already enabled
        /// does not restart it, so a burst of changes within 250 ms produces one redraw.
        /// </summary>
        Timer mTimer = new Timer(250);
        /// <summary>
        /// Holds every item callers add; mItems is the sorted and limited copy that is rebuilt from
        /// it on each redraw and used for layout and drawing.
        /// </summary>
        ObservableCollection<TreeMapItem> mUnfilteredItems = new ObservableCollection<TreeMapItem>();
        List<TreeMapItem> mItems = new List<TreeMapItem>();
        TreeMapItem mSelectedItem;
        int mDepth;
        List<TreeMapLevel> mChildLevels = new List<TreeMapLevel>();     //nested levels drawn in the items

        public TreeMapLevel()
        {
            InitializeComponent();
            mUnfilteredItems.CollectionChanged += new NotifyCollectionChangedEventHandler(mUnfilteredItems_CollectionChanged);
            mTimer.Stop();
            mTimer.Elapsed += new ElapsedEventHandler(mTimer_Elapsed);
            mTimer.AutoReset = false;
            Focusable = true;
            cvsContainer.Focusable = true;
        }

        private void mTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (mTimer != null)
            {
                mTimer.Stop();
            }
            // System.Timers.Timer fires on a pool thread, so filtering and drawing are marshalled
            // to the UI thread. Invoke blocks the timer thread until both have finished.
            Dispatcher.Invoke(new ElapsedEventHandler(delegate(object timerSender, ElapsedEventArgs timerArgs) {
                FilterItems();
                DrawTreeMap();
            }), sender, e);
        } 

        void mUnfilteredItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // New items are hooked so that a change to their size or label schedules a redraw.
            if (e.NewItems != null)
            {
                foreach (TreeMapItem item in e.NewItems)
                {
                    item.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(item_PropertyChanged);
                }
            }
            if (e.OldItems != null)
            {
                foreach(TreeMapItem item in e.OldItems)
                {
                    // A new delegate for the same target and method matches the earlier
                    // subscription, so this removes it.
                    item.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(item_PropertyChanged);
                }
            }

            TriggerRedraw();
            
            // An emptied collection clears the selection, which also raises SelectedItemChanged
            // with a null new item.
            if (mUnfilteredItems.Count == 0)
            {
                SelectedItem = null;
            }
        }

        private void FilterItems()
        {
            // Without settings, mItems stays as it was from the last redraw.
            if (App.Settings == null)
            {
                return;
            }
            List<TreeMapItem> unfiltered = new List<TreeMapItem>();
            // OrderBy does the sorting; AsOrdered keeps that order when the parallel query is
            // materialised. A sort value that matches none of the cases leaves the list empty, so
            // nothing is drawn.
            switch (App.TreeMapSorting)
            {
                case TreeMapSortBy.Date:
                    unfiltered = mUnfilteredItems.OrderByDescending(item => item.DateModified).AsParallel<TreeMapItem>().AsOrdered().ToList();
                    break;
                case TreeMapSortBy.Name:
                    unfiltered = mUnfilteredItems.OrderBy(item => item.Label).AsParallel<TreeMapItem>().AsOrdered().ToList();
                    break;
                case TreeMapSortBy.Size:
                    unfiltered = mUnfilteredItems.OrderByDescending(item => item.FileSize).AsParallel<TreeMapItem>().AsOrdered().ToList();
                    break;
            }

            // A positive filter keeps only the first N items after sorting; for example, a filter
            // of 20 with a size sort shows the 20 largest items. Zero or a negative value keeps
            // all items.
            if (App.Settings.TreeMapFilter > 0)
            {
                mItems = unfiltered.Take(App.Settings.TreeMapFilter).ToList();
            }
            else
            {
                mItems = unfiltered;
            }

            // True while any shown item is neither Finished nor AccessDenied; while it is true,
            // DrawTreeMap draws no nested levels.
            mStillScanning = mItems.FindAll(item => item.Status != ScanningStatus.Finished && item.Status != ScanningStatus.AccessDenied).Count > 0;

        }

        void item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only these properties change the layout or the text. The membership check runs on
            // the UI thread and Invoke waits for it, so triggerRedraw is set before it is tested,
            // and items that have already left the collection do not start a redraw.
            if (e.PropertyName == "FileSize" || e.PropertyName == "OccupiedSpace" || e.PropertyName == "Label")
            {
                bool triggerRedraw = false;
                this.Dispatcher.Invoke(new Action(() =>
                    {
                        triggerRedraw = mUnfilteredItems.Contains(sender);
                    }));
                if (triggerRedraw)
                {
                    TriggerRedraw();
                }
            }
        }

        public ObservableCollection<TreeMapItem> Items
        {
            get { return mUnfilteredItems; }
        }

        public void TriggerRedraw()
        {
            if (mTimer != null)
            {
                // Nested levels released by ReleaseChildLevels have disposed timers, so late
                // redraw requests from them are ignored here.
                try
                {
                    mTimer.Start();
                }
                catch (ObjectDisposedException) { }
            }
        }

        void DrawTreeMap()
        {
            // A zero size means the control is not laid out yet; the canvas SizeChanged handler
            // triggers the redraw later.
            if (ActualHeight == 0)
            {
                return;
            }
            if (ActualWidth == 0)
            {
                return;
            }
            // Old nested levels are released first, so their timers and item subscriptions stop
            // before their elements are dropped from the canvas.
            ReleaseChildLevels();
            cvsContainer.Children.RemoveRange(0, cvsContainer.Children.Count);
            CalculateSizes();

            ItemIconIndexToIconUri iconConverter = Resources["myItemIconIndexToIconUri"] as ItemIconIndexToIconUri;
            foreach (TreeMapItem item in mItems)
            {
                // Depth 0 gives a 1 px border after the halving below, depth 1 gives 0.5 px, and
                // depth 2 or more gives no border.
                int borderThickness = Math.Max(0, 2 - Depth);
                Border itemBorder = new Border();
                itemBorder.Tag = item;
                LinearGradientBrush backgroundBrush = new LinearGradientBrush(Colors.DeepSkyBlue, Colors.AliceBlue, 0);
                // Only the top level handles the mouse. Its Border contains the nested levels, so
                // hover and clicks over nested items still reach these handlers.
                if (Depth == 0)
                {
                    itemBorder.MouseEnter += new MouseEventHandler(itemBorder_MouseEnter);
                    itemBorder.MouseMove += new MouseEventHandler(itemBorder_MouseMove);
                    itemBorder.MouseLeave += new MouseEventHandler(itemBorder_MouseLeave);
                    itemBorder.MouseDown += new MouseButtonEventHandler(itemBorder_MouseDown);
                }
                backgroundBrush.Opacity = 0.5;
                itemBorder.Background = backgroundBrush;
                Grid childContainer = new Grid();
                ColumnDefinition col0 = new ColumnDefinition();
                ColumnDefinition col1 = new ColumnDefinition();
                ColumnDefinition col2 = new ColumnDefinition();
                // The label panel sits in the Auto middle column, and the two star columns split
                // the leftover width 45:55, which places the label slightly left of centre.
                col1.Width = GridLength.Auto;
                col0.Width = new GridLength(45, GridUnitType.Star);
                col2.Width = new GridLength(55, GridUnitType.Star);
                childContainer.ColumnDefinitions.Add(col0);
                childContainer.ColumnDefinitions.Add(col1);
                childContainer.ColumnDefinitions.Add(col2);
                itemBorder.Child = childContainer;

                StackPanel itemDisplayPanel = new StackPanel();
                itemDisplayPanel.Orientation = Orientation.Horizontal;

                //Add icon if item is from root
                Image im = new Image();
                if (Depth == 0)
                {
                    im.BeginInit();
                    im.Source = new BitmapImage(iconConverter.Convert(item.Icon, typeof(Uri), null, System.Globalization.CultureInfo.CurrentCulture) as Uri);
                    im.MaxHeight = 48;
                    im.MinHeight = 6;
                    im.EndInit();
                    // The icon stays hidden until im_SizeChanged finds it at least 6 by 6.
                    im.Visibility = Visibility.Hidden;
                    im.SizeChanged += new System.Windows.SizeChangedEventHandler(im_SizeChanged);
                    itemDisplayPanel.Children.Add(im);
                }

                TextBlock itemLabel = new TextBlock();

                itemBorder.Height = item.ActualRectangle.Height;
                itemBorder.Width = item.ActualRectangle.Width;
                cvsContainer.Children.Add(itemBorder);
                Canvas.SetLeft(itemBorder, item.ActualRectangle.Location.X);
                Canvas.SetTop(itemBorder, item.ActualRectangle.Location.Y);
                itemBorder.BorderThickness = new Thickness(borderThickness * 0.5);
                itemBorder.BorderBrush = Brushes.Black;
                // Adding the children to the new level fires its CollectionChanged, which
                // schedules that level's own redraw through its timer.
                if (Depth < App.Settings.TreeMapDepth && !mStillScanning)
                {
                    //Draw child TreeMap
                    TreeMapLevel child = new TreeMapLevel();
                    mChildLevels.Add(child);
                    item.LoadChildren();
                    foreach (TreeMapItem childItem in item.Children)
                    {
                        child.Items.Add(childItem);
                        // Setting a Depth above 0 also switches the child's timer to 1 ms, so
                        // nested levels redraw almost immediately.
                        child.Depth = Depth + 1;
                    }
                    childContainer.Children.Add(child);
                    // The nested level spans all three columns, so it fills the item. The label
                    // panel is added after it and therefore draws on top.
                    Grid.SetColumnSpan(child, childContainer.ColumnDefinitions.Count);
                }

                itemDisplayPanel.Children.Add(itemLabel);
                itemLabel.HorizontalAlignment = HorizontalAlignment.Center;
                itemLabel.VerticalAlignment = VerticalAlignment.Center;
                itemLabel.TextWrapping = TextWrapping.Wrap;
                childContainer.Children.Add(itemDisplayPanel);
                Grid.SetColumn(itemDisplayPanel, 1);
                // Top-level folders get a label 2.5 times the normal font size, in bold italic.
                itemLabel.FontSize = Depth == 0 && item.Icon == IconIndex.GenericFolder ? itemLabel.FontSize * 2.5 : itemLabel.FontSize;
                itemLabel.FontWeight = (Depth == 0 && item.Icon == IconIndex.GenericFolder) ? FontWeights.Bold : itemLabel.FontWeight;
                itemLabel.FontStyle = (Depth == 0 && item.Icon == IconIndex.GenericFolder) ? FontStyles.Italic : itemLabel.FontStyle;
                itemLabel.Text = item.Label;

                // Re-applies the highlight on a redraw. It is added after the label panel, so it
                // ends up as the Grid's last child.
                if (item.IsSelected)
                {
                    HighlightItem(childContainer);
                }
            }
        }

        /// <summary>
        /// Lets go of the nested levels of the last drawing: they stop redrawing and listening to their items
        /// </summary>
        private void ReleaseChildLevels()
        {
            foreach (TreeMapLevel child in mChildLevels)
            {
                child.ReleaseChildLevels();
                // Disposing the timer makes later Start or Interval calls on that level throw
                // ObjectDisposedException, which TriggerRedraw and Depth catch.
                child.mTimer.Dispose();
                // Items are removed one at a time rather than cleared, because a Clear raises a
                // Reset with no OldItems, and the item handlers would then stay attached.
                while (child.Items.Count > 0)
                {
                    child.Items.RemoveAt(child.Items.Count - 1);    //unhooks the item
                }
            }
            mChildLevels.Clear();
        }

        private void im_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            Image image = sender as Image;
            // 6 matches the image's MinHeight, so a squeezed icon stays hidden.
            if (image.ActualHeight >= 6 && image.ActualWidth >= 6)
            {
                image.Visibility = Visibility.Visible;
            }
        }

        void itemBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                SelectedItem = (sender as Border).Tag as TreeMapItem;
            }
        }

        public TreeMapItem SelectedItem
        {
            get { return mSelectedItem; }
            set {
                // The old item is unmarked and its highlight removed, then the new item is marked
                // and highlighted, and the event is raised last. Assigning the current item again
                // removes and re-adds its highlight and still raises the event.
                TreeMapSelectedItemChangedEventArgs args = new TreeMapSelectedItemChangedEventArgs();
                args.OldSelectedItem = mSelectedItem;
                if (mSelectedItem != null)
                {
                    mSelectedItem.IsSelected = false;
                    // Matches by Tag reference among this canvas's direct children only, so
                    // borders drawn by nested levels are not searched.
                    IEnumerable<FrameworkElement> selectedControls = from item in cvsContainer.Children.Cast<FrameworkElement>() where item.Tag == mSelectedItem && item is Border select item;
                    foreach (Border b in selectedControls)
                    {
                        Grid childContainer = b.Child as Grid;
                        // This relies on the highlight being the Grid's last child, which holds
                        // because HighlightItem always appends it after the label panel and any
                        // nested level.
                        childContainer.Children.RemoveAt(childContainer.Children.Count - 1); // remove the "selected" Border element
                    }
                }
                mSelectedItem = value;
                if (mSelectedItem != null)
                {
                    mSelectedItem.IsSelected = true;
                    IEnumerable<FrameworkElement> selectedControls = from item in cvsContainer.Children.Cast<FrameworkElement>() where item.Tag == mSelectedItem && item is Border select item;
                    foreach (Border b in selectedControls)
                    {
                        Grid childContainer = b.Child as Grid;
                        HighlightItem(childContainer);
                    }
                }
                args.NewSelectedItem = mSelectedItem;
                if (SelectedItemChanged != null)
                {
                    SelectedItemChanged (this, args);
                }

            }
        }

        private static void HighlightItem(Grid childContainer)
        {
            Border selectedItemBorder = new Border();     //stretches over the whole item, laid out or not
            childContainer.Children.Add(selectedItemBorder);
            Grid.SetColumnSpan(selectedItemBorder, childContainer.ColumnDefinitions.Count);
            // The system highlight colour at 0.2 opacity tints the item while its contents stay
            // visible.
            Brush b = new SolidColorBrush(SystemColors.HighlightColor);
            b.Opacity = 0.2;
            selectedItemBorder.Background = b;
        }

        void itemBorder_MouseMove(object sender, MouseEventArgs e)
        {
            imToolTip.DataContext = (sender as Border).Tag;
            txtToolTip.DataContext = (sender as Border).Tag;
            tt.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            // The tooltip follows the pointer, 10 px right of and below it, relative to the
            // hovered Border.
            tt.HorizontalOffset = e.GetPosition((IInputElement)sender).X + 10;
            tt.VerticalOffset = e.GetPosition((IInputElement)sender).Y + 10;
            tt.IsOpen = true;
        }

        void itemBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            tt.IsOpen = false;
        }

        void itemBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            imToolTip.DataContext = (sender as Border).Tag;
            txtToolTip.DataContext = (sender as Border).Tag;
            // Only MouseEnter sets PlacementTarget; MouseMove then only updates the data and the
            // offsets.
            tt.PlacementTarget = sender as Border;
            tt.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            tt.HorizontalOffset = e.GetPosition((IInputElement)sender).X + 10;
            tt.VerticalOffset = e.GetPosition((IInputElement)sender).Y + 10;
            tt.IsOpen = true;
        }

        public int Depth
        {
            get { return mDepth; }
            set { 
                mDepth = value;
                if (mDepth > 0)
                {
                    try
                    {
                        mTimer.Interval = 1d;
                    }
                    catch (ObjectDisposedException) { }
                }
            }
        }

        /// <summary>
        /// Divides the canvas into rows of items. For example, on a 300 by 200 canvas with
        /// fractions 0.5, 0.3 and 0.2, the layout starts horizontal. Item 0 alone gives a ratio of
        /// 1.714 and is accepted; adding item 1 gives 2.489, which is worse, so item 0 is placed at
        /// (0,0) as 300 by 100 and offSetY becomes 100. Items 1 and 2 then give ratios of 2.857 and
        /// 1.458 and are placed at (0,100) as 180 by 100 and at (180,100) as 120 by 100.
        /// </summary>
        private void CalculateSizes()
        {
            long totalSize = 0;
            foreach (TreeMapItem item in mItems)
            {
                totalSize += item.OccupiedSpace;
            }
            foreach (TreeMapItem item in mItems)
            {
                // Each item's share of the total occupied space decides its area.
                item.Fraction = (double)item.OccupiedSpace / (double)totalSize;
            }

            int startIndex = 0;
            int endIndex = 0;
            double aspectRatio = double.MaxValue;
            double offSetX = 0;
            double offSetY = 0;

            bool isVertical = DrawVertical(ActualHeight, ActualWidth);
            while (endIndex < mItems.Count)
                {
                    // Try
                    double temp = Try(startIndex, endIndex, isVertical);

                    // A worse ratio closes the current row without the item at endIndex. That item
                    // then starts the next row, and the orientation is recomputed from the space
                    // that is left.
                    if (temp > aspectRatio || temp < 0.25)
                    {
                        // Update Map
                        UpdatePositions(startIndex, endIndex, offSetX, offSetY, isVertical);

                        UpdateOffset(startIndex, ref offSetX, ref offSetY, isVertical);

                        // Swap Direction
                        isVertical = DrawVertical(ActualHeight - offSetY, ActualWidth - offSetX);

                        // Reset
                        aspectRatio = double.MaxValue;

                        // Start-Up
                        startIndex = endIndex;
                    }
                    else
                    {
                        // The widened row is kept, so the rectangle sizes Try computed become the
                        // current sizes and the next item is tried.
                        for (int i = startIndex; i <= endIndex; i++)
                        {
                            Rect old = mItems[i].ActualRectangle;
                            Rect newrect = new Rect(old.Location, mItems[i].TempCalculationRectangle.Size);
                            mItems[i].ActualRectangle = newrect;
                        }
                        // Reset Size
                        aspectRatio = temp;

                        endIndex++;
                    }
                }
                // Places the last open row, which the loop leaves without placing.
                UpdatePositions(startIndex, endIndex, offSetX, offSetY, isVertical);
            
        }

        private void UpdateOffset(int start, ref double offSetX, ref double offSetY, bool isVertical)
        {
            if (isVertical)
            {
                // Every item in a vertical row shares one width, and every item in a horizontal
                // row shares one height, so the first item of the row gives the step.
                offSetX = offSetX + mItems[start].ActualRectangle.Size.Width;
            }
            else
            {
                offSetY = offSetY + mItems[start].ActualRectangle.Size.Height;
            }
        }

        private void UpdatePositions(int start, int end, double offSetX, double offSetY, bool isVertical)
        {
            double x = 0;
            double y = 0;

            // end is exclusive. Items stack downward in a vertical row and left to right in a
            // horizontal row, starting at the offset.
            for (int i = start; i < end; i++)
                {
                    Rect old = mItems[i].ActualRectangle;
                    Rect newrect = new Rect(old.Location, mItems[i].ActualRectangle.Size);
                    newrect.Location = new Point(x + offSetX, y + offSetY);
                    mItems[i].ActualRectangle = newrect;

                    if (isVertical)
                    {
                        y += newrect.Height;
                    }
                    else
                    {
                        x += newrect.Width;
                    }
                }
        }

        private bool DrawVertical(double height, double width)
        {
            // Vertical only when the area is less than half as wide as it is tall; for example,
            // 100 by 300 gives 100 < 150, so it is vertical.
            return width < height / 2;
        }

        private double Try(int start, int end, bool isVertical)
        {
            double fraction = 0;
            double aspectRatio = 1;

            double height = 0;
            double width = 0;
            for (int i = start; i <= end; i++)
            {
                fraction += mItems[i].Fraction;
            }

            // The strip spans the full canvas height or width, and its thickness is its summed
            // fraction of the full canvas, so its area is that fraction of the whole canvas area.
            if (isVertical)
            {
                height = ActualHeight;
                width = fraction * ActualWidth;
            }
            else
            {
                height = fraction * ActualHeight;
                width = ActualWidth;
            }

            for (int i = start; i <= end; i++)
            {
                double tempHeight;
                double tempWidth;

                if (isVertical)
                {
                    tempHeight = height * mItems[i].Fraction / fraction;
                    tempWidth = width;
                }
                else
                {
                    tempHeight = height;
                    tempWidth = width * mItems[i].Fraction / fraction;
                }

                Rect r = new Rect(0, 0, tempWidth, tempHeight);
                mItems[i].TempCalculationRectangle = r;
                // Overwritten on each pass, so the returned ratio is that of the last item in the
                // range. Every item in the range gets a TempCalculationRectangle, which the accept
                // branch copies.
                aspectRatio = GetModifiedAspectRatio(tempHeight, tempWidth);
            }
            return aspectRatio;
        }

        private double GetModifiedAspectRatio(double tempHeight, double tempWidth)
        {
            // The result is 1 or more, and equals 1 when the width is 1.75 times the height; for
            // example, 175 by 100 gives 1. Shapes of that width-to-height ratio are therefore
            // preferred.
            return Math.Max((tempHeight * 1.75) / tempWidth, tempWidth / (tempHeight * 1.75));
        }

        private void cvsContainer_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            TriggerRedraw ();
        }

        private void cvsContainer_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }

    public class TreeMapSelectedItemChangedEventArgs: EventArgs
    {
        public TreeMapItem OldSelectedItem { get; set; }
        public TreeMapItem NewSelectedItem { get; set; }
    }
}
