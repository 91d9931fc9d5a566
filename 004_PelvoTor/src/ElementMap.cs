using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace PelvoTor
{
    enum GroupTreeType
    {
        TreeNormal,
        TreeInstance,
        ELEMENT_INSTANCE = TreeInstance,
        ELEMENT_LAYER
    }

    enum eHiddenObjectOption
    {
        eOptionOn,
        eOptionOff,
        eOptionIgnore,
        Empty,
        DontExport
    }

    interface IElementMap<T> : IDisposable
    {
        bool TryGetValue(Element element, ref T value);
        bool TryGetValue(ElementId id, Document doc, ref T value);
        void Add(Element element, T value);
    }

    /// <summary>
    /// Owned values by element, keyed by document and id so a linked model's elements never meet
    /// the host's elements of the same id. Disposing the map disposes the values.
    /// </summary>
    class ElementMap<T> : IElementMap<T> where T : class, IDisposable
    {
        Dictionary<KeyValuePair<Document, int>, T> m_map = new Dictionary<KeyValuePair<Document, int>, T>();

        static KeyValuePair<Document, int> Key(ElementId id, Document doc)
        {
            return new KeyValuePair<Document, int>(doc, id.IntegerValue);
        }

        public bool TryGetValue(Element element, ref T value)
        {
            return m_map.TryGetValue(Key(element.Id, element.Document), out value);
        }

        public bool TryGetValue(ElementId id, Document doc, ref T value)
        {
            return m_map.TryGetValue(Key(id, doc), out value);
        }

        public void Add(Element element, T value)
        {
            m_map.Add(Key(element.Id, element.Document), value);
        }

        public void Dispose()
        {
            foreach (T value in m_map.Values)
                value?.Dispose();
            m_map.Clear();
        }
    }
}
