/*
 * Keeps an ordered trail of tree view items, shown through pnlContainer, in which the last entry
 * is the current one. Clicking an entry, or calling ForceTrackBack to step back one entry, removes
 * every entry after the chosen one and then raises TrackBackSelected with that entry. AddItem
 * moves an item that is already in the trail to the end instead of adding it twice. A converter
 * also turns a ScanningStatus into an enabled flag, which is false while the status is Pending or
 * CalculatingSize.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PelsaNo.DriveSpaceMapper.Indexer;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Input;

namespace PelsaNo.DriveSpaceMapper
{
    /// <summary>
    /// Interaction logic for BreadCrumbBar.xaml
    /// </summary>
    public partial class BreadCrumbBar : UserControl
    {
        public event TreeViewItemViewModelSelectedEventHandler TrackBackSelected;

        /// <summary>
        /// Set as ItemsSource in the constructor, so adding or removing entries here updates the
        /// bar directly.
        /// </summary>
        ObservableCollection<TreeViewItemViewModel> mItems = new ObservableCollection<TreeViewItemViewModel>();

        public BreadCrumbBar()
        {
            InitializeComponent();

            pnlContainer.ItemsSource = mItems;
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItemViewModel item = (sender as TextBlock).Tag as TreeViewItemViewModel;
            TrackBackToItem(item);
        }

        private void TrackBackToItem(TreeViewItemViewModel item)
        {
            // Keeps the chosen item and removes everything after it: with [A, B, C, D] and B
            // chosen, index is 2, so C and D are removed. An item that is not in the trail gives
            // IndexOf -1, so index is 0 and the whole trail is emptied.
            int index = mItems.IndexOf(item) + 1;
            while (mItems.Count > index)
            {
                mItems.RemoveAt(index);
            }
            // Raised only after the trimming, so handlers see a trail that already ends with the
            // chosen item.
            if (TrackBackSelected != null)
            {
                TreeViewItemViewModelSelectedEventArgs args = new TreeViewItemViewModelSelectedEventArgs();
                args.Item = item;
                TrackBackSelected(this, args);
            }
        }

        public void AddItem(TreeViewItemViewModel item)
        {
            // With [A, B, C], adding B gives [A, C, B].
            int index = mItems.IndexOf(item);
            if (index != -1)
            {
                mItems.RemoveAt(index);
            }
            mItems.Add(item);
        }

        public void RemoveItem(TreeViewItemViewModel item)
        {
            if (mItems.Contains(item))
            {
                mItems.Remove(item);
            }
        }

        internal void ForceTrackBack()
        {
            // The entry before the last one is the previous step: with [A, B, C] this tracks back
            // to B and leaves [A, B]. With fewer than two entries there is nothing to step back
            // to.
            if (mItems.Count < 2)
            {
                return;
            }
            int index = mItems.Count - 2;
            TrackBackToItem(mItems[index]);
        }
    }

    public class TreeViewItemViewModelSelectedEventArgs : EventArgs
    {
        public TreeViewItemViewModel Item { get; set; }
    }

    class ScanningStatusToTreeViewItemEnabled : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null passes through unchanged, and any other value must be a ScanningStatus or the
            // cast throws.
            if (value == null) return null;
            ScanningStatus status = (ScanningStatus)value;
            if (status == ScanningStatus.Pending || status == ScanningStatus.CalculatingSize)
            {
                return false;
            }
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
