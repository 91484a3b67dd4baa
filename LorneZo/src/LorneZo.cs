using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using FenleZo.UI.CE;
using Brarimex;
using Brarimex.Utilities;
using V4Communications;

namespace LorneZo
{
    /// <summary>
    /// Fixed limits and defaults for lines, pens, pulse settings, clock codes and encoder checks.
    /// Each MAX/MIN/DEFAULT/INCREMENT group is read together, so the default should stay inside
    /// MIN..MAX and be reachable from MIN in whole increments.
    /// </summary>
    public class Constants
    {
        public const int MAX_NUM_LINES = 4;

        // Jet Engine constants
        public const int MAX_JET_ENGINES_PER_LINE = 4;

        // Number of Pens for Imager 
        public const int MAX_NUM_PENS = 4;

        public const double IMAGER_INTER_PEN_SEPARATION = (double)0.93;
        public const double IMAGER_FIRST_PEN_DISTANCE = (double)0.0;

        /// <summary>
        /// Print controller pens sit farther apart than imager pens (1.56 against 0.93); the V2
        /// value is a separate spacing that is not chosen anywhere in this file.
        /// </summary>
        public const double PRINT_CONTROLLER_INTER_PEN_SEPARATION = (double)1.56; //Dust Cover Plate Replaced
        public const double PRINT_CONTROLLER_INTER_PEN_SEPARATION_V2 = (double)1.01;
        public const double PRINT_CONTROLLER_FIRST_PEN_DISTANCE = (double)0.7;

        /// <summary>
        /// Returns the first image pixel for each pen, one entry per pen (MAX_NUM_PENS of them).
        /// The hardware type argument is not read, so every type gets the same table; the second
        /// entry is TOTAL_NOZZLES (300).
        /// </summary>
        public static int[] FirstImagePixels(V4Communications.JetEngineHardwareType hType)
        {
            return new int[MAX_NUM_PENS] { 150, TOTAL_NOZZLES, 450, 600 };
        }
        public const int MAX_NUM_INPUTS = 6;

        #region Driver (Fire) pulse voltage configuration
        public const float MAX_DRIVE_VOLTAGE = (float)13.2;
        public const float MIN_DRIVE_VOLTAGE = (float)5;

        /// <summary>
        /// 10.6 is 28 steps of 0.2 above 5 and stays under the 13.2 maximum.
        /// </summary>
        public const float DEFAULT_DRIVE_VOLTAGE = (float)10.6;

        public const float INCREMENT_DRIVE_VOLTAGE = (float)0.2;
        #endregion

        #region FirePulseLength configuration
        public const float MAX_FIRE_PULSE_LENGTH = (float)3;

        public const float MIN_FIRE_PULSE_LENGTH = (float)1;

        /// <summary>
        /// 1.9 is 9 steps of 0.1 above the 1.0 minimum.
        /// </summary>
        public const float DEFAULT_FIRE_PULSE_LENGTH = (float)1.9;

        public const float INCREMENT_FIRE_PULSE_LENGTH = (float)0.1;
        #endregion

        #region WarmingPulseLength configuration
        public const uint MAX_WARMING_PULSE_LENGTH = 1500;

        public const uint MIN_WARMING_PULSE_LENGTH = 50;

        /// <summary>
        /// 750 is 14 steps of 50 above 50 and lies inside the 50..1500 range.
        /// </summary>
        public const uint DEFAULT_WARMING_PULSE_LENGTH = 750;

        public const uint INCREMENT_WARMING_PULSE_LENGTH = 50;
        #endregion

        #region Minimum Temperature Threshold configuration
        public const uint MAX_TEMPERATURE_THRESHOLD = 50;

        public const uint MIN_TEMPERATURE_THRESHOLD = 20;

        /// <summary>
        /// 35 is 3 steps of 5 above 20 and lies inside the 20..50 range.
        /// </summary>
        public const uint DEFAULT_TEMPERATURE_THRESHOLD = 35;

        public const uint INCREMENT_TEMPERATURE_THRESHOLD = 5;
        #endregion

        #region Units Conversion
        public const double INCHES_PER_METER = 39.37;
        public const double FEET_PER_METER = 3.2808;
        #endregion

        #region Recent Jobs list size
        public const int MAX_RECENT_JOBS_lIST_SIZE = 4;
        #endregion

        #region Clock

        #region Hours

        public const int ALPHA_HOUR_MAX_LENGTH = 2;
        public const int ALPHA_HOUR_MAX_CODES = 24;

        #endregion

        #region Minutes
        public const int ALPHA_MINUTE_MAX_LENGTH = 2;
        public const int ALPHA_MINUTE_MAX_CODES = 60;

        #endregion

        #region Days
        public const int ALPHA_DAY_MAX_LENGTH = 10;
        public const int ALPHA_DAY_MAX_CODES = 7;

        #endregion

