/*
 * Checks how Serializer handles bad input. A missing file, XML that does not parse, or a document
 * whose root is not the expected name each throw from the constructor. A value that cannot be read
 * as the requested type gives back the caller's default. Each test instance works in its own temp
 * folder, made in the constructor and deleted with its contents in Dispose.
 */
using System;
using System.IO;
using System.Xml;
using Brarimex.Utilities;
using Xunit;

namespace Brarimex.Tests
{
    public class SerializerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a folder of its own.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "brarimex-ser-" + Guid.NewGuid().ToString("N"));

        public SerializerTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        public enum Shade { Light, Dark }

        [Fact]
        public void MissingOrMalformedFileThrows()
        {
            Assert.Throws<FileNotFoundException>(() => new Serializer(Path.Combine(m_dir, "none.xml"), "configuration", false));

            string malformed = Path.Combine(m_dir, "bad.xml");
            File.WriteAllText(malformed, "<configuration><name>x</configuration>");
            Assert.Throws<XmlException>(() => new Serializer(malformed, "configuration", false));

            string otherRoot = Path.Combine(m_dir, "other.xml");
            File.WriteAllText(otherRoot, "<root><name>x</name></root>");
            // Well-formed XML with another root element is refused with the same exception type as
            // malformed XML.
            Assert.Throws<XmlException>(() => new Serializer(otherRoot, "configuration", false));
        }

        [Fact]
        public void UnknownOrUnparsableValuesGiveTheDefault()
        {
            MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(
                "<configuration><shade>Purple</shade><other>dark</other><count>many</count><big>300</big><flag>maybe</flag></configuration>"));
            Serializer reader = new Serializer(stream, "configuration", false);

            // Purple names no Shade member, so the default Light comes back.
            Assert.Equal(Shade.Light, reader.Read("shade", Shade.Light, typeof(Shade)));
            Assert.Equal(Shade.Dark, reader.Read("other", Shade.Light, typeof(Shade)));   // case ignored
            Assert.Equal(5, reader.Read("count", 5));
            // 300 is outside byte's 0 to 255 range, so the default 1 is returned.
            Assert.Equal((byte)1, reader.Read("big", (byte)1));
            // maybe is no bool, so the default true is returned.
            Assert.True(reader.Read("flag", true));
        }
    }
}
