/*
 * Dialog whose grid binds straight to the given channel group, so edits go to that same object
 * rather than a copy. Save persists settings, and Cancel closes without calling Settings.Save.
 */
using CellularMeter.Engine;
using System.Windows;

namespace CellularMeter.Views
{
    public partial class ChannelGroupSettings : Window
    {
        private ChannelGroup Channel
        { get; set; }

        public ChannelGroupSettings(ChannelGroup channel)
        {
            InitializeComponent();

            this.Channel = channel;

            dtgParent.DataContext = Channel;

            this.btnCancel.Click += (s, e) =>
            {
                this.Close();
            };

            this.btnSave.Click += (s, e) =>
            {
                Settings.Save();
                this.Close();
            };
        }
    }
}
