/*
 * Bit flags stored in a ushort, so values combine: 1 | 2 = 3 sets both whitespace removals.
 */
using System;

namespace Garvaren.Interface.Enums
{
	[FlagsAttribute]
    public enum FieldOptions : ushort
    {
        noFieldOptions = 0,
        removeLeadingWhitespace = 1,
        removeTrailingWhitespace = 2,
        removeLeadingLineWhitespace = 4,
        removeTrailingLineWhitespace = 8,
        removeBlankLines = 16
    }
}
