// Replaces the maker's SharedCore library (not to be had); written from its callers in
// CellularMeter.
using System;
using System.IO.Ports;
using System.Threading;

namespace SharedCore.Tunnels
{
    /// <summary>
    /// The serial line to the meter, opened as MainView's search opens it: 115200 baud, lines
    /// ended by "\r\n". Every line the meter sends is handed on through LineReceived.
    /// </summary>
    public class SerialTunnel
    {
        private readonly SerialPort port;

        /// <summary>
        /// Raised on the tunnel's reading thread for each non-empty line, without its line end.
        /// </summary>
        public event Action<string> LineReceived;

        public SerialTunnel(string portName)
        {
            port = new SerialPort(portName, 115200) { NewLine = "\r\n" };
            port.Open();
            port.ReadExisting();
            new Thread(ReadLines) { IsBackground = true }.Start();
        }

        public void WriteLine(string line)
        {
            lock (port)
            {
                port.WriteLine(line);
            }
        }

        /// <summary>
        /// Reads until the port is closed or fails.
        /// </summary>
        private void ReadLines()
        {
            while (true)
            {
                string line;
                try
                {
                    line = port.ReadLine().Trim();
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch
                {
                    return;
                }
                if (line.Length > 0 && LineReceived != null)
                    LineReceived(line);
            }
        }
    }
}
