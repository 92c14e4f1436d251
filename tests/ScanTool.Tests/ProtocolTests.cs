/*
 * xUnit tests that check udpclient's framing against a sample device answer and a built read
 * query, and that NetInfo marshals to and from that answer's payload.
 */
using System.Linq;
using System.Net;
using ScanTool;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ProtocolTests
{
    // A device's answer to the read query: NetInfo from byte 7 (10.77.0.10, 00-1A-2B-3C-4D-01, port 5000).
    private static readonly byte[] Answer = Util.HexArrayFromString("CF01005F1600020A4D000A001A2B3C4D018813FFFFFF000A4D00FEB9A5");
    private readonly udpclient udp = new udpclient();

    [Fact]
    public void ReadPackTakesOnlyWholeGoodFramesOfTheCommand()
    {
        // The same frame is rejected for another command, when cut short so LEN no longer matches
        // its length, when below the 7-byte minimum, after one payload bit is flipped so the CRC
        // fails, and with a head other than 0xCF.
        Assert.True(udp.ReadPack(Answer, 0x5f));
        Assert.False(udp.ReadPack(Answer, 0x60));
        Assert.False(udp.ReadPack(Answer.Take(28).ToArray(), 0x5f));
        Assert.False(udp.ReadPack(new byte[] { 0xcf, 0x01, 0x00 }, 0x5f));
        byte[] badCrc = (byte[])Answer.Clone();
        badCrc[10] ^= 1;
        Assert.False(udp.ReadPack(badCrc, 0x5f));
        byte[] badHead = (byte[])Answer.Clone();
        badHead[0] = 0xce;
        Assert.False(udp.ReadPack(badHead, 0x5f));
    }

    [Fact]
    public void MakePackFramesTheReadQueryAsForm1SendsIt()
    {
        Assert.Equal(new byte[] { 0xcf, 0xff, 0x00, 0x5f, 0x01, 0x02, 0x34, 0x3e }, udp.MakePack(0x5f, new byte[] { 0x02 }));
    }

    [Fact]
    public void NetInfoStandsInTheWireLayout()
    {
        // The NetInfo follows the five header bytes and the first two DATA bytes. The last assert
        // marshals a copy back and expects the same 20 bytes.
        byte[] wire = Answer.Skip(7).Take(20).ToArray();
        NetInfo info = udp.ByteToStructure<NetInfo>(wire);
        Assert.Equal("10.77.0.10", new IPAddress(info.device_ip).ToString());
        Assert.Equal("00-1A-2B-3C-4D-01", Util.HexArrayToString(info.device_mac));
        Assert.Equal(5000, info.device_port);
        Assert.Equal("255.255.255.0", new IPAddress(info.device_netmask).ToString());
        Assert.Equal("10.77.0.254", new IPAddress(info.device_GateWay).ToString());
        Assert.Equal(wire, udp.StructureToByte(new NetInfo(info)));
    }
}
