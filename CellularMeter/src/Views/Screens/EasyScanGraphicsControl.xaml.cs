/*
 * Graphic easy-scan screen that hosts a ChannelsMeter and feeds it each scan result from the
 * modem. On load it switches the modem to easy-scan mode, or, if it is already in that mode,
 * replays the last result kept by EasyScanControl. Each result is stored in static fields,
 * reordered by channel number for the current network mode, drawn on the UI thread and passed to
 * the data collector. The loading indicator is turned on at construction and off after a result is
 * drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CellularMeter.Engine.Charts;
using SharedCore.Devices;
using SharedCore.Information;
using CellularMeter.Engine;
using SharedCore.Devices.Modes;

namespace CellularMeter.Views.Screens
{
	/// <summary>
	/// Логика взаимодействия для EasyScanGraphicsControl.xaml
	/// </summary>
	public partial class EasyScanGraphicsControl : UserControl
	{
        SIM5320 CurrentModem;

        /// <summary>
        /// Static, so the last result outlives this screen; written on every result this screen
        /// receives.
        /// </summary>
        public static int lastPass = 0, lastCount = 0;
        public static List<EScanData> lastChannels = null;
        List<ChannelGroup> Operators; 
        public EasyScanGraphicsControl(SIM5320 CurrentModem, List<ChannelGroup> operators)
		{
            this.CurrentModem = CurrentModem;
            this.Operators = operators;
			this.InitializeComponent();
            cmContainer.Content = new ChannelsMeter(CurrentModem, operators, true);
            CurrentModem.EScanDataArrived += new SIM5320.ModemEventHandler<int, int, List<EScanData>>(CurrentModem_EScanDataArrived);
            // Leaving the screen unsubscribes it, so only the screen shown handles the modem's events.
            this.Unloaded += (s, e) =>
            {
                CurrentModem.EScanDataArrived -= CurrentModem_EScanDataArrived;
            };
            this.Loaded +=new RoutedEventHandler(EasyScanGraphicsControl_Loaded);
            MainView.Instance.LoadingStatus(true);
        }

        void EasyScanGraphicsControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!(CurrentModem.CurrentMode is EasyScanMode))
            {
                CurrentModem.SwitchMode(SIM5320.Modes.EasyScan);
            }
            else
            {
                if (EasyScanControl.lastChannels != null)
                    CurrentModem_EScanDataArrived(EasyScanControl.lastPass, EasyScanControl.lastCount, EasyScanControl.lastChannels);
            }
       }

       
        void CurrentModem_EScanDataArrived(int pass, int count, List<EScanData> channels)
        {
            lastPass = pass;
            lastCount = count;
            lastChannels = channels;
            if (CurrentModem.CurrentNetworkMode == SIM5320.NetworkMode.EGSM900)
            {
                List<EScanData> data = new List<EScanData>();
                // In EGSM900 mode ARFCNs 975–1024 are placed before 1–124, each ascending, and any
                // other number is dropped. For example 3, 1000, 980 becomes 980, 1000, 3.
                // Int32.Parse throws on a non-numeric ARFCN.
                data.AddRange(channels.Where(w => Int32.Parse(w.Arfcn) >= 975 && Int32.Parse(w.Arfcn) <= 1024).OrderBy(w => Int32.Parse(w.Arfcn)));
                data.AddRange(channels.Where(w => Int32.Parse(w.Arfcn) >= 1 && Int32.Parse(w.Arfcn) <= 124).OrderBy(w => Int32.Parse(w.Arfcn)));
                channels = data;
            }
            else  if (CurrentModem.CurrentNetworkMode == SIM5320.NetworkMode.WcdmaI2100 || CurrentModem.CurrentNetworkMode == SIM5320.NetworkMode.WcdmaVIII900)
            {
                // WCDMA modes only sort ascending; any other mode keeps the order in which the
                // channels arrived.
                channels = channels.OrderBy(w=>Int32.Parse(w.Arfcn)).ToList();
            }
            

            // Queued to the dispatcher so the chart is updated on the UI thread, whichever thread
            // raised the event.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                (cmContainer.Content as ChannelsMeter).UpdateChannelsEscan(channels);
                MainView.Instance.LoadingStatus(false);
            }));

            // Runs on the calling thread without waiting for the drawing and saves the reordered
            // list, not the original one.
            DataCollector.Instance.SaveEScan(channels);
        }
    }
}
