using System;
using System.Globalization;

namespace V4Communications
{
    public static class DateTimeHelper
    {
        // string representation of date/time uses this format,
        // which is also compatible with Brarimex Datetime
        public static String ToString(DateTime dt)
        {
            // this function must be safe
            // so that it can be used with any DateTime
            return dt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffffff Z", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Uses the invariant culture, so the text from ToString above reads back the same on any
        /// machine locale. A value with no zone marker is taken as local time.
        /// </summary>
        public static DateTime ToDateTime(this String s)
        {
            // this function will throw exception if s is not a valid DateTime string
            return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
        }

        public static bool TryToDateTime(String s, out DateTime result)
        {
            // this function must be safe
            // so that it can be used with any string
            try
            {
                // Any parse failure lands in the catch below, so callers only see a false result.
                result = DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                return true;
            }
            catch(Exception) 
            {
            }

            // MinValue is a placeholder and has no meaning when false is returned.
            result = DateTime.MinValue;
            return false;
        }
    }
}
