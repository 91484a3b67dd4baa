using System;
using Brarimex;
using Brarimex.IO;

namespace V4Communications
{
    /// <summary>
    /// Error report that carries only the ID of a received message.
    /// </summary>
    public class ImagerError9 : IBinaryReadWrite, IErrorReport, IEquatable<ImagerError9>
    {
        /// <summary>
        /// Gets the ID of the message we received.
        /// </summary>
        /// <value>The ID of the message we received.</value>
        public UInt32 CommandID { get; private set; }

        #region IBinaryReadWrite Members

        /// <summary>
        /// Reads only the error message, not the needed info, this read is for displaying messages to the UI
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void Read(BrarimexBinaryReader reader)
        {
            // The whole payload read is one 32-bit command ID. Any further bytes are left unread.
            CommandID = reader.ReadUInt32();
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
            // Only the low byte of CommandID selects the message name. The full value is printed
            // in hex.
            return string.Format("{0}. {1}(0x{2:X})", V4Messages.ERROR_MESSAGES[9], V4Messages.GetMessageName((byte)CommandID), CommandID);
        }
        
        /// <summary>
        /// Returns the description of this error message.
        /// </summary>
        public string ToShortString()
        {
            return string.Format("CommandID: 0x{0:X}", CommandID);
        }

        #region IEquatable<ImagerError9> Members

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

            ImagerError9 other = right as ImagerError9;
            if (other == null)
            {
                return false;
            }

            return Equals(other);
        }

        /// <summary>
        /// Determines whether the specified ImagerError9 is equal to the current <see cref="ImagerError9"/>.
        /// </summary>
        /// <param name="right">The ImagerError9 to compare to this <see cref="ImagerError9"/>.</param>
        /// <returns>True if the specified ImagerError9 is equal to the current <see cref="ImagerError9"/>.
        /// ImagerError9 is equal if the CommandID is equal.</returns>
        public bool Equals(ImagerError9 right)
        {
            // Equality rests on CommandID alone, the only field Read fills in.
            if (this.CommandID != right.CommandID)
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
