using System.Collections.Generic;

namespace Garvaren.Management.RecordSource
{
    /// <summary>
    /// Byte offset and length of each record of a record source file, by record number.
    /// </summary>
    public class RecordOffsetMap
    {
        private Dictionary<int, KeyValuePair<int, int>> m_records = new Dictionary<int, KeyValuePair<int, int>>();

        public void AddRecord(int recordNumber, int offset, int length)
        {
            m_records[recordNumber] = new KeyValuePair<int, int>(offset, length);
        }

        public bool GetRecord(int recordNumber, out int offset, out int length)
        {
            KeyValuePair<int, int> record;
            bool found = m_records.TryGetValue(recordNumber, out record);
            offset = record.Key;
            length = record.Value;
            return found;
        }
    }
}
