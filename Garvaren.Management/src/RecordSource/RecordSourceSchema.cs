namespace Garvaren.Management.RecordSource
{
    /// <summary>
    /// Layout of a record source file: how fields and records are delimited, or the record
    /// length of fixed-length records.
    /// </summary>
    public class RecordSourceSchema
    {
        public FieldDelimiter FieldDelimiter { get; set; }
        public RecordDelimiter RecordDelimiter { get; set; }
        public RecordSourceTypes RecordSourceType { get; set; }
        public string CustomFieldDelimiter { get; set; }
        public string CustomRecordDelimiter { get; set; }
        public int RecordLength { get; set; }

        public RecordSourceSchema()
        {
            CustomFieldDelimiter = "";
            CustomRecordDelimiter = "";
        }
    }
}
