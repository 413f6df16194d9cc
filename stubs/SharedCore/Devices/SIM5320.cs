// Replaces the maker's SharedCore library (not to be had); written from its callers in
// CellularMeter. It drives the meter over its serial tunnel; the meter itself is a device and
// is not rebuilt.
//
// The protocol this replacement expects of the meter, one command or line a row. Every command
// ends with a line OK or ERROR (or +CME ERROR: ...); the lines before it are its reply.
//   MC_CONFG                        MC_CONFG  (MainView's search takes this echo as the meter)
//   MC_M1PW=<0|1>, MC_M2PW=<0|1>   power the modem channels off or on
//   MC_SIM=<1..6>                   select the SIM slot
//   AT                              answered with OK once the modem is up
//   AT+CNMP=<13|14>, AT+CNBP=<hex>  GSM or WCDMA only, and the band mask (SIM5320 manual)
//   AT+COPS?                        +COPS: <mode>[,<format>,"<operator>"[,<AcT>]]
//   AT+CBC                          +CBC: <bcs>,<bcl>,<voltage>V  (bcs 1: charging; bcl in %)
//   AT+CSQ                          +CSQ: <rssi>,<ber>
//   AT+CCINFO                       +CCINFO:[SCELL],ARFCN:<n>,MCC:<n>,MNC:<n>,LAC:<n>,ID:<n>,BSIC:<n>,RXLev:<n>dbm,C1:<n>,C2:<n>
//                                   +CCINFO:[NCell<k>],... the same keys, one line a neighbour
// The meter's own commands:
//   MC_WCELL                        MC_WCELL: <type>,<psc>,<freq>,<ssc>,<sttd>,<totecio>,<ecio>,<rscp>,<winsize>  (a line a cell)
//   MC_SCAN                         MC_SCAN: <arfcn>,<dBm>,<bcch 0|1>  (a line a channel)
//   MC_ESCAN                        MC_ESCAN: <arfcn>,<rxlev>  (a line a channel)
//   MC_ISOL                         MC_FREE: <arfcn>, MC_IDBG: <text>, MC_ISOL: <isolation>
// Unsolicited: NO CARRIER, when a call ends.
using SharedCore.Devices.Modes;
using SharedCore.Information;
using SharedCore.Tunnels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace SharedCore.Devices
{
    /// <summary>
    /// The meter's SIM5320 modem: commands go out one at a time, and each mode polls the meter on
    /// a background thread and raises its events from the replies.
    /// </summary>
    public class SIM5320
    {
        public enum NetworkMode
        {
            EGSM900,
            DCS1800,
            WcdmaI2100,
            WcdmaVIII900
        }

        public enum Modes
        {
            Normal,
            Nop,
            NetworkScan,
            EasyScan,
            netmonitor,
            CSQScan,
            IsolationScan
        }

        public delegate void ModemEventHandler();
        public delegate void ModemEventHandler<T1>(T1 data1);
        public delegate void ModemEventHandler<T1, T2>(T1 data1, T2 data2);
        public delegate void ModemEventHandler<T1, T2, T3>(T1 data1, T2 data2, T3 data3);

        public event ModemEventHandler ModemBusy;
        public event ModemEventHandler ModemReady;
        public event ModemEventHandler CallNoCarrierReceived;
        public event ModemEventHandler<string> SIMOperatorDetected;
        /// <summary>
        /// Level in %, volts, and 1 while charging, else 0.
        /// </summary>
        public event ModemEventHandler<int, double, int> BattLevelArrived;
        /// <summary>
        /// RSSI and BER as the modem wrote them.
        /// </summary>
        public event ModemEventHandler<string, string> CSQDataArrived;
        public event ModemEventHandler<GSMServingCell> GSMServingCellArrived;
        public event ModemEventHandler<List<GSMNeighbour>> GSMNeighboursArrived;
        public event ModemEventHandler<List<WCDMASet>> WCDMACellInfoArrived;
        public event ModemEventHandler<NetworkData> NetworkScanDataArrived;
        /// <summary>
        /// The scan's pass number, the count of channels found in it, and the channels.
        /// </summary>
        public event ModemEventHandler<int, int, List<EScanData>> EScanDataArrived;
        public event ModemEventHandler<int> FreeChannelFinded;
        public event ModemEventHandler<int> IsolationResultArrived;
        public event ModemEventHandler<string> IsolationDebugArrived;

        public NetworkMode CurrentNetworkMode { get; private set; }

        public ModemMode CurrentMode { get; private set; }

        /// <summary>
        /// The operator's name from the last +COPS reply.
        /// </summary>
        public string CurrentOPS { get; private set; }

        /// <summary>
        /// Added by the signal screen to the dBm it shows.
        /// </summary>
        public int DBMCorrection { get; set; }

        private const int CommandTimeout = 5000;
        private const int ScanTimeout = 60000;

        private readonly SerialTunnel tunnel;
        private readonly object queue = new object();
        private readonly object replyLock = new object();
        private List<string> reply;
        private readonly AutoResetEvent replyDone = new AutoResetEvent(false);
        private int modeGeneration;
        private bool batteryPolling;

        public SIM5320(SerialTunnel tunnel, NetworkMode mode)
        {
            this.tunnel = tunnel;
            CurrentNetworkMode = mode;
            CurrentMode = new ModemMode();
            tunnel.LineReceived += OnLine;
        }

        /// <summary>
        /// Powers the modem on with the given SIM slot (1 to 6), then sets the band and reads the
        /// operator. Runs in the background between ModemBusy and ModemReady.
        /// </summary>
        public void TurnOn(int sim)
        {
            Start(() =>
            {
                SendCommand("MC_SIM=" + sim, CommandTimeout);
                SendCommand("MC_M1PW=1", CommandTimeout);
                StartUp();
                if (!batteryPolling)
                {
                    batteryPolling = true;
                    new Thread(PollBattery) { IsBackground = true }.Start();
                }
            });
        }

        /// <summary>
        /// Selects another SIM slot (1 to 6). Unless keepPower is set, the modem is powered off
        /// for the change and started again.
        /// </summary>
        public void SwitchSimCard(int sim, bool keepPower)
        {
            Start(() =>
            {
                if (!keepPower)
                    SendCommand("MC_M1PW=0", CommandTimeout);
                SendCommand("MC_SIM=" + sim, CommandTimeout);
                if (!keepPower)
                    SendCommand("MC_M1PW=1", CommandTimeout);
                StartUp();
            });
        }

        /// <summary>
        /// Sets another band and reads the operator again.
        /// </summary>
        public void SwitchNetworkMode(NetworkMode mode)
        {
            CurrentNetworkMode = mode;
            Start(StartUp);
        }

        /// <summary>
        /// Ends the polling of the mode before and starts the new mode's. Safe to call from an
        /// event handler of the mode it ends.
        /// </summary>
        public void SwitchMode(Modes mode)
        {
            int generation = Interlocked.Increment(ref modeGeneration);
            if (mode == Modes.CSQScan)
                CurrentMode = new CSQScanMode();
            else if (mode == Modes.EasyScan)
                CurrentMode = new EasyScanMode();
            else
                CurrentMode = new ModemMode();

            if (mode != Modes.Normal && mode != Modes.Nop)
                new Thread(() => PollMode(mode, generation)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Sends a command after those queued before it, and waits for its OK or ERROR or for the
        /// timeout. Returns the lines the meter sent, the final one last; null when it did not
        /// answer in time.
        /// </summary>
        public List<string> SendCommand(string command, int timeoutMs)
        {
            lock (queue)
            {
                lock (replyLock)
                {
                    reply = new List<string>();
                    replyDone.Reset();
                }
                tunnel.WriteLine(command);
                bool answered = replyDone.WaitOne(timeoutMs);
                lock (replyLock)
                {
                    List<string> lines = reply;
                    reply = null;
                    return answered ? lines : null;
                }
            }
        }

        /// <summary>
        /// Writes a command at once, past the queue, and waits for nothing.
        /// </summary>
        public void SendCommandWithoutQueue(string command)
        {
            tunnel.WriteLine(command);
        }

        private void Start(Action work)
        {
            new Thread(() =>
            {
                if (ModemBusy != null)
                    ModemBusy();
                work();
                if (ModemReady != null)
                    ModemReady();
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Waits for the modem, sets the band and reads the operator once it is registered.
        /// </summary>
        private void StartUp()
        {
            for (int i = 0; i < 30 && !IsFinalOk(SendCommand("AT", 1000)); i++)
            {
            }

            bool wcdma = CurrentNetworkMode == NetworkMode.WcdmaI2100 || CurrentNetworkMode == NetworkMode.WcdmaVIII900;
            SendCommand("AT+CNMP=" + (wcdma ? "14" : "13"), CommandTimeout);
            SendCommand("AT+CNBP=" + BandMask(CurrentNetworkMode), CommandTimeout);

            for (int i = 0; i < 30; i++)
            {
                string operatorName = ParseOperator(SendCommand("AT+COPS?", CommandTimeout));
                if (operatorName != null)
                {
                    CurrentOPS = operatorName;
                    if (SIMOperatorDetected != null)
                        SIMOperatorDetected(operatorName);
                    return;
                }
                Thread.Sleep(1000);
            }
        }

        private static string BandMask(NetworkMode mode)
        {
            switch (mode)
            {
                case NetworkMode.DCS1800:
                    return "0x0000000000000080";
                case NetworkMode.WcdmaI2100:
                    return "0x0000000000400000";
                case NetworkMode.WcdmaVIII900:
                    return "0x0002000000000000";
                default:
                    return "0x0000000000000100";
            }
        }

        private bool IsFinalOk(List<string> lines)
        {
            return lines != null && lines.Contains("OK");
        }

        private void PollBattery()
        {
            while (true)
            {
                foreach (string line in Replies(SendCommand("AT+CBC", CommandTimeout), "+CBC:"))
                {
                    string[] values = line.Split(',');
                    if (values.Length >= 3 && BattLevelArrived != null)
                        BattLevelArrived(int.Parse(values[1]), double.Parse(values[2].TrimEnd('V', 'v'), CultureInfo.InvariantCulture),
                            values[0].Trim() == "1" ? 1 : 0);
                }
                Thread.Sleep(10000);
            }
        }

        /// <summary>
        /// Polls the meter for one mode until SwitchMode starts another.
        /// </summary>
        private void PollMode(Modes mode, int generation)
        {
            int pass = 0;
            while (generation == modeGeneration)
            {
                switch (mode)
                {
                    case Modes.CSQScan:
                        foreach (string line in Replies(SendCommand("AT+CSQ", CommandTimeout), "+CSQ:"))
                        {
                            string[] values = line.Split(',');
                            if (values.Length >= 2 && generation == modeGeneration && CSQDataArrived != null)
                                CSQDataArrived(values[0].Trim(), values[1].Trim());
                        }
                        Thread.Sleep(1000);
                        break;
                    case Modes.netmonitor:
                        if (CurrentNetworkMode == NetworkMode.EGSM900 || CurrentNetworkMode == NetworkMode.DCS1800)
                            ReadGsmCells(SendCommand("AT+CCINFO", CommandTimeout), generation);
                        else
                            ReadWcdmaCells(SendCommand("MC_WCELL", CommandTimeout), generation);
                        Thread.Sleep(2000);
                        break;
                    case Modes.NetworkScan:
                        ReadNetworkScan(SendCommand("MC_SCAN", ScanTimeout), generation);
                        Thread.Sleep(500);
                        break;
                    case Modes.EasyScan:
                        List<string> lines = SendCommand("MC_ESCAN", ScanTimeout);
                        List<EScanData> channels = Replies(lines, "MC_ESCAN:")
                            .Select(line => line.Split(','))
                            .Where(values => values.Length >= 2)
                            .Select(values => new EScanData { Arfcn = values[0].Trim(), Rxlev = values[1].Trim() })
                            .ToList();
                        pass++;
                        if (lines != null && generation == modeGeneration && EScanDataArrived != null)
                            EScanDataArrived(pass, channels.Count, channels);
                        Thread.Sleep(500);
                        break;
                    case Modes.IsolationScan:
                        ReadIsolation(SendCommand("MC_ISOL", ScanTimeout), generation);
                        Thread.Sleep(500);
                        break;
                }
            }
        }

        private void ReadGsmCells(List<string> lines, int generation)
        {
            GSMServingCell serving = null;
            List<GSMNeighbour> neighbours = new List<GSMNeighbour>();
            foreach (string line in Replies(lines, "+CCINFO:"))
            {
                Dictionary<string, string> fields = line.Split(',').Skip(1)
                    .Select(field => field.Split(new[] { ':' }, 2))
                    .Where(pair => pair.Length == 2)
                    .ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim());
                GSMNeighbour cell = line.StartsWith("[SCELL]") ? new GSMServingCell() : new GSMNeighbour();
                cell.ARFCN = Field(fields, "ARFCN");
                cell.MCC = Field(fields, "MCC");
                cell.MNC = Field(fields, "MNC");
                cell.LAC = Field(fields, "LAC");
                cell.ID = Field(fields, "ID");
                cell.BSIC = Field(fields, "BSIC");
                cell.RXLev = Field(fields, "RXLev");
                cell.C1 = Field(fields, "C1");
                cell.C2 = Field(fields, "C2");
                if (cell is GSMServingCell)
                    serving = (GSMServingCell)cell;
                else
                    neighbours.Add(cell);
            }
            if (lines == null || generation != modeGeneration)
                return;
            if (serving != null && GSMServingCellArrived != null)
                GSMServingCellArrived(serving);
            if (GSMNeighboursArrived != null)
                GSMNeighboursArrived(neighbours);
        }

        private static string Field(Dictionary<string, string> fields, string key)
        {
            string value;
            return fields.TryGetValue(key, out value) ? value : null;
        }

        private void ReadWcdmaCells(List<string> lines, int generation)
        {
            List<WCDMASet> sets = Replies(lines, "MC_WCELL:")
                .Select(line => line.Split(',').Select(value => value.Trim()).ToArray())
                .Where(values => values.Length >= 9)
                .Select(values => new WCDMASet
                {
                    Type = values[0],
                    PSC = values[1],
                    Freq = values[2],
                    SSC = values[3],
                    Sttd = values[4],
                    TotEcio = values[5],
                    Ecio = values[6],
                    Rscp = values[7],
                    WinSize = values[8]
                })
                .ToList();
            if (lines != null && generation == modeGeneration && WCDMACellInfoArrived != null)
                WCDMACellInfoArrived(sets);
        }

        private void ReadNetworkScan(List<string> lines, int generation)
        {
            NetworkData data = new NetworkData { BCCHCarrier = new List<BCCHChannel>(), NONBCCHCarrier = new List<Channel>() };
            foreach (string line in Replies(lines, "MC_SCAN:"))
            {
                string[] values = line.Split(',');
                if (values.Length < 3)
                    continue;
                if (values[2].Trim() == "1")
                    data.BCCHCarrier.Add(new BCCHChannel { arfcn = values[0].Trim(), dBm = int.Parse(values[1]) });
                else
                    data.NONBCCHCarrier.Add(new Channel { arfcn = values[0].Trim(), dBm = int.Parse(values[1]) });
            }
            if (lines != null && generation == modeGeneration && NetworkScanDataArrived != null)
                NetworkScanDataArrived(data);
        }

        private void ReadIsolation(List<string> lines, int generation)
        {
            if (lines == null || generation != modeGeneration)
                return;
            foreach (string line in lines)
            {
                if (line.StartsWith("MC_FREE:") && FreeChannelFinded != null)
                    FreeChannelFinded(int.Parse(line.Substring("MC_FREE:".Length)));
                else if (line.StartsWith("MC_IDBG:") && IsolationDebugArrived != null)
                    IsolationDebugArrived(line.Substring("MC_IDBG:".Length).Trim());
                else if (line.StartsWith("MC_ISOL:") && IsolationResultArrived != null)
                    IsolationResultArrived(int.Parse(line.Substring("MC_ISOL:".Length)));
            }
        }

        /// <summary>
        /// The operator's name from a +COPS reply; null while the modem is not registered.
        /// </summary>
        private static string ParseOperator(List<string> lines)
        {
            foreach (string line in Replies(lines, "+COPS:"))
            {
                string[] values = line.Split(',');
                if (values.Length >= 3)
                    return values[2].Trim().Trim('"');
            }
            return null;
        }

        /// <summary>
        /// The lines of a reply that start with the prefix, without it.
        /// </summary>
        private static IEnumerable<string> Replies(List<string> lines, string prefix)
        {
            if (lines == null)
                return Enumerable.Empty<string>();
            return lines.Where(line => line.StartsWith(prefix)).Select(line => line.Substring(prefix.Length).Trim());
        }

        /// <summary>
        /// Collects the lines of the command waiting for its reply; OK and ERROR end it. NO CARRIER
        /// is passed on off the reading thread, so that its handler may send commands.
        /// </summary>
        private void OnLine(string line)
        {
            if (line == "NO CARRIER" && CallNoCarrierReceived != null)
                ThreadPool.QueueUserWorkItem(state => CallNoCarrierReceived());

            lock (replyLock)
            {
                if (reply == null)
                    return;
                reply.Add(line);
                if (line == "OK" || line == "ERROR" || line.StartsWith("+CME ERROR"))
                    replyDone.Set();
            }
        }
    }
}
