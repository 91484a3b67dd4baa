/*
 * Holds pen-wide settings and the ink-tracking settings nested inside them, and saves or loads
 * both through one Serializer. GlobalPenConfig writes its own keys and hands the same serializer
 * to its InkTracking partway through the sequence. InkTracking turns its millilitre settings into
 * pixel counts that act as warning and error thresholds, and -1 in a setting switches that
 * threshold off. Drive voltage, fire pulse length, temperature threshold and warming pulse length
 * have no public accessor here and are reached only through Save and Load.
 */
using Brarimex.Utilities;

namespace LorneZo.Configuration
{
    /// <summary>
    /// Global Pen configuration.
    /// </summary>
    public class GlobalPenConfig : ISerializer
    {
        bool m_powerUpDelay;
        int m_pixelsToPurgePerNozzle;
        int m_sparseSpitIncrement;
        /// <summary>
        /// Created once in the constructor and exposed without a setter, so callers change tracking
        /// settings on this instance rather than replacing it, and Load refills it in place.
        /// </summary>
        InkTracking m_inkTracking;
        float m_driveVoltage;
        float m_firePulseLength;
        uint m_tempA2DThreshold;
        uint m_warmingPulseLength;

        public bool PowerUpDelay 
        { 
            get 
            { 
                return m_powerUpDelay; 
            }
            set
            {
                m_powerUpDelay = value;
            }
        }
        
        public int PixelsToPurgePerNozzle 
        { 
            get 
            { 
                return m_pixelsToPurgePerNozzle; 
            }
            set
            {
                m_pixelsToPurgePerNozzle = value;
            }
        }
        
        public int SparseSpitIncrement 
        { 
            get 
            { 
                return m_sparseSpitIncrement; 
            }
            set
            {
                m_sparseSpitIncrement = value;
            }
        }

        public InkTracking InkTracking 
        { 
            get 
            { 
                return m_inkTracking; 
            }
        }

        public GlobalPenConfig()
        {
            m_powerUpDelay = false;
            m_pixelsToPurgePerNozzle = 50;
            m_sparseSpitIncrement = 16;
            m_inkTracking = new InkTracking();
            // The drive voltage default comes from OemSettings.Current, which must be available
            // whenever a GlobalPenConfig is built; Load uses the same source for a missing key.
            m_driveVoltage = OemSettings.Current.DefaultDriveVoltage;
            m_firePulseLength = 1.9f;
            m_tempA2DThreshold = 35;
            m_warmingPulseLength = 750;
        }

        #region ISerializer Members

        public void Save(Serializer serializer)
        {
            serializer.Write("penPowerUpDelay", m_powerUpDelay);
            serializer.Write("penPixelsToPurgePerNozzle", m_pixelsToPurgePerNozzle);
            serializer.Write("penSparseSpitIncrement", m_sparseSpitIncrement);
            m_inkTracking.Save(serializer);
            // The float and uint fields are written as doubles; Load reads drive voltage and pulse
            // length back as doubles and narrows them to float.
            serializer.Write("penDriveVoltage", (double)m_driveVoltage);
            serializer.Write("penFirePulseLength", (double)m_firePulseLength);
            serializer.Write("penTempA2DThreshold", (double)m_tempA2DThreshold);
            serializer.Write("penWarmingPulseLength", (double)m_warmingPulseLength);
        }

        public void Load(Serializer serializer)
        {
            m_powerUpDelay = serializer.Read("penPowerUpDelay", false);            
            // The load default matches the constructor's 50, so a store without this key yields
            // 50.
            m_pixelsToPurgePerNozzle = serializer.Read("penPixelsToPurgePerNozzle", 50);
            m_sparseSpitIncrement = serializer.Read("penSparseSpitIncrement", 16);
            // InkTracking reads its own keys from the same serializer; its key names do not carry
            // the "pen" prefix used here.
            m_inkTracking.Load(serializer);
            m_driveVoltage = (float)serializer.Read("penDriveVoltage", (double)OemSettings.Current.DefaultDriveVoltage);
            m_firePulseLength = (float)serializer.Read("penFirePulseLength", (double)1.9f);
            m_tempA2DThreshold = serializer.Read("penTempA2DThreshold", (uint)35);
            m_warmingPulseLength = serializer.Read("penWarmingPulseLength", (uint)750);
        }
        #endregion
    }

    public class InkTracking : ISerializer
    {
        #region Members
        bool m_enable;
        bool m_autoReset;
        int m_cartridgePenVolume;
        int m_pixelSize;
        int m_cartridgeLowWarning;
        int m_cartridgeEmptyWarning;
        int m_bulkCartridgeWarning;

        public bool Enable
        {
            get
            {
                return m_enable;
            }
            set
            {
                m_enable = value;
            }
        }

        public bool AutoReset 
        { 
            get 
            { 
                return m_autoReset; 
            }
            set
            {
                m_autoReset = value;
            }
        }

        public int CartridgePenVolume 
        { 
            get 
            { 
                return m_cartridgePenVolume; 
            }
            set
            {
                m_cartridgePenVolume = value;
            }
        }

        public int PixelSize
        {
            get
            {
                return m_pixelSize;
            }
            set
            {
                m_pixelSize = value;
            }
        }

        public int CartridgeLowWarning 
        { 
            get 
            { 
                return m_cartridgeLowWarning; 
            }
            set
            {
                m_cartridgeLowWarning = value;
            }
        }

