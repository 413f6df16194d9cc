/*
 * Battery indicator whose Update picks a fill colour from the charge percent. It then, on the UI
 * thread, sets the level bar width, the voltage and percent text, and the visibility of the
 * charging badge.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace CellularMeter.Views.UserControls
{
    /// <summary>
    /// Логика взаимодействия для BatteryControl.xaml
    /// </summary>
    public partial class BatteryControl : UserControl
    {
        public void Update(int lvl, double volt, bool isCharging)
        {
            Color fillColor = Colors.Red;

            // The colour bands are 80 and up green, 50 to 79 orange, 30 to 49 orange-red, and
            // below 30 red, including negative levels.
            if (lvl >= 80)
                fillColor = Colors.Green;
            if (lvl < 80 && lvl >= 50)
                fillColor = Colors.Orange;
            if (lvl < 50 && lvl >= 30)
                fillColor = Colors.OrangeRed;
            if (lvl < 30)
                fillColor = Colors.Red;

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                rcLevel.Fill = new SolidColorBrush(fillColor);
                // Integer arithmetic maps 100% to a 39-unit bar: 75 gives 2925 / 100 = 29. A
                // negative level is drawn by its magnitude.
                rcLevel.Width = Math.Abs(lvl) * 39 / 100;
                txtVolt.Text = volt.ToString() + "V (" + lvl + "%)";
                if (isCharging)
                    brdCharging.Visibility = System.Windows.Visibility.Visible;
                else
                    brdCharging.Visibility = System.Windows.Visibility.Hidden;
            }));
        }

        public BatteryControl()
        {
            InitializeComponent();
        }
    }
}
