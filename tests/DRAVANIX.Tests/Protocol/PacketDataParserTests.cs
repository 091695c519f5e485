/*
 * Builds a discovery reply byte by byte and checks what the parser takes from it. Tag writes a
 * one-byte tag, a one-byte length and the value. Extension writes a four-byte tag in
 * BitConverter's byte order and a one-byte length ahead of its value, and the result is carried
 * inside tag 202. The packet covers a tag whose value must be skipped whole, a repeated name where
 * the first wins, and extension ports that arrive before a plain port tag.
 */
using DRAVANIX.Protocol.Implementation.Discovery;
using System;
using System.Collections.Generic;
using System.Text;
using Xunit;

namespace DRAVANIX.Tests.Protocol
{
    public class PacketDataParserTests
    {
        private static void Tag(List<byte> packet, int tag, byte[] value)
        {
            packet.Add((byte)tag);
            // The length is one byte, so the cast wraps any value longer than 255 bytes.
            packet.Add((byte)value.Length);
            packet.AddRange(value);
        }

        private static byte[] Extension(int tag, byte[] value)
        {
            // BitConverter uses the machine's byte order, little-endian on common hardware, so the
            // tag's low byte comes first.
            var data = new List<byte>(BitConverter.GetBytes(tag)) { (byte)value.Length };
            data.AddRange(value);
            return data.ToArray();
        }

        [Fact]
        public void ParsePacket_ReadsExtensionTags_KeepsTheFirstValue_AndStepsOverUnlistedTags()
        {
            // The first six bytes become the MAC address asserted below.
            var packet = new List<byte> { 0x00, 0x08, 0x9B, 0xAA, 0xBB, 0xCC, (byte)'S', (byte)'e', 0, 0, 1, 0, 0, 0, 0, 0 };
            // Tag 40 is not read; its bytes look like a display-model tag and must not be taken as one.
            Tag(packet, 40, new byte[] { 0x49, 3, (byte)'B', (byte)'a', (byte)'d' });
            Tag(packet, 0x01, Encoding.UTF8.GetBytes("Office"));
            Tag(packet, 0x01, Encoding.UTF8.GetBytes("Later"));
            Tag(packet, 0x49, Encoding.UTF8.GetBytes("TS-453D"));
            // The extension carries port 8081 before the plain tag carries 9000; since the first
            // value is kept, LANPort ends up 8081.
            Tag(packet, 202, Extension(0x35, BitConverter.GetBytes((ushort)8081)));
            Tag(packet, 0x35, BitConverter.GetBytes((ushort)9000));
            Tag(packet, 202, Extension(0x107, BitConverter.GetBytes((ushort)5443)));

            var nas = new ZENRATECPacketDataParser().ParsePacket(packet.ToArray());

            Assert.Equal("00:08:9B:AA:BB:CC", nas.MACAddress);
            Assert.Equal("Office", nas.Name);
            Assert.Equal("TS-453D", nas.DisplayModelName);
            Assert.Equal(8081, nas.NASEntryProperties.LANPort);
            Assert.Equal(5443, nas.NASEntryProperties.LANSecurePort);
        }
    }
}
