using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;

namespace ZalneRex
{
    /// <summary>
    /// Maps elements to owned disposable values by document and id, so an element of a linked
    /// model and a host element with the same id keep apart.
    /// </summary>
    internal class ElementMap<T> : IElementMap<T> where T : IDisposable
    {
        private Dictionary<Tuple<Document, int>, T> m_map = new Dictionary<Tuple<Document, int>, T>();

        private static Tuple<Document, int> Key(ElementId id, Document doc)
        {
            return Tuple.Create(doc, id.IntegerValue);
        }

        public void Add(Element ele, T val)
        {
            m_map.Add(Key(ele.Id, ele.Document), val);
        }

        public void Add(ElementId eleId, Document doc, T val)
        {
            m_map.Add(Key(eleId, doc), val);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean TryGetValue(Element ele, ref T val)
        {
            return m_map.TryGetValue(Key(ele.Id, ele.Document), out val);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean TryGetValue(ElementId eleId, Document doc, ref T val)
        {
            return m_map.TryGetValue(Key(eleId, doc), out val);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean Contains(Element ele)
        {
            return m_map.ContainsKey(Key(ele.Id, ele.Document));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean Contains(ElementId eleId, Document doc)
        {
            return m_map.ContainsKey(Key(eleId, doc));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean Any()
        {
            return m_map.Count > 0;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_map.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            foreach (T value in m_map.Values.Distinct())
            {
                if (value != null)
                    value.Dispose();
            }
            m_map.Clear();
        }
    }
}
