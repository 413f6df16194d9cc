/*
 * One-way converter that subtracts a fixed 36 from a bound double, so 300 becomes 264. Converting
 * back throws.
 */
using System;
using System.Windows.Data;

namespace CellularMeter.Engine.Converters
{
    class ChannelsHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a boxed double, or the cast fails.
            return (double)value - 36;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
