namespace V4Communications
{
    public class Defines
    {
        public const int NameLen = 64;              // maximum length of Defines.Name or name of objects
        public const int LongTextLen = 512;         // maximum length of Defines.LongText or long_text fields of objects
        /// <summary>
        /// Both places hold the same literal, so a change to one must be made in the other too.
        /// </summary>
        public const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffffff Z";  // must match DateTimeHelper.cs
        /// <summary>
        /// This is the character count of the format pattern, not of a formatted date.
        /// </summary>
        public static readonly int DateTimeLength = DateTimeFormat.Length;
    }
}
