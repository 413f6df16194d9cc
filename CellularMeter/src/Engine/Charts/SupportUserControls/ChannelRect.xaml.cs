/*
 * Draws a single channel bar whose height and colour are driven by the "GoToValue" storyboard,
 * tinted with its operator group's colour and turned white while hovered. A Value set before
 * Loaded is stored and applied once Loaded has located the storyboard's key frames. In e-scan mode
 * the height is set directly instead of animated.
 */
using SharedCore.Information;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CellularMeter.Engine.Charts.SupportUserControls
{
    public partial class ChannelRect : UserControl
    {
        double _value { get; set; }
        public ChannelGroup CurrentGroup;
        Storyboard animation { get; set; }
        EasingDoubleKeyFrame firstKeyFrame { get; set; }
        EasingDoubleKeyFrame secondKeyFrame { get; set; }
        public int ChannelId;
        Color _fillColor { get; set; }
        bool escanrect = false;

        public ChannelRect()
        {
            this.InitializeComponent();
            this.Loaded += ChannelRect_Loaded;
        }
        public ChannelRect(int channel, int value, ChannelGroup group, bool escanrect = false)
        {
            this.escanrect = escanrect;

            // A missing group becomes a cyan group named "None", so code reading CurrentGroup.Name
            // never sees a null group.
            if (group == null)
                group = new ChannelGroup() { Color = System.Windows.Media.Colors.Cyan, Name = "None" };

            CurrentGroup = group;
            ChannelId = channel;
            this._value = value;
            _fillColor = CurrentGroup.Color;
            this.InitializeComponent();
            if (escanrect)
            {
                this.txtArfcn.Text = channel.ToString();
                this.txtArfcn.Visibility = Visibility.Visible;
            }
            this.Loaded += ChannelRect_Loaded;
            this.MouseEnter += (s, e) =>
            {
                this.bar.Fill = new SolidColorBrush(Colors.White);
            };
            this.MouseLeave += (s, e) =>
            {
                this.bar.Fill = new SolidColorBrush(CurrentGroup.Color);
            };
        }

        void ChannelRect_Loaded(object sender, RoutedEventArgs e)
        {
            // Expects child 0 to be height key frames with at least two frames and child 1 to be
            // colour key frames; the second colour frame is set to the group colour.
            this.animation = this.FindResource("GoToValue") as Storyboard;
            DoubleAnimationUsingKeyFrames godown = this.animation.Children[0] as DoubleAnimationUsingKeyFrames;
            this.firstKeyFrame = godown.KeyFrames[0] as EasingDoubleKeyFrame;
            this.secondKeyFrame = godown.KeyFrames[1] as EasingDoubleKeyFrame;
            ColorAnimationUsingKeyFrames coloranimation = this.animation.Children[1] as ColorAnimationUsingKeyFrames;
            EasingColorKeyFrame colorkeyframe = coloranimation.KeyFrames[1] as EasingColorKeyFrame;
            colorkeyframe.Value = this.FillColor;
            if (escanrect)
            {
                // E-scan bars drop the height animation, so only the colour animation runs and the
                // Value setter sizes the bar itself.
                this.animation.Children.RemoveAt(0);
            }
            this.Value = this._value;
        }

        public double Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value;
                // Before Loaded the key frames do not exist yet; the stored value is applied there.
                if (this.animation == null)
                    return;
                // k is pixels per dB over a 70 dB span, and height is (value + 110) * k. For
                // example, ActualHeight 140 and value -75 give k = 2 and a height of 70, while
                // -110 gives zero.
                double k = this.ActualHeight / 70;
                
                if (!escanrect)
                {
                    // Starting from the current height makes a new animation continue smoothly
                    // from wherever the bar is.
                    this.firstKeyFrame.Value = this.bar.ActualHeight;
                    this.secondKeyFrame.Value = (((-110 - value) * k) * -1);
                }
                else
                {
                    this.bar.Height = (((-110 - value) * k) * -1);
                }
                this.animation.Begin();
            }
        }

        public Color FillColor
        {
            get
            {
                return this._fillColor;
            }
            set
            {
                this._fillColor = value;
                // Repaints immediately; the storyboard's colour frame only picks up FillColor at
                // load.
                this.bar.Fill = new SolidColorBrush(value);
            }
        }
    }
}
