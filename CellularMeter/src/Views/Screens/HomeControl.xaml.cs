/*
 * Lets the user pick one of six SIM slots and a radio band, applies each choice to the modem and
 * persists it in Settings. The constructor restores both selections before attaching their
 * SelectionChanged handlers, so restoring them sends nothing to the modem. Band changes also turn
 * MainView's channel and easy-scan buttons on for GSM bands and off for 3G bands. When the screen
 * loads, the modem goes to Nop. Operator names reported by the modem are written into the selected
 * slot's label.
 */
using CellularMeter.Engine;
using SharedCore.Devices;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace CellularMeter.Views.Screens
{
    /// <summary>
    /// Interaction logic for HomeControl.xaml
    /// </summary>
    public partial class HomeControl : UserControl
    {
        SIM5320 CurrentModem;
        public HomeControl(SIM5320 CurrentModem)
        {
            InitializeComponent();
            // The label list must hold exactly one entry per combo item. Any other count resets
            // all six labels to their defaults, and any stored operator names are lost.
            if (Settings.Current.SIMOperators == null || Settings.Current.SIMOperators.Count != 6)
            {
                Settings.Current.SIMOperators = new List<string> { "SIM 1", "SIM 2", "SIM 3", "SIM 4", "SIM 5", "SIM 6" };
            }
            cbxSIM.SelectedIndex = Settings.Current.SelectedSim;
            // Indexes items 0 to 5, so cbxSIM needs at least six items.
            for (int i = 0; i < 6; i++)
            {
                (cbxSIM.Items[i] as ComboBoxItem).Content = Settings.Current.SIMOperators[i];
            }
            this.CurrentModem = CurrentModem;
            CurrentModem.SIMOperatorDetected += new SIM5320.ModemEventHandler<string>(CurrentModem_SIMOperatorDetected);
            // Leaving the screen unsubscribes it, so only the screen shown handles the modem's events.
            this.Unloaded += (s, e) =>
            {
                CurrentModem.SIMOperatorDetected -= CurrentModem_SIMOperatorDetected;
            };
            cbxSIM.SelectionChanged += delegate
            {
                Settings.Current.SelectedSim = cbxSIM.SelectedIndex;
                // Slots are one-based for the modem. For example, combo index 2 sends
                // SwitchSimCard(3, false).
                CurrentModem.SwitchSimCard(Settings.Current.SelectedSim + 1,false);
                Settings.Save();
            };
            // Sets the combo box and MainView to match the saved band. A mode not listed here
            // leaves the combo box and the buttons as they are.
            switch (Settings.Current.Mode)
            {
                case SIM5320.NetworkMode.EGSM900:
                    cbxRange.SelectedIndex = 0;
                    MainView.Instance.btnChannels.IsEnabled = true;
                    MainView.Instance.btnEasyScan.IsEnabled = true;
                    MainView.Instance.txtMode.Text = "EGSM900";
                    break;
                case SIM5320.NetworkMode.DCS1800:
                    cbxRange.SelectedIndex = 1;
                    MainView.Instance.btnChannels.IsEnabled = true;
                    MainView.Instance.btnEasyScan.IsEnabled = true;
                    MainView.Instance.txtMode.Text = "DCS1800";
                    break;
                case SIM5320.NetworkMode.WcdmaI2100:
                    cbxRange.SelectedIndex = 2;
                    MainView.Instance.btnChannels.IsEnabled = false;
                    MainView.Instance.btnEasyScan.IsEnabled = false;
                    MainView.Instance.txtMode.Text = "3G-2100";
                    break;
                case SIM5320.NetworkMode.WcdmaVIII900:
                    cbxRange.SelectedIndex = 3;
                    MainView.Instance.btnChannels.IsEnabled = false;
                    MainView.Instance.btnEasyScan.IsEnabled = false;
                    MainView.Instance.txtMode.Text = "3G-900";
                    break;
            }
            cbxRange.SelectionChanged += delegate
            {
                // EGSM900 is the fallback. If the index is outside 0 to 3, for example -1, EGSM900
                // is still sent and saved, but the buttons and mode text stay unchanged.
                SIM5320.NetworkMode mode = SIM5320.NetworkMode.EGSM900;
                switch (cbxRange.SelectedIndex)
                {
                    case 0:
                        mode = SIM5320.NetworkMode.EGSM900;
                        MainView.Instance.btnChannels.IsEnabled = true;
                        MainView.Instance.btnEasyScan.IsEnabled = true;
                        MainView.Instance.txtMode.Text = "EGSM900";
                        break;
                    case 1:
                        mode = SIM5320.NetworkMode.DCS1800;
                        MainView.Instance.btnChannels.IsEnabled = true;
                        MainView.Instance.btnEasyScan.IsEnabled = true;
                        MainView.Instance.txtMode.Text = "DCS1800";
                        break;
                    case 2:
                        mode = SIM5320.NetworkMode.WcdmaI2100;
                        MainView.Instance.btnChannels.IsEnabled = false;
                        MainView.Instance.btnEasyScan.IsEnabled = false;
                        MainView.Instance.txtMode.Text = "3G-2100";
                        break;
                    case 3:
                        mode = SIM5320.NetworkMode.WcdmaVIII900;
                        MainView.Instance.btnChannels.IsEnabled = false;
                        MainView.Instance.btnEasyScan.IsEnabled = false;
                        MainView.Instance.txtMode.Text = "3G-900";
                        break;
                }
                // The modem is switched before the choice is saved, so a throwing switch leaves
                // the old band in Settings.
                CurrentModem.SwitchNetworkMode(mode);
                Settings.Current.Mode = mode;
                Settings.Save();
            };
            this.Loaded += new RoutedEventHandler(HomeControl_Loaded);
        }

        /// <summary>
        /// Coming back to this screen puts the modem into Nop mode, which takes it out of whatever
        /// mode the previous screen set.
        /// </summary>
        void HomeControl_Loaded(object sender, RoutedEventArgs e)
        {
            CurrentModem.SwitchMode(SIM5320.Modes.Nop);
            MainView.Instance.StatusMessage("Пожалуйста подождите...", 3000);

        }

        /// <summary>
        /// The name is stored under whichever slot is selected when the queued action runs. For
        /// example, index 1 and name "X" give the label "SIM 2  X", with two spaces. The change is
        /// saved and shown in both the combo box and MainView.
        /// </summary>
        void CurrentModem_SIMOperatorDetected(string operatorName)
        {
            this.Dispatcher.BeginInvoke(
            new Action(() =>
            {
                Settings.Current.SIMOperators[Settings.Current.SelectedSim] = "SIM " + (Settings.Current.SelectedSim + 1) + "  " + operatorName;
                Settings.Save();
                (cbxSIM.Items[Settings.Current.SelectedSim] as ComboBoxItem).Content = Settings.Current.SIMOperators[Settings.Current.SelectedSim];
                MainView.Instance.txtOperator.Text = operatorName;
               
            })
            );
        }
    }
}
