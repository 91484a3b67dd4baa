/*
 * Exception types for the dynamic data protocol; ddException is the common base, and the three
 * subclasses carry the offending bytes or the command id.
 */
using System;

namespace LorneZo.DynamicData {
  public class ddException : Exception {
    public ddException()
      : base() {
    }

    public ddException(string message, Exception innerException)
      : base(message, innerException) {
    }

    public ddException( string message )
      : base(message) {
    }
  }

    public class ddInvalidFormatException : ddException
    {
        /// <summary>
        /// This hides Exception.Data, so through an Exception reference the usual dictionary is
        /// returned instead of these bytes.
        /// </summary>
        public byte[] Data { get; private set; }

        public ddInvalidFormatException(byte[] data) : base("Invalid command format")
        {
            // Source gets a hex dump with a space before each byte, in unpadded lowercase, so
            // bytes 2 and 31 give " 2 1f".
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (byte ch in data)
                sb.AppendFormat(" {0:x}", ch);
            Source = sb.ToString();
            Data = data;
        }
    }

    public class ddUnknownCommandException : ddException
    {
        public byte CommandID { get; private set; }

        public ddUnknownCommandException(byte data)
            : base("Unknown command " + data.ToString())
        {
            CommandID = data;
        }
    }

    public class ddIncompleteCommandException : ddException
    {
        public byte CommandID { get; private set; }

        public ddIncompleteCommandException(byte id)
            : base("Incomplete command " + id.ToString())
        {
            CommandID = id;
        }
    }
}
