/*
 * Holds encoder settings: mode, input selection for channels A and B, resolution, sensor spacing,
 * free-run divider and resample options, each with a default set in the constructor. Save writes
 * every field under an "encoder" key, with enums stored by name through ToString. Load reads them
 * back and falls back to the same defaults when a key is absent. GetFreeRunRate and SetFreeRunRate
 * convert between the stored divider and a rate using Dpi at the moment of the call.
 */
using System.Text;

using Brarimex.Utilities;

namespace LorneZo.Configuration
{
    public class EncoderConfig : ISerializer
    {
        #region Enums

        /// <summary>
        /// Mode
        /// </summary>
        public enum Mode
        {
            OneChannel,

            TwoChannel,

            SensorSensor,

            /// <summary>
            /// Auto Encoder
            /// </summary>
            AutoEncoder,

            /// <summary>
            /// Daisy Chain
            /// </summary>
            DaisyChain,
        }

        /// <summary>
        /// Input A Mode
        /// </summary>
        public enum AInput
        {
            Input0 = 0,

            Input1 = 1,

            Input2 = 2,

            Input3 = 3,

            Input4 = 4,

            /// <summary>
            /// AInput accepts DaisyChain and FreeRun in addition to the five inputs that BInput
            /// offers.
            /// </summary>
            DaisyChain = 5,
 
            FreeRun = 7,
        }

        /// <summary>
        /// Input B Mode
        /// </summary>
        public enum BInput
        {
            Input0 = 0,

            Input1 = 1,

            Input2 = 2,

            Input3 = 3,

            Input4 = 4,
            
        }

        /// <summary>
        /// Encoder input numbers sent to the print controller: the daisy-chain link and the second
        /// sensor (6, the gap in AInput).
        /// </summary>
        public enum EncoderInput
        {
            DaisyChain = 5,

            Sensor2 = 6,
        }

        #endregion Enums

        int m_dpi;
        Mode m_modeSelect;
        AInput m_AInputSelect;
        BInput m_BInputSelect;
        double m_distanceBetweenSensors;
        /// <summary>
        /// Stored as a divider rather than a rate, and GetFreeRunRate derives the rate from it, so
        /// the same divider gives a different rate once Dpi changes.
        /// </summary>
        uint m_freeRunDivider;
        bool m_iputsReversed;
        bool m_resample;
        int m_resampleDpi;

        #region Public Properties

        /// <summary>
        /// Encoder dpi
        /// </summary>
        public int Dpi
        {
            get
            {
                return m_dpi;
            }
            set
            {
                m_dpi = value;
            }
        }

        /// <summary>
        /// Mode
        /// </summary>
        public Mode ModeSelect
        {
            get
            {
                return m_modeSelect;
            }
            set
            {
                m_modeSelect = value;
            }
        }

        /// <summary>
        /// Input A Mode
        /// </summary>
        public AInput AInputSelect
        {
            get
            {
                return m_AInputSelect;
            }
            set
            {
                m_AInputSelect = value;
            }
        }

        /// <summary>
        /// Input B Mode
        /// </summary>
        public BInput BInputSelect
        {
            get
            {
                return m_BInputSelect;
            }
            set
            {
                m_BInputSelect = value;
            }
        }

        /// <summary>
        /// Distance between sensors in mm
        /// </summary>
        public double DistanceBetweenSensors
        {
            get
            {
                return m_distanceBetweenSensors;
            }
            set
            {
                m_distanceBetweenSensors = value;
            }
        }

        /// <summary>
        /// Free run divider.
        /// </summary>
        public uint FreeRunDivider
        {
            get
            {
                return m_freeRunDivider;
            }
            set
            {
                m_freeRunDivider = value;
            }
        }

        /// <summary>
        /// Enable a/b reversed (for high speed scanning)
        /// </summary>
        public bool EnableIputsReversed
        {
            get
            {
                return m_iputsReversed;
            }
            set
            {
                m_iputsReversed = value;
            }
        }

        /// <summary>
        /// Enable resample Dpi (for high speed scanning)
        /// </summary>
        public bool EnableResample
        {
            get
            {
                return m_resample;
            }
            set
            {
                m_resample = value;
            }
        }

