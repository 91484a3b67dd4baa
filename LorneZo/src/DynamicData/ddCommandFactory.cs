/*
 * Turns raw bytes received on the dynamic data connection into command objects. ReadBytes looks at
 * the first byte: 2 starts a framed binary command whose id byte selects a class through Create
 * and whose own Read parses the rest, while printable text, CR or LF starts a text record wrapped
 * as PrintDynamicData. It returns how many bytes were consumed. Unknown ids, incomplete frames and
 * bytes that fit neither form are reported as ddException subclasses.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Brarimex.IO;
using System.Diagnostics;

namespace LorneZo.DynamicData
{
    public static class ddCommandFactory
    {
        /// <summary>
        /// Maps an id byte to a new, still empty command; ids without a case here, such as
        /// HostPrintData and ImagerPrintData, throw ddUnknownCommandException.
        /// </summary>
        public static IddCommand Create(byte cmdType)
        {
            IddCommand cmd;

            switch((ddCommand)cmdType)
            {
                case 		ddCommand.Acknowledge:
                    cmd = new CommandAcknowledge();
                    break;
                case ddCommand.KeepAlive:
                    cmd = new ddKeepAliveCmd();
                    break;
                case 		ddCommand.GetSystemStatus:
                    cmd = new GetSystemStatus();
                    break;
                case 		ddCommand.ClearPrintSystem:
                    cmd = new ClearPrintSystem();
                    break;
                case 		ddCommand.DataAcknowledge:
                    cmd = new DataAcknowledge();
                    break;
                case 		ddCommand.ExecutePurge:
                    cmd = new ExecutePurge();
                    break;
                case 		ddCommand.ImagerError:
                    cmd = new ImagerError();
                    break;
                case 		ddCommand.ImagerWarning:
                    cmd = new ImagerWarning();
                    break;
                case 		ddCommand.PagePrinted:
                    cmd = new PagePrinted();
                    break;
                case 		ddCommand.StartJob:
                    cmd = new StartJob();
                    break;
                case 		ddCommand.StopJob:
                    cmd = new StopJob();
                    break;
                case 		ddCommand.SystemNotReady:
                    cmd = new SystemNotReady();
                    break;
                case 		ddCommand.SystemReady:
                    cmd = new SystemReady();
                    break;
                case 		ddCommand.PurgeCycleCompleted:
                    cmd = new PurgeCycleCompleted();
                    break;
                case 		ddCommand.InitializeStaticRecordData:
                    cmd = new InitializeStaticRecordData();
                    break;
                case ddCommand.PrintDynamicData:
                    cmd = new PrintDynamicData();
                    break;
                default:
                    throw new ddUnknownCommandException(cmdType);
            }
            return cmd;
        }

        public static int ReadBytes(byte[] data, out IddCommand cmd)
        {
            // Empty input throws IndexOutOfRangeException here, and a lone 2 does so at data[1].
            byte ch = data[0];          // Read command start character
            cmd = null;
            if (ch == 2)
            {
                byte cmdId = data[1];
                // The reader starts at offset 0, so the command's Read sees the start byte and id
                // byte as well.
                using (MemoryStream ms = new MemoryStream(data))
                {
                    BrarimexBinaryReader reader = new BrarimexBinaryReader(ms, true);

                    int bytesRead = 0;
                    // Unknown-command and incomplete-command errors pass through unchanged; any
                    // other failure during parsing is logged and wrapped in a ddException with the
                    // original as inner exception.
                    try
                    {
                        cmd = Create(cmdId);
                        cmd.Read(reader);
                        // Consumed count is total length minus what the reader left unread; with
                        // 20 bytes and 6 remaining, 14 are consumed.
                        bytesRead = (int)(data.Length - reader.BytesRemaining);
                    }
                    catch (ddUnknownCommandException)
                    {
                        throw;
                    }
                    catch (ddIncompleteCommandException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(string.Format("ddCommandFactory.ReadBytes Exception: {0}", ex.Message));
                        throw new ddException("Failed to read", ex);
                    }
                    reader.Close();
                    return bytesRead;
                }
            }
            else if (data[0] >= 32 || data[0] == 10 || data[0] == 13)
            {
                // Collects bytes while they are printable, CR, LF or form feed, stopping after the
                // first form feed, which is kept; for "AB\fC" the record is the 3 bytes "AB\f". A
                // form feed cannot start a record, since the test above leaves it out.
                int i = 0;
                List<byte> rawData = new List<byte>();
                while (i < data.Length && (data[i] >= 32 || data[i] == 10 || data[i] == 13 || data[i] == 0x0c))
                {
                    rawData.Add(data[i]);
                    if (data[i++] == 0x0c)
                        break;
                }

                cmd = new PrintDynamicData(rawData.ToArray());
                return rawData.Count;
            }
            else
            {
                throw new ddInvalidFormatException(data);
            }
        }
    }
}
