/*
 * Serializable record of a named, colored channel range, StartChannel to StopChannel, used by peak
 * markers, comparers and settings windows.
 */
using System.Windows.Media;

namespace CellularMeter.Engine
{
    [System.Serializable]
    public class ChannelGroup
    {
        public string Name
        { get; set; }

        public int StartChannel
        { get; set; }

        public int StopChannel
        { get; set; }

        public System.Windows.Media.Color Color
        { get; set; }
    }
}
