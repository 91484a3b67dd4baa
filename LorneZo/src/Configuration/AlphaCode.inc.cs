namespace LorneZo.Configuration
{
    #region AlphaDayOfYear

    /// <summary>
    /// Maps a 0-based day of the year to a two-letter code; the default table holds 366 entries,
    /// indices 0 to 365.
    /// </summary>
    class AlphaDayOfYear : Brarimex.Utilities.ISerializer, IAlphaCode
    {
        public AlphaDayOfYear() { }

        public AlphaDayOfYear(int dayOfYear, string code)
        {
            m_dayOfYear = dayOfYear;
            m_code = code;
        }

        public int Index
        {
            get { return m_dayOfYear; }
            set { m_dayOfYear = value; }
        }

        public string Code
        {
            get { return m_code; }
            set { m_code = value; }
        }

        /// <summary>
        /// Fixed limit of 2, which every generated default code meets.
        /// </summary>
        public int MaxLength
        {
            get { return 2; }
        }

        public System.Collections.Generic.List<IAlphaCode> GetDefaultCodes()
        {
            System.Collections.Generic.List<IAlphaCode> defaultCodes = new System.Collections.Generic.List<IAlphaCode>();

            // Counts the entries across both loops; it advances only in the inner loop, so it
            // always equals the number of codes added so far.
            int day = 0;
            for (char c1 = 'A'; c1 <= 'Z' && day < 366; ++c1)
            {
                if (c1 == 'I' || c1 == 'O')
                    ++c1; // Skip the I and the O;

                // The first letter leads the code: day 0 is AA, day 23 is AZ and day 24 is BA.
                for (char c2 = 'A'; c2 <= 'Z' && day < 366; ++day, ++c2)
                {
                    if (c2 == 'I' || c2 == 'O')
                        ++c2; // Skip the I and the O;

                    defaultCodes.Add(new AlphaDayOfYear(day, c1.ToString() + c2.ToString()));
                }
            }

            return defaultCodes;
        }

        /// <summary>
        /// The key names written here must match the ones Load reads, or stored values come back as
        /// the defaults.
        /// </summary>
        public void Save(Brarimex.Utilities.Serializer serializer)
        {
            serializer.BeginSection("alphaDayOfYear");
            serializer.Write("dayOfYear", m_dayOfYear);
            serializer.Write("code", m_code);
            serializer.EndSection();
        }

        public void Load(Brarimex.Utilities.Serializer serializer)
        {
            // A missing key leaves the index at -1 and the code empty, which is outside the
            // 0-based range of every default table.
            m_dayOfYear = serializer.Read("dayOfYear", -1);
            m_code = serializer.Read("code", "");
        }

        private int m_dayOfYear;
        private string m_code;
    }

    #endregion

    #region AlphaDay

    /// <summary>
    /// Maps a 0-based weekday index to a name code; the defaults run from SUN at 0 to SAT at 6.
    /// </summary>
    class AlphaDay : Brarimex.Utilities.ISerializer, IAlphaCode
    {
        public AlphaDay() { }

        public AlphaDay(int day, string code)
        {
            m_day = day;
            m_code = code;
        }

        public int Index
        {
            get { return m_day; }
            set { m_day = value; }
        }

        public string Code
        {
            get { return m_code; }
            set { m_code = value; }
        }

        /// <summary>
        /// Allows up to 10 characters, while the three-letter defaults use only 3.
        /// </summary>
        public int MaxLength
        {
            get { return 10; }
        }

        public System.Collections.Generic.List<IAlphaCode> GetDefaultCodes()
        {
            System.Collections.Generic.List<IAlphaCode> defaultCodes = new System.Collections.Generic.List<IAlphaCode>();

            string[] defaults = new string[] { "SUN", "MON", "TUE", "WED", "THU", "FRI", "SAT" };
            for (int i = 0; i < defaults.Length; i++)
                defaultCodes.Add(new AlphaDay(i, defaults[i]));

            return defaultCodes;
        }

        public void Save(Brarimex.Utilities.Serializer serializer)
        {
            serializer.BeginSection("alphaDay");
            serializer.Write("day", m_day);
            serializer.Write("code", m_code);
            serializer.EndSection();
        }

        public void Load(Brarimex.Utilities.Serializer serializer)
        {
            m_day = serializer.Read("day", -1);
            m_code = serializer.Read("code", "");
        }

        private int m_day;
        private string m_code;
    }

    #endregion

    #region AlphaDate

    /// <summary>
    /// Maps a 0-based date index to a one- or two-letter code; the default table holds 31 entries,
    /// 0 to 30.
    /// </summary>
    class AlphaDate : Brarimex.Utilities.ISerializer, IAlphaCode
    {
        public AlphaDate() { }

        public AlphaDate(int date, string code)
        {
            m_date = date;
            m_code = code;
        }

        public int Index
        {
            get { return m_date; }
            set { m_date = value; }
        }

        public string Code
        {
            get { return m_code; }
            set { m_code = value; }
        }

        public int MaxLength
        {
            get { return 2; }
        }

        public System.Collections.Generic.List<IAlphaCode> GetDefaultCodes()
        {
            System.Collections.Generic.List<IAlphaCode> defaultCodes = new System.Collections.Generic.List<IAlphaCode>();

            // Shared by both loops, so the second loop continues from the index where the first
            // one stopped.
            int date = 0;
            for (char c = 'A'; c <= 'Z' && date < 31; ++date, ++c)
            {
                if (c == 'I' || c == 'O')
                    ++c; // Skip the I and the O;

                defaultCodes.Add(new AlphaDate(date, c.ToString()));                
            }

            // Two-letter codes fill the remaining dates 24 to 30; the outer loop never gets past
            // A, because the inner loop reaches 31 first.
            for (char c1 = 'A'; c1 <= 'Z' && date < 31; ++c1)
            {
                if (c1 == 'I' || c1 == 'O')
                    ++c1; // Skip the I and the O;

                for (char c2 = 'A'; c2 <= 'Z' && date < 31; ++date, ++c2)
                {
                    if (c2 == 'I' || c2 == 'O')
                        ++c2; // Skip the I and the O;

                    // Unlike the other tables, the inner letter is written first, so date 24 is
                    // AA, date 25 is BA and date 30 is GA.
                    defaultCodes.Add(new AlphaDate(date, c2.ToString() + c1.ToString()));
                }
            }

            return defaultCodes;
        }

        public void Save(Brarimex.Utilities.Serializer serializer)
        {
            serializer.BeginSection("alphaDate");
            serializer.Write("date", m_date);
            serializer.Write("code", m_code);
            serializer.EndSection();
        }

        public void Load(Brarimex.Utilities.Serializer serializer)
        {
            m_date = serializer.Read("date", -1);
            m_code = serializer.Read("code", "");
        }

        private int m_date;
        private string m_code;
    }

    #endregion

    #region AlphaWeek

    /// <summary>
    /// Maps a 0-based week index to a two-letter code; the default table holds 53 entries.
    /// </summary>
    class AlphaWeek : Brarimex.Utilities.ISerializer, IAlphaCode
    {
        public AlphaWeek() { }

        public AlphaWeek(int week, string code)
        {
            m_week = week;
            m_code = code;
        }

        public int Index
        {
            get { return m_week; }
            set { m_week = value; }
        }

        public string Code
        {
            get { return m_code; }
            set { m_code = value; }
        }

        public int MaxLength
        {
            get { return 2; }
        }

        public System.Collections.Generic.List<IAlphaCode> GetDefaultCodes()
        {
            System.Collections.Generic.List<IAlphaCode> defaultCodes = new System.Collections.Generic.List<IAlphaCode>();

            // Counts weeks despite its name. A and B give weeks 0 to 47, and C gives CA to CE for
            // weeks 48 to 52.
            int day = 0;
            for (char c1 = 'A'; c1 <= 'Z' && day < 53; ++c1)
            {
                if (c1 == 'I' || c1 == 'O')
                    ++c1; // Skip the I and the O;

                for (char c2 = 'A'; c2 <= 'Z' && day < 53; ++day, ++c2)
                {
                    if (c2 == 'I' || c2 == 'O')
                        ++c2; // Skip the I and the O;

                    defaultCodes.Add(new AlphaWeek(day, c1.ToString() + c2.ToString()));
                }
            }

            return defaultCodes;
        }

        public void Save(Brarimex.Utilities.Serializer serializer)
        {
            // Load reads the index back from the dayOfYear key, so the key written here and the
            // key read there must stay the same.
            serializer.BeginSection("alphaDayOfYear");
            serializer.Write("dayOfYear", m_week);
            serializer.Write("code", m_code);
            serializer.EndSection();
        }

        public void Load(Brarimex.Utilities.Serializer serializer)
        {
            m_week = serializer.Read("dayOfYear", -1);
            m_code = serializer.Read("code", "");
        }

        private int m_week;
        private string m_code;
    }

    #endregion

    #region AlphaMonth

    /// <summary>
    /// Maps a 0-based month index to a name code, from JAN at 0 to DEC at 11.
    /// </summary>
    class AlphaMonth : Brarimex.Utilities.ISerializer, IAlphaCode
    {
        public AlphaMonth() { }

        public AlphaMonth(int month, string code)
        {
            m_month = month;
            m_code = code;
        }

        public int Index
        {
            get { return m_month; }
            set { m_month = value; }
        }

        public string Code
        {
            get { return m_code; }
            set { m_code = value; }
        }

        public int MaxLength
        {
            get { return 10; }
        }

        public System.Collections.Generic.List<IAlphaCode> GetDefaultCodes()
        {
            System.Collections.Generic.List<IAlphaCode> defaultCodes = new System.Collections.Generic.List<IAlphaCode>();

            string[] defaults = new string[] { "JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC" };
            for (int i = 0; i < defaults.Length; i++)
                defaultCodes.Add(new AlphaMonth(i, defaults[i]));

            return defaultCodes;
        }

        public void Save(Brarimex.Utilities.Serializer serializer)
        {
            serializer.BeginSection("alphaMonth");
            serializer.Write("month", m_month);
            serializer.Write("code", m_code);
            serializer.EndSection();
        }

        public void Load(Brarimex.Utilities.Serializer serializer)
        {
            m_month = serializer.Read("month", -1);
            m_code = serializer.Read("code", "");
        }

        private int m_month;
        private string m_code;
    }

    #endregion

    #region AlphaYear

    /// <summary>
    /// Maps a 0-based year index to a two-letter code; the default table holds 99 entries, 0 to 98.
    /// </summary>
    class AlphaYear : Brarimex.Utilities.ISerializer, IAlphaCode
    {
        public AlphaYear() { }

        public AlphaYear(int year, string code)
        {
            m_year = year;
            m_code = code;
        }

        public int Index
        {
            get { return m_year; }
            set { m_year = value; }
        }

        public string Code
        {
            get { return m_code; }
            set { m_code = value; }
        }

        public int MaxLength
        {
            get { return 2; }
        }

        public System.Collections.Generic.List<IAlphaCode> GetDefaultCodes()
        {
            System.Collections.Generic.List<IAlphaCode> defaultCodes = new System.Collections.Generic.List<IAlphaCode>();

            // A to D give years 0 to 95, and E gives EA, EB and EC for years 96 to 98.
            int year = 0;
            for (char c1 = 'A'; c1 <= 'Z' && year < 99; ++c1)
            {
                if (c1 == 'I' || c1 == 'O')
                    ++c1; // Skip the I and the O;

                for (char c2 = 'A'; c2 <= 'Z' && year < 99; ++year, ++c2)
                {
                    if (c2 == 'I' || c2 == 'O')
                        ++c2; // Skip the I and the O;

                    defaultCodes.Add(new AlphaYear(year, c1.ToString() + c2.ToString()));
                }
            }

            return defaultCodes;
        }

        public void Save(Brarimex.Utilities.Serializer serializer)
        {
            serializer.BeginSection("alphaYear");
            serializer.Write("year", m_year);
            serializer.Write("code", m_code);
            serializer.EndSection();
        }

        public void Load(Brarimex.Utilities.Serializer serializer)
        {
            m_year = serializer.Read("year", -1);
            m_code = serializer.Read("code", "");
        }

        private int m_year;
        private string m_code;
    }

    #endregion
}
