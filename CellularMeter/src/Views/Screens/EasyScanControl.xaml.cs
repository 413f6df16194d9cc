/*
 * Shows the modem's easy-scan results in a data grid and records each batch. The constructor
 * subscribes to EScanDataArrived and turns on the loading indicator. When the screen loads, it
 * either switches the modem into easy-scan mode or, if that mode is already running, redraws at
 * once from the result cached in EasyScanGraphicsControl's static fields. Each incoming result is
 * cached in this class's static fields, pushed to the grid on the UI thread and saved through
 * DataCollector.
 */
using CellularMeter.Engine;
using SharedCore.Devices;
using SharedCore.Devices.Modes;
using SharedCore.Information;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace CellularMeter.Views.Screens
{
    /// <summary>
    /// Interaction logic for EasyScanControl.xaml
    /// </summary>
    public partial class EasyScanControl : UserControl
    {
        /// <summary>
        /// Static, so the latest result outlives this screen instance and stays readable by other
        /// code without a reference to it.
        /// </summary>
        public static int lastPass, lastCount;

        public static List<EScanData> lastChannels=null;
        /// <summary>
        /// Counts results whose count was zero. Nonzero results do not reset it, so empty results
        /// add up across the whole session.
        /// </summary>
        int counter;

        SIM5320 _CurrentModem;
        public EasyScanControl(SIM5320 CurrentModem)
        {
            InitializeComponent();
            this._CurrentModem = CurrentModem;
            CurrentModem.EScanDataArrived += new SIM5320.ModemEventHandler<int, int, List<EScanData>>(CurrentModem_EScanDataArrived);
            // Leaving the screen unsubscribes it, so only the screen shown handles the modem's events.
            this.Unloaded += (s, e) =>
            {
                CurrentModem.EScanDataArrived -= CurrentModem_EScanDataArrived;
            };
            dtgData.Items.Clear();
            this.Loaded += new RoutedEventHandler(EasyScanControl_Loaded);
            MainView.Instance.LoadingStatus(true);
        }

        void EasyScanControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!(_CurrentModem.CurrentMode is EasyScanMode))
            {
                _CurrentModem.SwitchMode(SIM5320.Modes.EasyScan);
            }
            else
                if (EasyScanGraphicsControl.lastChannels != null)
                {
                    CurrentModem_EScanDataArrived(EasyScanGraphicsControl.lastPass, EasyScanGraphicsControl.lastCount, EasyScanGraphicsControl.lastChannels);
                }
        }


        /// <summary>
        /// On the tenth empty result, the scan restarts by switching through Nop back to EasyScan,
        /// and the counter starts again from zero.
        /// </summary>
        void CurrentModem_EScanDataArrived(int pass, int count, List<EScanData> channels)
        {
            lastPass = pass;
            lastCount = count;
            lastChannels = channels;
            if (count == 0)
                counter++;

            if (counter == 10)
            {
                _CurrentModem.SwitchMode(SIM5320.Modes.Nop);
                _CurrentModem.SwitchMode(SIM5320.Modes.EasyScan);
                counter = 0;
            }
            // The event can arrive off the UI thread, so the grid update is queued on the
            // dispatcher and not awaited.
            this.Dispatcher.BeginInvoke(
            new Action(() =>
            {
                dtgData.ItemsSource = channels;

                MainView.Instance.LoadingStatus(false);
            })
            );
            // The save runs on the event's thread, so it can happen before the grid shows the
            // data.
            DataCollector.Instance.SaveEScan(channels);

        }
    }
}
