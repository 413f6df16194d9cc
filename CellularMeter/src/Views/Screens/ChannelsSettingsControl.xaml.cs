/*
 * Settings screen that lists each channel group from the settings as a clickable row and keeps
 * track of one selected row. Add appends a new group to the settings, opens its editor without
 * waiting for it and rebuilds the list; Delete removes the selected group from the settings, saves
 * and rebuilds. Back returns to the general settings screen.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CellularMeter.Views.UserControls;
using CellularMeter.Engine;

namespace CellularMeter.Views.Screens
{
	/// <summary>
	/// Логика взаимодействия для ChannelsSettingsControl.xaml
	/// </summary>
	public partial class ChannelsSettingsControl : UserControl
	{
        /// <summary>
        /// The selected row, or null when none is selected; Edit and Delete do nothing while it is
        /// null.
        /// </summary>
        ChannelSettingsControl currentControl;
		public ChannelsSettingsControl(MainView view)
		{
			this.InitializeComponent();
            LoadGroups();
            btnBack.Click += (s, e) =>
                {
                    view.ccContent.Content = new SettingsControl(view);
                };

            btnAdd.Click += (s, e) =>
                {
                    ChannelGroup group = new ChannelGroup();
                    Settings.Current.ChannelGroups.Add(group);
                    var win = new ChannelGroupSettings(group);
                    win.Show();
                    // Show does not wait for the editor, so the list is rebuilt at once with the
                    // new group as it stands; Add itself does not save the settings.
                    LoadGroups();
                };

            btnDel.Click += (s, e) =>
                {
                    if (currentControl != null)
                    {
                        stkChannels.Children.Remove(currentControl);
                        Settings.Current.ChannelGroups.Remove(currentControl.Channel);
                        Settings.Save();
                        LoadGroups();
                        // The removed group can no longer be edited.
                        currentControl = null;
                    }
                };
            btnEdit.Click += (s, e) =>
                {
                    if (currentControl != null)
                    {
                        var win = new ChannelGroupSettings(currentControl.Channel);
                        win.Show();
                    }
                };
		}
        
        /// <summary>
        /// Rebuilds every row from scratch, so any previous selection highlight is lost.
        /// </summary>
        private void LoadGroups()
        {
            stkChannels.Children.Clear();
            foreach (var group in Settings.Current.ChannelGroups)
            {
                var control = new ChannelSettingsControl(group);
                control.MouseLeftButtonUp += new MouseButtonEventHandler(control_MouseLeftButtonUp);
                stkChannels.Children.Add(control);
            }
        }

        /// <summary>
        /// Hides the old highlight before showing the new one, so only one row is highlighted at a
        /// time.
        /// </summary>
        void control_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (currentControl != null)
            {
                currentControl.brdSelect.Visibility = Visibility.Hidden;
            }
            currentControl = (ChannelSettingsControl)sender;
            currentControl.brdSelect.Visibility = Visibility.Visible;
        }
	}
}
