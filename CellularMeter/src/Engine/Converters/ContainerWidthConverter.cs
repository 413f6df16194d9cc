/*
 * One-way converter that shortens a bound double by a fixed 30, so 400 becomes 370. The value must
 * be a boxed double, and converting back throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace CellularMeter.Engine.Converters
{
    public class ContainerWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (double)value - 30;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
