/*
 * Binding converter that hides the status icon once scanning is Finished and shows it for every
 * other status and for null. Hidden keeps the icon's layout space, so the row does not shift when
 * the icon disappears.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using PelsaNo.DriveSpaceMapper.Indexer;

namespace PelsaNo.DriveSpaceMapper
{
    class ScanningStatusToIconVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility visibility = Visibility.Visible;
            if (value != null)
            {
                var status = (ScanningStatus)value;
                if (status == ScanningStatus.Finished)
                {
                    visibility = Visibility.Hidden;
                }
            }
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
