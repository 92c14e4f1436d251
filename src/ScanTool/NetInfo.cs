/*
 * Holds one device's IP, MAC, port, netmask and gateway in a fixed sequential layout of 4+6+2+4+4
 * = 20 bytes, with no padding because of Pack = 1. The marshalling helpers copy it to and from
 * frame payloads, and the long properties turn the four-byte address arrays into IPAddress values
 * and back.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;

namespace ScanTool
{
    /// <summary>
    /// A device's network parameters, laid out as they stand on the wire (20 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class NetInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] ip = new Byte[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public Byte[] device_mac = new Byte[6];
        /// <summary>
        /// Marshalled in host byte order, so on a little-endian machine port 5000 (0x1388) goes out
        /// as 88 13, while the address fields stay in array order.
        /// </summary>
        public UInt16 device_port;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] netmask = new Byte[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] gateway = new Byte[4];

        public NetInfo()
        {
        }

        public NetInfo(NetInfo other)
        {
            // Each array is cloned, so the copy shares no buffer with other.
            ip = (Byte[])other.ip.Clone();
            device_mac = (Byte[])other.device_mac.Clone();
            device_port = other.device_port;
            netmask = (Byte[])other.netmask.Clone();
            gateway = (Byte[])other.gateway.Clone();
        }

        public long device_ip
        {
            get { return new IPAddress(ip).Address; }
            set { ip = new IPAddress(value).GetAddressBytes(); }
        }

        public long device_netmask
        {
            get { return new IPAddress(netmask).Address; }
            set { netmask = new IPAddress(value).GetAddressBytes(); }
        }

        public long device_GateWay
        {
            get { return new IPAddress(gateway).Address; }
            set { gateway = new IPAddress(value).GetAddressBytes(); }
        }
    }
}
