using System;
using Brarimex;
using Brarimex.IO;

namespace V4Communications
{
    /// <summary>
    /// This error 2 type means our command generated an error. The Text variable contains a string explanation.
    /// </summary>
    public class ImagerError2 : IBinaryReadWrite, IErrorReport, IEquatable<ImagerError2>
    {
        /// <summary>
        /// Gets the ID of the message that we sent to which the Imager had a problem with.
        /// </summary>
        /// <value>The ID of the message that we sent to which the Imager had a problem with.</value>
        public UInt32 CommandID { get; private set; }

        /// <summary>
        /// Gets additional text about the error.
        /// </summary>
        /// <value>The additional text about the error.</value>
        public string Text { get; private set; }

        #region IBinaryReadWrite Members

        /// <summary>
        /// Reads only the error message, not the needed info, this read is for displaying messages to the UI
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void Read(BrarimexBinaryReader reader)
        {
            // Layout is a 32-bit command ID. Only when more than 12 bytes follow, three 32-bit
            // words are skipped and the ASCII text fills the rest.
            CommandID = reader.ReadUInt32();
            Text = string.Empty;
            // With 12 or fewer bytes left, Text stays empty and those bytes are not consumed.
            if (reader.BytesRemaining > 12)
            {
                reader.ReadInt32(); // Unused.
                reader.ReadInt32(); // Unused.
                reader.ReadInt32(); // Unused.
                Text = reader.ReadAscii((int)reader.BytesRemaining, true);
            }
        }

        public void Write(BrarimexBinaryWriter writer)
        {
        }

        #endregion

        /// <summary>
        /// Returns the description of this error message.
        /// </summary>
        public override string ToString()
        {
            // Only the low byte of CommandID picks the message name, while the full value is
            // printed. 0x1234 is named as 0x34 but shown as 0x1234.
            return string.Format("{0}. {1}(0x{2:X}). {3}", V4Messages.ERROR_MESSAGES[2], 
                V4Messages.GetMessageName((byte)CommandID), CommandID, Text);
        }
        
        /// <summary>
        /// Returns the description of this error message.
        /// </summary>
        public string ToShortString()
        {
            return string.Format("CommandID: 0x{0:X}", CommandID);
        }

        #region IEquatable<ImagerError2> Members

        public override bool Equals(object right)
        {
            if (right == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, right))
            {
                return true;
            }

            ImagerError2 other = right as ImagerError2;
            if (other == null)
            {
                return false;
            }

            return Equals(other);
        }

        /// <summary>
        /// Determines whether the specified ImagerError2 is equal to the current <see cref="ImagerError2"/>.
        /// </summary>
        /// <param name="right">The ImagerError2 to compare to this <see cref="ImagerError2"/>.</param>
        /// <returns>True if the specified ImagerError2 is equal to the current <see cref="ImagerError2"/>.
        /// ImagerError2 is equal if the only CommandID
        /// </returns>
        public bool Equals(ImagerError2 right)
        {
            // Text is ignored, so two reports for the same command with different text compare
            // equal.
            if (this.CommandID != right.CommandID)
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
