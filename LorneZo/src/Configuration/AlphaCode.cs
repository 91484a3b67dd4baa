/*
 * Defines the hour and minute alpha codes, each pairing a numeric index with a short letter code.
 * Each type can build the full default table for its unit and write or read itself as one
 * serializer section. The manager builds its lists from GetDefaultCodes and then overwrites Code
 * values from a file by Index, so Index is also the entry's position in the default list.
 */
using System.Collections.Generic;
using Brarimex.Utilities;

namespace LorneZo.Configuration
{
    class AlphaHour : ISerializer, IAlphaCode 
    {
        private int m_hour;
        private string m_code;

        public AlphaHour()
        {
        }

        public AlphaHour(int hour, string code)
        {
            m_hour = hour;
            m_code = code;
        }

        public int Index
        {
            get { return m_hour; }
            set { m_hour = value; }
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

        public List<IAlphaCode> GetDefaultCodes()
        {
            List<IAlphaCode> alphaHours = new List<IAlphaCode>();
            for (int i = 0, code = 'A'; i < 24; i++, code++)
            {
                if (code == 'I' || code == 'O')
                    code++;
                alphaHours.Add(new AlphaHour(i, ((char)code).ToString()));
            }

            return alphaHours;
        }

        public void Save(Serializer serializer)
        {
            serializer.BeginSection("alphaHour");

            serializer.Write("hour", m_hour);
            serializer.Write("code", m_code);

            serializer.EndSection();
        }

        public void Load(Serializer serializer)
        {
            // When these values are absent, the reads fall back to index -1 and an empty code.
            m_hour = serializer.Read("hour", -1);
            m_code = serializer.Read("code", "");
        }
    }

    class AlphaMinute : ISerializer, IAlphaCode
    {
        private int m_minute;
        private string m_code;

        public AlphaMinute()
        {
        }

        public AlphaMinute(int minute, string code)
        {
            m_minute = minute;
            m_code = code;
        }

        public int Index
        {
            get { return m_minute; }
            set { m_minute = value; }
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

        public List<IAlphaCode> GetDefaultCodes()
        {
            List<IAlphaCode> alphaMinutes = new List<IAlphaCode>();
            int i = 0;
            for (ushort code = 'A'; code <= 'Z' && i < 60; i++, code++)
            {
                if (code == 'I' || code == 'O')
                    code++;
                alphaMinutes.Add(new AlphaMinute(i, ((char)code).ToString()));
            }

            for (ushort second = 'A'; second <= 'Z' && i < 60; second++)
            {
                if (second == 'I' || second == 'O')
                    second++;

                for (ushort code = 'A'; code <= 'Z' && i < 60; i++, code++)
                {
                    if (code == 'I' || code == 'O')
                        code++;

                    alphaMinutes.Add(new AlphaMinute(i, ((char)code).ToString() + ((char)second).ToString()));
                }
            }

            return alphaMinutes;
        }

        public void Save(Serializer serializer)
        {
            serializer.BeginSection("alphaMinute");

            serializer.Write("minute", m_minute);
            serializer.Write("code", m_code);

            serializer.EndSection();
        }

        public void Load(Serializer serializer)
        {
            m_minute = serializer.Read("minute", -1);
            m_code = serializer.Read("code", "");
        }
    }
}
