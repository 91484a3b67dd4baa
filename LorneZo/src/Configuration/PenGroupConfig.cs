/*
 * Holds a pen group's first pen index, pen count and stall type, and persists them by key through
 * the serializer alongside the base device fields. When dependencies are built, it attaches itself
 * to its parent print controller's PenGroupConfigs.
 */
using Brarimex.Utilities;

namespace LorneZo.Configuration
{
    public class PenGroupConfig : Device
    {
        private int m_firstPen;
        private int m_numberOfPens;

        public int FirstPen { get { return m_firstPen; } set { m_firstPen = value; } }

        public int NumberOfPens { get { return m_numberOfPens; } set { m_numberOfPens = value; } }

        public PenStallIDs PenStallID { get; set; }

        public PenGroupConfig()
        {
            m_firstPen = 0;
            m_numberOfPens = 0;
        }

        public override void Load(Serializer serializer)
        {
            base.Load(serializer);
            // Keys here must match those written in Save; a missing key falls back to zero.
            m_firstPen = serializer.Read("firstPen", 0);
            m_numberOfPens = serializer.Read("numberOfPens", 0);
            // Save writes the stall type as its name string; a missing entry reads back as
            // Unknown.
            PenStallID = (PenStallIDs)serializer.Read("PenStallType", (object)PenStallIDs.Unknown, typeof(PenStallIDs));
        }

        public override void Save(Serializer serializer)
        {
            base.Save(serializer);
            serializer.Write("firstPen", m_firstPen);
            serializer.Write("numberOfPens", m_numberOfPens);
            serializer.Write("PenStallType", PenStallID.ToString());
        }

        public override void BuildDependencies(SystemConfiguration systemConfiguration)
        {
            base.BuildDependencies(systemConfiguration);
            // Only a parent that is a PrintControllerConfig receives this group; with no such
            // parent the group stays unattached.
            var parentPrintSystem = systemConfiguration.Devices.Find(ParentId);
            if (parentPrintSystem != null && parentPrintSystem is PrintControllerConfig)
            {
                ((PrintControllerConfig)parentPrintSystem).PenGroupConfigs.Add(this);
            }
        }

    }
}
