using System;
using System.Collections;
using System.IO;
using System.Xml;
using Brarimex.Utilities;
using Xunit;

namespace Brarimex.Tests
{
    public class SerializerTests : IDisposable
    {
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

        // Collection items name their own class in "_type", as Device.Save does.
        public class Pen : ISerializer
        {
            public string Name;
            public Shade Shade;
            public void Save(Serializer serializer)
            {
                serializer.Write("_type", GetType().ToString());
                serializer.Write("name", Name);
                serializer.Write("shade", Shade.ToString());
            }
            public void Load(Serializer serializer)
            {
                Name = serializer.Read("name", "");
                Shade = (Shade)serializer.Read("shade", Shade.Light, typeof(Shade));
            }
        }

        public class WidePen : Pen { }

        [Fact]
        public void SettingsWrittenAreReadBack()
        {
            string file = Path.Combine(m_dir, "settings.xml");
            Guid id = Guid.NewGuid();
            DateTime when = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);

            Serializer writer = new Serializer(file, "configuration", true);
            writer.Write("name", "line 1");
            writer.Write("count", 42);
            writer.Write("enabled", true);
            writer.Write("voltage", (double)1.9f);
            writer.Write("counter", (double)4000000000u);
            writer.Write("port", (byte)7);
            writer.Write("when", when);
            writer.Write("id", id);
            writer.BeginSection("encoder");
            writer.Write("dpi", 600);
            writer.EndSection();
            writer.WriteCollection("pens", "pen", new Pen[] { new Pen { Name = "A", Shade = Shade.Dark }, new WidePen { Name = "B" } }.GetEnumerator());
            writer.Save();

            Serializer reader = new Serializer(file, "configuration", false);
            Assert.Equal("line 1", reader.Read("name", ""));
            Assert.Equal(42, reader.Read("count", 0));
            Assert.True(reader.Read("enabled", false));
            Assert.Equal(1.9f, (float)reader.Read("voltage", 0.0));
            Assert.Equal(4000000000u, reader.Read("counter", 0u));
            Assert.Equal((byte)7, reader.Read("port", (byte)0));
            Assert.Equal(when, reader.Read("when", DateTime.MinValue));
            Assert.Equal(id, reader.Read("id", Guid.Empty));
            Assert.Equal("missing", reader.Read("absent", "missing"));

            Assert.True(reader.IsSectionExists("encoder"));
            reader.BeginSection("encoder");
            Assert.Equal(600, reader.Read("dpi", 0));
            Assert.Null(reader.GetValue("name"));   // only the current section's children
            reader.EndSection();

            ArrayList pens = reader.ReadCollection("pens", "pen", null);
            Assert.Equal(2, pens.Count);
            Assert.Equal(Shade.Dark, ((Pen)pens[0]).Shade);
            Assert.IsType<WidePen>(pens[1]);
            Assert.Equal("B", ((Pen)pens[1]).Name);
            Assert.Empty(reader.ReadCollection("absent", "pen", typeof(Pen)));
        }

        [Fact]
        public void MissingOrMalformedFileThrows()
        {
            Assert.Throws<FileNotFoundException>(() => new Serializer(Path.Combine(m_dir, "none.xml"), "configuration", false));

            string malformed = Path.Combine(m_dir, "bad.xml");
            File.WriteAllText(malformed, "<configuration><name>x</configuration>");
            Assert.Throws<XmlException>(() => new Serializer(malformed, "configuration", false));

            string otherRoot = Path.Combine(m_dir, "other.xml");
            File.WriteAllText(otherRoot, "<root><name>x</name></root>");
            Assert.Throws<XmlException>(() => new Serializer(otherRoot, "configuration", false));
        }

        [Fact]
        public void UnknownOrUnparsableValuesGiveTheDefault()
        {
            MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(
                "<configuration><shade>Purple</shade><other>dark</other><count>many</count><big>300</big><flag>maybe</flag></configuration>"));
            Serializer reader = new Serializer(stream, "configuration", false);

            Assert.Equal(Shade.Light, reader.Read("shade", Shade.Light, typeof(Shade)));
            Assert.Equal(Shade.Dark, reader.Read("other", Shade.Light, typeof(Shade)));   // case ignored
            Assert.Equal(5, reader.Read("count", 5));
            Assert.Equal((byte)1, reader.Read("big", (byte)1));
            Assert.True(reader.Read("flag", true));
        }
    }
}
