/*
 * Checks that BrarimexBinaryWriter and BrarimexBinaryReader agree on one mixed record. Integers
 * come out most significant byte first.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Brarimex.IO;
using Xunit;

namespace Brarimex.Tests
{
    /// <summary>
    /// One test writes eight values in order and reads them back in the same order, so the reader's
    /// sequence of calls must match the writer's.
    /// </summary>
    public class BinaryTests
    {
        [Fact]
        public void NetworkOrderRoundTrip()
        {
            Guid id = Guid.NewGuid();
            MemoryStream stream = new MemoryStream();
            BrarimexBinaryWriter writer = new BrarimexBinaryWriter(stream, true);
            writer.Write(0x01020304);
            writer.Write((uint)0xA1B2C3D4);
            writer.Write((ushort)0x0506);
            writer.Write(true);
            writer.Write("ab\u00e9");
            writer.Write(id);
            writer.Write(IPAddress.Parse("127.0.0.1"));
            // The true flag is paired with the parameterless ReadBytes below, which takes no count
            // and must find the length in the stream itself.
            writer.Write(new byte[] { 9, 8 }, true);

            byte[] bytes = stream.ToArray();
            // Only the first 11 bytes are pinned. For example, 0x01020304 gives 1, 2, 3, 4, the
            // ushort gives 5, 6, and true gives the single byte 1. The string, Guid, address and
            // array layouts are checked only by the round trip.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0xA1, 0xB2, 0xC3, 0xD4, 5, 6, 1 }, bytes.Take(11).ToArray());

            BrarimexBinaryReader reader = new BrarimexBinaryReader(new MemoryStream(bytes), true);
            Assert.Equal(0x01020304, reader.ReadInt32());
            Assert.Equal(0xA1B2C3D4, reader.ReadUInt32());
            Assert.Equal((ushort)0x0506, reader.ReadUInt16());
            Assert.True(reader.ReadBoolean());
            Assert.Equal("ab\u00e9", reader.ReadString());
            Assert.Equal(id, reader.ReadGuid());
            Assert.Equal(IPAddress.Parse("127.0.0.1"), reader.ReadIPAddress());
            Assert.Equal(new byte[] { 9, 8 }, reader.ReadBytes());
            // Zero left over shows that the reader consumed exactly what the writer produced.
            Assert.Equal(0, reader.BytesRemaining);
        }
    }
}
