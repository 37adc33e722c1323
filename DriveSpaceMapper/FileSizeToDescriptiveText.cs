/*
 * One-way binding converter that formats a boxed long byte count with digit grouping and no
 * decimals, e.g. 1234567 as "1,234,567" under en-US. A null value gives an empty string, and a
 * boxed int fails the unboxing cast.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using PelsaNo.DriveSpaceMapper.Indexer;

namespace PelsaNo.DriveSpaceMapper
{
    class FileSizeToDescriptiveText : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "";
            }
            return ((long)value).ToString("N0", CultureInfo.CurrentCulture.NumberFormat);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
