/*
 * Holds the input and output event settings of one device as two dictionaries keyed by the 1-based
 * input or output number, and seeds both with defaults when constructed. Load merges the entries
 * read from the "ioEventsConfig" section into those defaults. A stored entry replaces the default
 * with the same number, and defaults absent from the stored data stay. Save writes the current
 * values of both dictionaries back as two collections. The defaults are inputs 3, 5 and 6 and
 * outputs 1 and 2.
 */
using System;
using System.Collections.Generic;
using Brarimex.Utilities;
using System.Resources;

namespace LorneZo.Configuration
{
    public class IOEventsConfig : ISerializer
    {
        #region Member Data

        /// <summary>
        /// Keyed by InputEventConfig.InputNumber; Load relies on this key to replace defaults with
        /// stored entries.
        /// </summary>
        private Dictionary<int, InputEventConfig> m_inputEvents;
        private Dictionary<int, OutputEventConfig> m_outputEvents;
        #endregion

        #region Public Interface
        /// <summary>
        /// Returns the live dictionary, not a copy, so changes made through it are what the next
        /// Save writes.
        /// </summary>
        public Dictionary<int, InputEventConfig> InputEventConfigs
        {
            get { return m_inputEvents; }
        }
        public Dictionary<int, OutputEventConfig> OutputEventConfigs
        {
            get { return m_outputEvents; }
        }

        public IOEventsConfig()
        {
            Init();
        }
        #endregion

        private void Init()
        {
            m_inputEvents = new Dictionary<int,InputEventConfig>();
            m_outputEvents = new Dictionary<int,OutputEventConfig>();
            SetupDefaultInputEvents();
            SetupDefaultOutputEvents();
        }

        public void Save(Serializer serializer)
        {
            serializer.BeginSection("ioEventsConfig");
            // Values are written in the dictionary's enumeration order, not sorted by number.
            serializer.WriteCollection("inputEventsConfig", "inputEventConfig", m_inputEvents.Values.GetEnumerator());
            serializer.WriteCollection("outputEventsConfig", "outputEventConfig", m_outputEvents.Values.GetEnumerator());
            serializer.EndSection();
        }

        public void Load(Serializer serializer)
        {
            // When the section is absent nothing is read, and the constructor's defaults stand
            // unchanged.
            if (serializer.IsSectionExists("ioEventsConfig"))
            {
                serializer.BeginSection("ioEventsConfig");
                
                foreach (InputEventConfig inputEventConfig in serializer.ReadCollection("inputEventsConfig", "inputEventConfig", typeof(InputEventConfig)))
                {
                    // Merge by number: a stored input 5 replaces the default input 5, and a stored
                    // input 7 is added beside the defaults. If two stored entries share a number,
                    // the later one wins.
                    if (m_inputEvents.ContainsKey(inputEventConfig.InputNumber))
                    {
                        m_inputEvents[inputEventConfig.InputNumber] = inputEventConfig;
                    }
                    else
                    {
                        m_inputEvents.Add(inputEventConfig.InputNumber, inputEventConfig);
                    }
                }

                // Same merge rule as for inputs, keyed by OutputNumber.
                foreach (OutputEventConfig outputEventConfig in serializer.ReadCollection("outputEventsConfig", "outputEventConfig", typeof(OutputEventConfig)))
                {
                    if (m_outputEvents.ContainsKey(outputEventConfig.OutputNumber))
                    {
                        m_outputEvents[outputEventConfig.OutputNumber] = outputEventConfig;
                    }
                    else
                    {
                        m_outputEvents.Add(outputEventConfig.OutputNumber, outputEventConfig);
                    }
                }

                serializer.EndSection();
            }
        }

        private void SetupDefaultInputEvents()
        {
            m_inputEvents.Clear();
            // Input 3 gets a fixed name. Inputs 5 and 6 are named from their number minus one,
            // matching InputEventConfig.GetInputName, so input 5 is "Input 4" and input 6 is
            // "Input 5".
            int inputNumber = 3;
            m_inputEvents.Add(inputNumber, new InputEventConfig(inputNumber, "Sensor Input"));

            inputNumber = 5;
            string defaultInputName = String.Format("Input {0}", (inputNumber - 1));
            m_inputEvents.Add(inputNumber, new InputEventConfig(inputNumber, defaultInputName));
            inputNumber = 6;
            defaultInputName = String.Format("Input {0}", (inputNumber - 1));
            m_inputEvents.Add(inputNumber, new InputEventConfig(inputNumber, defaultInputName));
        }

        private void SetupDefaultOutputEvents()
        {
            m_outputEvents.Clear();
            // Outputs are named with their own number, so output 1 is "Output 1" and output 2 is
            // "Output 2".
            int outputNumber = 1;
            string defaultOutputName = String.Format("Output {0}", (outputNumber));
            m_outputEvents.Add(outputNumber, new OutputEventConfig(outputNumber, defaultOutputName));
            ++outputNumber;
            defaultOutputName = String.Format("Output {0}", (outputNumber));
            m_outputEvents.Add(outputNumber, new OutputEventConfig(outputNumber, defaultOutputName));
        }
    }
}
