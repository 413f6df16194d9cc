/*
 * Dialog for editing six stored balance numbers, with one text box per SIM slot. The constructor
 * copies the values from Settings.Current into the boxes. Save writes all six back, persists the
 * settings and closes, and Cancel closes without touching them.
 */
using CellularMeter.Engine;
using System.Windows;
using System.Windows.Controls;

namespace CellularMeter.Views
{
    public partial class BalanceNumbersWin : Window
    {
        public BalanceNumbersWin()
        {
            InitializeComponent();

            this.btnCancel.Click += btnCancel_Click;
            this.btnSave.Click += btnSave_Click;

            // заполнили поля сохраненными номерами
            this.tbxSIM1.Text = Settings.Current.BalanceNumber1;
            this.tbxSIM2.Text = Settings.Current.BalanceNumber2;
            this.tbxSIM3.Text = Settings.Current.BalanceNumber3;
            this.tbxSIM4.Text = Settings.Current.BalanceNumber4;
            this.tbxSIM5.Text = Settings.Current.BalanceNumber5;
            this.tbxSIM6.Text = Settings.Current.BalanceNumber6;
        }

        void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Every box is written back, including those the user left unchanged.
            Settings.Current.BalanceNumber1 = this.tbxSIM1.Text;
            Settings.Current.BalanceNumber2 = this.tbxSIM2.Text;
            Settings.Current.BalanceNumber3 = this.tbxSIM3.Text;
            Settings.Current.BalanceNumber4 = this.tbxSIM4.Text;
            Settings.Current.BalanceNumber5 = this.tbxSIM5.Text;
            Settings.Current.BalanceNumber6 = this.tbxSIM6.Text;

            // Persisting once after all six assignments saves them together in a single call.
            Settings.Save();

            this.Close();
        }

        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Edits in the boxes are dropped, and Settings.Current keeps its earlier values.
            this.Close();
        }
    }
}
