/*
 * Maps a scanning status to the pack URI of its status icon for WPF bindings. GetUriForStatus can
 * also be called directly from code.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using PelsaNo.DriveSpaceMapper.Indexer;

namespace PelsaNo.DriveSpaceMapper
{
    class ScanningStatusToIconUri : IValueConverter
    {
        /// <summary>
        /// Pack URIs to images compiled into the DriveSpaceMapper assembly. A renamed or moved
        /// image file breaks the icon when it loads, not at compile time.
        /// </summary>
        const string URI_ICON_STATUS_PENDING = "pack://application:,,,/DriveSpaceMapper;component/images/Icons/statusPending.png";
        const string URI_ICON_STATUS_INPROGRESS = "pack://application:,,,/DriveSpaceMapper;component/images/Icons/statusScanning.png";
        const string URI_ICON_STATUS_FINISHED = "pack://application:,,,/DriveSpaceMapper;component/images/Icons/statusFinished.png";
        const string URI_ICON_STATUS_ACCESSVIOLATION = "pack://application:,,,/DriveSpaceMapper;component/images/Icons/statusAccessDenied.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null status yields no icon rather than a cast exception.
            if (value == null) return null;
            return GetUriForStatus((ScanningStatus)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Both scanning phases, GatheringNames and CalculatingSize, share the in-progress icon. A
        /// status not listed here leaves the result null, so no image is shown. A new Uri is
        /// created on each call.
        /// </summary>
        public static Uri GetUriForStatus(ScanningStatus status)
        {
            Uri result = null;
            switch (status)
            {
                case ScanningStatus.AccessDenied:
                    result = new Uri(ScanningStatusToIconUri.URI_ICON_STATUS_ACCESSVIOLATION);
                    break;
                case ScanningStatus.Finished:
                    result = new Uri(ScanningStatusToIconUri.URI_ICON_STATUS_FINISHED);
                    break;
                case ScanningStatus.GatheringNames:
                case ScanningStatus.CalculatingSize:
                    result = new Uri(ScanningStatusToIconUri.URI_ICON_STATUS_INPROGRESS);
                    break;
                case ScanningStatus.Pending:
                    result = new Uri(ScanningStatusToIconUri.URI_ICON_STATUS_PENDING);
                    break;
            }
            return result;
        }
    }
}
