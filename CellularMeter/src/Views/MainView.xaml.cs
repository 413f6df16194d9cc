/*
 * Main window that loads the settings, creates the data collector, and then starts two background
 * threads: one probes every serial port for the device and one compares a local version number
 * with a downloaded one. When a port answers, the device finder builds the modem, hooks its
 * battery, busy and ready events, shows the home screen and turns the modem on with the selected
 * SIM. The top-menu toggle buttons behave as a radio group and swap the content area by their Tag.
 * The status overlay disables the top menu until it is hidden, and closing the window powers the
 * modem off before ending the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using CellularMeter.Views.Screens;
using SharedCore.Devices;
using CellularMeter.Engine;

namespace CellularMeter.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : CellMeterWindow
    {
        /// <summary>
        /// Set by DeviceFinder once a port answers; null until then, and screens built by btn_Click
        /// receive whatever value it holds at that moment.
        /// </summary>
        public static SIM5320 CurrentModem;
        /// <summary>
        /// Set first in the constructor so screens can reach this window, for example to toggle the
        /// loading indicator.
        /// </summary>
        public static MainView Instance;

        public MainView()
        {
            Instance = this;
            InitializeComponent();
            InitWindow(rg);

            // Loaded before the worker threads start, because DeviceFinder reads the mode and
            // selected SIM from Settings.Current.
            Engine.Settings.Load();

            DataCollector.Instance = new DataCollector();


            btnExit.Click += (s, e) => { Close(); };

            // Sends the two power-off commands only when a modem was created, blocks the UI thread
            // for 500 ms, then Environment.Exit ends the whole process, including the background
            // threads.
            Closing += (s, e) =>
            {
                if (CurrentModem != null)
                {
                    CurrentModem.SendCommandWithoutQueue("MC_M2PW=0");
                    CurrentModem.SendCommandWithoutQueue("MC_M1PW=0");
                }
                Thread.Sleep(500);
                Environment.Exit(0);
            };

            // Order is Home first, then every child of grdTopMenu, then Exit; Cast throws if a
            // child of that grid is not a ToggleButton.
            topMenu.Add(btnHome);
            topMenu.AddRange(grdTopMenu.Children.Cast<ToggleButton>());
            topMenu.Add(btnExit);
            foreach (var btn in topMenu)
                btn.Click += btn_Click;

            btnMinimize.Click += (s, e) => { Minimize(); };
            
            // The menu is disabled before the search starts, so no screen can be opened until the
            // status overlay is hidden again.
            grdTopMenu.IsEnabled = false;
            StatusMessage("Пожалуйста подождите,\nпоиск устройства...");
            new Thread(DeviceFinder) { IsBackground = true }.Start();
            new Thread(UpdateChecker) { IsBackground = true }.Start();
        }

        private List<ToggleButton> topMenu = new List<ToggleButton>();
        
        private void CurrentModem_ModemReady()
        {
            HideStatusMessage();
        }

        private void CurrentModem_ModemBusy()
        {
            StatusMessage("Пожалуйста подождите...");
        }

        /// <summary>
        /// Touches the ellipse directly, so it must run on the UI thread; callers do so from screen
        /// constructors or from dispatcher callbacks.
        /// </summary>
        public void LoadingStatus(bool status)
        {
            if (status)
                elpLoading.Visibility = Visibility.Visible;
            else
                elpLoading.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Queued to the dispatcher so any thread may call it; hiding the overlay also re-enables
        /// the top menu.
        /// </summary>
        public void HideStatusMessage()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                grdStat.Visibility = Visibility.Hidden;
                grdTopMenu.IsEnabled = true;
            }));

        }
        /// <summary>
        /// Queued asynchronously, so it can be called from worker threads; the top menu stays
        /// disabled while the message is shown.
        /// </summary>
        public void StatusMessage(string message)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    tbxStat.Text = message;
                    grdStat.Visibility = Visibility.Visible;
                    grdTopMenu.IsEnabled = false;
                }));
        }
        /// <summary>
        /// Runs on its own foreground thread: the message is shown, the thread sleeps timeOut
        /// milliseconds, then the overlay is hidden and the menu re-enabled, whatever state the
        /// menu was in before.
        /// </summary>
        public void StatusMessage(string message, int timeOut)
        {
            new Thread(new ThreadStart(() =>
                {
                    StatusMessage(message);
                    Thread.Sleep(timeOut);
                    HideStatusMessage();
                })).Start();
        }

        /// <summary>
        /// Reads an integer from the file "version" in the working directory, then downloads a
        /// version number and parses its first line as an integer. Either failure is logged to the
        /// console and the check ends. The user is asked only when the downloaded number is
        /// strictly greater.
        /// </summary>
        private void UpdateChecker()
        {
            int currentVersion, latestVersion;
            WebClient webClient = new WebClient();
            try
            {
               
                string versionText = File.ReadAllText("version");
                currentVersion = int.Parse(versionText);
            }
            catch
            {
                Console.WriteLine("Не удалось распознать текущую версию приложения! Попробуйте переустановить его.");
                return;
            }
            Console.WriteLine("Проверка наличия обновлений...");
            try
            {
                var data = webClient.DownloadData("http://updates.example/files/windows/version");
                MemoryStream stream = new MemoryStream(data);
                TextReader reader = new StreamReader(stream);
                string line = reader.ReadLine();
                latestVersion = int.Parse(line);
            }
            catch
            {
                Console.WriteLine("Не удалось получить информацию о текущей версии приложения! Проверьте ваше соединение с интернетом или попробуйте позднее.");
                return;
            }
            if (latestVersion > currentVersion)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The dialog defaults to No.
                    if (MessageBox.Show(this, "Доступно обновление программы! Обновить?", "Обновление", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {

                        Process.Start("Updater.exe");
                        // Closing the window runs the Closing handler, which ends this process
                        // while Updater.exe keeps running.
                        Close();
                    }
                }));
            }
        }

        /// <summary>
        /// Starts one background probe thread per port name and waits up to 20 s for any of them to
        /// signal; with no ports at all the wait simply runs the full 20 s and reports an error.
        /// </summary>
        private void DeviceFinder()
        {
            AutoResetEvent deviceFound = new AutoResetEvent(false);
            // Written by a probe thread that matched and read here after the wait returns.
            string devicePort = "";
            string[] ports = SerialPort.GetPortNames();
            foreach (string portname in ports)
            {
                new Thread(() =>
                    {
                        SerialPort port = null;
                        try
                        {
                            // A port that does not answer within the search's 20 s is given up.
                            port = new SerialPort(portname, 115200) { NewLine = "\r\n", ReadTimeout = 20000 };

                            port.Open();
                            // Discards bytes already buffered so the first line read is the reply
                            // to this command.
                            port.ReadExisting();
                            port.WriteLine("MC_CONFG");
                            var resp = port.ReadLine();
                            // A second line is read and ignored; the reply must be exactly the
                            // command echoed back.
                            port.ReadLine();
                            if (resp == "MC_CONFG")
                            {
                                // The port is closed before signalling, so the SerialTunnel
                                // created later can open it.
                                port.Close();
                                devicePort = portname;
                                deviceFound.Set();
                            }
                            else
                                port.Close();
                        }
                        catch { }
                        finally
                        {
                            if (port != null)
                                port.Close();
                        }
                    }) { IsBackground = true }.Start();
            }

            var found = deviceFound.WaitOne(20000);

            if (found)
            {
                StatusMessage("Устройство обнаружено\nинициализация...");
                Thread.Sleep(1000);

                CurrentModem = new SIM5320(new SharedCore.Tunnels.SerialTunnel(devicePort), Settings.Current.Mode);
                CurrentModem.BattLevelArrived += (lvl, volt, isCharging) =>
                    {
                        crtBattery.Update(lvl, volt, Convert.ToBoolean(isCharging));
                    };


                Thread.Sleep(4000);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    grdTopMenu.IsEnabled = true;
                    ccContent.Content = new HomeControl(CurrentModem);
                }));
                CurrentModem.ModemBusy += CurrentModem_ModemBusy;
                CurrentModem.ModemReady += CurrentModem_ModemReady;
                // The stored SIM index is passed plus one, so a setting of 0 turns on SIM 1. Busy
                // and Ready are subscribed before this call so its state changes reach the
                // overlay.
                CurrentModem.TurnOn(Settings.Current.SelectedSim + 1);
            }
            else
            {
                StatusMessage("ОШИБКА: устройство не найдено");
            }
        }
        /// <summary>
        /// Starts as "Home" to match the home screen DeviceFinder shows, so a first click on Home
        /// does not rebuild it.
        /// </summary>
        string CurrentTag = "Home";
        /// <summary>
        /// Checks the clicked button and unchecks all others. The content is replaced only when the
        /// Tag differs from the current one, and each switch builds a new screen, so a screen's
        /// state is not kept between visits. A Tag not in the switch leaves the content but still
        /// becomes CurrentTag.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton btn = (ToggleButton)sender;
            btn.IsChecked = true;
            foreach (var button in topMenu)
                if (button != sender)
                    button.IsChecked = false;
            if (CurrentTag != (string)btn.Tag)
            {
                switch ((string)btn.Tag)
                {
                    case "Home":
                        ccContent.Content = new HomeControl(CurrentModem);
                        break;
                    case "Isolation":
                        ccContent.Content = new IsolationControl(CurrentModem,this);
                        break;
                    case "Neighbours":
                        ccContent.Content = new ScanNeighboursControl(CurrentModem);
                        break;
                    case "Channels":
                        ccContent.Content = new ScanBandControl(CurrentModem, Settings.Current.ChannelGroups);
                        break;
                    case "SignalQuality":
                        ccContent.Content = new SignalQualityControl(CurrentModem, this);
                        break;
                    case "Settings":
                        ccContent.Content = new SettingsControl(this);
                        break;
                    case "EasyScan":
                        ccContent.Content = new EasyScanControl(CurrentModem);
                        break;
                    case "EasyScanGraph":
                        ccContent.Content = new EasyScanGraphicsControl(CurrentModem,Settings.Current.ChannelGroups);
                        break;
                }
                CurrentTag = (string)btn.Tag;
            }
        }
    }
}
