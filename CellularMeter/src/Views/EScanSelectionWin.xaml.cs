/*
 * Lets the user choose between a graphic and a text view: IsGraphic shows the window as a modal
 * dialog and returns the flag set by whichever button closed it, or false if the window was closed
 * another way.
 */
using System.Windows;
using System.Windows.Controls;

namespace CellularMeter.Views
{
    /// <summary>
    /// Interaction logic for EScanSelectionWin.xaml
    /// </summary>
    public partial class EScanSelectionWin : Window
    {
        public EScanSelectionWin()
        {
            InitializeComponent();
            btnGraphic.Click += (s,e)=>
                {
                    isGraphic = true;
                    Close();
                };
            btnText.Click += (s, e) =>
            {
                isGraphic = false;
                Close();
            };
        }
        bool isGraphic;
        /// <summary>
        /// Blocks until the window closes, so the flag is only read after one of the buttons (or
        /// the close box) has ended the dialog.
        /// </summary>
        public bool IsGraphic()
        {
            ShowDialog();
            return isGraphic;
        }
    }
}
