/*
 * Defines the numeric ids of the discovery datagram messages and, for those with a body, classes
 * that write and read that body through the project's binary writer and reader. Each body class
 * has a parameterless constructor that sets defaults for a later Read and a filled constructor for
 * sending. Read must consume fields in exactly the order Write produces them. Request and response
 * ids pair as consecutive odd and even numbers, such as FLASH_DEVICE 1003 with
 * FLASH_DEVICE_RESPONSE 1004.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Net;
using Brarimex.IO;
using Brarimex.Communications;
namespace Brarimex.Discovery
{
    public class DiscoveryMessages
    {
        #region Datagram Messages
        /// <summary>
        /// No body class is defined here for this id or its response.
        /// </summary>
        public const int FIND_DEVICES = 1001;

        public const int FIND_DEVICES_RESPONSE = 1002;

        public const int FLASH_DEVICE = 1003;
        public class FlashDevice : IBinaryReadWrite
        {
            IPAddress m_ipAddress;
            public IPAddress IpAddress { get { return m_ipAddress; } }

            bool m_flash;
            public bool Flash { get { return m_flash; } }

            public FlashDevice()
            {
                // IPAddress.None marks an address that has not yet been read or given.
                m_ipAddress = IPAddress.None;
                m_flash = false;
            }
            public FlashDevice(IPAddress ipAddress, bool flash)
            {
                m_ipAddress = ipAddress;
                m_flash = flash;
            }

            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(m_ipAddress);
                // Written after the address, matching the order in which Read takes them back.
                writer.Write(m_flash);
            }

            public void Read(BrarimexBinaryReader reader)
            {
                m_ipAddress = reader.ReadIPAddress();
                m_flash = reader.ReadBoolean();
            }
        }
        public const int FLASH_DEVICE_RESPONSE = 1004;

        public const int GET_LOADED_JOBS_LIST = 1005;
        public class GetLoadedJobsList : IBinaryReadWrite
        {
            IPAddress m_ipAddress;
            public IPAddress IpAddress { get { return m_ipAddress; } }

            public GetLoadedJobsList()
            {
                // Defaults are used only until Read fills the object from a received datagram.
                m_ipAddress = IPAddress.None;
            }
            public GetLoadedJobsList(IPAddress ip)
            {
                m_ipAddress = ip;
            }

            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(m_ipAddress);
            }

            public void Read(BrarimexBinaryReader reader)
            {
                m_ipAddress = reader.ReadIPAddress();
            }
        }

        public const int GET_LOADED_JOBS_LIST_RESPONSE = 1006;
        public class GetLoadedJobsListResponse : IBinaryReadWrite
        {
            IPAddress m_ipAddress;
            public IPAddress IpAddress { get { return m_ipAddress; } }

            List<string> m_jobsLoaded;
            /// <summary>
            /// Returned directly, not copied, so callers can change the list that will be written.
            /// </summary>
            public List<string> JobsLoaded { get { return m_jobsLoaded; } }

            public GetLoadedJobsListResponse()
            {
                m_ipAddress = IPAddress.None;
                m_jobsLoaded = new List<string>();
            }
            public GetLoadedJobsListResponse( IPAddress ip, List<string> jobsLoaded)
            {
                m_ipAddress = ip;
                // Keeps the caller's list rather than copying it.
                m_jobsLoaded = jobsLoaded;
            }

            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(m_ipAddress);
                // The count prefix tells Read how many strings follow; for two jobs the body is
                // the address, then 2, then both names.
                writer.Write(m_jobsLoaded.Count);
                foreach (string jobname  in m_jobsLoaded)
                {
                    writer.Write(jobname);
                }
            }

            public void Read(BrarimexBinaryReader reader)
            {
                m_ipAddress = reader.ReadIPAddress();
                int count = reader.ReadInt32();
                // Cleared first, so reading into a reused object replaces the list instead of
                // appending to it.
                m_jobsLoaded.Clear();
                for ( int i=0; i<count; ++i )
                {
                    m_jobsLoaded.Add(reader.ReadString());
                }
            }
        }
        #endregion
    }
} // Namespace
