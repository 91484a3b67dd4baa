/*
 * Stores one ink type's print-head settings and moves them to and from a Serializer as keyed
 * values. The constructor fills in defaults, and Load reads each key using the current value as
 * its fallback, so keys missing from the source keep those defaults. Load ends by clamping the
 * trim offset. Save writes every setting. SaveAsUserDefined writes the identity and warming mode,
 * writes the literal "userDefined" for the drive and warming values, and omits the rest.
 */
namespace LorneZo.Configuration
{
    using System;
    using Brarimex.Utilities;

    public class InkType : ISerializer
    {
        #region Attributes
        public int Id { get; set; }

        public string Description { get; set; }

        public double DriveVoltage { get; set; }

        public double FirePulseLength { get; set; }

        public PulseWarmEnum EnablePulseWarming { get; set; }

        public uint WarmingTemperature { get; set; }

        public uint WarmingPulseLength { get; set; }

        public int VTrimOffset { get; set; }

        public uint PagePrintThreshold { get; set; }

        public uint PenIdleTimeout { get; set; }

        /// <summary>
        /// Null means the setting was not given; Save then leaves the key out.
        /// </summary>
        public bool? HighSpeedMode { get; set; }

        public bool? SingleColumnMode { get; set; }
        #endregion

        #region Constructor
        public InkType()
        {
            // Every property is set before Load runs, so each Read call has a defined fallback.
            Init();
        }
        #endregion

        #region Public Methods
        public void Save(Serializer serializer)
        {
            // The id is stored as uppercase hexadecimal, so an Id of 255 is written as "FF"; Load
            // parses it back with base 16.
            serializer.Write("id", this.Id.ToString("X"));
            serializer.Write("description", this.Description);

            serializer.Write("driveVoltage", this.DriveVoltage);

            serializer.Write("firePulseLength", this.FirePulseLength);
            serializer.Write("enablePulseWarming", this.EnablePulseWarming.ToString());

            // The unsigned values are widened to double before writing; every uint fits in a
            // double exactly.
            serializer.Write("warmingTemperature", (double)this.WarmingTemperature);
            serializer.Write("warmingPulseLength", (double)this.WarmingPulseLength);

            serializer.Write("vTrimOffset", this.VTrimOffset);

            serializer.Write("pagePrintThreshold", (double)this.PagePrintThreshold);
            serializer.Write("penIdleTimeout", (double)this.PenIdleTimeout);

            // Writing only set values lets Load tell an absent key from an explicit false.
            if (this.HighSpeedMode.HasValue)
                serializer.Write("highSpeedMode", this.HighSpeedMode.Value);

            if (this.SingleColumnMode.HasValue)
                serializer.Write("singleColumnMode", this.SingleColumnMode.Value);
        }

        public void Load(Serializer serializer)
        {
            string strValue = serializer.Read("id", "0");
            // When the key is missing, the fallback "0" gives Id 0 rather than keeping the current
            // Id.
            this.Id = Convert.ToInt32(strValue, 16);

            this.Description = serializer.Read("description", this.Description);

            this.DriveVoltage = serializer.Read("driveVoltage", this.DriveVoltage);

            this.FirePulseLength = serializer.Read("firePulseLength", this.FirePulseLength);

            // The parse ignores case. A stored name that matches no member makes Enum.Parse throw,
            // and the load stops at this point.
            this.EnablePulseWarming =
                (PulseWarmEnum)Enum.Parse(typeof(PulseWarmEnum),
                                        serializer.Read("enablePulseWarming",
                                                        PulseWarmEnum.pulseWarmEnable.ToString()),
                                        true);

            this.WarmingTemperature = serializer.Read("warmingTemperature", this.WarmingTemperature);

            this.WarmingPulseLength = serializer.Read("warmingPulseLength", this.WarmingPulseLength);

            this.VTrimOffset = serializer.Read("vTrimOffset", this.VTrimOffset);

            this.PagePrintThreshold = serializer.Read("pagePrintThreshold", this.PagePrintThreshold);
            this.PenIdleTimeout = serializer.Read("penIdleTimeout", this.PenIdleTimeout);

            // Both flags are cleared first, so a value from an earlier load does not survive when
            // this source lacks the key.
            this.HighSpeedMode = null;
            this.SingleColumnMode = null;
            strValue = serializer.GetValue("highSpeedMode");
            if (strValue != null)
                this.HighSpeedMode = strValue == "1";

            strValue = serializer.GetValue("singleColumnMode");
            if (strValue != null)
                this.SingleColumnMode = strValue == "1";

            // Clamping happens only here, so values set directly through the property are not
            // limited.
            Validate();
        }
        #endregion
        #region Private Methods
        private void Init()
        {
            this.Id = 0;
            this.Description = "Unknown";
            this.DriveVoltage = 10.6;
            this.FirePulseLength = 2;
            this.EnablePulseWarming = PulseWarmEnum.pulseWarmEnable;

            this.WarmingTemperature = (uint)35;
            this.WarmingPulseLength = (uint)750;

            this.VTrimOffset = 0;

            this.PagePrintThreshold = 0;
            this.PenIdleTimeout = 0;

            this.HighSpeedMode = null;
            this.SingleColumnMode = null;
        }

        private void Validate()
        {
            // The offset is kept within -35 to 35; for example, 50 becomes 35 and -40 becomes -35.
            this.VTrimOffset = (this.VTrimOffset < -35) ? -35 : this.VTrimOffset;
            this.VTrimOffset = (this.VTrimOffset > 35) ? 35 : this.VTrimOffset;
        }
        #endregion

        #region Internal Methods
        internal void SaveAsUserDefined(Serializer serializer)
        {
            serializer.Write("id", this.Id.ToString("X"));
            serializer.Write("description", this.Description);

            // The literal "userDefined" is written in place of the number. VTrimOffset, the
            // thresholds and both mode flags are not written by this method.
            serializer.Write("driveVoltage", "userDefined");

            serializer.Write("firePulseLength", "userDefined");
            serializer.Write("enablePulseWarming", this.EnablePulseWarming.ToString());

            serializer.Write("warmingTemperature", "userDefined");
            serializer.Write("warmingPulseLength", "userDefined");
        }
        #endregion
    }
}