        #region Day of Year
        public const int ALPHA_DAY_OF_YEAR_MAX_LENGTH = 2;
        /// <summary>
        /// 366 codes leave room for the extra day in leap years.
        /// </summary>
        public const int ALPHA_DAY_OF_YEAR_MAX_CODES = 366;

        #endregion

        #region Dates
        public const int ALPHA_DATE_MAX_LENGTH = 2;
        public const int ALPHA_DATE_MAX_CODES = 31;

        #endregion

        #region Weeks
        public const int ALPHA_WEEK_MAX_LENGTH = 2;
        public const int ALPHA_WEEK_MAX_CODES = 53;

        #endregion

        #region Months
        public const int ALPHA_MONTH_MAX_LENGTH = 10;
        public const int ALPHA_MONTH_MAX_CODES = 12;

        #endregion

        #region Years
        public const int ALPHA_YEAR_MAX_LENGTH = 2;
        public const int ALPHA_YEAR_MAX_CODES = 99;
        #endregion

        #endregion

        #region Global Encoder Quality

        /// <summary>
        /// Maximum number of counts by which IMAGER encoder counts can differ
        /// from the PMC counts. If the encoder counts differ by a larger number 
        /// counts, on more than MAX_ENCODER_MISMATCH_COUNTS consecutive samples
        /// (in a job) then the encoder quality is 'BAD'.
        /// </summary>
        public const int ENCODER_MISMATCH_TOLERANCE = 50;

        /// <summary>
        /// Maximum number of consecutive samples on which the encoder counts 
        /// differ from PMC counts by more than ENCODER_MISMATCH_TOLERANCE in 
        /// a job, above which the job is aborted. 
        /// </summary>
        public const int MAX_ENCODER_MISMATCH_COUNTS = 5;
        #endregion

        public const int BULK_INK_ERROR_THRESHOLD = 20;

        public const int TOTAL_NOZZLES = 300;
    }

    /// <summary>
    /// Wraps a JetHW value so it can be used in place of an int or a JetHW through the implicit
    /// conversions below.
    /// </summary>
    public class JetHardware
    {
        public JetHW HardwareEnum { get; private set; }

        public JetHardware(JetHW val)
        {
            HardwareEnum = val;
        }

        #region Conversion Operators
        /// <summary>
        /// A null JetHardware throws NullReferenceException here, because HardwareEnum is read
        /// without a check.
        /// </summary>
        public static implicit operator int(JetHardware val) { return (int)val.HardwareEnum; }
        public static implicit operator JetHW(JetHardware val) { return val.HardwareEnum; }
        public static implicit operator JetHardware(JetHW enumVal) { return new JetHardware(enumVal); }
        #endregion


        /// <summary>
        /// Determines whether the jeth hardware is Print Controller derivative.
        /// </summary>
        /// <returns>True if the hardware is part of Print Controller family. False otherwise.</returns>
        public bool IsPrintControllerDerivative()
        {
            return (HardwareEnum != JetHW.AC_Imager)
                    && (HardwareEnum != JetHW.MC_Imager);

        }

        /// <summary>
        /// This is the implementation of how jet hardware matches up with TIPS hardware types
        /// </summary>
        /// <param name="hardware">The hardware.</param>
        /// <returns>True if this enumeration value is compatible with the specified hardware.False otherwise.</returns>
        public bool CompatibleWith(HardwareType hardware)
        {
            // Unknown matches only HardwareType.Unknown, and every listed jet type matches only
            // HP. A JetHW value missing from this switch falls through and is never compatible.
            switch (HardwareEnum)
            {
                case JetHW.Unknown:
                    return hardware == HardwareType.Unknown;
                case JetHW.AC_Imager:
                    return hardware == HardwareType.HP;
                case JetHW.MC_Imager:
                    return hardware == HardwareType.HP;
                case JetHW.PrintController:
                    return hardware == HardwareType.HP;
                case JetHW.SatelliteController:
                    return hardware == HardwareType.HP;
                case JetHW.OEM:
                    return hardware == HardwareType.HP;
                case JetHW.HP_LowProfile:
                    return hardware == HardwareType.HP;
                case JetHW.HP_Core2:
                    return hardware == HardwareType.HP;
                case JetHW.HP_Core1:
                    return hardware == HardwareType.HP;
            }
            return false;
        }

        /// <summary>
        /// Only the V4, V5 and V7 engine types map to PrintController; every other engine type
        /// gives Unknown.
        /// </summary>
        internal static JetHW GetDefault(JetEngineHardwareType tmp)
        {
            switch (tmp)
            {
                case JetEngineHardwareType.V4Hardware:
                case JetEngineHardwareType.V5Hardware:
                case JetEngineHardwareType.V7Hardware:
                    return JetHW.PrintController;
                default:
                    return JetHW.Unknown;
            }
        }
    }

    public class EnumHelper
    {
        /// <summary>
        /// Every enum type has a hidden instance field with this name that holds the underlying
        /// value, so it is skipped to keep only the declared members.
        /// </summary>
        private const string skipValue = "value__"; // This value is always dropped

