/*
 * Settings for the SimpleGarvaren connection: port 5200, a data push timeout of 30 seconds, and a
 * keep-alive value of 5000. Both constructors start from these defaults through SetDefault. The
 * one that takes TipsConfig then replaces only KeepAliveTimeout, with that config's
 * SimpleGarvarenKeepAlivePeriod.
 */
namespace LorneZo.SimpleGarvaren
{
    public class SimpleGarvarenConfig : ISimpleGarvarenConfig
    {
        public const int SIMPLE_GARVAREN_PORT = 5200;
        public const int KEEP_ALIVE_PERIOD_IN_MSEC = 5000;
        public const int DATA_PUSH_TIMEOUT_IN_SEC = 30;

        public int PortAscii { get; set; }
        public int DataPushTimeoutInSeconds { get; set; }
        public int KeepAliveTimeout { get; set; }

        public SimpleGarvarenConfig()
        {
            SetDefault();
        }

        public SimpleGarvarenConfig(Configuration.TipsConfig tipsConfig)
        {
            SetDefault();
            KeepAliveTimeout = tipsConfig.SimpleGarvarenKeepAlivePeriod;
        }

        private void SetDefault()
        {
            PortAscii = SIMPLE_GARVAREN_PORT;
            KeepAliveTimeout = KEEP_ALIVE_PERIOD_IN_MSEC;
            DataPushTimeoutInSeconds = DATA_PUSH_TIMEOUT_IN_SEC;
        }
    }
}
