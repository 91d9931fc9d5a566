using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ZalneRex
{
    /// <summary>
    /// The names a group shows for its element, read once: name, type, family, category and
    /// level. A null element gives the invalid id and null names.
    /// </summary>
    public class ElementInfo
    {
        private int m_id;
        private string m_name;
        private string m_type;
        private string m_family;
        private string m_category;
        private ElementId m_level_id;
        private Document m_doc;

        public ElementInfo(Element element)
        {
            m_id = ElementId.InvalidElementId.IntegerValue;
            m_level_id = ElementId.InvalidElementId;
            if (element == null)
                return;
            m_id = element.Id.IntegerValue;
            m_name = element.Name;
            m_doc = element.Document;
            m_level_id = element.LevelId ?? ElementId.InvalidElementId;
            // A type names itself; an element names its type, and the type's family.
            ElementType type = element as ElementType ?? m_doc.GetElement(element.GetTypeId()) as ElementType;
            if (type != null)
            {
                m_type = type.Name;
                m_family = type.FamilyName;
            }
            Category category = element.Category ?? type?.Category;
            if (category != null)
                m_category = category.Name;
        }

        public int GetId()
        {
            return m_id;
        }

        public string GetName()
        {
            return m_name;
        }

        public string GetTypeName()
        {
            return m_type;
        }

        public string GetFamily()
        {
            return m_family;
        }

        public string GetCategory()
        {
            return m_category;
        }

        public ElementId GetLevelId()
        {
            return m_level_id;
        }

        public Document GetDocument()
        {
            return m_doc;
        }
    }

    /// <summary>
    /// Definitions are equal when they name the same parameter: built-in ones by their built-in
    /// parameter, the others by name and group.
    /// </summary>
    class DefinitionComparer : IEqualityComparer<Definition>
    {
        public bool Equals(Definition a, Definition b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a == null || b == null)
                return false;
            return Key(a) == Key(b);
        }

        public int GetHashCode(Definition def)
        {
            return Key(def).GetHashCode();
        }

        static string Key(Definition def)
        {
            InternalDefinition internalDef = def as InternalDefinition;
            if (internalDef != null && internalDef.BuiltInParameter != BuiltInParameter.INVALID)
                return "#" + (int)internalDef.BuiltInParameter;
            return def.Name + "\n" + def.ParameterGroup;
        }
    }

    /// <summary>
    /// What the export knows of one element or symbol being walked: the key its geometry can be
    /// shared under, and whether a light was met inside it.
    /// </summary>
    class ElementExportContext
    {
        private int? m_key;
        private bool m_hasLight;

        public ElementExportContext(int? key)
        {
            m_key = key;
        }

        public int? GetInstanceKey()
        {
            return m_key;
        }

        public void SetHasLight()
        {
            m_hasLight = true;
        }

        public bool HasLight()
        {
            return m_hasLight;
        }
    }

    /// <summary>
    /// The stack of elements and symbols open in the walk, innermost on top.
    /// </summary>
    class ExportContextCollector
    {
        private Stack<ElementExportContext> m_stack = new Stack<ElementExportContext>();
        private Dictionary<Tuple<Document, int>, int> m_keys = new Dictionary<Tuple<Document, int>, int>();

        /// <summary>
        /// Copies of one family symbol share their geometry, so each symbol of each document gets
        /// its own key; other elements get none.
        /// </summary>
        public void PushCurrent(Element element)
        {
            int? key = null;
            if (element is FamilySymbol)
            {
                Tuple<Document, int> symbol = Tuple.Create(element.Document, element.Id.IntegerValue);
                int found;
                if (!m_keys.TryGetValue(symbol, out found))
                {
                    found = m_keys.Count + 1;
                    m_keys.Add(symbol, found);
                }
                key = found;
            }
            m_stack.Push(new ElementExportContext(key));
        }

        public void PopCurrent()
        {
            m_stack.Pop();
        }

        public ElementExportContext PeekCurrent()
        {
            return m_stack.Count > 0 ? m_stack.Peek() : null;
        }
    }
}