        /// <summary>
        /// DPI to resample input
        /// </summary>
        public int ResampleDpi
        {
            get
            {
                return m_resampleDpi;
            }
            set
            {
                m_resampleDpi = value;
            }
        }

        #endregion Public Properties

        #region Constructor

        public EncoderConfig()
        {
            // Defaults: one-channel mode, 300 dpi, input 0 on A and input 1 on B, zero sensor
            // spacing, divider 133 (50.12 by GetFreeRunRate at 300 dpi), and no reversal or
            // resampling.
            m_modeSelect = Mode.OneChannel;
            m_dpi = 300;
            m_AInputSelect = AInput.Input0;
            m_BInputSelect = BInput.Input1;
            m_distanceBetweenSensors = 0;
            m_freeRunDivider = 133;
            m_iputsReversed = false;
            m_resample = false;
            m_resampleDpi = 300;
        }

        #endregion Constructor

        #region IConfigurationSerializer Members

        public void Save(Serializer serializer)
        {
            serializer.Write("encoderDpi", m_dpi);
            serializer.Write("encoderModeSelect", m_modeSelect.ToString());
            serializer.Write("encoderAInputSelect", m_AInputSelect.ToString());
            serializer.Write("encoderBInputSelect", m_BInputSelect.ToString());
            serializer.Write("encoderDistanceBetweenSensors", m_distanceBetweenSensors);
            // The divider is written as a double, while Load reads it back with a uint default.
            serializer.Write("encoderFreeRunDivider", (double)m_freeRunDivider);
            serializer.Write("encoderIputsReversed", m_iputsReversed);
            serializer.Write("encoderResample", m_resample);
            serializer.Write("encoderResampleDpi", m_resampleDpi);
        }

        public void Load(Serializer serializer)
        {
            // Every default here matches the constructor, so a missing key leaves the field as a
            // new instance would have it.
            m_dpi = serializer.Read("encoderDpi", 300);
            m_modeSelect = (Mode)serializer.Read("encoderModeSelect", Mode.OneChannel, typeof(Mode));
            m_AInputSelect = (AInput)serializer.Read("encoderAInputSelect", AInput.Input0, typeof(AInput));
            m_BInputSelect = (BInput)serializer.Read("encoderBInputSelect", BInput.Input1, typeof(BInput));

            m_distanceBetweenSensors = serializer.Read("encoderDistanceBetweenSensors", 0.0);
            m_freeRunDivider = serializer.Read("encoderFreeRunDivider", (uint)133);
            m_iputsReversed = serializer.Read("encoderIputsReversed", false);
            m_resample = serializer.Read("encoderResample", false);
            m_resampleDpi = serializer.Read("encoderResampleDpi", 300);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get free run rate
        /// </summary>
        /// <returns>Free run encoder rate in m/s</returns>
        public double GetFreeRunRate()
        {
            double freeRunRate;

            // The rate is the reciprocal of divider × dpi × 5.0E-7. With the defaults: 133 × 300 ×
            // 5.0E-7 = 0.01995, and 1 / 0.01995 = 50.125…
            freeRunRate = (double)m_freeRunDivider * m_dpi * 5.0E-7;
            freeRunRate = 1.0 / freeRunRate;
            // The int cast truncates toward zero, so 5012.5 becomes 5012 and the result is 50.12;
            // two decimals are cut off, never rounded up.
            freeRunRate = (int)(freeRunRate * 100) / 100.0;

            return freeRunRate;
        }

        /// <summary>
        /// Set free run rate
        /// </summary>
        /// <param name="freeRunRate">Free run encoder rate in m/s</param>
        public void SetFreeRunRate(double freeRunRate)
        {
            double f;

            // Inverse of GetFreeRunRate at the current Dpi, and the uint cast drops the fraction.
            // Example: 50.12 at 300 dpi gives 1 / 50.12 = 0.019952…, / 5.0E-7 = 39904.2…, / 300 =
            // 133.01…, stored as 133, so the default survives a get/set round trip.
            f = 1.0 / freeRunRate;
            m_freeRunDivider = (uint)((f / 5.0E-7) / Dpi);
        }

        #endregion Public Methods
    }
}
