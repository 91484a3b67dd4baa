using System;
using System.Xml;
using System.Xml.Serialization;

namespace LorneZo.SimpleGarvaren
{
	public static class SimpleGarvarenCommandFactory
	{
		public static ISimpleGarvarenCommand Create(SimpleGarvarenCommand cmdType)
		{
			return Create(cmdType, Guid.NewGuid());
		}

		/// <summary>
		/// Adding a command type means adding it here and to CreateBlank; other values throw
		/// ArgumentException.
		/// </summary>
		public static ISimpleGarvarenCommand Create(SimpleGarvarenCommand cmdType, Guid guid)
		{
			switch(cmdType)
			{
				case SimpleGarvarenCommand.LineStatus: return new LineStatusCmd(guid);
				case SimpleGarvarenCommand.LineStatusResponse: return new LineStatusResponseCmd(guid);
				case SimpleGarvarenCommand.Result: return new ResultCmd(guid);
				case SimpleGarvarenCommand.RunJob: return new RunJobCmd(guid);
				case SimpleGarvarenCommand.SendLoadRunJob: return new SendLoadRunJobCmd(guid);
				case SimpleGarvarenCommand.LoadRunJob: return new LoadRunJobCmd(guid);
				case SimpleGarvarenCommand.StopJob: return new StopJobCmd(guid);
				case SimpleGarvarenCommand.Ack: return new AckCmd(guid);
				case SimpleGarvarenCommand.KeepAlive: return new KeepAliveCmd(guid);
                case SimpleGarvarenCommand.DirConfig: return new DirConfigCmd(guid);
				case SimpleGarvarenCommand.LoadRunXMLJob: return new LoadRunXMLJobCmd(guid);
				default: throw new ArgumentException("DorriDex Exception: Unknown message type");
			}
		}

		/// <summary>
		/// Returns how many characters of xmlstring the command used, so the caller can find what
		/// follows. The first pass only reads the root element name to choose the type.
		/// </summary>
		public static int ReadXmlString(string xmlstring, out ISimpleGarvarenCommand cmd)
		{
			// First deserialize into the empty derived commands.
			// NOTE: Normally, XmlSerializer.Deserialize should be used to load the xml string.
			// But there are bugs where if there is any UNICODE character included, then Deserialize will fail on reading
			// the bytes, since it converts the string into multi-byte first then reads bytes.  
			// As a workaround, we have to bypass the serialization and read xml fields directly by calling ReadXml method.
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(new NameTable());
			XmlParserContext context = new XmlParserContext(null, nsmgr, null, XmlSpace.None);
			using (XmlTextReader firstPass = new XmlTextReader(xmlstring, XmlNodeType.Element, context))
			{
				// No external resources are resolved while parsing.
				firstPass.XmlResolver = null;
				firstPass.MoveToContent();
				string commandName = firstPass.Name;
				cmd = CreateBlank(commandName);
			}
			// Then with xml formatted bytes, deserialize the specific command.
			XmlSerializer serializer = new XmlSerializer(cmd.GetType());
			using (XmlTextReader secondPass = new XmlTextReader(xmlstring, XmlNodeType.Element, context))
			{
				secondPass.XmlResolver = null;
				secondPass.WhitespaceHandling = WhitespaceHandling.None;
				cmd.ReadXml(secondPass);

				if (secondPass.ReadState == ReadState.Interactive)
				{
					// LinePosition is a column on the current line, so this is a character count
					// only for single-line input.
					return (secondPass.LinePosition - 2); // Last two chars are </...>.
				}
				// The reader reached the end, so the whole string was used.
				return xmlstring.Length;
			}
		}

		public static int ReadXmlBytes(byte[] data, int start, out ISimpleGarvarenCommand cmd)
		{
            // Code page 1252 maps one byte to one character, so the count returned is the number
            // of bytes used from start.
            return ReadXmlString(System.Text.Encoding.GetEncoding(1252).GetString(data, start, data.Length - start), out cmd);
        }

		/// <summary>
		/// Root element names must match these cases, and each type needs a constructor taking a
		/// Guid; a fresh Guid is passed.
		/// </summary>
		private static ISimpleGarvarenCommand CreateBlank(string commandName)
		{
			Type t = null;
			switch(commandName)
			{
				case "LineStatus": t = typeof(LineStatusCmd); break;
				case "LineStatusResponse": t = typeof(LineStatusResponseCmd); break;
				case "Result": t = typeof(ResultCmd); break;
				case "RunJob": t = typeof(RunJobCmd); break;
				case "SendLoadRunJob": t = typeof(SendLoadRunJobCmd); break;
				case "LoadRunJob": t = typeof(LoadRunJobCmd); break;
				case "StopJob": t = typeof(StopJobCmd); break;
				case "Ack": t = typeof(AckCmd); break;
				case "KeepAlive": t = typeof(KeepAliveCmd); break;
                case "DirConfig": t = typeof(DirConfigCmd); break;
				case "LoadRunXMLJob": t = typeof(LoadRunXMLJobCmd); break;
				default: throw new ArgumentException("DorriDex Exception: Unknown SimpleGarvaren message type: " + commandName);
			}
			var ci = t.GetConstructor(new Type[] { typeof(Guid) });
			if (ci != null)
			{
				return (ISimpleGarvarenCommand)ci.Invoke(new object[] { Guid.NewGuid() });
			}
			throw new ArgumentException("DorriDex Exception: Given command type is missing a constuctor: "+t.ToString());
		}
	}
}
