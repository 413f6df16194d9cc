/*
 * Dialog for the six stored check numbers, one per SIM slot. The boxes are filled from
 * Settings.Current when the dialog opens. Save copies all six boxes back, persists the settings
 * and closes, and Cancel only closes.
 */
using CellularMeter.Engine;
using System.Windows;
using System.Windows.Controls;

namespace CellularMeter.Views
{
    public partial class CheckPowerNumbersWin : Window
    {
        public CheckPowerNumbersWin()
        {
            InitializeComponent();

            this.btnCancel.Click += btnCancel_Click;
            this.btnSave.Click += btnSave_Click;

            // заполнили поля сохраненными номерами
            this.tbxSIM1.Text = Settings.Current.BerNumber1;
            this.tbxSIM2.Text = Settings.Current.BerNumber2;
            this.tbxSIM3.Text = Settings.Current.BerNumber3;
            this.tbxSIM4.Text = Settings.Current.BerNumber4;
            this.tbxSIM5.Text = Settings.Current.BerNumber5;
            this.tbxSIM6.Text = Settings.Current.BerNumber6;
        }

        void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // All six values are overwritten on save, whether or not the user edited them.
            Settings.Current.BerNumber1 = this.tbxSIM1.Text;
            Settings.Current.BerNumber2 = this.tbxSIM2.Text;
            Settings.Current.BerNumber3 = this.tbxSIM3.Text;
            Settings.Current.BerNumber4 = this.tbxSIM4.Text;
            Settings.Current.BerNumber5 = this.tbxSIM5.Text;
            Settings.Current.BerNumber6 = this.tbxSIM6.Text;

            // Persisting happens once, after every field has been assigned.
            Settings.Save();

            this.Close();
        }

        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Text typed in the boxes is discarded, and the stored numbers stay unchanged.
            this.Close();
        }
    }
}
