// Replaces the maker's SharedCore library (not to be had); written from its callers in
// CellularMeter.
namespace SharedCore.Information
{
    /// <summary>
    /// One WCDMA cell of the active, neighbour or other set, its values as the meter sent them.
    /// </summary>
    public class WCDMASet
    {
        public string Type { get; set; }

        public string PSC { get; set; }

        public string Freq { get; set; }

        public string SSC { get; set; }

        public string Sttd { get; set; }

        public string TotEcio { get; set; }

        public string Ecio { get; set; }

        public string Rscp { get; set; }

        public string WinSize { get; set; }
    }
}
