/*
 * Describes one digital output: its 1-based number and name, its enable flag, the event that
 * drives it, whether it pulses, and a delay and pulse length, each given in seconds or inches.
 * Save and Load store every field, writing enums as their integer values.
 * CalculatePulseOutputParameters turns the delay and pulse lengths into pairs of a 32-bit duration
 * and a byte multiplier. Seconds become hundredths, and inches go through a distance formula.
 */
using System;
using Brarimex.Utilities;

namespace LorneZo.Configuration
{
    public class OutputEventConfig : ISerializer
    {
        #region Member Data
        private int m_outputNumber;
        private string m_outputName;
        private bool m_enable;
        private bool m_pulse;
        private bool m_enableOperatorControl;
        private OutputAction m_action;
        private PulseUnits m_delayUnit;
        private double m_delayDuration;
        private PulseUnits m_pulseUnit;
        private double m_pulseDuration;
        #endregion

        #region Public Interface
        /// <summary>
        /// Stored as integers, so Seconds is 0 and Inches is 1.
        /// </summary>
        public enum PulseUnits
        {
            Seconds,
            Inches
        }

        /// <summary>
        /// Saved as integer values, so member order defines the stored codes: NoAction is 0, Error
        /// 1, and so on through PageInProgressWithTrigger at 13.
        /// </summary>
        public enum OutputAction
        {
            NoAction = 0,
            Error,
            SystemReady,
            ActiveWhenCleaningStationPrint,
            ActiveWhenCleaningStationPark,
            InkWarning,
            InkError,
            WarningFromImager,
            PageAvailablePulse,
            ActiveonReadyToPrintTOFCleaningStationInPrint,
            EndOfPage,
            StartOfPage,
            PageInProgress,
            PageInProgressWithTrigger
        };

        public int OutputNumber
        {
            get { return m_outputNumber; }
        }

        /// <summary>
        /// 0-based, so output 1 gives index 0.
        /// </summary>
        public int OutputIndex
        {
            get { return m_outputNumber - 1; }
        }

        public string OutputName
        {
            get { return m_outputName; }
        }

        public bool Enable
        {
            set
            {
                m_enable = value;
            }
            get
            {
                return m_enable;
            }
        }

        public OutputAction Action
        {
            set
            {
                m_action = value;
            }
            get
            {
                return m_action;
            }
        }

        public bool Pulse
        {
            set
            {
                m_pulse = value;
            }
            get
            {
                return m_pulse;
            }
        }

        public PulseUnits DelayUnit
        {
            set
            {
                m_delayUnit = value;
            }
            get
            {
                return m_delayUnit;
            }
        }
        public double DelayDuration
        {
            set
            {
                m_delayDuration = value;
            }
            get
            {
                return m_delayDuration;
            }
        }

        public PulseUnits PulseUnit
        {
            set
            {
                m_pulseUnit = value;
            }
            get
            {
                return m_pulseUnit;
            }
        }

        public double PulseDuration
        {
            set
            {
                m_pulseDuration = value;
            }
            get
            {
                return m_pulseDuration;
            }
        }

        public bool EnableOperatorControl
        {
            set
            {
                m_enableOperatorControl = value;
            }
            get
            {
                return m_enableOperatorControl;
            }
        }

        public OutputEventConfig()
        {
            Init();
        }

        public OutputEventConfig(int outputNumber, string outputName)
        {
            Init();
            m_outputNumber = outputNumber;
            m_outputName = outputName;
        }

        private void Init()
        {
            m_outputNumber = 0;
            m_outputName = "UndefinedOutput";
            m_enable = false;
            m_action = OutputAction.NoAction;
            m_pulse = false;
            m_enableOperatorControl = false;
            // Delay and pulse default to 1 inch each.
            m_delayUnit = PulseUnits.Inches;
            m_delayDuration = 1;
            m_pulseUnit = PulseUnits.Inches;
            m_pulseDuration = 1;    
        }
        #endregion

        #region ISerializer Implementation
        public void Save(Serializer serializer)
        {
            serializer.Write("outputNumber", m_outputNumber);
            serializer.Write("outputName", m_outputName);
            serializer.Write("enable", m_enable);
            serializer.Write("outputAction", (int)m_action);
            serializer.Write("enableOperatorControl", m_enableOperatorControl);
            serializer.Write("pulse", m_pulse);
            serializer.Write("delayUnit", (int)m_delayUnit);
            serializer.Write("delayDuration", m_delayDuration);
            serializer.Write("pulseUnit", (int)m_pulseUnit);
            serializer.Write("pulseDuration", m_pulseDuration);
        }

        public void Load(Serializer serializer)
        {
            m_outputNumber = serializer.Read("outputNumber", 0);
            // A missing name loads as "Undefined", not as the "UndefinedOutput" placeholder set by
            // Init.
            m_outputName = serializer.Read("outputName", "Undefined");
            // Enable and the delay and pulse units and durations default to their current values,
            // so missing keys keep whatever Init or earlier calls set.
            m_enable = serializer.Read("enable", m_enable);
            m_action = (OutputAction)serializer.Read("outputAction", (int)OutputAction.NoAction);
            m_enableOperatorControl = serializer.Read("enableOperatorControl", false);
            m_pulse = serializer.Read("pulse", false);
            m_delayUnit = (PulseUnits)serializer.Read("delayUnit", (int)m_delayUnit);
            m_delayDuration = serializer.Read("delayDuration", m_delayDuration);
            m_pulseUnit = (PulseUnits)serializer.Read("pulseUnit", (int)m_pulseUnit);
            m_pulseDuration = serializer.Read("pulseDuration", m_pulseDuration);    
        }
        #endregion

        public void CalculatePulseOutputParameters(out UInt32 delayDuration, out byte delayMultiplier, out UInt32 pulseDuration, out byte pulseMultiplier)
        {
            // All outputs start at 0, so a unit matching neither case leaves its pair at zero.
            delayDuration = 0;
            delayMultiplier = 0;
            pulseDuration = 0;
            pulseMultiplier = 0;

            switch (m_delayUnit)
            {
                case PulseUnits.Seconds:
                    delayMultiplier = 0;                            // Value of Zero represents 0.01 Seconds
                    // Seconds become hundredths, truncated by the cast: 1.5 s gives 150, while
                    // 0.004 s gives 0.
                    delayDuration = (UInt32)(m_delayDuration * 100.0);

                    break;
                case PulseUnits.Inches:
                    // Inches go through the same distance formula as the pulse length.
                    DistanceToMultiplierAndDuration(m_delayDuration, out delayMultiplier, out delayDuration);
                    break;
            }

            switch (m_pulseUnit)
            {
                case PulseUnits.Seconds:
                    pulseMultiplier = 0;                        // Value of Zero represents 0.01 Seconds
                    pulseDuration = (UInt32)(m_pulseDuration * 100.0);
                    
                    break;
                case PulseUnits.Inches:
                    DistanceToMultiplierAndDuration(m_pulseDuration, out pulseMultiplier, out pulseDuration);
                    break;
            }
        }

        private void DistanceToMultiplierAndDuration(double distanceInInches, out byte multiplier, out UInt32 duration)
        {
            // The multiplier is 75 times the distance divided by 1024, truncated to a byte. The
            // duration is 75 times the distance divided by one more than the multiplier. For 1
            // inch, 75/1024 truncates to 0, so the duration is 75. For 20 inches, 1500/1024 gives
            // 1, so the duration is 1500/2 = 750.
            multiplier = (byte)((75.0 * distanceInInches) / 1024.0);
            duration = (UInt32)((distanceInInches * 75.0) / (multiplier + 1));
        }
    }
}
