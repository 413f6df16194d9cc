/*
 * Runs an isolation measurement and shows its result. The constructor subscribes to three modem
 * events and then switches the modem into IsolationScan straight away, not on Loaded as the other
 * screens do. It also shows a status message and the loading indicator. Only
 * IsolationResultArrived updates the screen: it replays the refresh animation, hides the status
 * message, writes the value and clears the loading indicator.
 */
using SharedCore.Devices;
using SharedCore.Devices.Modes;
using SharedCore.Information;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace CellularMeter.Views.Screens
{
    /// <summary>
    /// Interaction logic for IsolationControl.xaml
    /// </summary>
    public partial class IsolationControl : UserControl
    {
        SIM5320 CurrentModem;
        MainView _mainView;
        Storyboard stbRefresh;

        public IsolationControl(SIM5320 CurrentModem, MainView view)
        {
            InitializeComponent();
            // Fetched once from the control's resources and restarted with each new result.
            stbRefresh = (Storyboard)this.Resources["stbRefresh"];

            this.CurrentModem = CurrentModem;
            this._mainView = view;

            CurrentModem.FreeChannelFinded += new SIM5320.ModemEventHandler<int>(CurrentModem_FreeChannelFinded);
            CurrentModem.IsolationResultArrived += new SIM5320.ModemEventHandler<int>(CurrentModem_IsolationResultArrived);
            CurrentModem.IsolationDebugArrived += new SIM5320.ModemEventHandler<string>(CurrentModem_IsolationDebugArrived);
            // Leaving the screen unsubscribes it, so only the screen shown handles the modem's events.
            this.Unloaded += (s, e) =>
            {
                CurrentModem.FreeChannelFinded -= CurrentModem_FreeChannelFinded;
                CurrentModem.IsolationResultArrived -= CurrentModem_IsolationResultArrived;
                CurrentModem.IsolationDebugArrived -= CurrentModem_IsolationDebugArrived;
            };

            CurrentModem.SwitchMode(SIM5320.Modes.IsolationScan);
            _mainView.StatusMessage("Измерение изоляции", 60000);
            MainView.Instance.LoadingStatus(true);
        }

        void CurrentModem_IsolationDebugArrived(string message)
        {
           
        }

        void CurrentModem_IsolationResultArrived(int isolation)
        {
            // Invoke, unlike the BeginInvoke used on the other screens, blocks the modem's event
            // thread until the UI has been updated.
            this.Dispatcher.Invoke(
            new Action(() =>
            {
                stbRefresh.Begin();
                _mainView.HideStatusMessage();
                tbxValue.Text = isolation.ToString();
               MainView.Instance.LoadingStatus(false);
            })
            );
        }

        void CurrentModem_FreeChannelFinded(int channel)
        {
            
        }
    }
}
