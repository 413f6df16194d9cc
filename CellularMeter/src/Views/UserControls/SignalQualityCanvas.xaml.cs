/*
 * Scrolling graph of the last 60 signal levels in dBm. AddValue appends a reading, drops the
 * oldest beyond 60 and requests a redraw. OnRender then rebuilds the gray grid on the inner canvas
 * and draws light blue segments between consecutive values onto the control itself. Scale factors
 * come from the canvas size.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CellularMeter.Views.UserControls
{
    /// <summary>
    /// Логика взаимодействия для SignalQualityCanvas.xaml
    /// </summary>
    public partial class SignalQualityCanvas : UserControl
    {
        /// <summary>
        /// Readings in arrival order, oldest first, at most 60.
        /// </summary>
        List<int> values;
        /// <summary>
        /// Pixels per sample horizontally and per dB vertically; 60 of each fill the canvas.
        /// </summary>
        float xcoeff;
        float ycoeff;

        public SignalQualityCanvas()
        {
            InitializeComponent();
            this.Loaded += SignalQualityCanvas_Loaded;
            values = new List<int>();
        }

        void SignalQualityCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            DrawGridLines();
            xcoeff = (float)(cnvQual.ActualWidth / 60);
            ycoeff = (float)(cnvQual.ActualHeight / 60);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            DrawGridLines();
            // Recomputed on every render so the scale follows a resized canvas.
            xcoeff = (float)(cnvQual.ActualWidth / 60);
            ycoeff = (float)(cnvQual.ActualHeight / 60);
            
            if (values.Count > 1)
            {
                for (int i = 0; i < values.Count - 1; i ++)
	            {
		            // Equals the height minus (value + 112.57) times ycoeff: -112.57 dBm sits on
		            // the bottom edge and about -53 dBm at the top. With a height of 120, ycoeff
		            // is 2, and -83 dBm lands at 120 - 29.57 * 2 ≈ 60.9.
		            float y1 = (float)cnvQual.ActualHeight - (float)((-112.57 - values[i]) * ycoeff) * -1;
                    float y2 = (float)cnvQual.ActualHeight - (float)((-112.57 - values[i + 1]) * ycoeff) * -1;

                    Point StartPoint = new Point(i * xcoeff, y1);
                    Point EndPoint = new Point((i + 1) * xcoeff, y2);
                    drawingContext.DrawLine(new Pen(new SolidColorBrush(Colors.LightBlue), 3), StartPoint, EndPoint);
	            }              
            }

        }

        private void DrawGridLines()
        {
            // Clearing first keeps repeated renders from stacking duplicate lines; the five lines
            // split the height into six bands.
            cnvQual.Children.Clear();
            Line hline;

            float intervalY = (float)cnvQual.ActualHeight / 6;
            
            for (int y = 1; y < 6; y++)
            {
                hline = new Line();
                hline.Stroke = Brushes.Gray;
                hline.X1 = 0;
                hline.X2 = cnvQual.ActualWidth;
                hline.Y1 = (y * intervalY);
                hline.Y2 = (y * intervalY);
                cnvQual.Children.Add(hline);
            }
        }

        public void AddValue(int dbm)
        {
            values.Add(dbm);
            // Capping the list at 60 keeps x = i * xcoeff within the canvas width.
            if (values.Count > 60)
            {
                values.RemoveAt(0);
            }
            // InvalidateVisual makes WPF call OnRender again.
            this.InvalidateVisual();
        }

    }
}
