namespace Garvaren.Management.UI
{
    /// <summary>
    /// One place a job, configuration or log can be read from or written to: the local disk, a
    /// removable drive (the name is its root, e.g. "E:\") or the controller (the name is its
    /// display name). Shown in the location combo boxes through ToString.
    /// </summary>
    public class LocationInformation
    {
        private string m_name;

        public bool IsLocalDisk { get; private set; }
        public bool IsUSB { get; private set; }
        public bool IsCE { get; private set; }

        /// <summary>
        /// The drive root of a removable drive, to which USBJobsPath and the other USB paths are
        /// appended.
        /// </summary>
        public string VolumeName
        {
            get { return m_name; }
        }

        public LocationInformation(string name, bool isLocalDisk, bool isUSB, bool isCE)
        {
            m_name = name;
            IsLocalDisk = isLocalDisk;
            IsUSB = isUSB;
            IsCE = isCE;
        }

        public override string ToString()
        {
            return m_name;
        }
    }
}
