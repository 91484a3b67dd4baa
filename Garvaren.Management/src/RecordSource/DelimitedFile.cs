/*
 * Builds a byte-offset index of the records in a text file so that single records can later be
 * read back by number. ParseRecordsToGenerateOffsets picks a path from the schema's record and
 * field delimiters. Fixed-length layouts are divided arithmetically. Delimited layouts are scanned
 * one character at a time, and each record's start offset and byte length go into a
 * RecordOffsetMap under a 1-based record number. GetRecord reopens the file, seeks to a stored
 * offset and reads that span, so it returns text only for numbers the parse has mapped and an
 * error message for any other.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace Garvaren.Management.RecordSource
{
    public class DelimitedFile
    {
        /// <summary>
        /// Size of the reusable record buffer; the scan stops one slot before the end so a '\0' can
        /// always follow the newest character.
        /// </summary>
        private const int DF_MAX_RECORD_LENGTH = 10240;
        /// <summary>
        /// Upper bound on fieldCount checked by the scan loop; fieldCount is reset after each
        /// record.
        /// </summary>
        private const int MAX_NUMBER_FIELDS = 255;

        /// <summary>
        /// Filled by ParseRecordsToGenerateOffsets or AddOffsetForFixedLengthRecords and read by
        /// GetRecord, so a parse must run before any record can be fetched.
        /// </summary>
        RecordOffsetMap m_offsetMap;
        /// <summary>
        /// Path handed to StreamReader; the file is opened anew for each parse and for each
        /// GetRecord call.
        /// </summary>
        string m_connectionInformation;
        int m_recordCount;
        RecordSourceSchema m_recordSourceSchema;
        /// <summary>
        /// Holds the characters of the record being scanned, NUL-terminated after each character
        /// and cut back before the delimiter when a record ends; reused for every record.
        /// </summary>
        char[] m_recordBuffer;

        public int RecordCount
        {
            get { return m_recordCount; } 
        }

        public DelimitedFile(string connectionInformation, RecordSourceSchema schema )
        {
            m_connectionInformation = connectionInformation;
            m_recordSourceSchema = schema;
            m_offsetMap = new RecordOffsetMap();
            m_recordCount = 0;
            m_recordBuffer = new char[DF_MAX_RECORD_LENGTH];
        }

        /// <summary>
        /// Returns false when the record delimiter is Count with a non-fixed field delimiter, or
        /// when a fixed layout has no positive record length; otherwise it reads to the end of the
        /// file and returns true. On the delimited path m_recordCount is incremented from its
        /// current value, so numbering continues from any earlier count.
        /// </summary>
        public bool ParseRecordsToGenerateOffsets()
        {
            bool bEOF = false;
            int currentBufferChar = 0;
            RecordDelimiter recordDelimiter;
            FieldDelimiter fieldDelimiter;
            int currentRecordStartOffset;
            int fieldStart = 0;
            bool stripLastDelimiter; 
            int fieldCount = 0;
            bool recordComplete;
            bool done = false;
            bool stripLastChar = false;
            bool stripFirstChar = false;
            int maxNumberFields = 0;
            int recordLength = 0;
            string recordDelimiterString = "";
            long globalPosition = 0;

            StreamReader sr = new StreamReader(m_connectionInformation, true);
            currentRecordStartOffset = 0;
            fieldDelimiter = m_recordSourceSchema.FieldDelimiter;
            recordDelimiter = m_recordSourceSchema.RecordDelimiter;

            string customFieldDelimiter = m_recordSourceSchema.CustomFieldDelimiter;

            // Fixed-length layouts need no scan, because every offset follows from the record
            // length alone.
            if (recordDelimiter == RecordDelimiter.Fixed ||
                (recordDelimiter == RecordDelimiter.Count &&
                fieldDelimiter == FieldDelimiter.Fixed))
            {
                bool fixedResult = AddOffsetForFixedLengthRecords(sr);
                sr.Close();
                return fixedResult;
            }
            else if (recordDelimiter == RecordDelimiter.Count &&
                fieldDelimiter != FieldDelimiter.Fixed)
            {
                // This combination has no handling here and yields false without touching the map.
                sr.Close();
                return false;
            }

            // recordLength here is the delimiter's length in characters, used below to cut the
            // delimiter off the buffered record; Custom takes it from the schema string.
            switch (recordDelimiter)
            {
                case RecordDelimiter.CrLf:
                    {
                        recordLength = 2;
                        recordDelimiterString = "\r\n";
                        break;
                    }
                case RecordDelimiter.Lf:
                    {
                        recordLength = 1;
                        recordDelimiterString = "\n";
                        break;
                    }
                case RecordDelimiter.FormFeed:
                    {
                        recordLength = 1;
                        recordDelimiterString = "\x0C";
                        break;
                    }
                case RecordDelimiter.FormFeedCrLf:
                    {
                        recordLength = 3;
                        recordDelimiterString = "\x0C\r\n";
                        break;
                    }
                case RecordDelimiter.CrLfFormFeed:
                    {
                        recordLength = 3;
                        recordDelimiterString = "\r\n\x0C";
                        break;
                    }
                case RecordDelimiter.Custom:
                    {
                        recordDelimiterString = m_recordSourceSchema.CustomRecordDelimiter;
                        recordLength = recordDelimiterString.Length;
                        break;
                    }
            }

            // The first bytes are compared with the detected encoding's mark, which the reader
            // skips but the offsets must count.
            byte[] head = new byte[4];
            int headLength = sr.BaseStream.Read(head, 0, head.Length);
            // The raw read moved the underlying stream, so it is rewound before the reader reads
            // from it for the first time.
            sr.BaseStream.Position = 0;
            // Peek makes the reader fill its buffer, which is when it settles CurrentEncoding from
            // any byte order mark; the preamble on the next line depends on that.
            sr.Peek();
            byte[] preamble = sr.CurrentEncoding.GetPreamble();
            // Example: a UTF-8 file with its 3-byte mark starts the first record at offset 3, and
            // a file without the mark starts at 0.
            globalPosition = (headLength >= preamble.Length && head.Take(preamble.Length).SequenceEqual(preamble)) ? preamble.Length : 0;
            currentRecordStartOffset = (int)globalPosition;
            // Every character read advances globalPosition by this fixed amount, the byte size of
            // "1" in the detected encoding, e.g. 1 for UTF-8 and 2 for UTF-16.
            int charByteCount = sr.CurrentEncoding.GetByteCount("1");
            Decoder d = sr.CurrentEncoding.GetDecoder();

            // The loop ends at end of file, when the buffer is one slot from full, or when
            // fieldCount reaches MAX_NUMBER_FIELDS.
            while (!done && !bEOF && currentBufferChar < DF_MAX_RECORD_LENGTH - 1 && m_recordCount < int.MaxValue && fieldCount < MAX_NUMBER_FIELDS)
            {
                stripLastDelimiter  = false;
                recordComplete      = false;

                int ch = sr.Read();
                if (ch != -1)
                {
                    globalPosition += charByteCount;
                    m_recordBuffer[currentBufferChar++] = (char)ch;
                    m_recordBuffer[currentBufferChar]   = '\0';
                    // fieldStart counts the characters in the current record and is the length
                    // passed to EndsWith.
                    fieldStart++;
                }
                else
                {
                    bEOF = true;
                    if ((stripFirstChar && currentBufferChar > 0) || (stripLastChar && fieldDelimiter == FieldDelimiter.Comma))
                    {
                        m_recordBuffer[currentBufferChar - 1] = '\0';
                    }
                    // A non-empty buffer at end of file is a last record with no trailing
                    // delimiter; an empty one means the file ended right after a delimiter, and
                    // nothing more is added.
                    if (currentBufferChar > 0)
                    {
                        recordComplete = true;
                    }
                }
                // Resetting currentBufferChar here means the cut-off step below writes no
                // terminator for this final record.
                if (recordComplete)
                {
                    fieldCount++;
                    currentBufferChar = 0;
                }
                if (!bEOF)
                {
                    switch (recordDelimiter)
                    {
                        case RecordDelimiter.Fixed:
                            {
                                if (fieldStart == m_recordSourceSchema.RecordLength)
                                    stripLastDelimiter = true;
                                break;
                            }
                        case RecordDelimiter.CrLf:
                            {
                                if (EndsWith(m_recordBuffer, fieldStart, "\r\n"))
                                    stripLastDelimiter = true;
                                break;
                            }
                        case RecordDelimiter.FormFeed:
                            {
                                // Single-character delimiters are checked against the last
                                // buffered character directly rather than through EndsWith.
                                if (m_recordBuffer[currentBufferChar - 1] == '\x000C')
                                    stripLastDelimiter = true;
                                break;
                            }
                        case RecordDelimiter.FormFeedCrLf:
                            {
                                if (EndsWith(m_recordBuffer, fieldStart, "\x000C\r\n"))
                                    stripLastDelimiter = true;
                                break;
                            }
                        case RecordDelimiter.CrLfFormFeed:
                            {
                                if (EndsWith(m_recordBuffer, fieldStart, "\r\n\x000C"))
                                    stripLastDelimiter = true;
                                break;
                            }
                        case RecordDelimiter.Lf:
                            {
                                if (m_recordBuffer[currentBufferChar - 1] == '\n')
                                    stripLastDelimiter = true;
                                break;
                            }
                        case RecordDelimiter.Custom:
                            {
                                if (EndsWith(m_recordBuffer, fieldStart, recordDelimiterString))
                                    stripLastDelimiter = true;
                                break;
                            }
                    }
                }
                else 
                {
                    if (fieldCount > 0)
                    {
                        stripLastDelimiter = true; //if we are eof and we have any fields, we need to strip the Last Delimiter
                    }
                }
                if (stripLastDelimiter)
                {
                    // Cuts only when the record holds more than the delimiter. Example with CrLf:
                    // a record a, b, CR, LF leaves currentBufferChar at 4, so index 2 becomes '\0'
                    // and the buffer holds "ab".
                    if ((currentBufferChar - recordLength) > 0)
                    {
                        fieldCount++;
                        if ((fieldDelimiter == FieldDelimiter.Comma && stripLastChar) ||
                            (fieldDelimiter == FieldDelimiter.QoutedComma && stripFirstChar) ||
                            (fieldDelimiter == FieldDelimiter.QoutedTab && stripFirstChar))
                        {
                            m_recordBuffer[currentBufferChar - recordLength - 1] = '\0';
                        }
                        else
                        {
                            m_recordBuffer[currentBufferChar - recordLength] = '\0';
                        }
                    }

                    // Counting before AddRecord makes record numbers start at 1.
                    m_recordCount++;

                    if (fieldCount > maxNumberFields)
                    {
                        maxNumberFields = fieldCount;
                    }

                    // The stored length is in bytes and includes the delimiter. Example: with a
                    // 3-byte mark and a first record a, b, CR, LF in UTF-8, globalPosition goes
                    // from 3 to 7, so record 1 is stored at offset 3 with length 4.
                    m_offsetMap.AddRecord(m_recordCount, currentRecordStartOffset, (int)globalPosition - currentRecordStartOffset);

                    fieldStart = 0;
                    currentBufferChar = 0;
                    fieldCount = 0;
                    // The next record begins right after this one's delimiter.
                    currentRecordStartOffset = (int)globalPosition;
                }
            }

            int returnCode = done == true ? 0 : 1; 
            sr.Close();
            return returnCode == 1 ? true : false;
        }
        /// <summary>
        /// Tests whether the first srcLen characters of source end with endsWith, comparing
        /// backward from the last character. It returns false when srcLen is 0, endsWith is empty,
        /// or endsWith is longer than srcLen. Example: a, b, CR, LF with srcLen 4 and CR LF
        /// compares index 3 with LF and index 2 with CR, so it returns true.
        /// </summary>
        private bool EndsWith(char[] source, int srcLen, string endsWith)
        {
            int endsWithLen;
            bool returnCode = false;

            endsWithLen = endsWith.Length;
            if (srcLen > 0 &&
                endsWithLen > 0 &&
                endsWithLen <= srcLen)
            {
                returnCode = true;
                for (int start = 0; start < endsWithLen; start++)
                {
                    if (source[srcLen - 1 - start] != endsWith[endsWithLen - 1 - start])
                    {
                        returnCode = false;
                        break;
                    }
                }
            }
            return returnCode;
        }

        /// <summary>
        /// Reads the record stored under recordNumber by the parse; on a lookup miss it returns a
        /// message string in place of record text rather than throwing.
        /// </summary>
        internal string GetRecord( int recordNumber )
        {
            string pRecord;

            StreamReader sr = new StreamReader(m_connectionInformation, true);
            int offset, recordLength;
            if (m_offsetMap.GetRecord(recordNumber, out offset, out recordLength))
            {
                char[] record = new char[recordLength];
                // The offset is a byte position on the underlying stream; this reader has not read
                // yet, so its first read starts there.
                sr.BaseStream.Seek(offset, SeekOrigin.Begin);
                // recordLength is the byte length from the map, used here as the number of
                // characters to read.
                sr.Read(record, 0, recordLength);
                pRecord = new string(record);
            }
            else
            {
                // offset and recordLength show whatever the map set in its out parameters.
                pRecord = String.Format("Unable to find record number: {0}, Offset: {1}, Length: {2}", recordNumber, offset, recordLength);
            }
            sr.Close();
            return pRecord;
        }

        /// <summary>
        /// Divides the whole file into equal records of the schema's RecordLength, numbered from 1
        /// and starting at byte 0 with no preamble skip; it returns false and adds nothing when
        /// that length is not positive.
        /// </summary>
        private bool AddOffsetForFixedLengthRecords(StreamReader sr)
        {
            bool returnCode = false;
            int recordLength = 0;

            if (m_recordSourceSchema.RecordDelimiter == RecordDelimiter.Count &&
                m_recordSourceSchema.FieldDelimiter == FieldDelimiter.Fixed)
            {
                recordLength = m_recordSourceSchema.RecordLength;
            }
            else if (m_recordSourceSchema.RecordDelimiter == RecordDelimiter.Fixed )
            {
                recordLength = m_recordSourceSchema.RecordLength;
            }

            if (recordLength > 0)
            {
                // Integer division drops a trailing partial record. Example: 1000 bytes with
                // length 300 gives 3 records at offsets 0, 300 and 600, and the last 100 bytes are
                // not mapped.
                m_recordCount = (int)(sr.BaseStream.Length / recordLength);

                int offset = 0;
                for (int i = 1; i <= m_recordCount; i++)
                {
                    m_offsetMap.AddRecord(i, offset, recordLength);
                    offset += recordLength;
                }
                returnCode = true;
            }
            return returnCode;
        }
    }
}
