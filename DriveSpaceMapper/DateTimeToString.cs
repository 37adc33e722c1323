/*
 * One-way binding converter that shows a DateTime as the current culture's short date and short
 * time joined by a space. A null value becomes an empty string, and any other non-DateTime value
 * throws on the cast.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using PelsaNo.DriveSpaceMapper.Indexer;

namespace PelsaNo.DriveSpaceMapper
{
    class DateTimeToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "";
            }
            var date = (DateTime)value;
            return date.ToShortDateString() + " " + date.ToShortTimeString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
