/*
 * Editor for one channel group: the group passed in is stored in Channel and made the data context
 * of the root grid, so the XAML bindings inside that grid work against it.
 */
using CellularMeter.Engine;
using System.Windows.Controls;

namespace CellularMeter.Views.UserControls
{
    /// <summary>
    /// Логика взаимодействия для ChannelSettingsControl.xaml
    /// </summary>
    public partial class ChannelSettingsControl : UserControl
    {
        public ChannelGroup Channel { get; set; }

        public ChannelSettingsControl(ChannelGroup channel)
        {
            InitializeComponent();
            Channel = channel;
            grdParent.DataContext = Channel;
        }
    }
}
