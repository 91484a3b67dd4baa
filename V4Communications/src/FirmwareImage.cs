/*
 * Loads a Motorola S-record firmware file into a flat binary image and computes a word checksum
 * over it. LoadImageInfo resets the fields, stores the path and takes a build number from the file
 * name without opening the file; LoadImageData must be called afterwards to read and parse it
 * under a lock. Data records are decoded in place into the same buffer the text was read into, so
 * no second array is needed. Callers that find the lock taken wait up to ten seconds and then
 * report the ImageReady flag the loader left.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Net;

namespace V4Communications
{
    public class FirmwareImage
    {
        private string m_firmwareFile;
        private string m_plateFormName;
        private Byte[] m_imageData;
        private UInt32 m_baseAddress;
        private UInt32 m_recordLen;
        private UInt32 m_checksum;
        private UInt32 m_version;
        /// <summary>
        /// Serializes loads; InnerLoadImageData takes this lock again while LoadImageData already
        /// holds it, which works because Monitor locks are reentrant.
        /// </summary>
        private readonly object _syncRoot = new object();

        public string FirmwareFile
        {
            get { return m_firmwareFile; }
        }

        public UInt32 Version
        {
            get { return m_version; }
        }

        public string PlateFormName
        {
            get { return m_plateFormName; }
        }

        /// <summary>
        /// After a successful load this holds decoded binary bytes, not the file text; the first
        /// RecordLen bytes are the image starting at BaseAddress, followed by a zero.
        /// </summary>
        public Byte[] ImageData
        {
            get { return m_imageData; }
        }

        public UInt32 BaseAddress
        {
            get { return m_baseAddress; }
        }

        public UInt32 RecordLen
        {
            get { return m_recordLen; }
        }

        public UInt32 Checksum
        {
            get { return m_checksum; }
        }

        public bool ImageReady { get; private set; }

        public FirmwareImage()
        {
            Init();
        }

        private void Init()
        {
            m_firmwareFile = "";
            m_plateFormName = "";
            m_imageData = null;
            m_baseAddress = 0;
            m_recordLen = 0;
            m_checksum = 0;
            m_version = 0;
        }

        /// <summary>
        /// Only sets the path and version; ImageData, BaseAddress, RecordLen and Checksum stay at
        /// their reset values until LoadImageData succeeds.
        /// </summary>
        public void LoadImageInfo(string firmwareFile)
        {
            Init();
            m_firmwareFile = firmwareFile;
            m_version = ExtractVersionNumber(firmwareFile);
        }

        // Thread-safe loading
        public bool LoadImageData()
        {
            bool ready = false;

            if (Monitor.TryEnter(_syncRoot))
            {
                // The boolean result is not used here; readiness is read from ImageReady, which
                // the load sets only on success.
                InnerLoadImageData();

                // get ready status
                ready = ImageReady;

                Monitor.Exit(_syncRoot);
            }
            else
            {
                // another threads is calling InnerLoadImageData()
                // wait for it to finish
                if (Monitor.TryEnter(_syncRoot, 10000))
                {
                    // The wait ends when the loading thread releases the lock or after ten
                    // seconds, so a failed load makes waiters return false.
                    ready = ImageReady;
                    Monitor.Exit(_syncRoot);
                }
            }

            return ready;
        }

        // must be called from a method with a lock
        private bool InnerLoadImageData()
        {
            ImageReady = false;
            // Waiters in LoadImageData wait for the lock held during this load.

            lock (_syncRoot)
            {
                // first read the file
                try
                {
                    using (FileStream imageFile = File.OpenRead(m_firmwareFile))
                    {
                        // The extra byte holds a zero sentinel after the text, so the scanning
                        // loops below stop on 0 instead of testing the array length.
                        m_imageData = new Byte[imageFile.Length + 1];
                        int realSz = imageFile.Read(m_imageData, 0, (int)imageFile.Length);
                        m_imageData[realSz] = 0;
                    }
                }
                catch (Exception)
                {
                    return false;
                }

                // cp with index i is the read cursor over the hex text, and bp with index bi is
                // the write cursor over the same array; writing in place works because each
                // decoded byte consumes two text characters, so bi stays behind i.
                Byte[] cp = m_imageData;
                Byte[] bp = null;
                int bi = 0;
                UInt32 word_ptr = 0;
                UInt32 start_address = 0;
                int i = 0;
                int sz;

                // the S0 record holds the platform name
                if ((cp[i] == 'S') && (cp[i + 1] == '0'))
                {
                    i += 2;
                    int nameStart = i;
                    // The name is the raw characters after "S0" up to the line end, not
                    // hex-decoded; if the sentinel comes first, the name stays empty and i stays
                    // on the zero, which ends the main loop.
                    while ((cp[i] != 0) && (cp[i] != '\r') && (cp[i] != '\n'))
                    {
                        i++;
                    }
                    if (cp[i] != 0)
                    {
                        m_plateFormName = Encoding.ASCII.GetString(cp, nameStart, i - nameStart);
                        i++;
                    }
                }

                while (cp[i] != 0)
                {
                    if ((cp[i] == 'S') && ((cp[i + 1] > '0') && (cp[i + 1] < '9')))
                    {
                        // Each record is checked for fitting in the buffer and for a valid
                        // checksum before any of its bytes are decoded; either failure discards
                        // the whole image.
                        if (!RecordFits(cp, i))
                        {
                            m_imageData = null;
                            return false;
                        }
                        if (CheckChecksum(cp, i) == 0)
                        {
                            m_imageData = null;
                            return false;
                        }
                        byte byte_count = ConvertByte(cp, i + 2);
                        if (cp[i + 1] < '5')		// this is an S1, S2 or S3 record.
                        {
                            UInt32 address = 0;
                            // The initial byte_count-- removes the checksum byte and each loop
                            // pass removes one address byte, leaving the data count; an S1 record
                            // with count 0x13 has 2 address bytes, so 0x13 - 1 - 2 = 16 data bytes
                            // remain.
                            for (sz = cp[i + 1] - '0' + 1, i += 4, byte_count--; sz > 0; sz--, byte_count--)
                            {
                                address <<= 8;
                                address |= ConvertByte(cp, i);
                                i += 2;
                            }

                            if (bp == null)
                            {
                                // first data segment
                                start_address = word_ptr = address;
                                bp = m_imageData;
                                bi = 0;
                            }
                            else if (word_ptr != address)
                            {
                                // the sequence rewinds
                                if (word_ptr > address)
                                {
                                    m_imageData = null;
                                    return false;
                                }

                                // the sequence has a gap
                                if ((long)(address - word_ptr) > (long)i - bi)
                                {
                                    m_imageData = null;
                                    return false;
                                }
                                while (word_ptr != address)
                                {
                                    word_ptr++;
                                    bp[bi++] = 0;
                                }
                                if (bi > i)
                                {
                                    m_imageData = null;
                                    return false;
                                }
                            }

                            // After this loop i points at the record's checksum characters, which
                            // the outer else branch then skips one character at a time.
                            for (; byte_count > 0; )
                            {
                                bp[bi++] = ConvertByte(cp, i);
                                i += 2;
                                byte_count--;
                                word_ptr++;
                            }
                        }
                        else if (cp[i + 1] >= '7')	// an S7, S8 or S9 record holds the execution address
                        {
                            UInt32 address = 0;
                            // The address width follows the record type: S9 gives 2 bytes, S8
                            // gives 3 and S7 gives 4.
                            for (sz = '9' - cp[i + 1] + 2, i += 4; sz > 0; sz--)
                            {
                                address <<= 8;
                                address |= ConvertByte(cp, i);
                                i += 2;
                                byte_count--;
                            }
                        }
                        else
                        {
                            // S4, S5 or S6 record: skip it
                            i += 2;
                        }
                    }
                    else
                    {
                        // ignore lines not containing valid S record data
                        i++;
                    }
                }

                // Rejects files with no data record, and requires room for up to three padding
                // bytes plus the terminating zero.
                if ((bp == null) || (bi + 4 > bp.Length))
                {
                    m_imageData = null;
                    return false;
                }

                // fill to the word boundary
                while ((word_ptr & 0x03) > 0)
                {
                    bp[bi++] = 0;
                    word_ptr++;
                }

                // end off the array with a zero
                bp[bi] = 0;

                m_recordLen = (UInt32)(word_ptr - start_address);

                uint checksum = 0;
                for (int j = 0; j < m_recordLen; j += 4)
                {
                    // BitConverter reads in host order and HostToNetworkOrder then converts to
                    // big-endian, so each word counts as big-endian on any host: bytes 01 02 03 04
                    // add 0x01020304, and the sum wraps modulo 2^32.
                    uint val = System.BitConverter.ToUInt32(m_imageData, j);
                    checksum += (uint)IPAddress.HostToNetworkOrder((int)val);
                }
                m_checksum = checksum;
                m_baseAddress = start_address;
            }

            ImageReady = true;

            return true;
        }

        private static bool RecordFits(Byte[] cp, int index)
        {
            // The record header needs four characters: 'S', the type digit and two hex characters
            // for the count.
            if (index + 4 > cp.Length)
            {
                return false;
            }
            int byteCount = ConvertByte(cp, index + 2);
            int addressLen = 0;
            if (cp[index + 1] < '5')
            {
                addressLen = cp[index + 1] - '0' + 1;
            }
            else if (cp[index + 1] >= '7')
            {
                addressLen = '9' - cp[index + 1] + 2;
            }
            // The count must exceed the address length so that a checksum byte remains, and the 2
            // * count hex characters after the header must lie inside the buffer.
            return (byteCount > addressLen) && (index + 4 + 2 * byteCount <= cp.Length);
        }

        /// <summary>
        /// Adds the count byte and the count bytes after it, which are the address, data and
        /// checksum bytes, in wrapping byte arithmetic; a valid S-record sums to 0xFF, giving 1,
        /// and any other total gives 0.
        /// </summary>
        private static int CheckChecksum(Byte[] cp, int index)
        {
            index += 2;
            byte checksum = ConvertByte(cp, index);
            byte chksm = checksum;
            for (; checksum > 0; checksum--)
            {
                index += 2;
                chksm += ConvertByte(cp, index);
            }
            if (chksm == 0xff)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Decodes two hex characters in either case, for example "3f" gives (3 &lt;&lt; 4) + 15 =
        /// 0x3F.
        /// </summary>
        private static byte ConvertByte(Byte[] cp, int index)
        {
            byte byteVal = 0;
            char ch = char.ToUpper((char)cp[index]);
            if (ch >= 'A')
            {
                byteVal = (byte)((ch + 10 - 'A') << 4);
            }
            else
            {
                byteVal = (byte)((ch - '0') << 4);
            }
            ch = char.ToUpper((char)cp[index + 1]);
            if (ch >= 'A')
            {
                byteVal += (byte)(ch + 10 - 'A');
            }
            else
            {
                byteVal += (byte)(ch - '0');
            }
            return byteVal;
        }

        /// <summary>
        /// Takes the text between the last "_B" and the last "_APP" in the name without its
        /// extension; "board_B42_APP.s19" gives Substring(7, 2) = "42", so the version is 42, and
        /// any failure to find or convert that text gives 0.
        /// </summary>
        private static UInt32 ExtractVersionNumber(string firmwareFile)
        {
            UInt32 version = 0;
            string baseFileName = Path.GetFileNameWithoutExtension(firmwareFile);
            int builStart = baseFileName.LastIndexOf("_B");
            int builEnd = baseFileName.LastIndexOf("_APP");

            try
            {
                version = Convert.ToUInt32(baseFileName.Substring(builStart + 2, builEnd - (builStart + 2)));
            }
            catch
            {
                version = 0;
            }

            return version;
        }
    }
}
