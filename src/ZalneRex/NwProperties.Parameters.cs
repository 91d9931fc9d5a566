using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace ZalneRex
{
    public partial class NwProperties
    {
        /// <summary>
        /// The tab the parameters not taken by a suffix tab go to.
        /// </summary>
        public const string ElementTab = "Element";

        /// <summary>
        /// Suffix tabs: a parameter whose name ends with a suffix goes to that suffix's tab, under
        /// its name without the suffix. Set for each export from its options.
        /// </summary>
        public static IList<KeyValuePair<string, string>> s_tabs = new List<KeyValuePair<string, string>>();

        static NwProperties()
        {
            s_customParams = new Dictionary<Document, CustomParameters>();
        }

        /// <summary>
        /// Each parameter with a value becomes a datum of its storage type; an element id is
        /// written as the name of the element it names. Text that is a web address is also kept
        /// as a hyperlink.
        /// </summary>
        unsafe void ProcessParameters(IEnumerable<Parameter> @params, Document doc)
        {
            if (@params == null)
                return;
            foreach (Parameter parameter in @params)
            {
                Definition def = parameter?.Definition;
                if (def == null || !parameter.HasValue)
                    continue;
                NativeNwcData* data = NewData();
                bool added = true;
                switch (parameter.StorageType)
                {
                    case StorageType.String:
                        string text = parameter.AsString();
                        added = text != null;
                        if (added)
                        {
                            SetString(data, text);
                            Uri uri;
                            if (Uri.TryCreate(text, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                            {
                                if (m_urls == null)
                                    m_urls = new List<URLParameter>();
                                m_urls.Add(new URLParameter(def.Name, text));
                            }
                        }
                        break;
                    case StorageType.Integer:
                        Module1.LiNwcDataSetInt32(data->data_object, parameter.AsInteger());
                        break;
                    case StorageType.Double:
                        Module1.LiNwcDataSetFloat(data->data_object, parameter.AsDouble());
                        break;
                    case StorageType.ElementId:
                        ElementId id = parameter.AsElementId();
                        Element named = doc?.GetElement(id);
                        added = named != null;
                        if (added)
                            SetString(data, named.Name);
                        break;
                    default:
                        added = false;
                        break;
                }
                if (added)
                    AddData(data, def);
                else
                    FreeData(data);
            }
        }

        /// <summary>
        /// The elements this one refers to, whose properties it shows in tabs of their own: the
        /// element it is hosted by, and its type.
        /// </summary>
        void CheckHostRef(Element element)
        {
            FamilyInstance instance = element as FamilyInstance;
            if (instance != null && instance.Host != null)
                AddElemId(new ElementItem("Host", instance.Host.Id));
            if (m_type_id != null && m_type_id != ElementId.InvalidElementId)
                AddElemId(new ElementItem("Type", m_type_id));
        }

        /// <summary>
        /// A structural column with no length parameter gets its height as its length.
        /// </summary>
        unsafe void CheckColumnLength(Element element)
        {
            FamilyInstance instance = element as FamilyInstance;
            if (instance == null || instance.StructuralType != StructuralType.Column)
                return;
            BoundingBoxXYZ box = element.get_BoundingBox(null);
            if (box == null)
                return;
            AddDouble("Length", "lcldrevit_column_length", box.Max.Z - box.Min.Z);
        }

        /// <summary>
        /// In a shared model, the workset the element is in.
        /// </summary>
        unsafe void CheckWorkset(Element element)
        {
            Document doc = element.Document;
            if (!doc.IsWorkshared)
                return;
            Workset workset = doc.GetWorksetTable().GetWorkset(element.WorksetId);
            if (workset == null)
                return;
            NativeNwcData* data = NewData();
            SetString(data, workset.Name);
            AddProperty(new NamedData("Workset", "lcldrevit_workset", data, null));
        }

        /// <summary>
        /// An element with solids and no volume parameter gets the volume of its solids.
        /// </summary>
        unsafe void CheckMissingCalcs(Element element)
        {
            if (m_all_props.ContainsKey("Volume"))
                return;
            GeometryElement geometry = element.get_Geometry(new Options());
            if (geometry == null)
                return;
            double volume = geometry.OfType<Solid>().Sum(s => s.Volume);
            if (volume > 0.0)
                AddDouble("Volume", "lcldrevit_volume", volume);
        }

        unsafe void AddDouble(string name, string privateName, double value)
        {
            NativeNwcData* data = NewData();
            Module1.LiNwcDataSetFloat(data->data_object, value);
            AddProperty(new NamedData(name, privateName, data, null));
        }

        static unsafe NativeNwcData* NewData()
        {
            NativeNwcData* data = (NativeNwcData*)NwcNative.@new(8UL);
            data->data_object = Module1.LiNwcDataCreate();
            return data;
        }

        static unsafe void FreeData(NativeNwcData* data)
        {
            Module1.LiNwcDataDestroy(data->data_object);
            NwcNative.delete((void*)data, 8UL);
        }

        static unsafe void SetString(NativeNwcData* data, string text)
        {
            fixed (char* chars = text)
                Module1.LiNwcDataSetWideString(data->data_object, chars);
        }

        /// <summary>
        /// The tabs to show: the element tab with the parameters no suffix tab took, then the
        /// suffix tabs, each in the order the parameters were read. Suffix tabs are made once.
        /// </summary>
        public IList<KeyValuePair<string, List<NamedData>>> GetTabs()
        {
            if (!resolved)
            {
                resolved = true;
                foreach (KeyValuePair<string, string> tab in s_tabs)
                    BuildPropertySet(tab.Key, tab.Value);
            }
            List<KeyValuePair<string, List<NamedData>>> tabs = new List<KeyValuePair<string, List<NamedData>>>();
            List<NamedData> own = m_all_props.Values.Where(d => !d.m_assigned).OrderBy(NamedData.GetOrder).ToList();
            if (own.Count > 0)
                tabs.Add(new KeyValuePair<string, List<NamedData>>(ElementTab, own));
            foreach (KeyValuePair<string, List<NamedData>> tab in m_common_data)
                tabs.Add(new KeyValuePair<string, List<NamedData>>(tab.Key, tab.Value.OrderBy(NamedData.GetOrder).ToList()));
            return tabs;
        }

        /// <summary>
        /// A property tab with the given data. Parameters bound to the model as project or shared
        /// parameters keep a "custom" internal name.
        /// </summary>
        public static unsafe PropertyAttribute BuildTab(string tabName, IEnumerable<NamedData> data)
        {
            PropertyAttribute attribute = new PropertyAttribute();
            LcNwcAttribute__Handle* native = attribute.Instance()->data_object;
            fixed (char* name = tabName)
            fixed (char* intern = "LcRevitData_" + tabName.Replace(' ', '_'))
                Module1.LiNwcAttributeSetClassName(native, name, intern);
            foreach (NamedData d in data)
                AddDatum(native, d.m_public_name, d.m_custom ? d.m_private_name.Replace("lcldrevit_parameter_", "lcldrevit_custom_parameter_") : d.m_private_name, d.m_data->data_object);
            return attribute;
        }

        public static unsafe void AddDatum(LcNwcAttribute__Handle* attribute, string name, string privateName, LcNwcData__Handle* data)
        {
            fixed (char* user = name)
            fixed (char* intern = privateName)
                Module1.LiNwcPropertyAttributeAddProperty(attribute, user, intern, data);
        }

        public static unsafe void AddString(LcNwcAttribute__Handle* attribute, string name, string privateName, string value)
        {
            if (value == null)
                return;
            LcNwcData__Handle* data = Module1.LiNwcDataCreate();
            fixed (char* chars = value)
                Module1.LiNwcDataSetWideString(data, chars);
            AddDatum(attribute, name, privateName, data);
            Module1.LiNwcDataDestroy(data);
        }

        /// <summary>
        /// The element's GUID, made from its unique id, so it is the same in every export.
        /// </summary>
        public static Guid ExportGuid(Element element)
        {
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(element.UniqueId ?? element.Id.IntegerValue.ToString())));
        }
    }

    public partial class NamedData
    {
        /// <summary>
        /// Takes the data without copying it; a definition gives the built-in parameter and group.
        /// </summary>
        public unsafe NamedData(string publicName, string privateName, NativeNwcData* data, Definition def)
        {
            m_public_name = publicName;
            m_private_name = privateName;
            m_data = data;
            m_param = BuiltInParameter.INVALID;
            m_paramGroup = BuiltInParameterGroup.INVALID;
            if (def != null)
            {
                InternalDefinition internalDef = def as InternalDefinition;
                if (internalDef != null)
                    m_param = internalDef.BuiltInParameter;
                m_paramGroup = def.ParameterGroup;
            }
        }

        private unsafe void ReleaseData()
        {
            NativeNwcData* data = m_data;
            if (data != null)
            {
                Module1.LiNwcDataDestroy(data->data_object);
                NwcNative.delete((void*)data, 8UL);
                m_data = null;
            }
            GC.KeepAlive(this);
        }
    }
}
