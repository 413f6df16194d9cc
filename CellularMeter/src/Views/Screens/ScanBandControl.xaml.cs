/*
 * Shows live band-scan results twice: as a ChannelsMeter and as a scrolling waterfall of at most
 * ten rows. Scanning starts when the screen loads. Each NetworkScanDataArrived result merges the
 * BCCH and non-BCCH carriers into one list sorted by arfcn. The UI thread then updates the meter
 * and appends a waterfall row, with one coloured cell per channel of the current GSM band. The
 * merged list is also saved through DataCollector. Colours come from the operator ChannelGroups
 * passed to the constructor.
 */
using CellularMeter.Engine;
using CellularMeter.Engine.Charts;
using SharedCore.Devices;
using SharedCore.Devices.Modes;
using SharedCore.Information;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CellularMeter.Views.Screens
{
    /// <summary>
    /// Interaction logic for ScanBandControl.xaml
    /// </summary>
    public partial class ScanBandControl : UserControl
    {
        SIM5320 CurrentModem;
        List<ChannelGroup> Operators;
        public ScanBandControl(SIM5320 CurrentModem, List<ChannelGroup> operators)
        {
            this.CurrentModem = CurrentModem;
            this.Operators = operators;
            InitializeComponent();
            // The meter gets the same operator groups that AddWaterfallSection later uses for
            // colouring.
            cmContainer.Content =new ChannelsMeter(CurrentModem, operators, false);
            CurrentModem.NetworkScanDataArrived += new SIM5320.ModemEventHandler<NetworkData>(CurrentModem_NetworkScanDataArrived);
            // Leaving the screen unsubscribes it, so only the screen shown handles the modem's events.
            this.Unloaded += (s, e) =>
            {
                CurrentModem.NetworkScanDataArrived -= CurrentModem_NetworkScanDataArrived;
            };
            this.Loaded += new RoutedEventHandler(ScanBandControl_Loaded);
            MainView.Instance.LoadingStatus(true);
        }

        void ScanBandControl_Loaded(object sender, RoutedEventArgs e)
        {
            CurrentModem.SwitchMode(SIM5320.Modes.NetworkScan);
        }

        void CurrentModem_NetworkScanDataArrived(NetworkData networkData)
        {
            List<Channel> channels = new List<Channel>();
            // Either carrier list may be null, and a null list simply adds nothing.
            if (networkData.BCCHCarrier != null)
            {
                channels.AddRange(networkData.BCCHCarrier);
            }
            if (networkData.NONBCCHCarrier != null)
            {
                channels.AddRange(networkData.NONBCCHCarrier);
            }

            // arfcn is a string, as the int.Parse calls below show, so this sorts as text. For
            // example, "1000", "124" and "975" come out in that order.
            channels = channels.OrderBy(w => w.arfcn).ToList();

            this.Dispatcher.BeginInvoke(
                           new Action(() =>
                           {
                               MainView.Instance.LoadingStatus(false);
                               (cmContainer.Content as ChannelsMeter).UpdateChannels(channels);
                               //waterfall
                               if (spWaterfall.Children.Count >= 10)
                                   spWaterfall.Children.RemoveAt(0);
                               // Before this row is created, the oldest row at index 0 is removed
                               // once ten exist. New rows go at the bottom, so the stack never
                               // holds more than ten.
                               Grid grid = new Grid
                               {
                                   Height = 10
                               };
                               int column = 0;
                               // EGSM900 gives 174 columns, 975 to 1024 followed by 1 to 124.
                               // DCS1800 gives 374 columns, 512 to 885. Any other mode, such as
                               // the 3G bands, adds a row with no columns.
                               switch (Settings.Current.Mode)
                               {
                                   case SIM5320.NetworkMode.EGSM900:
                                       for (int i = 975; i < 975 + 50; i++)
                                       {
                                           column = AddWaterfallSection(channels, grid, column, i);
                                       }
                                       for (int i = 1; i < 125; i++)
                                       {
                                           column = AddWaterfallSection(channels, grid, column, i);
                                       }
                                       break;
                                   case SIM5320.NetworkMode.DCS1800:
                                       for (int i = 512; i < 512 + 374; i++)
                                       {
                                           column = AddWaterfallSection(channels, grid, column, i);
                                       }
                                       break;
                               }
                               spWaterfall.Children.Add(grid);
                           })
                           );
            // Runs on the event thread without waiting for the queued UI update.
            DataCollector.Instance.SaveScanBand(channels);
        }

        /// <summary>
        /// Adds one rectangle for the given channel number in the next grid column and returns the
        /// column after it. A missing channel gets a fixed dark fill. A found channel gets its
        /// operator's colour, or cyan, with opacity set by signal strength. Each lookup parses
        /// every arfcn with int.Parse, so a non-numeric arfcn throws FormatException.
        /// </summary>
        int AddWaterfallSection(List<Channel> channels, Grid grid, int column, int arfcn)
        {
            Rectangle r = new Rectangle();
            Channel ch = channels.Where(w => int.Parse(w.arfcn) == arfcn).FirstOrDefault();

            if (ch != null)
            {
                // The steps are 5 dB wide from -110 to -50, each adding 20/250. For example, -92
                // falls in -95..-90 and gives 80/250, which is 0.32. A shared boundary takes the
                // first match: -105 gives 20/250, and -50 gives 240/250. Anything below -110 stays
                // 0, which draws nothing.
                double opacity = 0;
                if (ch.dBm >= -110 && ch.dBm <= -105)
                {
                    opacity = 20 / 250.0;
                }
                else
                    if (ch.dBm >= -105 && ch.dBm <= -100)
                    {
                        opacity = 40 / 250.0;
                    }
                    else
                        if (ch.dBm >= -100 && ch.dBm <= -95)
                        {
                            opacity = 60 / 250.0;
                        }
                        else
                            if (ch.dBm >= -95 && ch.dBm <= -90)
                            {
                                opacity = 80 / 250.0;
                            }
                            else
                                if (ch.dBm >= -90 && ch.dBm <= -85)
                                {
                                    opacity = 100 / 250.0;
                                }
                                else
                                    if (ch.dBm >= -85 && ch.dBm <= -80)
                                    {
                                        opacity = 120 / 250.0;
                                    }
                                    else
                                        if (ch.dBm >= -80 && ch.dBm <= -75)
                                        {
                                            opacity = 140 / 250.0;
                                        }
                                        else
                                            if (ch.dBm >= -75 && ch.dBm <= -70)
                                            {
                                                opacity = 160 / 250.0;
                                            }
                                            else
                                                if (ch.dBm >= -70 && ch.dBm <= -65)
                                                {
                                                    opacity = 180 / 250.0;
                                                }
                                                else
                                                    if (ch.dBm >= -65 && ch.dBm <= -60)
                                                    {
                                                        opacity = 200 / 250.0;
                                                    }
                                                    else
                                                        if (ch.dBm >= -60 && ch.dBm <= -55)
                                                        {
                                                            opacity = 220 / 250.0;
                                                        }
                                                        else
                                                            if (ch.dBm >= -55 && ch.dBm <= -50)
                                                            {
                                                                opacity = 240 / 250.0;
                                                            }
                                                            else
                                                                if (ch.dBm >= -50)
                                                                {
                                                                    opacity = 250 / 250.0;
                                                                }
                // The first group whose start-to-stop range contains the channel wins, so the
                // order of Operators decides overlaps.
                var channelGroup = Operators.Where(w => w.StartChannel <= int.Parse(ch.arfcn) && w.StopChannel >= int.Parse(ch.arfcn)).FirstOrDefault();
                if (channelGroup != null)
                {
                    r.Fill = new SolidColorBrush(channelGroup.Color) { Opacity = opacity };
                }
                else
                {
                    r.Fill = new SolidColorBrush(Colors.Cyan) { Opacity = opacity };
                }
            }
            else
            {
                // Channels absent from this scan are drawn fully opaque, unlike found channels,
                // whose brush carries the opacity.
                r.Fill = new SolidColorBrush(Color.FromRgb(0, 0, 50));
            }
            Grid.SetColumn(r, column);
            // A new ColumnDefinition defaults to one star, so every channel gets an equal share of
            // the row's width.
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            column++;
            grid.Children.Add(r);
            return column;
        }
    }
}
