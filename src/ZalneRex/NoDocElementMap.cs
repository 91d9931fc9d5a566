using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ZalneRex
{
    /// <summary>
    /// Maps Revit elements to disposable values keyed only by the integer value of the element id.
    /// Overloads that take a Document ignore it, so equal ids from different documents share one
    /// entry. Add throws on a duplicate id, lookups use the same integer key, and enumeration
    /// yields the stored values. Disposing the map disposes every non-null value.
    /// </summary>
    internal class NoDocElementMap<T> : IElementMap<T> where T : IDisposable
    {
        private Dictionary<int, T> m_map;

        public NoDocElementMap()
        {
            m_map = new Dictionary<int, T>();
        }

        /// <summary>
        /// Values are disposed but the dictionary is not cleared, so a second call reaches the same
        /// values again.
        /// </summary>
        private void ReleaseResources()
        {
            IEnumerator<T> enumerator = this.m_map.Values.GetEnumerator();
            while (enumerator.MoveNext())
            {
                T current = enumerator.Current;
                if (current != null)
                {
                    current.Dispose();
                }
            }
            if (this.m_map is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }

        public override String ToString()
        {
            return "size=" + this.m_map.Count;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the id is already a key.
        /// </summary>
        public virtual void Add(Element ele, T val)
        {
            int integerValue = ele.Id.IntegerValue;
            this.m_map.Add(integerValue, val);
        }

        /// <summary>
        /// doc is not used; only the id's integer value forms the key.
        /// </summary>
        public virtual void Add(ElementId eleId, Document doc, T val)
        {
            int integerValue = eleId.IntegerValue;
            this.m_map.Add(integerValue, val);
        }

        /// <summary>
        /// On a miss, val is set to default(T) and false is returned.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean TryGetValue(Element ele, ref T val)
        {
            int integerValue = ele.Id.IntegerValue;
            return this.m_map.TryGetValue(integerValue, out val);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean TryGetValue(ElementId eleId, Document doc, ref T val)
        {
            int integerValue = eleId.IntegerValue;
            return this.m_map.TryGetValue(integerValue, out val);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean Contains(Element ele)
        {
            int integerValue = ele.Id.IntegerValue;
            return this.m_map.ContainsKey(integerValue);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean Contains(ElementId eleId, Document doc)
        {
            int integerValue = eleId.IntegerValue;
            return this.m_map.ContainsKey(integerValue);
        }

        /// <summary>
        /// True when the map holds at least one entry.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean Any()
        {
            return Enumerable.Any<KeyValuePair<int, T>>(this.m_map);
        }

        public virtual System.Collections.IEnumerator EnumerableGetEnumerator()
        {
            return this.m_map.Values.GetEnumerator();
        }

        /// <summary>
        /// Non-generic enumeration goes through the virtual EnumerableGetEnumerator, so an override
        /// of that method changes it too.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.EnumerableGetEnumerator();
        }

        public virtual IEnumerator<T> GetEnumerator()
        {
            return this.m_map.Values.GetEnumerator();
        }

        /// <summary>
        /// Both branches release the same way.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                this.ReleaseResources();
            }
            else
            {
                this.ReleaseResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
