/*
 * One-way converter that wraps a bound Color in a new SolidColorBrush on every call, so Color
 * properties can feed brush properties. Converting back throws.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace CellularMeter.Engine.Converters
{
    public class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new SolidColorBrush((Color)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
