/*
 * Owns the collection of devices and loads, saves and validates it as a whole against a
 * configuration XML file. Load reads every device and adds it first, and only then lets each
 * device build its dependencies against this object. Failures are reported through a false result
 * or a message box rather than thrown.
 */
using System;
using System.Collections.Generic;
using Brarimex.Utilities;

namespace LorneZo.Configuration
{
    public class SystemConfiguration
    {
        Devices m_devices;

        [System.ComponentModel.Browsable(false)]
        public Devices Devices
        {
            get { return m_devices; }
        }

        public SystemConfiguration() 
        {
            m_devices = new Devices(this);
        }

        /// <summary>
        /// Every device is validated even after one fails, because the loop never stops early; the
        /// shared context gathers the outcome and its Valid flag is the result.
        /// </summary>
        public bool Validate(CallContext context)
        {
            foreach (Device device in m_devices)
            {
                device.Validate(context);
            }
            return context.Valid;
        }

        public bool Load(string fileName)
        {
            try
            {
                Serializer serializer = new Serializer(fileName, "configuration", false);

                // Devices are appended to whatever the collection already holds; nothing is
                // cleared first, so a second Load adds to the first.
                foreach (Device device in serializer.ReadCollection("devices", "device", null))
                {
                    m_devices.Add(device);
                }
                // Dependencies are built in a second pass so that, by then, the configuration
                // passed in holds every device, including ones that appear later in the file.
                foreach (Device device in m_devices)
                {
                    device.BuildDependencies(this);
                }

                return true;
            }
            catch (System.Xml.XmlException e)
            {
                // Malformed XML is handed to TryToSaveInvalidFile and the load is reported as
                // false.
                Miscellaneous.TryToSaveInvalidFile(fileName, e, "LineConfig");
                return false;
            }
            catch (Exception e)
            {
                // Any other failure, such as a device throwing while building its dependencies, is
                // shown in a message box and reported as false.
                FenleZo.UI.CE.CustomMessageBox.Show(string.Format(Properties.Resources.ConfigurationLoadError, e.Message));
                return false;
            }
        }

        public void Save(string fileName)
        {
            try
            {
                Serializer serializer = new Serializer(fileName, "configuration", true);
                serializer.WriteCollection("devices", "device", m_devices.GetEnumerator());
                serializer.Save();
            }
            catch (Exception e)
            {
                // Save failures are shown and not rethrown, so callers get no signal that the file
                // was not written.
                FenleZo.UI.CE.CustomMessageBox.Show(string.Format(Properties.Resources.ConfigurationSaveError, e.Message));
            }
        }

        /// <summary>
        /// Removes the device by Guid and, when asked, recurses depth first through the devices
        /// GetChildDevices returns for it, so grandchildren are removed too.
        /// </summary>
        public void RemoveDevice(Device device, bool removeChildDevices)
        {
            m_devices.Remove(device.Guid);
            if (removeChildDevices)
            {
                foreach (Device childDevice in m_devices.GetChildDevices(device.Guid))
                {
                    RemoveDevice(childDevice, removeChildDevices);
                }
            }
        }
    }
}
