/*
 * Keeps a configuration's devices in two collections at once: an ArrayList that holds them in
 * insertion order for enumeration and every type or parent query, and a Hashtable keyed by device
 * Guid for direct lookup. Add and Remove change both together, so the two stay in step. Type
 * queries accept a device whose runtime type equals the given type or derives from it. The
 * exception is GetDevices with exactMatch set, which takes only the equal type.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using Brarimex.Utilities;

namespace LorneZo.Configuration
{
    public class Devices : IEnumerable
    {
        /// <summary>
        /// Insertion order is kept here, and enumeration plus the name, count, type and child
        /// searches all walk this list, so the first match by name is the earliest device added.
        /// </summary>
        private ArrayList m_list;
        private Hashtable m_map;
        private SystemConfiguration m_systemConfiguration;

        public int Count
        {
            get
            {
                return m_list.Count;
            }
        }

        public Devices(SystemConfiguration systemConfiguration)
        {
            m_systemConfiguration = systemConfiguration;
            m_list = new ArrayList();
            m_map = new Hashtable();
        }

        public void Add(Device device)
        {
            // Hashtable.Add throws on a duplicate Guid before the list append, so the list and
            // the map keep the same devices.
            m_map.Add(device.Guid, device);
            m_list.Add(device);
        }

        public void Remove(Guid guid)
        {
            // The Hashtable indexer gives null for a Guid it does not hold, so removing an unknown
            // device does nothing.
            Device device = (Device)m_map[guid];
            if (device != null)
            {
                m_list.Remove(device);
                m_map.Remove(guid);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return m_list.GetEnumerator();
        }

        public Device Find(Guid guid)
        {
            return (Device)m_map[guid];
        }

        /// <summary>
        /// Returns the device only if it exists and its type passes the check; a device of another
        /// type yields null, the same as a missing Guid. Passing typeof(Device) accepts every
        /// stored device.
        /// </summary>
        public Device Find(Guid guid, Type type)
        {
            Device result, foundDevice = null;

            result = (Device)m_map[guid];
            if (result != null)
            {
                if (result.GetType().IsSubclassOf(type) || result.GetType() == type)
                {
                    foundDevice = result;
                }
            }
            return foundDevice;
        }

        public Device Find(string name, Type type)
        {
            Device result = null;
            foreach (Device device in m_list)
            {
                if (device.GetType().IsSubclassOf(type) || device.GetType() == type)
                {
                    // String.Compare with no options is case-sensitive, so names that differ only
                    // in case do not match.
                    if (String.Compare(device.Name, name) == 0)
                    {
                        result = device;
                        break;
                    }
                }
            }
            return result;
        }

        public int GetDeviceCount(Type type)
        {
            int result = 0;
            foreach (Device device in m_list)
            {
                if (device.GetType().IsSubclassOf(type) || device.GetType() == type)
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// With exactMatch true, subclasses are dropped: asking for a base type then returns only
        /// devices whose type is exactly that base.
        /// </summary>
        public ArrayList GetDevices(Type type, bool exactMatch)
        {
            ArrayList result = new ArrayList();
            foreach (Device device in m_list)
            {
                if (exactMatch)
                {
                    if (device.GetType() == type)
                    {
                        result.Add(device);
                    }
                }
                else
                {
                    if (device.GetType().IsSubclassOf(type) || device.GetType() == type)
                    {
                        result.Add(device);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a new list on each call, in insertion order; it is empty when no device has that
        /// parent.
        /// </summary>
        public ArrayList GetChildDevices(Guid parentId)
        {
            ArrayList result = new ArrayList();
            foreach (Device device in m_list)
            {
                if (device.ParentId == parentId)
                {
                    result.Add(device);
                }
            }
            return result;
        }
    }
}
