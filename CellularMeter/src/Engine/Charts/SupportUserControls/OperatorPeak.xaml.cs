/*
 * A marker on a canvas that shows one channel group's value as text and a line in the group's
 * color, and animates its vertical position on each new value. The two-argument constructor stores
 * the canvas and takes the storyboard's two key frames, which the Value setter then fills with the
 * current top and the target top.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CellularMeter.Engine.Charts.SupportUserControls
{
    /// <summary>
    /// Interaction logic for OperatorPeak.xaml
    /// </summary>
    public partial class OperatorPeak : UserControl
    {
        public ChannelGroup CurrentGroup;

        private Storyboard animation
        { get; set; }

        EasingDoubleKeyFrame firstKeyFrame
        { get; set; }

        EasingDoubleKeyFrame secondKeyFrame
        { get; set; }

        private int _value;

        private Canvas container;

        public int Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;

                // The canvas height is split into 70 equal steps, one per unit of value.
                double stepHeight = this.container.ActualHeight / 70;

                // The animation starts from where the marker sits now, so it continues smoothly
                // from the previous value.
                this.firstKeyFrame.Value = Canvas.GetTop(this);

                // Works out to height + (-111 - value) * step: with height 700 and step 10, a
                // value of -80 gives 700 - 310 = 390. Values from -111 to -41 span from the bottom
                // to the top.
                this.secondKeyFrame.Value = this.container.ActualHeight - (((-110 - value) - 1) * stepHeight) * -1;

                this.animation.Begin();

                this.tbxValue.Text = value.ToString();

                // The marker stays collapsed until a value above -110 arrives, and this setter
                // never collapses it again.
                if (value > -110)
                {
                    this.Visibility = Visibility.Visible;
                }
            }
        }

        public OperatorPeak()
        {
            InitializeComponent();
        }

        public OperatorPeak(ChannelGroup oper, Canvas container)
            : this()
        {
            this.CurrentGroup = oper;
            this.container = container;

            this.tbxValue.Foreground = new SolidColorBrush(oper.Color);

            this.rectLine.Fill = new SolidColorBrush(oper.Color);

            this.animation = this.FindResource("GoToValue") as Storyboard;

            // The GoToValue resource must hold a key-frame animation as its first child, with at
            // least two easing key frames.
            DoubleAnimationUsingKeyFrames doubleKeyFrame = animation.Children[0] as DoubleAnimationUsingKeyFrames;

            this.firstKeyFrame = doubleKeyFrame.KeyFrames[0] as EasingDoubleKeyFrame;

            this.secondKeyFrame = doubleKeyFrame.KeyFrames[1] as EasingDoubleKeyFrame;

            this.Visibility = Visibility.Collapsed;
        }
    }
}
