// Replaces the maker's SharedCore library (not to be had); written from its callers in
// CellularMeter.
using System.Collections.Generic;

namespace SharedCore.Information
{
    /// <summary>
    /// One channel of a band scan and its level.
    /// </summary>
    public class Channel
    {
        public string arfcn { get; set; }

        public int dBm { get; set; }
    }

    /// <summary>
    /// A channel that carries a BCCH.
    /// </summary>
    public class BCCHChannel : Channel
    {
    }

    /// <summary>
    /// One pass of the band scan, its BCCH and other carriers apart.
    /// </summary>
    public class NetworkData
    {
        public List<BCCHChannel> BCCHCarrier { get; set; }

        public List<Channel> NONBCCHCarrier { get; set; }
    }

    /// <summary>
    /// One channel of the easy scan, as the meter sends it.
    /// </summary>
    public class EScanData
    {
        public string Arfcn { get; set; }

        public string Rxlev { get; set; }
    }
}
