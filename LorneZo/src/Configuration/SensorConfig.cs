/*
 * Holds the sensor settings as plain fields behind pass-through properties and persists them
 * through the Serializer as flat named keys. The constructor sets the defaults. Save writes the
 * settings under their keys, storing the input selection by name. Load reads the same keys back
 * and uses a fallback for any key that is missing. FreeRunLoopCount is the one derived value and
 * is computed again on every read from FixedRepeatLength and ResolutionSelect.
 */
using System;
using Brarimex.Utilities;

namespace LorneZo.Configuration
{
    public class SensorConfig : ISerializer
    {
        /// <summary>
        /// The values are explicit and 6 has no name, so a cast from 6 gives an unnamed value whose
        /// ToString is the digit string rather than a member name.
        /// </summary>
        public enum SensorInput
        {
            Input0 = 0,
            Input1 = 1,
            Input2 = 2,
            Input3 = 3,
            Input4 = 4,
            DaisyChain = 5,
            FixedRepeat = 7
        }

        SensorInput m_inputSelect;
        bool m_trackPageSize;
        InputDebounce m_input2Debounce;
        bool m_autoCenter;
        bool m_triggerOnTrailingEdge;
        bool m_darkON;
        int m_resolutionSelect;
        double m_fixedRepeatLength;

        public SensorInput InputSelect
        {
            get { return m_inputSelect; }
            set { m_inputSelect = value; }
        }

        public bool TrackPageSize
        {
            get { return m_trackPageSize; }
            set { m_trackPageSize = value; }
        }

        public InputDebounce Input2Debounce
        {
            get { return m_input2Debounce; }
            set { m_input2Debounce = value; }
        }

        public bool AutoCenter
        {
            get { return m_autoCenter; }
            set { m_autoCenter = value; }
        }

        public bool TriggerOnTrailingEdge
        {
            get { return m_triggerOnTrailingEdge; }
            set { m_triggerOnTrailingEdge = value; }
        }
        
        public bool DarkON
        {
            get { return m_darkON; }
            set { m_darkON = value; }
        }

        public int ResolutionSelect
        {
            get { return m_resolutionSelect; }
            set { m_resolutionSelect = value; }
        }

        public double FixedRepeatLength
        {
            get { return m_fixedRepeatLength; }
            set { m_fixedRepeatLength = value; }
        }

        /// <summary>
        /// Computed as FixedRepeatLength times 600 divided by (1 + ResolutionSelect), then halved,
        /// with the fraction dropped by the cast. A length of 10 with ResolutionSelect 0 gives 10 *
        /// 600 / 2 = 3000. With ResolutionSelect 1 it gives 10 * 300 / 2 = 1500. A length of 2.5 at
        /// selection 0 gives 750.
        /// </summary>
        public UInt32 FreeRunLoopCount
        {
            get
            {
                UInt32 loopCount = (UInt32)(FixedRepeatLength * (600.0 / (1 + ResolutionSelect)) / 2);
                return loopCount;
            }
        }

        public bool EnableAutoGenerateIOEvent { get; set; }


        /// <summary>
        /// These defaults match the fallbacks Load passes for the saved keys, so a key missing from
        /// a file leaves the same value a new instance has.
        /// </summary>
        public SensorConfig()
        {
            m_inputSelect = SensorInput.Input2;
            m_trackPageSize = false;
            m_input2Debounce = InputDebounce.µs_16;
            m_autoCenter = false;
            m_triggerOnTrailingEdge = false;
            m_darkON = false;
            m_resolutionSelect = 0;
            m_fixedRepeatLength = 0;
            EnableAutoGenerateIOEvent = false;
        }

        public void Save(Serializer serializer)
        {
            // The input selection is stored by member name, so renumbering the enum leaves saved
            // files readable, but renaming a member does not.
            serializer.Write("sensorInputSelect", m_inputSelect.ToString());
            serializer.Write("sensorResolutionSelect", m_resolutionSelect);
            serializer.Write("sensorFixedRepeatLength", m_fixedRepeatLength);
            serializer.Write("sensorTrackPageSize", m_trackPageSize);
            serializer.Write("sensorTriggerOnTrailingEdge", m_triggerOnTrailingEdge);
            serializer.Write("sensorDarkOn", m_darkON);
            serializer.Write("sensorAutoCenter", m_autoCenter);
            serializer.Write("enableAutoGenerateIOEvent", EnableAutoGenerateIOEvent);
        }

        public void Load(Serializer serializer)
        {
            m_inputSelect = (SensorInput)serializer.Read("sensorInputSelect", SensorInput.Input2, typeof(SensorInput));
            m_resolutionSelect = serializer.Read("sensorResolutionSelect", 0);
            m_fixedRepeatLength = serializer.Read("sensorFixedRepeatLength", 0.0);
            m_trackPageSize = serializer.Read("sensorTrackPageSize", false);
            // The debounce comes from a numeric key with fallback 1 and is cast straight to
            // InputDebounce, so the stored number must be one of that enum's values.
            m_input2Debounce = (InputDebounce)serializer.Read("input2DebounceSelect", 1);
            m_triggerOnTrailingEdge = serializer.Read("sensorTriggerOnTrailingEdge", false);
            m_darkON = serializer.Read("sensorDarkOn", false);
            m_autoCenter = serializer.Read("sensorAutoCenter", false);
            EnableAutoGenerateIOEvent = serializer.Read("enableAutoGenerateIOEvent", false);
        }
    }
}
