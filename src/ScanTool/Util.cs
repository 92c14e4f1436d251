using System;

namespace ScanTool
{
    public static class Util
    {
        /// <summary>
        /// Bytes as hex pairs joined by '-', e.g. 00-1A-2B.
        /// </summary>
        public static string HexArrayToString(Byte[] bytes)
        {
            return BitConverter.ToString(bytes);
        }

        /// <summary>
        /// Hex pairs, e.g. 001A2B, to bytes.
        /// </summary>
        public static Byte[] HexArrayFromString(string hex)
        {
            Byte[] bytes = new Byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        public static int NumberFromString(string number)
        {
            return int.Parse(number);
        }
    }
}
