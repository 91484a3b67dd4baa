/*
 * Holds the I/O configuration: a debounce choice for each of six inputs, two relay-enable flags
 * and the external I/O module type. The constructor calls Init, which resets all of it to
 * defaults, so the debounce list has six entries before Save or Load index into it. Everything is
 * stored as int or bool under fixed keys, with the input keys numbered 0 to 5.
 */
using System;
using System.Collections.Generic;

using Brarimex.Utilities;

namespace LorneZo.Configuration
{
    public class IOConfig : ISerializer
    {
        #region Members

        List<InputDebounce> m_inputsDebounceSelect;
        bool m_output1RelayEnable;
        bool m_output2RelayEnable;
        ExternalIOModule m_externalIO;

        #endregion Members

        #region Properties

        /// <summary>
        /// The list itself is returned, so callers can change entries in place; Save and Load index
        /// entries 0 to 5, so the list needs at least six.
        /// </summary>
        public List<InputDebounce> InputsDebounceSelect 
        { 
            get 
            { 
                return m_inputsDebounceSelect; 
            }
        }

        public bool Output1RelayEnable
        {
            get
            {
                return m_output1RelayEnable;
            }
            set
            {
                m_output1RelayEnable = value;
            }
        }

        public bool Output2RelayEnable
        {
            get
            {
                return m_output2RelayEnable;
            }
            set
            {
                m_output2RelayEnable = value;
            }
        }

        public ExternalIOModule ExternalIO
        {
            get
            {
                return m_externalIO;
            }
            set
            {
                m_externalIO = value;
            }
        }

        #endregion Properties

        #region Constructors

        public IOConfig()
        {
            m_inputsDebounceSelect = new List<InputDebounce>();
            Init();
        }

        #endregion Constructors

        #region Public Methods

        public void 
            Init()
        {
            m_inputsDebounceSelect.Clear();
            // Inputs 2 and 3 get µs_16 and ms_65, while inputs 0, 1, 4 and 5 reach the default
            // case and get µs_1_5. The Clear above keeps the count at six when Init runs again.
            for (int i = 0; i < 6; ++i)
            {
                switch (i)
                {
                    case 1:
                    case 0:
                    default:
                        m_inputsDebounceSelect.Add(InputDebounce.µs_1_5);
                        break;

                    case 2:
                        m_inputsDebounceSelect.Add(InputDebounce.µs_16);
                        break;

                    case 3:
                        m_inputsDebounceSelect.Add(InputDebounce.ms_65);
                        break;
                }
            }
            m_output1RelayEnable = false;
            m_output2RelayEnable = false;
            m_externalIO = ExternalIOModule.None;
        }

        #endregion Public Methods

        #region ISerializer Members

        public void Save(Serializer serializer)
        {
            for (int i = 0; i < 6; ++i)
            {
                string name = String.Format("input{0}DebounceSelect", i);
                serializer.Write(name, (int)m_inputsDebounceSelect[i]);
            }
            serializer.Write("output1RelayEnable", m_output1RelayEnable);
            serializer.Write("output2RelayEnable", m_output2RelayEnable);
            serializer.Write("externalIO", (int)m_externalIO);
        }

        public void Load(Serializer serializer)
        {
            for (int i = 0; i < 6; ++i)
            {
                string name = String.Format("input{0}DebounceSelect", i);
                // Each entry's current value serves as the default, so a missing key keeps what
                // Init or an earlier Load set instead of resetting that input.
                m_inputsDebounceSelect[i] = (InputDebounce)serializer.Read(name, (int)m_inputsDebounceSelect[i]);
            }

            m_output1RelayEnable = serializer.Read("output1RelayEnable", false);
            m_output2RelayEnable = serializer.Read("output2RelayEnable", false);
            m_externalIO = (ExternalIOModule)serializer.Read("externalIO", (int)ExternalIOModule.None);
        }

        #endregion ISerializer Members
    }
}
