/*
 * Collects an element's parameters into a name-keyed property table for export. The element
 * constructor reads the type id, looks up or builds the document's custom-parameter set in a
 * static per-document cache, runs several element checks, and then processes the ordered
 * parameters. AddData wraps each native value in a NamedData with a built internal name, marks it
 * custom when its definition is bound in the document, and AddProperty numbers it by insertion.
 * BuildPropertySet then moves matching properties into named tabs, and Dispose releases every
 * NamedData once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;

namespace ZalneRex
{
    public class ElementItem
    {
        public bool m_force;
        public bool m_adjustTabNames;
        public string m_property_name;
        public ElementId m_id;

        public ElementItem(string propName, ElementId eleId)
        {
            m_property_name = propName;
            m_id = eleId;
            m_force = false;
            m_adjustTabNames = false;
        }
    }

    public class URLParameter
    {
        public string m_property_name;
        public string m_url;

        public URLParameter(string property_name, string url)
        {
            m_property_name = property_name;
            m_url = url;
        }
    }

    class CustomParameters
    {
        /// <summary>
        /// The comparer decides when two Definition objects count as the same parameter, so
        /// duplicates collapse into one entry.
        /// </summary>
        private HashSet<Definition> m_paramIds;

        public CustomParameters(Document doc)
        {
            m_paramIds = new HashSet<Definition>(new DefinitionComparer());
            // Walks every definition bound in the document's parameter bindings; null keys are
            // skipped.
            DefinitionBindingMapIterator iterator = doc.ParameterBindings.ForwardIterator();
            while (iterator.MoveNext())
            {
                Definition definition = iterator.Key;
                if (definition != null)
                    m_paramIds.Add(definition);
            }
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Contains(Definition definition)
        {
            return m_paramIds.Contains(definition);
        }
    }

    public partial class NwProperties : IDisposable
    {
        public bool resolved = false;
        private List<ElementItem> m_element_ids;
        private ElementId m_type_id;
        private bool m_isTypeObj ;   
        private IDictionary<string, NamedData> m_all_props;
        private IDictionary<string, List<NamedData>> m_common_data;
        private IList<URLParameter> m_urls;

        private CustomParameters m_customParams;
        /// <summary>
        /// Shared by all instances, so the binding scan runs at most once per document.
        /// </summary>
        private static IDictionary<Document, CustomParameters> s_customParams;
        static bool s_extract_classname;
        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="params">parameters of element to store.</param> 
        /// <param name="doc">revit document to obtain shared parameters.</param> 
        public NwProperties(IEnumerable<Parameter> @params, Document doc)
        {
            // Sorted dictionaries give key-ordered iteration, which fixes the order of tab
            // contents built later.
            m_all_props = new SortedDictionary<string, NamedData>();
            m_element_ids = new List<ElementItem>();
            m_common_data = new SortedDictionary<string, List<NamedData>>();
            // This constructor never calls InitCustomParams, so m_customParams stays null and
            // AddData marks nothing as custom.
            m_isTypeObj = false;
            resolved = false;

            ProcessParameters(@params, doc);
        }
        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="element">Element to store</param> 
        public NwProperties(Element element)
        {
            m_all_props = new SortedDictionary<string, NamedData>();
            m_element_ids = new List<ElementItem>();
            m_common_data = new SortedDictionary<string, List<NamedData>>();
                                    
            m_type_id = element.GetTypeId();
            m_isTypeObj = element is ElementType;
            resolved = false;
            Document doc = element.Document;
            // Must run before ProcessParameters so that any AddData call made while processing
            // sees the cached custom-parameter set.
            InitCustomParams(doc);
            CheckHostRef(element);
            CheckColumnLength(element);
            CheckWorkset(element);
            ProcessParameters(element.GetOrderedParameters(), doc);
            CheckMissingCalcs(element);
        }

        void DisposeProperties()
        {
            ReleaseProperties();
        }
        void ReleaseProperties()
        {
            foreach (KeyValuePair<string, NamedData> entry in m_all_props)
            {
                NamedData data = entry.Value;
                if (data != null)
                    data.Dispose();
            }
            // m_common_data holds the same NamedData objects as m_all_props, so it is only cleared
            // here, and each object is disposed once.
            m_all_props.Clear();
            m_common_data.Clear();
        }

        public void AddProperty(NamedData propData)
        {           
            // Order is the count before insertion: the first property gets 0, the second 1. A
            // repeated public name replaces the earlier entry without growing the count, so the
            // next new property gets the same number again.
            propData.m_prop_order = m_all_props.Count;
            m_all_props[propData.m_public_name] = propData ;
        }

        public void AddElemId(ElementItem propElement)
        {
            m_element_ids.Add(propElement);
        }

        public List<ElementItem> GetElemIds()
        {
            return m_element_ids;
        }

        public IEnumerable<URLParameter> GetURLs()
        {
            return m_urls;
        }

        public NamedData GetValue(string propertyName)
        {
            NamedData ret = null;
            // Returns null when no property has that public name.
            m_all_props.TryGetValue(propertyName, out ret);
            return ret;
        }

        public IReadOnlyDictionary<string, NamedData> GetProperties()
        {
            // Wraps the live dictionary, so later additions show through the returned view.
            return new ReadOnlyDictionary<string, NamedData>(m_all_props);
        }

        void InitCustomParams(Document doc)
        {
            CustomParameters customParams = null;
            // Failed construction is cached as null, so a document whose bindings cannot be read
            // is not scanned again and its properties are never marked custom.
            if (!s_customParams.TryGetValue(doc, out customParams))
            {
                try
                {
                    customParams = new CustomParameters(doc);
                }
                catch (Exception)
                {                   
                }
                s_customParams.Add(doc, customParams);
            }
            m_customParams = customParams;
        }             
        
        /// <summary>
        /// Tab list order follows the sorted keys. Calling again with an existing tab appends to
        /// its list.
        /// </summary>
        void BuildPropertySet(string setName, string tabName)
        {
            bool hasTab = m_common_data.ContainsKey(tabName);
            foreach (KeyValuePair<string, NamedData> entry in m_all_props)
            {
                // Matches on the dictionary key, which stays unchanged below; only the public name
                // loses the suffix.
                if (entry.Key.EndsWith(setName))
                {
                    if (!hasTab)
                    {
                        m_common_data.Add(tabName, new List<NamedData>());
                        hasTab = true;
                    }
                    NamedData data = entry.Value;
                    string publicName = data.m_public_name;
                    // Example: setName "_Set" turns "Width_Set" into "Width".
                    data.m_public_name = publicName.Substring(0, publicName.Length - setName.Length);
                    data.m_assigned = true;
                    m_common_data[tabName].Add(data);
                }
            }
        }

        string BuildInternalName(Definition def)
        {
            string name;
            InternalDefinition internalDef = def as InternalDefinition;
            // Built-in parameters are named by their Id; others by name plus group when a group is
            // set, e.g. "Depth" in group PG_GEOMETRY gives "Depth_PG_GEOMETRY", otherwise just the
            // name.
            if (internalDef != null && internalDef.BuiltInParameter != BuiltInParameter.INVALID)
                name = internalDef.Id.ToString();
            else if (def.ParameterGroup != BuiltInParameterGroup.INVALID)
                name = def.Name + "_" + def.ParameterGroup.ToString();
            else
                name = def.Name;
            return "lcldrevit_parameter_" + name;
        }

        unsafe void AddData(NativeNwcData* data, Definition def)
        {
            NamedData namedData = new NamedData(def.Name, BuildInternalName(def), data, def);
            if (def != null)
            {
                CustomParameters customParams = m_customParams;
                // Without a cached set, from the other constructor or a failed scan, the flag
                // stays false.
                if (customParams != null && customParams.Contains(def))
                    namedData.m_custom = true;
            }
            AddProperty(namedData);
        }


        /// <summary>
        /// IDisposable interface implementation.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches end in ReleaseProperties.
            if (disposing)
                DisposeProperties();
            else
                ReleaseProperties();
        }
        /// <summary>
        /// IDisposable interface implementation.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
