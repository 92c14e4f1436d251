using System;
using System.Collections.Generic;
using System.Linq;

namespace ScanTool
{
    /// <summary>
    /// Compares byte arrays by their content, so that one device is kept once.
    /// </summary>
    public class TagCodeCompare : IEqualityComparer<Byte[]>
    {
        public bool Equals(Byte[] x, Byte[] y)
        {
            return x.SequenceEqual(y);
        }

        public int GetHashCode(Byte[] obj)
        {
            int hash = 17;
            foreach (Byte b in obj)
            {
                hash = hash * 31 + b;
            }
            return hash;
        }
    }
}
