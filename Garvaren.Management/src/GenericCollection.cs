using System;
using System.Collections;
using System.Collections.Generic;

namespace Garvaren.Management
{
    /// <summary>
    /// The cached values of one preview database column, held in a list of the column's type.
    /// Database nulls are kept as null, so value types are held as their nullable form.
    /// </summary>
    public class GenericCollection
    {
        private Type m_type;
        private IList m_collection;

        public GenericCollection(Type type)
        {
            m_type = type;
            Type itemType = (type.IsValueType && Nullable.GetUnderlyingType(type) == null) ? typeof(Nullable<>).MakeGenericType(type) : type;
            m_collection = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
        }

        public IList Collection
        {
            get { return m_collection; }
        }

        public object this[int index]
        {
            get { return m_collection[index]; }
        }

        public void SetCollection(IList list)
        {
            m_collection.Clear();
            foreach (object item in list)
            {
                m_collection.Add((item == null || item is DBNull) ? null : Convert.ChangeType(item, m_type));
            }
        }
    }
}
