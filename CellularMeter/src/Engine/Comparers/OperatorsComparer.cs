/*
 * Treats channel groups as equal when their names match and hashes by name, so set and distinct
 * operations keep one group per name.
 */
using System.Collections.Generic;

namespace CellularMeter.Engine.Comparers
{
    class OperatorsComparer : IEqualityComparer<ChannelGroup>
    {
        public bool Equals(ChannelGroup x, ChannelGroup y)
        {
            if (x.Name == y.Name)
            {
                return true;
            }

            return false;
        }

        public int GetHashCode(ChannelGroup obj)
        {
            return obj.Name.GetHashCode();
        }
    }
}
