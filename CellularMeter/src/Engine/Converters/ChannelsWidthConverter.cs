/*
 * One-way converter that ignores the bound value and splits the width of the StackPanel passed as
 * parameter evenly among its children. Converting back throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CellularMeter.Engine.Converters
{
    public class ChannelsWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            StackPanel sp = (StackPanel)parameter;

            // A panel 300 wide with 4 children gives 75 per child.
            return sp.Width / sp.Children.Count;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
