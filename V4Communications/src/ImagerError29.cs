using System;
using Brarimex;
using Brarimex.IO;

namespace V4Communications
{
    /// <summary>
    /// Error report for one pen: five 32-bit words followed by an optional ASCII description.
    /// </summary>
    public class ImagerError29 : IBinaryReadWrite, IErrorReport, IEquatable<ImagerError29>
    {
        /// <summary>
        /// Gets the pen ID this error is for.
        /// </summary>
        /// <value>The pen ID this error is for.</value>
        public UInt32 PenID { get; private set; }

        /// <summary>
        /// Gets the hardware pen status error register.
        /// </summary>
        /// <value>The hardware status register.</value>
        public UInt32 PenStatusReg { get; private set; }

        public UInt32 Field2 { get; private set; }
        public UInt32 Field3 { get; private set; }
        public UInt32 Field4 { get; private set; }

        /// <summary>
        /// Gets a more detailed description of this error.
        /// </summary>
        /// <value>The description of this error.</value>
        public string Description { get; private set; }

        #region IBinaryReadWrite Members

        /// <summary>
        /// Reads only the error message, not the needed info, this read is for displaying messages to the UI
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void Read(BrarimexBinaryReader reader)
        {
            // The fixed part is five 32-bit values, 20 bytes, in this order. Anything after them
            // is read as the description.
            PenID = reader.ReadUInt32();
            PenStatusReg = reader.ReadUInt32();
            Field2 = reader.ReadUInt32();
            Field3 = reader.ReadUInt32();
            Field4 = reader.ReadUInt32();
            Description = string.Empty;

            // With no trailing bytes, Description stays empty rather than null.
            if (reader.BytesRemaining > 0)
            {
                Description = reader.ReadAscii((int)reader.BytesRemaining, true);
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
            return string.Format("PenID:{0}, PenStatusReg:{1}, Field2:{2}, Field3:{3}, Field4:{4}, {5}",
                GetPenName(PenID), PenStatusReg, Field2, Field3, Field4, Description);
        }

        /// <summary>
        /// Returns the description of this error message.
        /// </summary>
        public string ToShortString()
        {
            return string.Format("Pen {0} ERROR: {1}", GetPenName(PenID), Description);
        }

        private static string GetPenName(UInt32 penID)
        {
            string[] pens = new string[] { "A", "B", "C", "D" };
            // Pens 0 to 3 get a letter, A to D. Any other ID is shown as its number, so 7 prints
            // as "7".
            return penID < pens.Length ? pens[penID] : penID.ToString();
        }

        #region IEquatable<ImagerError29> Members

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

            ImagerError29 other = right as ImagerError29;
            if (other == null)
            {
                return false;
            }

            return Equals(other);
        }

        /// <summary>
        /// Determines whether the specified ImagerError29 is equal to the current <see cref="ImagerError29"/>.
        /// </summary>
        /// <param name="right">The ImagerError29 to compare to this <see cref="ImagerError29"/>.</param>
        /// <returns>True if the specified ImagerError29 is equal to the current <see cref="ImagerError29"/>.
        /// ImagerError29 is equal if the PenID
        /// and PenStatusReg are both equal.</returns>
        public bool Equals(ImagerError29 right)
        {
            // Only PenID and PenStatusReg count. Field2 to Field4 and Description are ignored, so
            // reports that differ only there are equal.
            if (this.PenID != right.PenID ||
                this.PenStatusReg != right.PenStatusReg)
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
