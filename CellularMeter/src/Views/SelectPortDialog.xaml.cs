using System.Windows;

namespace CellularMeter.Views
{
    /// <summary>
    /// Логика взаимодействия для SelectPortDialog.xaml
    /// </summary>
    public partial class SelectPortDialog : Window
    {
        /// <summary>
        /// Only loads the layout; there is no code-behind logic.
        /// </summary>
        public SelectPortDialog()
        {
            InitializeComponent();
        }
    }
}