        public int CartridgeEmptyWarning 
        { 
            get 
            { 
                return m_cartridgeEmptyWarning; 
            }
            set
            {
                m_cartridgeEmptyWarning = value;
            }
        }

        public int BulkCartridgeWarning 
        { 
            get 
            { 
                return m_bulkCartridgeWarning; 
            }
            set
            {
                m_bulkCartridgeWarning = value;
            }
        }
        #endregion

        public bool MonitorInkOnBulkEmpty
        {
            get;
            set;
        }

        public bool MonitorInkOnCartridgeEmpty
        {
            get;
            set;
        }


        public InkTracking()
        {
            m_enable = false;
            m_autoReset = false;
            m_cartridgePenVolume = 42;
            m_pixelSize = 28;
            m_cartridgeLowWarning = 3;
            m_cartridgeEmptyWarning = 0;
            m_bulkCartridgeWarning = 400;
            MonitorInkOnBulkEmpty = false;
            MonitorInkOnCartridgeEmpty = false;
        }

        /// <summary>
        /// Converts millilitres to a whole number of pixels: mL / 1000 gives litres, pixel size /
        /// 10^12 gives one pixel's volume in the same unit, and the ulong cast truncates the
        /// quotient. With the default pixel size 28, 39 mL gives 0.039 / 2.8e-11 ≈ 1,392,857,142
        /// pixels.
        /// </summary>
        private ulong GetTotalPixels(int volumeInmL)
        {
            double volumeInL = volumeInmL / 1000.0;
            double pixelVolume = m_pixelSize / 1000000000000.0;

            return (ulong)(volumeInL / pixelVolume);
        }



        /// <summary>
        /// Returns ulong.MaxValue when the setting is -1 or the supply type has no case. For a
        /// cartridge, the threshold is the pixels for the full pen volume minus the low-warning
        /// volume (defaults 42 - 3 = 39 mL). For bulk, it is the pixels for the bulk warning volume
        /// itself, so 400 mL gives about 14,285,714,285 pixels.
        /// </summary>
        public ulong GetWarningThresholdInPixels(InkSupplyType inkSupplyType)
        {
            ulong inkVolume = ulong.MaxValue;

            switch (inkSupplyType)
            {
                case InkSupplyType.Cartridge:
                    if(m_cartridgeLowWarning != -1)
                        inkVolume = GetTotalPixels(m_cartridgePenVolume - m_cartridgeLowWarning);
                    break;

                case InkSupplyType.Bulk:
                    if (m_bulkCartridgeWarning != -1)
                        inkVolume = GetTotalPixels(m_bulkCartridgeWarning);
                    break;
            }

            return inkVolume;
        }

        /// <summary>
        /// Only cartridges get an error threshold: the pixels for pen volume minus empty-warning
        /// volume, so 42 - 0 = 42 mL gives about 1.5 billion at pixel size 28. Bulk supply and a -1
        /// setting both give ulong.MaxValue.
        /// </summary>
        public ulong GetErrorThresholdInPixels(InkSupplyType inkSupplyType)
        {
            ulong inkVolume = ulong.MaxValue;

            switch (inkSupplyType)
            {
                case InkSupplyType.Cartridge:
                    if(m_cartridgeEmptyWarning != -1)
                        inkVolume = GetTotalPixels(m_cartridgePenVolume - m_cartridgeEmptyWarning);
                    break;

                case InkSupplyType.Bulk:
                    break;
            }

            return inkVolume;
        }

        #region ISerializer Members

        public void Save(Serializer serializer)
        {
            serializer.Write("enableInkTracking", m_enable);
            serializer.Write("autoResetInkLevel", m_autoReset);
            serializer.Write("cartridgePenVolume", m_cartridgePenVolume);
            serializer.Write("pixelSize", m_pixelSize);
            serializer.Write("cartridgeLowWarning", m_cartridgeLowWarning);
            serializer.Write("cartridgeEmptyWarning", m_cartridgeEmptyWarning);
            serializer.Write("bulkCartridgeWarning", m_bulkCartridgeWarning);
            serializer.Write("MonitorInkOnBulkEmpty", MonitorInkOnBulkEmpty);
            serializer.Write("MonitorInkOnCartridgeEmpty", MonitorInkOnCartridgeEmpty);
        }

        /// <summary>
        /// Every field is overwritten, so no value set before the call survives, and each default
        /// matches the constructor.
        /// </summary>
        public void Load(Serializer serializer)
        {
            m_enable = serializer.Read("enableInkTracking", false);
            m_autoReset = serializer.Read("autoResetInkLevel", false);
            m_cartridgePenVolume = serializer.Read("cartridgePenVolume", 42);
            m_pixelSize = serializer.Read("pixelSize", 28);
            m_cartridgeLowWarning = serializer.Read("cartridgeLowWarning", 3);
            m_cartridgeEmptyWarning = serializer.Read("cartridgeEmptyWarning", 0);
            m_bulkCartridgeWarning = serializer.Read("bulkCartridgeWarning", 400);
            MonitorInkOnBulkEmpty = serializer.Read("MonitorInkOnBulkEmpty", false);
            MonitorInkOnCartridgeEmpty = serializer.Read("MonitorInkOnCartridgeEmpty", false);
        }

        #endregion
    }

}
