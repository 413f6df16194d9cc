/*
 * Settings screen whose buttons open the balance-number and signal-power-number windows, owned by
 * the main window, or replace the main view's content area with the channel settings screen. Each
 * time it loads, it puts the modem back into normal mode.
 */
using SharedCore.Devices;
using System.Windows;
using System.Windows.Controls;

namespace CellularMeter.Views.Screens
{
    /// <summary>
    /// Логика взаимодействия для SettingsControl.xaml
    /// </summary>
    public partial class SettingsControl : UserControl
    {
        public SettingsControl(MainView view)
        {
            InitializeComponent();

            btnBalance.Click += (s, e) => { BalanceNumbersWin w = new BalanceNumbersWin() { Owner = MainView.Instance }; w.Show(); };

            btnSignalPower.Click += (s, e) => { CheckPowerNumbersWin w = new CheckPowerNumbersWin() { Owner = MainView.Instance }; w.Show(); };

            btnChanels.Click += (s, e) => { view.ccContent.Content = new ChannelsSettingsControl(view); };

            Loaded += SettingsControl_Loaded;
        }

        void SettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
            MainView.CurrentModem.SwitchMode(SIM5320.Modes.Normal); //if worked in another mode - return to normal
        }
    }
}
