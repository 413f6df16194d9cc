// Replaces the maker's SharedCore library (not to be had); written from its callers in
// CellularMeter.
namespace SharedCore.Devices.Modes
{
    /// <summary>
    /// The mode in force on a SIM5320 (its CurrentMode). Modes whose screens keep no state of
    /// their own use this type itself.
    /// </summary>
    public class ModemMode
    {
    }

    /// <summary>
    /// Signal reading (AT+CSQ). The signal screen keeps here whether a test call is wanted.
    /// </summary>
    public class CSQScanMode : ModemMode
    {
        public bool callAvalible;
    }

    /// <summary>
    /// The meter's easy scan.
    /// </summary>
    public class EasyScanMode : ModemMode
    {
    }
}