        /// <summary>
        /// This method returns a name of enum's value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetEnumName(Enum value)
        {
            EnumNameAttribute[] attributes = (EnumNameAttribute[])((EnumNameAttribute[])value.
                GetType().GetField(value.ToString()).GetCustomAttributes(typeof(EnumNameAttribute), false));

            if (attributes.Length == 0)
            {
                return value.ToString();
            }
            else
            {
                return attributes[0].EnumName;
            }
        }

        /// <summary>
        /// This method returns an enum value by its name
        /// </summary>
        /// <param name="name"></param>
        /// <param name="enumType"></param>
        /// <returns></returns>
        public static Enum GetEnumValue(string name, Type enumType)
        {
            Enum toReturn = null;

            foreach (Enum val in GetValues(enumType))
            {
                if (GetEnumName(val) == name)
                {
                    toReturn = val;
                    break;
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Returns names of enum values
        /// </summary>
        /// <param name="enumType"></param>
        /// <returns></returns>
        public static string[] GetNames(Type enumType)
        {
            List<Enum> values = GetValues(enumType);
            List<string> toReturn = new List<string>();

            foreach (Enum val in values)
            {
                toReturn.Add(GetEnumName(val));
            }

            return toReturn.ToArray();
        }

        /// <summary>
        /// Returns all enum values by Enum Type
        /// </summary>
        /// <param name="enumType"></param>
        /// <returns></returns>
        public static List<Enum> GetValues(Type enumType)
        {
            if (!enumType.IsEnum)
            {
                throw new Exception("The type can be enumeration only");
            }

            // Static fields ignore the instance, so a default instance is enough to pass to
            // GetValue.
            object enumInst = Activator.CreateInstance(enumType);
            List<Enum> toReturn = new List<Enum>();

            foreach (FieldInfo fi in enumType.GetFields())
            {
                if (skipValue != fi.Name)
                {
                    toReturn.Add((Enum)fi.GetValue(enumInst));
                }
            }

            return toReturn;
        }

    }

    public class ConfigurationException : BRARIMEXException
    {
        public ConfigurationException()
            : base()
        {
        }

        public ConfigurationException(string message)
            : base(message)
        {
        }

        public ConfigurationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public static class Miscellaneous
    {
        
        /// <summary>
        /// Tries to save the invalid file by copying it with a datetime stamp prepended to the file name, and then delete it.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="ex">The exception.</param>
        public static void TryToSaveInvalidFile(string fileName, Exception ex, string logEntity)
        {
            try
            {
                // Example: "jobs.xml" saved at 14:05 on 3 March 2024 becomes
                // "030320241405_jobs.xml".
                string newName = string.Format("{0}_{1}",
                                               DateTime.Now.ToString("MMddyyyyHHmm"),
                                               Path.GetFileName(fileName));
                string msg = string.Format(LorneZo.Properties.Resources.XmlFileLoadError, fileName, newName);

                Brarimex.Utilities.Logger.AddLog(Brarimex.Utilities.LogType.Error, logEntity, ex.Message);
                CustomMessageBox.Show(msg);

                newName = Path.Combine(Path.GetDirectoryName(fileName), newName);
                // The copy is made before the delete, so a failed copy never loses the file.
                File.Copy(fileName, newName);
                File.Delete(fileName);
            }
            catch(Exception)
            {}
        }


        /// <summary>
        /// Walks up the Parent chain until it reaches a Form; returns null if the chain ends
        /// without one, or if the control passed in is null.
        /// </summary>
        public static Form GetParentForm(Control parent)
        {
            Form myForm = parent as Form;
            if (myForm != null)
            {
                return myForm;
            }
            else if (parent != null)
            {
                return GetParentForm(parent.Parent);
            }

            return null;
        }
    }

	/// <summary>
	/// Thread-safe class.
	/// </summary>
    public class SyncCounter
    {
		private object _syncRoot = new object();
        private uint _value;
        public uint Value
        {
            // The read takes no lock.
            get { return _value; }
            // Changed is raised outside the lock so handlers cannot deadlock against it, and only
            // when the value really changes.
            set
            {
                bool fireEvt = false;
	            lock (_syncRoot)
		        {
                        if(value != _value)
                        {
                            _value = value;
                            fireEvt = true;
                        }
		        }
                if(fireEvt && Changed != null)
                    Changed(this, EventArgs.Empty);
            }
        }
        public event EventHandler Changed;
		/// <summary>
		/// Changed is raised while the lock is held, and even when value is 0. The sum wraps around
		/// on uint overflow.
		/// </summary>
		public void Increment(uint value)
		{
			lock (_syncRoot)
			{
				_value += value;
                if (Changed != null)
                    Changed(this, EventArgs.Empty);
			}
		}

        public override string ToString()
        {
            return _value.ToString();
        }
    }
}
