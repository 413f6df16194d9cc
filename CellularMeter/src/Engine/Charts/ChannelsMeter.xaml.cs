/*
 * Draws one bar per radio channel (ARFCN) in a grid and one peak marker per distinct operator
 * group on a canvas, with a floating label that follows the mouse and shows the channel and value
 * under it. On load it either lays out a fixed channel range for the configured band or, in e-scan
 * mode, builds only the peaks. UpdateChannels then pushes readings onto the existing bars from a
 * background thread through the dispatcher. ChannelChanged sets a single bar, and
 * UpdateChannelsEscan rebuilds every bar from scan results. Each peak shows the highest bar value
 * among channels whose group has the same name, so peaks are recomputed after the bars change.
 */
using CellularMeter.Engine.Charts.SupportUserControls;
using CellularMeter.Engine.Comparers;
using SharedCore;
using SharedCore.Devices;
using SharedCore.Information;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace CellularMeter.Engine.Charts
{
    public partial class ChannelsMeter : UserControl
    {
        SIM5320 CurrentModem;
        List<ChannelGroup> Operators;
        List<OperatorPeak> OperatorPeaks;
        /// <summary>
        /// Bars in display order; because columns are added in step with this list, a bar's index
        /// here equals its grid column.
        /// </summary>
        List<ChannelRect> Channels;
        /// <summary>
        /// Created once and kept in cnvPeaks only while the mouse is over the control, so it never
        /// lingers after leaving.
        /// </summary>
        TextBlock tbxArfcnNotice;
        /// <summary>
        /// When true, no band is laid out at load and bars come only from UpdateChannelsEscan.
        /// </summary>
        bool escanmode;

        public ChannelsMeter(SIM5320 CurrentModem, List<ChannelGroup> operators, bool escanmode = false)
        {
            this.escanmode = escanmode;
            this.CurrentModem = CurrentModem;
            InitializeComponent();
            Operators = operators;
            this.OperatorPeaks = new List<OperatorPeak>();
            this.Channels = new List<ChannelRect>();
            this.Loaded += ChannelsMeter_Loaded;
            tbxArfcnNotice = new System.Windows.Controls.TextBlock()
            {
                FontSize = 18,
                Foreground = new SolidColorBrush(Colors.White),
                Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(160, 2, 2, 18)),
                FontWeight = System.Windows.FontWeights.Bold
            };
            // The label sits 30 px left of and 15 px below the pointer, measured in this control's
            // coordinates and used directly as canvas offsets.
            this.MouseEnter += (s, e) =>
            {
                cnvPeaks.Children.Add(tbxArfcnNotice);
                System.Windows.Point mousePos = System.Windows.Input.Mouse.GetPosition(this);
                System.Windows.Controls.Canvas.SetLeft(tbxArfcnNotice, mousePos.X - 30);
                System.Windows.Controls.Canvas.SetTop(tbxArfcnNotice, mousePos.Y + 15);
            };
            this.MouseMove += (s, e) =>
            {
                System.Windows.Point mousePos = System.Windows.Input.Mouse.GetPosition(this);
                System.Windows.Controls.Canvas.SetLeft(tbxArfcnNotice, mousePos.X - 30);
                System.Windows.Controls.Canvas.SetTop(tbxArfcnNotice, mousePos.Y + 15);
            };
            this.MouseLeave += (s, e) =>
            {
                cnvPeaks.Children.Remove(tbxArfcnNotice);
            };
        }

        void ChannelsMeter_Loaded(object sender, RoutedEventArgs e)
        {
            List<Channel> channels = new List<Channel>();
            // EGSM900 yields 50 + 124 = 174 bars and DCS1800 yields 374; any other mode passes an
            // empty list.
            if (!escanmode)
            {
                switch (Settings.Current.Mode)
                {
                    case SIM5320.NetworkMode.EGSM900:
                        // EGSM900 order is 975..1024 first, then 1..124, so the extended band sits
                        // left of the primary band; UpdateChannels sorts incoming data the same
                        // way.
                        for (int i = 975; i < 1025; i++)
                            channels.Add(new Channel() { arfcn = i.ToString() });
                        for (int i = 1; i < 125; i++)
                            channels.Add(new Channel() { arfcn = i.ToString() });
                        break;
                    case SIM5320.NetworkMode.DCS1800:
                        // DCS1800 shows channels 512..885 only; other modes build no bars, only
                        // operator peaks.
                        for (int i = 512; i < 886; i++)
                            channels.Add(new Channel() { arfcn = i.ToString() });
                        break;
                }

                PrepareChannels(channels);
            }
            else
            {
                PrepareOperatorPeaks();
            }
        }

        /// <summary>
        /// Builds bars once per distinct ARFCN, each starting at the -109 floor and coloured by the
        /// first group whose Start..Stop range contains it. Operator peaks are created afterwards,
        /// so peaks exist even when the list is empty.
        /// </summary>
        void PrepareChannels(List<Channel> channels)
        {
            int inc = 0;
            foreach (Channel channel in channels)
            {
                // ARFCNs are kept as text and parsed on every comparison; text that is not numeric
                // makes Convert throw.
                ChannelRect channelrect = this.Channels.Where(w => w.ChannelId == Convert.ToUInt32(channel.arfcn)).FirstOrDefault();
                if (channelrect == null)
                {
                    int channelId = Convert.ToInt32(channel.arfcn);
                    ChannelGroup currentGroup = Operators.Where(w => w.StartChannel <= channelId && w.StopChannel >= channelId).FirstOrDefault();
                    ChannelRect newChannel = new ChannelRect(channelId, -109, currentGroup);
                    newChannel.MouseEnter += (s, e) =>
                    {
                        // Two-line label, for example "975" over "-87".
                        tbxArfcnNotice.Text = newChannel.ChannelId.ToString() + "\n" + newChannel.Value;
                    };
                    this.Channels.Add(newChannel);
                    Grid.SetColumn(newChannel, inc);
                    // One column per bar so that inc always names the column just added.
                    spChannels.ColumnDefinitions.Add(new ColumnDefinition());
                    inc++;
                    spChannels.Children.Add(newChannel);
                }

            }
            PrepareOperatorPeaks();
        }

        void PrepareOperatorPeaks()
        {
            // One peak per group that OperatorsComparer considers distinct.
            var distinctOperators = Operators.Distinct(new OperatorsComparer());
            foreach (ChannelGroup op in distinctOperators)
            {
                OperatorPeak operatorPeak = new OperatorPeak(op, cnvPeaks);
                Binding b = new Binding("ActualWidth");
                b.Source = cnvPeaks;
                // Binding the width to the canvas ActualWidth lets each peak follow resizes.
                operatorPeak.SetBinding(Canvas.WidthProperty, b);
                OperatorPeaks.Add(operatorPeak);
                cnvPeaks.Children.Add(operatorPeak);
                // -110 is one below the bars' -109 floor, so an unfed peak sits at the bottom.
                operatorPeak.Value = -110;
            }
        }

        /// <summary>
        /// For EGSM900, readings are reordered to match the bar layout: 975..1024 ascending, then
        /// 1..124 ascending. For example, input 3, 1000, 1 becomes 1000, 1, 3, and out-of-band
        /// ARFCNs are dropped. Other modes keep the caller's list and order.
        /// </summary>
        internal void UpdateChannels(List<Channel> _channels)
        {
            List<Channel> channels = new List<Channel>();
            if (Settings.Current.Mode == SIM5320.NetworkMode.EGSM900)
            {
                var channelsUpper = _channels.Where(w => Convert.ToInt32(w.arfcn) >= 975 && Convert.ToInt32(w.arfcn) <= 1024).OrderBy(w => Convert.ToInt32(w.arfcn));
                var channelsDown = _channels.Where(w => Convert.ToInt32(w.arfcn) >= 1 && Convert.ToInt32(w.arfcn) <= 124).OrderBy(w => Convert.ToInt32(w.arfcn));

                channels.AddRange(channelsUpper);
                channels.AddRange(channelsDown);
            }
            else
            {
                channels = _channels;
            }

            // The 50 ms pauses run on a background thread so the UI stays responsive, while each
            // control change is queued to the UI thread. IsBackground lets the process exit while
            // this is still running.
            new System.Threading.Thread(() =>
            {
                foreach (Channel channel in channels)
                {
                    ChannelRect channelrect = this.Channels.Where(w => w.ChannelId == Convert.ToUInt32(channel.arfcn)).FirstOrDefault();
                    if (channelrect != null)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() => channelrect.Value = Convert.ToInt32(channel.dBm)));
                        // Staggers the bar animations; a full EGSM900 pass over 174 matched bars
                        // takes about 8.7 s.
                        Thread.Sleep(50);
                    }
                }
                UpdateOperatorPeaks();
                // Bars still above the floor whose ARFCN is missing from this reading are dropped
                // back to -109, so old levels do not persist.
                var ch = Channels.Where(d => d.Value > -109 && !channels.Exists(w => w.arfcn == d.ChannelId.ToString()));
                foreach (var ch1 in ch)
                {
                    Dispatcher.BeginInvoke(new System.Action(() => ch1.Value = -109));
                }

            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// For each peak, takes the maximum Value over bars whose group name matches. A peak with
        /// no matching bars keeps its previous value, and the cast to int truncates fractions.
        /// </summary>
        void UpdateOperatorPeaks()
        {
            foreach (var p in OperatorPeaks)
            {
                var chs = Channels.Where(w => w.CurrentGroup.Name == p.CurrentGroup.Name);
                if (chs.Count() > 0)
                {
                    var m = chs.Max(w => w.Value);
                    this.Dispatcher.BeginInvoke(new Action(() => p.Value = (int)m));
                }
            }
        }

        /// <summary>
        /// The lookup and assignment both run on the dispatcher, so this can be called from a
        /// non-UI thread. An unknown ARFCN is ignored, and peaks are not recomputed here.
        /// </summary>
        internal void ChannelChanged(int channel, int value)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
            {
                // The cast relies on spChannels holding only ChannelRect children, which is all
                // this class adds.
                var ch = this.spChannels.Children.Cast<ChannelRect>().Where(d => d.ChannelId == channel).FirstOrDefault();
                if (ch != null)
                {
                    ch.Value = value;
                }
            }));
        }

        /// <summary>
        /// Replaces every bar with one per scan entry, in the order given. This touches spChannels
        /// directly, so it must be called on the UI thread.
        /// </summary>
        internal void UpdateChannelsEscan(List<EScanData> data)
        {
            Channels.Clear();
            spChannels.Children.Clear();
            spChannels.ColumnDefinitions.Clear();
            int inc = 0;

            foreach (EScanData item in data)
            {
                int channelId = int.Parse(item.Arfcn);
                ChannelGroup currentGroup = Operators.Where(w => w.StartChannel <= channelId && w.StopChannel >= channelId).FirstOrDefault();
                // The value reduces to Rxlev - 106; for example, Rxlev 20 gives -86 and Rxlev 0
                // gives -106.
                ChannelRect newChannel = new ChannelRect(channelId, int.Parse(item.Rxlev) + 3 - 115 + 6, currentGroup, true);
                newChannel.MouseEnter += (s, e) =>
                {
                    tbxArfcnNotice.Text = newChannel.ChannelId.ToString() + "\n" + newChannel.Value;
                };
                Channels.Add(newChannel);
                Grid.SetColumn(newChannel, inc);
                spChannels.ColumnDefinitions.Add(new ColumnDefinition());
                spChannels.Children.Add(newChannel);
                inc++;

            }
            UpdateOperatorPeaks();
        }
    }
}
