/*
 * Describes one digital input: its 1-based number, its name and enable flag, and the actions to
 * run on its leading and trailing edges, with optional alert text for each edge. The action lists
 * are saved as comma-separated integer codes and rebuilt from that text on load. Static helpers
 * convert between 1-based numbers and 0-based indexes. ActionToId maps an action plus alert text
 * to a numeric ID: three known alert strings get IDs above ExtOffset, and every other case yields
 * a plain enum value. LineConfig uses these IDs to detect a start/stop input pairing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarimex.Utilities;

namespace LorneZo.Configuration
{
    public class InputEventConfig : ISerializer
    {
        #region Member Data
        /// <summary>
        /// The Alert action ID is value 8. An alert will be sent to the system with ID == 0x40000000 + alertID.
        /// </summary>
        const int ExtOffset = 0x40000000;
        //--These are the constant definitions for the SendAlert action --
        public const int AlertStartJobID = ExtOffset + 1;
        /// <summary>
        /// Equals 0x40000002. ActionToId returns these three IDs only for Alert actions whose text
        /// matches the corresponding alert string.
        /// </summary>
        public const int AlertStopJobID = ExtOffset + 2;
        public const int AlertClearSystemErrorsID = ExtOffset + 3;
        /// <summary>
        /// ActionToId compares alert text against these strings by exact equality, so the
        /// surrounding '\0' and (char)65535 characters must be present in the stored text for a
        /// match.
        /// </summary>
        public static string StartJobAlert = string.Format("{0}{1}START_JOB{2}{3}", '\0', (char)65535, '\0', (char)65535);
        public static string StopJobAlert = string.Format("{0}{1}STOP_JOB{2}{3}", '\0', (char)65535, '\0', (char)65535);

        public static string ClearSystemErrorsAlert = string.Format("{0}{1}CLEAR_SYSTEM_ERRORS_ALERT{2}{3}", '\0', (char)65535, '\0', (char)65535);

        //-----------------------------------------

        private int m_inputNumber;
        private string m_inputName;
        private bool m_enable;
        /// <summary>
        /// Edge action lists keep insertion order and may hold duplicates; outside this class they
        /// are reachable only as array copies.
        /// </summary>
        private List<InputAction> m_leadingEdgeActions;
        private List<InputAction> m_trailingEdgeActions;
        private string m_leadingEdgeAlertText;
        private string m_trailingEdgeAlertText;
        #endregion

        #region Public Interface
        public enum InputAction
        {
            NoAction = 0,
            TriggerOnBoardRip = 1,
            SendCleaningStationToPark = 2,
            SendCleaningStationToPrint = 3,
            StartCleaningCycle = 4,
            StartDefaultJob = 5,
            StopJob = 6,
            Spit = 7,
            Alert = 8,
            ClearErrorAndWarningFlags = 9,
            TransitionToAutoSensorMode = 10,
            EnableTransitionToConfiguredSensorMode = 11,
            TransitionToConfiguredSensorMode = 12,
            ShutDownSystem = 13
        };

        /// <summary>
        /// Returns the 1 based input number for this input.
        /// </summary>
        public int InputNumber
        {
            get { return m_inputNumber; }
        }

        /// <summary>
        /// 0-based, so input number 5 gives index 4.
        /// </summary>
        public int InputIndex
        {
            get
            {
                return NumberToIndex(InputNumber);
            }
        }

        static public int IndexToNumber(int inputIndex)
        {
            return inputIndex + 1;
        }

        static public int NumberToIndex(int inputNumber)
        {
            return inputNumber - 1;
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

        /// <summary>
        /// ToArray returns a fresh copy, so changing the returned array does not alter the
        /// configuration; use AddLeadingEdgeAction or ClearActions instead.
        /// </summary>
        public InputAction[] LeadingEdgeActions
        {
            get
            {
                return m_leadingEdgeActions.ToArray();
            }
        }

        public InputAction[] TrailingEdgeActions
        {
            get
            {
                return m_trailingEdgeActions.ToArray();
            }
        }
        
        public string LeadingEdgeAlertText
        {
            get
            {
                return m_leadingEdgeAlertText;
            }
            set
            {
                m_leadingEdgeAlertText = value;
            }
        }

        public string TrailingEdgeAlertText
        {
            get
            {
                return m_trailingEdgeAlertText;
            }
            set
            {
                m_trailingEdgeAlertText = value;
            }
        }

        public bool SuppressStartStopButton
        {
            get; set;
        }

        public InputEventConfig()
        {
            Init();
        }

        /// <summary>
        /// Init runs first so the lists exist before the number and name overwrite its
        /// placeholders.
        /// </summary>
        public InputEventConfig(int inputNumber, string inputName)
        {
            Init();
            m_inputNumber = inputNumber;
            m_inputName = inputName;
        }

        private void Init()
        {
            m_inputNumber = 0;
            m_inputName = "Undefined";
            m_enable = false;
            m_leadingEdgeActions = new List<InputAction>();
            m_trailingEdgeActions = new List<InputAction>();
            m_leadingEdgeAlertText = "";
            m_trailingEdgeAlertText = "";
        }

        public string GetInputName()
        {
            string inputName;
            // For indexes 4 and above, the stored name is ignored and replaced by "Input " plus
            // the index: input 5 yields "Input 4" and input 6 yields "Input 5". Lower inputs, such
            // as input 3, return the stored name.
            if (InputIndex >= 4)
            {
                inputName = String.Format("Input {0}", InputIndex);
            }
            else
            {
                inputName = m_inputName;
            }

            return inputName;
        }
        #endregion

        #region ISerializer Implementation
        public void Save(Serializer serializer)
        {
            serializer.Write("inputNumber", m_inputNumber);
            serializer.Write("inputName", m_inputName);
            serializer.Write("enable", m_enable);

            // Actions are saved as comma-separated enum values, so [Alert, StopJob] becomes "8,6"
            // and an empty list becomes an empty string.
            string leadingEdgeActionsAsString = GetActionsAsString(m_leadingEdgeActions);
            serializer.Write("leadingEdgeActions", leadingEdgeActionsAsString);

            string trailingEdgeActionsAsString = GetActionsAsString(m_trailingEdgeActions);
            serializer.Write("trailingEdgeActions", trailingEdgeActionsAsString);

            serializer.Write("leadingEdgeAlertText", m_leadingEdgeAlertText);
            serializer.Write("trailingEdgeAlertText", m_trailingEdgeAlertText);
            serializer.Write("suppressStartStopButton", SuppressStartStopButton);
        }

        public void Load(Serializer serializer)
        {
            // Missing keys fall back to the same values Init assigns.
            m_inputNumber = serializer.Read("inputNumber", 0);
            m_inputName = serializer.Read("inputName", "Undefined");
            m_enable = serializer.Read("enable", false);

            string leadingEdgeActionsStr = serializer.Read("leadingEdgeActions", "");
            // SetupActionsList clears the target list first, so loading replaces the existing
            // actions rather than appending to them.
            SetupActionsList(leadingEdgeActionsStr, m_leadingEdgeActions);

            string trailingEdgeActionsStr = serializer.Read("trailingEdgeActions", "");
            SetupActionsList(trailingEdgeActionsStr, m_trailingEdgeActions);

            m_leadingEdgeAlertText = serializer.Read("leadingEdgeAlertText", "");
            m_trailingEdgeAlertText = serializer.Read("trailingEdgeAlertText", "");
            SuppressStartStopButton = serializer.Read("suppressStartStopButton", false);
        }

        private string GetActionsAsString(List<InputAction> actionsList)
        {
            List<string> actionStrList = new List<string>();
            foreach (InputAction action in actionsList)
            {
                actionStrList.Add(((int)action).ToString());
            }
            return String.Join(",", actionStrList.ToArray());
        }

        private void SetupActionsList(String acttionString, List<InputAction> actionsList)
        {
            actionsList.Clear();
            // An empty string splits into one empty element, which the length check below skips,
            // leaving an empty list.
            string[] actions = acttionString.Split(',');
            foreach (string actionStr in actions)
            {
                try
                {
                    // Blank entries are skipped, so "1,,8" yields TriggerOnBoardRip and Alert.
                    // Int32.Parse accepts surrounding whitespace, so " 8" also parses, and any
                    // parsed integer is cast to InputAction as is.
                    if (actionStr.Trim().Length > 0)
                    {
                        int actionNum = Int32.Parse(actionStr);
                        actionsList.Add((InputAction)actionNum);
                    }
                }
                catch (Exception e)
                {
                    // A non-numeric entry is logged with the whole action string and skipped; the
                    // remaining entries are still processed.
                    Logger.AddLog(LogType.Error, "InputEventConfig", "Invalid Action: {0}. {1}", acttionString, e.Message);
                }
            }
        }
        #endregion

        #region Public Interface
        public void ClearActions()
        {
            // Clears the actions of both edges; the alert texts are left unchanged.
            m_leadingEdgeActions.Clear();
            m_trailingEdgeActions.Clear();
        }
        
        public void AddLeadingEdgeAction(InputAction action)
        {
            m_leadingEdgeActions.Add(action);
        }

        public void AddTrailingEdgeAction(InputAction action)
        {
            m_trailingEdgeActions.Add(action);
        }


        /// <summary>
        /// True when either edge list contains Alert; other actions alone do not make it true.
        /// </summary>
        public bool IsInputSubsriptionRequired()
        {
            bool inputSubscriptionRequired = false;
            
            if( m_leadingEdgeActions.Contains(InputAction.Alert) ||
                m_trailingEdgeActions.Contains(InputAction.Alert) )
            {
                inputSubscriptionRequired = true;
            }

            return inputSubscriptionRequired;
        }
        #endregion       

        /// <summary>
        /// Only Alert depends on the text. StartJobAlert gives 0x40000001, StopJobAlert 0x40000002
        /// and ClearSystemErrorsAlert 0x40000003, while any other text gives 8, the plain Alert
        /// value. Every other action returns its enum value regardless of alertText, e.g. StopJob
        /// gives 6.
        /// </summary>
        static public int ActionToId(InputAction action, string alertText)
        {
            if (action == InputAction.Alert)
            {
                if (alertText == StartJobAlert)
                {
                    return AlertStartJobID;
                }
                else if (alertText == StopJobAlert)
                {
                    return AlertStopJobID;
                }
                else if (alertText == ClearSystemErrorsAlert)
                {
                    return AlertClearSystemErrorsID;
                }
                else
                {
                    return 8;   //Alert w/ unknown  alert text
                }
            }
            else
            {
                return (int)action;
            }
        }

        
    }
}
