/*
 * Signal quality screen that puts the modem into CSQ scan mode and turns each reported RSSI/BER
 * pair into a graph point, a bar height and two text readouts, applied on the UI thread. A call
 * button toggles a voice call to the number configured for the selected SIM. While the mode's call
 * flag stays set, a NO CARRIER event redials, so the call is kept up until the user drops it.
 */
using CellularMeter.Views.UserControls;
using SharedCore.Devices;
using SharedCore.Devices.Modes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CellularMeter.Views.Screens
{
    /// <summary>
    /// Логика взаимодействия для SignalQualityControl.xaml
    /// </summary>
    public partial class SignalQualityControl : UserControl
    {
        private SIM5320 CurrentModem;

        private System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<DateTime, int>> data = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<DateTime, int>>();

        public SignalQualityControl(SIM5320 CurrentModem, MainView mainView)
        {
            InitializeComponent();

            this.CurrentModem = CurrentModem;

            mainView.StatusMessage("Пожалуйста, подождите...", 4000);

            btnCall.Click += (s, e) =>
            {
                // The mode's flag decides the action, not the button text: with no call flagged it
                // dials and shows the hang-up label, otherwise it hangs up. The cast relies on the
                // mode set at the end of the constructor still being CSQScanMode.
                if (!(CurrentModem.CurrentMode as CSQScanMode).callAvalible)
                {
                    CallToNumber();
                    btnCall.Content = "Сброс";
                }
                else
                {
                    DropCall();
                    btnCall.Content = "Вызов";
                }
            };

            CurrentModem.CSQDataArrived += CurrentModem_CSQDataArrived;
            CurrentModem.CallNoCarrierReceived += CallNoCarrierReceived;
            // Leaving the screen unsubscribes it, so only the screen shown handles the modem's events.
            this.Unloaded += (s, e) =>
            {
                CurrentModem.CSQDataArrived -= CurrentModem_CSQDataArrived;
                CurrentModem.CallNoCarrierReceived -= CallNoCarrierReceived;
            };
            // Both handlers are attached before the mode is switched, so reports from the new mode
            // reach them. The loading indicator stays on until the first report is shown.
            CurrentModem.SwitchMode(SIM5320.Modes.CSQScan);
            MainView.Instance.LoadingStatus(true);
        }

        private void DropCall()
        {
            (CurrentModem.CurrentMode as CSQScanMode).callAvalible = false;
            // The flag is cleared before ATH0 is sent, so the NO CARRIER that follows does not
            // trigger a redial.
            CurrentModem.SendCommand("ATH0", 15000);
        }

        private void CallToNumber()
        {
            (CurrentModem.CurrentMode as CSQScanMode).callAvalible = true;
            // The number is read by reflection from a settings property named after the SIM:
            // SelectedSim 0 reads BerNumber1, and 1 reads BerNumber2.
            string str = (string)CellularMeter.Engine.Settings.Current.GetType().GetProperty("BerNumber" + (CellularMeter.Engine.Settings.Current.SelectedSim + 1)).GetValue(CellularMeter.Engine.Settings.Current, null);
            // An empty number or a single space dials nothing, but the flag has already been set.
            if (!string.IsNullOrEmpty(str) && str != " ")
            {
                // The trailing semicolon after ATD makes it a voice call.
                CurrentModem.SendCommand("ATD" + str + ";", 15000);
            }
        }

        private void CallNoCarrierReceived()
        {
            if ((CurrentModem.CurrentMode as CSQScanMode).callAvalible)
            {
                CallToNumber();
            }
        }

        private void CurrentModem_CSQDataArrived(string rssi, string ber)
        {
            int drssi = Convert.ToInt32(rssi);
            // 99 means the level is not known, as with no signal, and is shown as 0, the lowest.
            if (drssi == 99)
                drssi = 0;
            // The standard CSQ mapping is 2 dB per step from -113 dBm: step 15 gives -83 dBm, and
            // step 0, or a replaced 99, gives -113.
            int rssi_dbm = -113 + (drssi * 2);
            // Bar fill as a percent, with 60 dB spanning 100: step 15 gives 30 / 0.6 = 50, so
            // ScaleY below is 0.5.
            double rssi_level = (drssi * 2) / 0.6;

            // The updates go through the dispatcher so the controls are changed on their own
            // thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                cnvSignalQual.AddValue(rssi_dbm);
                ScaleTransform sc = new ScaleTransform();
                sc.ScaleY = (100 - rssi_level) / 100;
                rctQual.RenderTransform = sc;

                string strBer = "";
                // Codes 0 to 7 name the bit error rate bands; 99 and any other value show as --.
                switch (Convert.ToInt32(ber))
                {
                    case 0:
                        strBer = "<0.01";
                        break;
                    case 1:
                        strBer = "0.01-0.1";
                        break;
                    case 2:
                        strBer = "0.1-0.5";
                        break;
                    case 3:
                        strBer = "0.5-1";
                        break;
                    case 4:
                        strBer = "1-2";
                        break;
                    case 5:
                        strBer = "2-4";
                        break;
                    case 6:
                        strBer = "4-8";
                        break;
                    case 7:
                        strBer = ">=8";
                        break;
                    default:
                        strBer = "--";
                        break;
                }

                strBer += "% BER";
                txtBer.Text = strBer;
                // DBMCorrection offsets only the number shown; the graph receives the uncorrected
                // value.
                txtRssi.Text = Convert.ToString(rssi_dbm + CurrentModem.DBMCorrection);

                // Turns off the loading indicator that the constructor switched on, once data is
                // on screen.
                MainView.Instance.LoadingStatus(false);

            }));
        }
    }
}
