using CellularMeter.Views;
using SharedCore.Devices;
using SharedCore.Information;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;

namespace CellularMeter.Engine
{
    /// <summary>
    /// Writes scan results as timestamped JSON lines to one text file per session.
    /// </summary>
    public class DataCollector
    {
        public DataCollector()
        {
            DateTime now = DateTime.Now;
            // The file is named after the start time down to the minute, e.g. 5_3_2014 9_7.txt; a
            // session started in the same minute as the one before adds to its file.
            // Lines come from a thread each, so the writer is synchronised and writes one line at a time.
            this.textWriter = TextWriter.Synchronized(new StreamWriter(
                now.Day + "_" + now.Month + "_" + now.Year + " " + now.Hour + "_" + now.Minute + ".txt", true)
            {
                // The program ends through Environment.Exit, so every line is written through.
                AutoFlush = true
            });
        }

        /// <summary>
        /// Serialises on a new thread each call, so lines from close calls may come in any order.
        /// </summary>
        public void SaveBase(string prefix, object src, Type[] knownTypes = null)
        {
            new Thread(delegate ()
            {
                // Known types let derived items in the list be serialised.
                DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(src.GetType(), knownTypes);
                MemoryStream memoryStream = new MemoryStream();
                jsonSerializer.WriteObject(memoryStream, src);
                string text = Encoding.UTF8.GetString(memoryStream.ToArray());
                DateTime now = DateTime.Now;
                try
                {
                    // Write errors are swallowed, so a failed write loses the line without notice.
                    this.textWriter.WriteLine(prefix + " " + now.Hour + ":" + now.Minute + ":" + now.Second + " " + text + "\r\n");
                }
                catch
                {
                }
            }).Start();
        }

        /// <summary>
        /// Channels may be BCCHChannel instances, declared here as a known type.
        /// </summary>
        public void SaveScanBand(List<Channel> channels)
        {
            this.SaveBase("#SCANBAND(" + Settings.Current.Mode + ")", channels,
                new Type[] { typeof(BCCHChannel) });
        }

        public void SaveEScan(List<EScanData> data)
        {
            this.SaveBase("#ESCAN(" + Settings.Current.Mode + ")", data, null);
        }

        public void SaveScanGSMNeighbours(List<GSMNeighbour> neighbours)
        {
            this.SaveBase("#GSMNEIGHBOURS(" + MainView.CurrentModem.CurrentOPS + ")", neighbours, null);
        }

        public void SaveScanWCDMANeighbours(List<WCDMASet> neighbours)
        {
            this.SaveBase("#WCDMANEIGHBOURS(" + MainView.CurrentModem.CurrentOPS + ")", neighbours, null);
        }

        /// <summary>
        /// Must be set before any Save method is used.
        /// </summary>
        public static DataCollector Instance;

        private TextWriter textWriter;
    }
}
