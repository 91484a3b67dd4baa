namespace LorneZo.Configuration
{
    #region Device

    public abstract class Device : Brarimex.Utilities.ISerializer
    {
        /// <summary>
        /// Contructor
        /// </summary>
        public Device()
        {
            // Initialize attributes.
            Init();

            // Generate new Guid for device.
            m_guid = System.Guid.NewGuid();
        }

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="configuration">system configuration that this device belongs to</param>
        public Device(SystemConfiguration configuration)
        {
            // Initialize attributes.
            Init();

            // The guid stays Guid.Empty here. An id is expected to be assigned later, for example
            // by Load.
            m_systemConfiguration = configuration;
        }

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="configuration">system configuration that this device belongs to</param>
        /// <param name="device">device whose data is copied into the new device</param>
        public Device(SystemConfiguration configuration, Device device)
        {
            // Initialize attributes.
            Init();

            // Copy attributes from source device.
            m_guid = device.m_guid;
            // The source device and its copy share the same guid. Parent id and edit date are not
            // copied: the copy keeps the empty parent and the current time from Init.
            m_name = device.Name;
            m_systemConfiguration = configuration;
            m_enabled = device.m_enabled;
        }

        /// <summary>
        /// System unique ID of device.
        /// </summary>
        [System.ComponentModel.Description("System unique Id of the device.")]
        [System.ComponentModel.Browsable(false)]
        public System.Guid Guid
        {
            get { return m_guid; }
            set { m_guid = value; }
        }

        /// <summary>
        /// Parent ID of device.
        /// </summary>
        [System.ComponentModel.Description("Parent Id of the device.")]
        [System.ComponentModel.Browsable(false)]
        public System.Guid ParentId
        {
            get { return m_parentId; }
            set { m_parentId = value; }
        }

        /// <summary>
        /// Name of device.
        /// </summary>
        [System.ComponentModel.Description("Name of system object.")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Display")]
        public string Name
        {
            get { return m_name; }
            set
            {
                // A null name is rejected, so Name is never null after construction or a set. Load
                // can still assign whatever value the serializer returns.
                if (value == null)
                    throw new System.ArgumentNullException("Name", "Name cannot be null");

                if (m_name != value)
                    m_name = value;
            }
        }

        /// <summary>
        /// Edit date.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public System.DateTime EditDate
        {
            get { return m_editDate; }
            set { m_editDate = value; }
        }

        /// <summary>
        /// SystemConfiguration that this device belongs to.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public SystemConfiguration SystemConfiguration
        {
            get { return m_systemConfiguration; }
        }

        /// <summary>
        /// Get or set enabled.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }


        #region Private methods

        /// <summary>
        /// Initialize attributes.
        /// </summary>
        private void Init()
        {
            // Do no generate new one - instead whenever the the id is not set after
            // reading form database, then will generate new.
            m_guid = System.Guid.Empty;
            m_parentId = System.Guid.Empty;

            m_enabled = true;
            m_name = "";
            // A new device is stamped with the local creation time, and Load replaces it.
            m_editDate = System.DateTime.Now;
            m_systemConfiguration = null;
        }

        #endregion


        #region Public methods

        /// <summary>
        /// Load device data from serializer.  Override this to extend device level persistent data.
        /// </summary>
        public virtual void Load(Brarimex.Utilities.Serializer serializer)
        {
            // A record saved without a guid gets a fresh one on load, so a loaded device never
            // keeps an empty id from a missing key.
            m_guid = serializer.Read("guid", System.Guid.NewGuid());
            m_parentId = serializer.Read("parentId", System.Guid.Empty);
            m_name = serializer.Read("name", "");
            m_enabled = serializer.Read("enabled", true);
            // A missing edit date loads as DateTime.MinValue, not the current time that Init sets.
            m_editDate = serializer.Read("editDate", System.DateTime.MinValue);
        }

        /// <summary>
        /// Save device data to serializer. Override this to extend device level persistent data.
        /// </summary>
        public virtual void Save(Brarimex.Utilities.Serializer serializer)
        {
            // The concrete type name is written before any data so the stored record shows which
            // subclass produced it.
            serializer.Write("_type", GetType().ToString());
            serializer.Write("guid", m_guid);
            serializer.Write("parentId", m_parentId);
            serializer.Write("name", m_name);
            serializer.Write("enabled", m_enabled);
            serializer.Write("editDate", m_editDate);
        }

        /// <summary>
        /// While SystemConfiguration is loading it rebuilds dependencies allowing device to rebuild dependencies to 
        /// her children.  Children do the same and thus you effectively has a tree being built down to lowest level.
        /// </summary>
        public virtual void BuildDependencies(SystemConfiguration systemConfiguration)
        {
            // Only the back-reference is set here. Subclasses override this method to pass the
            // configuration down to their children after loading.
            m_systemConfiguration = systemConfiguration;
        }

		/// <summary>
		/// Virtual method to Validate the device
		/// </summary>
		/// <param name="context"></param>
		public virtual void Validate(Brarimex.Utilities.CallContext context)
		{
		}

		/// <summary>
		/// Virtual method to Clone the device
		/// </summary>
		public virtual object Clone()
		{
            // The base class returns null, so callers get a copy only from subclasses that
            // override this method.
            return null;
		}
		#endregion


        #region Private data

        // Unique ID in system.
        private System.Guid m_guid;

        // Parent ID (empty guid = no parent).
        private System.Guid m_parentId;

        // Device is in service.
        private bool m_enabled;

        // Name of device.
        private string m_name;

        // Edit date.
        private System.DateTime m_editDate;

        // System configuration.
        private SystemConfiguration m_systemConfiguration;

        #endregion
    }

    #endregion
}
