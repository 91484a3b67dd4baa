/*
 * xUnit tests that write S-record text into a fresh temporary folder, load it through
 * FirmwareImage, and check the parsed fields or that a bad record is rejected. Each test gets its
 * own folder, which Dispose deletes recursively.
 */
using System;
using System.IO;
using V4Communications;
using Xunit;

namespace V4Communications.Tests
{
    public class FirmwareImageTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "fw" + Guid.NewGuid().ToString("N"));

        public FirmwareImageTests()
        {
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        private FirmwareImage Load(string text)
        {
            // The B123 in this name matches the Version of 123 that the first test expects.
            string file = Path.Combine(m_folder, "V4_B123_APP.s19");
            File.WriteAllText(file, text);
            FirmwareImage image = new FirmwareImage();
            // Tests call LoadImageInfo here, then LoadImageData themselves.
            image.LoadImageInfo(file);
            return image;
        }

        [Fact]
        public void ReadsSRecordsIntoOneWordAlignedImage()
        {
            FirmwareImage image = Load("S0V4BOARD\nS107100001020304DE\nS10510040506DB\nS9031000EC\n");

            Assert.Equal(123u, image.Version);
            Assert.True(image.LoadImageData());
            Assert.Equal("V4BOARD", image.PlateFormName);
            Assert.Equal(0x1000u, image.BaseAddress);
            Assert.Equal(8u, image.RecordLen);
            // The records are four bytes at 0x1000 and two at 0x1004, so six bytes are padded with
            // zeros to eight.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 0, 0 }, new ArraySegment<byte>(image.ImageData, 0, 8));
            // The checksum is the sum of big-endian 32-bit words.
            Assert.Equal(0x01020304u + 0x05060000u, image.Checksum);
        }

        [Fact]
        public void RejectsARecordWithABadChecksum()
        {
            // The correct checksum is DE, the one's complement of
            // 0x07+0x10+0x00+0x01+0x02+0x03+0x04 = 0x21, so DF must fail.
            FirmwareImage image = Load("S0V4BOARD\nS107100001020304DF\nS9031000EC\n");

            Assert.False(image.LoadImageData());
            Assert.Null(image.ImageData);
        }
    }
}
