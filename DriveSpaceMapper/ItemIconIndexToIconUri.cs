/*
 * One-way binding converter that turns an IconIndex into a pack URI for one of two bundled images,
 * a generic file or a generic folder.
 */
using System;
using System.Windows.Data;
using PelsaNo.DriveSpaceMapper.Indexer;

namespace PelsaNo.DriveSpaceMapper
{
    class ItemIconIndexToIconUri : IValueConverter
    {
        const string URI_ICON_INDEX_GENERICFILE = @"pack://application:,,,/DriveSpaceMapper;component/images/Icons/iconFile.png";
        const string URI_ICON_INDEX_GENERICFOLDER = @"pack://application:,,,/DriveSpaceMapper;component/images/Icons/iconFolder.png";
       
        public object Convert(Object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // sanity check
            if (value == null) return null;

            // A non-null value that is not an IconIndex makes this cast throw.
            return GetUriForIconIndex((IconIndex)value);
        }

        public object ConvertBack(Object value, Type destination, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back is never supported, so any binding that uses this converter must be
            // one-way.
            throw new NotImplementedException();
        }

        /// <summary>
        /// An IconIndex other than GenericFolder or GenericFile yields null, the same result as a
        /// null input.
        /// </summary>
        public static Uri GetUriForIconIndex(IconIndex index)
        {
            Uri retval = null;

            switch (index)
            {
                case IconIndex.GenericFolder:
                    retval = new Uri(URI_ICON_INDEX_GENERICFOLDER);
                    break;
                case IconIndex.GenericFile:
                    retval = new Uri(URI_ICON_INDEX_GENERICFILE);
                    break;
            }

            return retval;
        }
    }
}
