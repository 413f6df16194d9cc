// Replaces the maker's SharedCore library (not to be had); written from its callers in
// CellularMeter.
namespace SharedCore.Information
{
    /// <summary>
    /// A GSM neighbour cell from AT+CCINFO, its values as the modem wrote them.
    /// </summary>
    public class GSMNeighbour
    {
        public string ARFCN { get; set; }

        public string BSIC { get; set; }

        public string ID { get; set; }

        public string LAC { get; set; }

        public string MCC { get; set; }

        public string MNC { get; set; }

        public string RXLev { get; set; }

        public string C1 { get; set; }

        public string C2 { get; set; }
    }

    /// <summary>
    /// The GSM serving cell from AT+CCINFO.
    /// </summary>
    public class GSMServingCell : GSMNeighbour
    {
    }
}
