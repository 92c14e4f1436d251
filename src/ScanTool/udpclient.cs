using System;
using System.Runtime.InteropServices;

namespace ScanTool
{
    /// <summary>
    /// Frames of the device protocol: CF | ADDR | CMD_hi | CMD_lo | LEN | DATA[LEN] | CRC_hi | CRC_lo.
    /// </summary>
    public class udpclient
    {
        /// <summary>
        /// True for a whole frame of that command, with its head, length and CRC right.
        /// </summary>
        public bool ReadPack(Byte[] data, ushort cmd)
        {
            if (data.Length < 7 || data[0] != 0xcf || data[4] + 7 != data.Length)
            {
                return false;
            }
            if (((data[2] << 8) | data[3]) != cmd)
            {
                return false;
            }
            ushort crc = Crc16(data, data.Length - 2);
            return data[data.Length - 2] == (Byte)(crc >> 8) && data[data.Length - 1] == (Byte)crc;
        }

        /// <summary>
        /// A request to any device (ADDR FF) with its LEN and CRC.
        /// </summary>
        public Byte[] MakePack(ushort cmd, Byte[] payload)
        {
            Byte[] frame = new Byte[payload.Length + 7];
            frame[0] = 0xcf;
            frame[1] = 0xff;
            frame[2] = (Byte)(cmd >> 8);
            frame[3] = (Byte)cmd;
            frame[4] = (Byte)payload.Length;
            Buffer.BlockCopy(payload, 0, frame, 5, payload.Length);
            ushort crc = Crc16(frame, frame.Length - 2);
            frame[frame.Length - 2] = (Byte)(crc >> 8);
            frame[frame.Length - 1] = (Byte)crc;
            return frame;
        }

        public T ByteToStructure<T>(Byte[] bytes)
        {
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        public Byte[] StructureToByte<T>(T structure)
        {
            Byte[] bytes = new Byte[Marshal.SizeOf(typeof(T))];
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(structure, handle.AddrOfPinnedObject(), false);
                return bytes;
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// CRC-16, reflected polynomial 0x8408, start 0xFFFF, no final xor.
        /// </summary>
        static ushort Crc16(Byte[] data, int count)
        {
            ushort crc = 0xffff;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0x8408) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
