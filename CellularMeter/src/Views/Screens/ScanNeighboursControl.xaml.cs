/*
 * Shows the neighbouring cells that a SIM5320 modem reports, in one of two grids (GSM or WCDMA),
 * and exports the shown table to a semicolon-separated file. The constructor subscribes to three
 * modem events, puts the modem into netmonitor mode, picks the grid by the current network mode
 * and turns the loading indicator on. Each event handler moves its grid update onto the UI thread
 * with Dispatcher.BeginInvoke and passes the raw list to DataCollector on the calling thread. The
 * GSM collection keeps the serving cell at index 0 and the neighbours after it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SharedCore.Information;
using CellularMeter.Engine;
using System.Windows.Controls.Primitives;
using SharedCore.Devices;
using System.IO;

namespace CellularMeter.Views.Screens
{
    /// <summary>
    /// Логика взаимодействия для ScanNeighboursControl.xaml
    /// </summary>
    public partial class ScanNeighboursControl : UserControl
    {
        SIM5320 CurrentModem;

        public ScanNeighboursControl(SIM5320 CurrentModem)
        {
            InitializeComponent();
            // Placeholder row for index 0; the serving-cell handler assigns GSMneighbours[0],
            // which would throw on an empty collection.
            GSMneighbours.Add(new GSMNeighbour());
            // WPF refuses an ItemsSource while Items still holds entries, so Items is emptied
            // first.
            dtgGSM.Items.Clear();
            dtgGSM.ItemsSource = GSMneighbours;
            this.CurrentModem = CurrentModem;
            this.CurrentModem.GSMNeighboursArrived += CurrentModem_GSMNeighboursArrived;
            this.CurrentModem.WCDMACellInfoArrived += CurrentModem_WCDMACellInfoArrived;
            this.CurrentModem.GSMServingCellArrived += CurrentModem_GSMServingCellArrived;
            // Leaving the screen unsubscribes it, so only the screen shown handles the modem's events.
            this.Unloaded += (s, e) =>
            {
                this.CurrentModem.GSMNeighboursArrived -= CurrentModem_GSMNeighboursArrived;
                this.CurrentModem.WCDMACellInfoArrived -= CurrentModem_WCDMACellInfoArrived;
                this.CurrentModem.GSMServingCellArrived -= CurrentModem_GSMServingCellArrived;
            };
            CurrentModem.SwitchMode(SIM5320.Modes.netmonitor);
            // Modes other than these four leave both grids at the visibility the XAML gives them.
            switch (CurrentModem.CurrentNetworkMode)
            {
                case SIM5320.NetworkMode.EGSM900:
                case SIM5320.NetworkMode.DCS1800:
                    dtgGSM.Visibility = Visibility.Visible;
                    break;
                case SIM5320.NetworkMode.WcdmaI2100:
                case SIM5320.NetworkMode.WcdmaVIII900:
                    dtgWCDMA.Visibility = Visibility.Visible;
                    break;
            }
            btnExport.Click += (s, e) =>
            {
                var SaveFileDialog = new Microsoft.Win32.SaveFileDialog();
                SaveFileDialog.Filter = "CSV|*.csv";
                SaveFileDialog.Title = "Экспорт таблицы";
                SaveFileDialog.ShowDialog();
                // The ShowDialog result is ignored; a cancelled dialog leaves FileName empty, so
                // no file is created.
                if (SaveFileDialog.FileName != "")
                {
                    using (var stream = new StreamWriter(SaveFileDialog.FileName))
                    {
                        // The table written follows the network mode at click time, not which grid
                        // is visible.
                        if (CurrentModem.CurrentNetworkMode == SIM5320.NetworkMode.WcdmaI2100 || CurrentModem.CurrentNetworkMode == SIM5320.NetworkMode.WcdmaVIII900)
                        {
                            stream.WriteLine("Ecio;Freq;PSC;Rscp;SSC;Sttd;TotEcio;Type;WinSize;");
                            // ItemsSource stays null until the first WCDMA list arrives, so the
                            // file then holds only the header.
                            if (dtgWCDMA.ItemsSource != null)
                            {
                                foreach (WCDMASet curentset in dtgWCDMA.ItemsSource)
                                {
                                    stream.WriteLine(curentset.Ecio + ";" + curentset.Freq + ";" + curentset.PSC + ";" + curentset.Rscp + ";" +
                                        curentset.SSC + ";" + curentset.Sttd + ";" + curentset.TotEcio + ";" + curentset.Type + ";" + curentset.WinSize);
                                }
                            }
                        }
                        if (CurrentModem.CurrentNetworkMode == SIM5320.NetworkMode.EGSM900 || CurrentModem.CurrentNetworkMode == SIM5320.NetworkMode.DCS1800)
                        {
                            stream.WriteLine("ARFCN;BSIC;ID;LAC;MCC;MNC;RXLev;C1;C2");
                            // This source is the GSMneighbours collection, so the serving-cell row
                            // (or the placeholder) is always written first.
                            foreach (GSMNeighbour curentGSM in dtgGSM.ItemsSource)
                            {
                                stream.WriteLine(curentGSM.ARFCN + ";" + curentGSM.BSIC + ";" + curentGSM.ID + ";" + curentGSM.LAC + ";" +
                                    curentGSM.MCC + ";" + curentGSM.MNC + ";" + curentGSM.RXLev + ";" + curentGSM.C1 + ";" + curentGSM.C2);
                            }
                        }
                    }
                }

            };
            // The loading indicator stays on until the first GSM neighbour list or WCDMA cell list
            // has arrived.
            MainView.Instance.LoadingStatus(true);
        }
        /// <summary>
        /// Field initializers run before the constructor body, so the collection already exists
        /// when the constructor adds to it.
        /// </summary>
        ObservableCollection<GSMNeighbour> GSMneighbours = new ObservableCollection<GSMNeighbour>();

        /// <summary>
        /// Only replaces row 0, so the row count never changes here.
        /// </summary>
        void CurrentModem_GSMServingCellArrived(GSMServingCell servingCell)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                GSMneighbours[0] = servingCell;
            }));

        }

        void CurrentModem_GSMNeighboursArrived(List<GSMNeighbour> neighbours)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Neighbours occupy indices 1 onward, so the target count is neighbours.Count + 1. For
                // example, 6 rows and 3 neighbours means 2 rows are removed, then indices 1 to 3
                // are overwritten.
                if (GSMneighbours.Count - neighbours.Count > 1)
                {
                    int removeCount = GSMneighbours.Count - neighbours.Count - 1;
                    for (int i = 0; i < removeCount; i++)
                    {
                        GSMneighbours.Remove(GSMneighbours.LastOrDefault());
                    }
                }
                for (int i = 0; i < neighbours.Count; i++)
                {
                    // Row i + 1 exists only when Count is at least i + 2; otherwise the neighbour
                    // is appended. For example, with 2 rows and 3 neighbours: i = 0 overwrites row
                    // 1, then i = 1 and i = 2 append, giving 4 rows.
                    if (GSMneighbours.Count < i + 2)
                    {
                        GSMneighbours.Add(neighbours[i]);
                    }
                    else
                    {
                        GSMneighbours[i + 1] = neighbours[i];
                    }
                }
                // The GSM grid is not held by the pause button, unlike the WCDMA grid.
                MainView.Instance.LoadingStatus(false);
            }));
            // Runs on the event's thread right away, before the queued UI update, and saves every
            // list whatever the screen shows.
            DataCollector.Instance.SaveScanGSMNeighbours(neighbours);
        }

        void CurrentModem_WCDMACellInfoArrived(List<WCDMASet> cells)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // While paused, the grid keeps the last list it was given, but the loading
                // indicator is still cleared and the data is still saved.
                if (btnPause.IsChecked.Value == false)
                {
                    // The grid binds to the received list itself, replacing the previous one as a
                    // whole.
                    dtgWCDMA.ItemsSource = cells;
                }
                MainView.Instance.LoadingStatus(false);
            }));
            DataCollector.Instance.SaveScanWCDMANeighbours(cells);
        }

        public static class NeighboursData
        {
            public static List<GSMNeighbour> data1;
            public static GSMNeighbour data2;
        }
    }
}
