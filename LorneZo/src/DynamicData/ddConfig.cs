/*
 * Holds the dynamic data port and keep-alive settings and maps a port number to a line index.
 */
using System;
using System.Xml.Serialization;

namespace LorneZo.DynamicData
{
    public class ddConfig : IddConfig
    {
        public const int DD_PORT2 = 5136;
        public const int DD_PORT = 5120;

        public const int KEEP_ALIVE_PERIOD_IN_MSEC = 5000;

        public int PortBinary { get; set; }
        public int PortAscii { get; set; }
        public int KeepAliveTimeout { get; set; }

        /// <summary>
        /// Each of the two port ranges covers four ports, one per line: 5120 to 5123 and 5136 to
        /// 5139 both give 0 to 3, so 5138 gives 2; any other port throws InvalidOperationException.
        /// </summary>
        public static int LineIndex(int portNumber)
        {
            if ((portNumber  < DD_PORT || portNumber >= DD_PORT + 4) && (portNumber < DD_PORT2 || portNumber >= DD_PORT2 + 4))
                throw new InvalidOperationException("Invalid port number dor Dynamic Data protocol: " + portNumber);
            
            if (portNumber >= DD_PORT && portNumber < DD_PORT + 4)
                return portNumber - DD_PORT;

            return portNumber - DD_PORT2;
        }

        public ddConfig()
        {
            SetDefault();
        }

        /// <summary>
        /// Applies the same defaults, then takes the keep-alive period from the given
        /// configuration.
        /// </summary>
        public ddConfig(Configuration.TipsConfig tipsConfig)
        {
            SetDefault();
            KeepAliveTimeout = tipsConfig.SimpleGarvarenKeepAlivePeriod;
        }

        private void SetDefault()
        {
            PortBinary = DD_PORT;
            PortAscii = DD_PORT2;
            KeepAliveTimeout = KEEP_ALIVE_PERIOD_IN_MSEC;
        }
    }
}
