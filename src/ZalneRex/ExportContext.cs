/*
 * Feeds a Revit custom export into a native scene library through unsafe pointers. ExportContext
 * receives Revit's walk callbacks for elements, instances, links, materials and faces. It keeps a
 * stack of GroupTreeInstance nodes in step with the collector's context stack, and each finished
 * node that holds items is attached to its parent or to the top-level group list. It also caches
 * family instance content by key so later occurrences can reuse it. StateDictionary holds
 * per-export lookups for materials, geometry handles, element properties, geometry options and
 * rooms, while the wrapper classes own native allocations that they free on Dispose.
 * FieldsProperties turns readable public properties into typed Field descriptors cached per type,
 * and MaterialParams writes single values into native data objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Autodesk.Revit;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.Visual;
using System.Reflection;


namespace ZalneRex
{
    partial class MaterialParams
    {
        /// <summary>
        /// A fill pattern is recorded by its name through the string overload. A null pattern
        /// writes nothing and returns false, so the caller can tell that no value was stored.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private static unsafe Boolean AddParam(FillPatternElement value, NativeNwcData* pData)
        {
            if (value != null)
            {
                return AddParam(value.Name, pData);
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Stores a double into the native data object of pData. This overload and the float one
        /// share the same native setter, and both always report success.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private static unsafe Boolean AddParam(double value, NativeNwcData* pData)
        {
            NwcNative.LiNwcDataSetFloat(pData->data_object, value);
            return true;
        }
        /// <summary>
        /// The float is widened to double when it is passed to the same setter the double overload
        /// uses.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private static unsafe Boolean AddParam(float value, NativeNwcData* pData)
        {
            NwcNative.LiNwcDataSetFloat(pData->data_object, value);
            return true;
        }
        /// <summary>
        /// Writes a boolean into the native data object. The value is marshalled as a single byte
        /// on the way in and on the way out.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private static unsafe Boolean AddParam([MarshalAs(UnmanagedType.U1)] Boolean value, NativeNwcData* pData)
        {
            NwcNative.LiNwcDataSetBoolean(pData->data_object, value);
            return true;
        }
        /// <summary>
        /// Writes a 32-bit integer into the native data object and always returns true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private static unsafe Boolean AddParam(Int32 value, NativeNwcData* pData)
        {
            NwcNative.LiNwcDataSetInt32(pData->data_object, value);
            return true;
        }
    }

    #region Field
    /// <summary>
    /// Describes one reflected property: its name, the public getter used to read it, and the
    /// native data type tag that its value maps to.
    /// </summary>
    public class Field
    {
        /// <summary>
        /// The property name exactly as reflection reports it.
        /// </summary>
        public String                       m_name;
        /// <summary>
        /// The public, non-abstract, parameterless getter of the property. Invoking it on an
        /// instance yields the value.
        /// </summary>
        public System.Reflection.MethodInfo m_method;
        /// <summary>
        /// LcNwcDataType_kNone__3 here means the property's type is a class other than String, so
        /// no scalar tag was assigned.
        /// </summary>
        public LtNwcDataType__tag           m_type;
    }
    #endregion

    #region FieldsProperties
    /// <summary>
    /// Reflects readable properties into Field lists and caches the list for each runtime type, so
    /// reflection runs only once per type.
    /// </summary>
    class FieldsProperties
    {
        #region GetFields
        /// <summary>
        /// Looks the list up by the object's runtime type, not by the declared type, so two objects
        /// of the same class share one list. A null obj throws when GetType is called.
        /// </summary>
        public List<Field> GetFields(Object obj)
        {
            List<Field> fields = null;
            Type        type = obj.GetType();
            fields = null;
            // On a miss, the new list is stored in the cache before it is filled. Because filling
            // happens right after on the same call, the caller always receives the completed list.
            if(m_cache.TryGetValue(type, out fields) == false)
            {
                fields = new List<Field>();
                m_cache.Add(type, fields);
                GetFieldsI(type, fields);
            }
            return fields;
        }
        #endregion
        #region GetFieldsI
        /// <summary>
        /// Appends a Field for each public instance property that passes the name and getter
        /// filters. Class types other than String are kept with a none tag. Value types that are
        /// not Boolean, Int32, Double or an enum are dropped.
        /// </summary>
        private void GetFieldsI(Type type, List<Field> into)
        {
            PropertyInfo[] infos = type.GetProperties(BindingFlags.Public| BindingFlags.Instance);
            int i;
            int count;
            for(i= 0, count= infos.Length; i < count; i= i + 1)
            {
                PropertyInfo info = infos[i];
                if(info.CanRead)
                {
                    String name;
                    // Properties with these exact names are skipped: IsReadOnly, Pinned and
                    // IsValidObject.
                    name = "IsReadOnly";
                    if(info.Name == name)
                    {
                        continue;
                    }
                    name = "Pinned";
                    if(info.Name == name)
                    {
                        continue;
                    }
                    name = "IsValidObject";
                    if(info.Name == name)
                    {
                        continue;
                    }
                    name = "Parameters";
                    // This is a prefix test, so any property whose name starts with "Parameters"
                    // is excluded, not just that exact name.
                    if(info.Name.StartsWith(name))
                    {
                        continue;
                    }
                    {
                        // GetGetMethod returns only a public getter and null otherwise. Requiring
                        // zero parameters leaves indexers out.
                        MethodInfo get_info = info.GetGetMethod();
                        if((get_info != null)&& (get_info.IsAbstract == false)&& (0== get_info.GetParameters().Length))
                        {
                            LtNwcDataType__tag type_tag = LtNwcDataType__tag.LcNwcDataType_kNone__3;
                            Type               infotype = info.PropertyType;
                            if(infotype == typeof(Boolean))
                            {
                                type_tag = LtNwcDataType__tag.LcNwcDataType_kBoolean__3;
                            }
                            else if(infotype == typeof(Int32))
                            {
                                type_tag = LtNwcDataType__tag.LcNwcDataType_kInt32__3;
                            }
                            else if(infotype == typeof(Double))
                            {
                                type_tag = LtNwcDataType__tag.LcNwcDataType_kDouble__3;
                            }
                            else if(infotype == typeof(String))
                            {
                                type_tag = LtNwcDataType__tag.LcNwcDataType_kString__3;
                            }
                            else if(infotype.IsClass == false)
                            {
                                Type parentType = infotype.BaseType;
                                if((parentType != null)&& (parentType == typeof(Enum)))
                                {
                                    type_tag = LtNwcDataType__tag.LcNwcDataType_kEnum__3;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            {
                                // A class type other than String falls through to here with the
                                // none tag still set.
                                Field fld = new Field();
                                fld.m_name = info.Name;
                                fld.m_method = get_info;
                                fld.m_type = type_tag;
                                into.Add(fld);
                            }
                        }
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Maps a runtime type to its reflected fields. Entries are never removed, so the cache
        /// lives as long as this object.
        /// </summary>
        private readonly Dictionary<Type, List<Field>> m_cache = new Dictionary<Type, List<Field>>();
    }
    #endregion

    #region PropertiesKey
    /// <summary>
    /// Identifies a property tab by its name, compared without regard to case, together with the
    /// adjust_tab_names flag. It is used as the key of PerTabProperties.
    /// </summary>
    class PropertiesKey : IEquatable<PropertiesKey>
    {
        #region Constructor
        /// <summary>
        /// Copies the null-terminated UTF-16 string at tab_name into a managed string, so the key
        /// does not depend on that native buffer after construction.
        /// </summary>
        public unsafe PropertiesKey(Char* tab_name, [MarshalAs(UnmanagedType.U1)] Boolean adjust_tab_names)
        {
            tabName = new String(tab_name);
            this.adjust_tab_names = adjust_tab_names;
        }
        #endregion
        #region Equals
        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean Equals(Object other)
        {
            // Any object that is not a PropertiesKey, null included, compares unequal.
            PropertiesKey propertiesKey = other as PropertiesKey;
            if(propertiesKey == null)
            {
                return false;
            }
            return Equals(propertiesKey);
        }
        #endregion
        #region Equals
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean Equals(PropertiesKey other)
        {
            // The names are compared ordinal-ignore-case, so "Identity" and "IDENTITY" match. The
            // flags must also be equal.
            if(tabName.Equals(other.tabName, StringComparison.OrdinalIgnoreCase) == false)
            {
                return false;
            }
            if(adjust_tab_names != other.adjust_tab_names)
            {
                return false;
            }
            return true;
        }
        #endregion
        #region GetHashCode
        public override int GetHashCode()
        {
            // This uses the same ignore-case comparer as Equals, so keys that are equal get equal
            // hashes. OR-ing in a constant when the flag is set keeps that true, because equal
            // keys have equal flags.
            int hashCode = StringComparer.OrdinalIgnoreCase.GetHashCode(tabName);
            if(adjust_tab_names)
            {
                hashCode = hashCode | -1640531535;
            }
            return hashCode;
        }
        #endregion

        private String   tabName;
        private Boolean  adjust_tab_names;
        public String TabName
        {
            get
            {
                return tabName;
            }
        }
    }
    #endregion

    #region PropertySet
    /// <summary>
    /// Owns a native property list copied from another list. The 24-byte native block is allocated
    /// here and released by Dispose.
    /// </summary>
    class PropertySet : IDisposable
    {
        #region Constructor
        public unsafe PropertySet(std.NativePropertyList* source)
        {
            std.NativePropertyList* _result;
            // The native allocation is made before the copy. If the copy throws, constructed stays
            // false and the finally block frees the block, so nothing leaks.
            std.NativePropertyList* list = (std.NativePropertyList*)NwcNative.@new(24ul);
            Boolean constructed = false;
            try
            {
                if(list != null)
                {
                    _result = NwcNative.CopyPropertyList(list, source);
                }
                else
                {
                    // If the allocation returned null, props stays null and this wrapper holds
                    // nothing.
                    _result = null;
                }
                constructed = true;
            }
            finally
            {
                if(!constructed)
                {
                    NwcNative.delete((void*)list, 24ul);
                }
            }
            props = _result;
            // Keeps this object reachable until the pointer has been stored, so it cannot be
            // collected partway through construction.
            GC.KeepAlive(this);
        }
        #endregion
        private void Destroy()
        {
            ReleaseProperties();
        }
        /// <summary>
        /// Destroys the list contents, then frees the 24-byte block. Setting props to null makes a
        /// second call do nothing, so repeated Dispose calls are harmless.
        /// </summary>
        private unsafe void ReleaseProperties()
        {
            std.NativePropertyList* list;
            std.NativePropertyList* data = props;
            if(data != null)
            {
                list = data;
                NwcNative.DestroyPropertyList(list);
                NwcNative.delete((void*)list, 24ul);
                props = null;
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Returns the raw pointer, which this object still owns. It becomes invalid once Dispose
        /// has run.
        /// </summary>
        public unsafe std.NativePropertyList* GetProperties()
        {
            return props;
        }
        /// <summary>
        /// Both branches end in ReleaseProperties, so the native list is freed whatever the value
        /// of disposing.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if(disposing)
            {
                Destroy();
                return;
            }
            ReleaseProperties();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private unsafe std.NativePropertyList* props;
    }
    #endregion

    #region PerTabProperties
    /// <summary>
    /// Maps a tab key to the property set for that tab. Disposing it disposes each stored set, but
    /// the dictionary entries themselves are not removed.
    /// </summary>
    [DefaultMember("Item")]
    class PerTabProperties : Dictionary<PropertiesKey, PropertySet>, IDisposable
    {
        private void Destroy()
        {
            ReleaseEntries();
        }
        /// <summary>
        /// Walks the entries with the struct enumerator, which avoids the foreach pattern. Each
        /// non-null value is disposed, and each key is disposed too if it implements IDisposable.
        /// </summary>
        private void ReleaseEntries()
        {
            IDisposable disposable;
            PropertySet tab_property;
            KeyValuePair<PropertiesKey, PropertySet> all_property;
            Enumerator enumerator = GetEnumerator();
            if(enumerator.MoveNext())
            {
                do
                {
                    all_property = enumerator.Current;
                    tab_property = all_property.Value;
                    if(tab_property != null)
                    {
                        tab_property.Dispose();
                    }
                    disposable = all_property.Key as IDisposable;
                    if(disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
                while(enumerator.MoveNext());
            }
        }
        /// <summary>
        /// As with PropertySet, both branches release the entries.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if(disposing)
            {
                Destroy();
                return;
            }
            ReleaseEntries();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
    #endregion

    #region StateDictionary
    public partial class StateDictionary : IDisposable
    {
        #region Destroy
        private void Destroy()
        {
            ReleaseStates();
        }
        #endregion
        #region GetLcMaterial
        /// <summary>
        /// A null material maps to the shared blank material. A non-null material absent from the
        /// map yields null, and ExportContext.OnMaterial treats that null as the cue to create new
        /// material data.
        /// </summary>
        public MaterialData GetLcMaterial(Material material)
        {
            if(material != null)
            {
                MaterialData data = null;
                if(m_materials_by_id.TryGetValue(material, ref data))
                {
                    return data;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return m_blank_material;
            }
        }
        #endregion
        #region Detail
        /// <summary>
        /// Detail and SpecialDetail return the same Options instance and differ only in the
        /// IncludeNonVisibleObjects flag they set. A caller holding the object from one property
        /// sees the flag change after the other property is read.
        /// </summary>
        public Options Detail
        {
            get
            {
                m_geo_detail.IncludeNonVisibleObjects = false;
                return m_geo_detail;
            }
        }
        #endregion
        #region SpecialDetail
        public Options SpecialDetail
        {
            get
            {
                m_geo_detail.IncludeNonVisibleObjects = true;
                return m_geo_detail;
            }
        }
        #endregion
        #region GetExistingGeometry
        /// <summary>
        /// Reports whether geometry for this element was stored earlier through AddGeometry. On a
        /// hit, the handle is written into into.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean GetExistingGeometry(Element element, ref NwcNodeHandle into)
        {
            return m_instances_by_id.TryGetValue(element, ref into);
        }
        #endregion
        #region AddGeometry
        public void AddGeometry(Element element, NwcNodeHandle from)
        {
            m_instances_by_id.Add(element, from);
        }
        #endregion
        #region SetActiveView
        /// <summary>
        /// A null view is ignored, so the options keep whatever view they were last given.
        /// </summary>
        public void SetActiveView(View view)
        {
            if(view != null)
            {
                m_geo_detail.View = view;
            }
        }
        #endregion
        #region GetNwProperties
        /// <summary>
        /// On a miss, the element is resolved from doc and a new NwProperties is built for it and
        /// cached. Later calls for the same element then return the same object.
        /// </summary>
        public NwProperties GetNwProperties(ElementId elem_id, Document doc)
        {
            NwProperties result = null;
            if(m_data_by_id.TryGetValue(elem_id, doc, ref result) == false)
            {
                Element element = doc.GetElement(elem_id);
                NwProperties new_data = new NwProperties(element);
                m_data_by_id.Add(element, new_data);
                return new_data;
            }
            else
            {
                return result;
            }
        }
        #endregion
        #region GetNwProperties
        /// <summary>
        /// Same lazy creation as the id overload, but keyed directly by an element the caller
        /// already holds.
        /// </summary>
        public NwProperties GetNwProperties(Element element)
        {
            NwProperties result = null;
            if(m_data_by_id.TryGetValue(element, ref result) == false)
            {
                NwProperties new_data = new NwProperties(element);
                m_data_by_id.Add(element, new_data);
                return new_data;
            }
            else
            {
                return result;
            }
        }
        #endregion
        #region GetFields
        public List<Field> GetFields(Object element)
        {
            return m_fields_properties.GetFields(element);
        }
        #endregion
        #region AddView
        /// <summary>
        /// Conversion errors of the Revit internal and argument exception types are swallowed. They
        /// leave view null, which leads to a warning instead of a failed export.
        /// </summary>
        public unsafe void AddView(View3D view_3d, String created_view_name)
        {
            LcNwcView__Handle* view = null;
            try
            {
                view = ConvertView3D(view_3d, created_view_name);
            }
            catch(Autodesk.Revit.Exceptions.InternalException)
            {
            }
            catch(Autodesk.Revit.Exceptions.ArgumentException)
            {
            }
            if(view != null)
            {
                // The view's type element is resolved from the view's own document and passed
                // along with the converted native view.
                Document doc = view_3d.Document;
                ElementId view_type_id = view_3d.GetTypeId();
                Element view_type = doc.GetElement(view_type_id);
                AddView(view, view_type);
            }
            else
            {
                ExporterStates.AddWarning("Failed to convert view", view_3d);
            }
        }
        #endregion
        #region CachePropertyAttribute
        /// <summary>
        /// Exposes the live dictionary rather than a copy, so callers can add and read cached
        /// attributes directly.
        /// </summary>
        public Dictionary<Object, PropertyAttribute> CachePropertyAttribute
        {
            get
            {
                return m_dic_property_attribute;
            }
        }
        #endregion
        #region GetRoomAttribute
        /// <summary>
        /// Returns null when no room with this id is known.
        /// </summary>
        public RoomAttributes GetRoomAttribute(int roomId)
        {
            RoomAttributes result = null;
            m_doc_rooms.TryGetValue(roomId, out result);
            return result;
        }
        #endregion
        #region GetRoomAttributes
        /// <summary>
        /// Returns null when the element has no room list at all. It returns a list, which may be
        /// empty, when it has one. Room ids that are missing from m_doc_rooms are dropped: for an
        /// element listed with rooms 5 and 9 where only 5 is known, the result holds one entry.
        /// </summary>
        public IEnumerable<RoomAttributes> GetRoomAttributes(int elementId)
        {
            List<RoomAttributes> result;
            RoomAttributes roomAttributes = null;
            int roomId;
            List<int> lstRoomId = null;
            if(m_around_rooms.TryGetValue(elementId, out lstRoomId) == true)
            {
                result = new List<RoomAttributes>();
                List<int>.Enumerator enumerator = lstRoomId.GetEnumerator();
                if(enumerator.MoveNext())
                {
                    do
                    {
                        roomId = enumerator.Current;
                        roomAttributes = null;
                        if(m_doc_rooms.TryGetValue(roomId, out roomAttributes) == true)
                        {
                            result.Add(roomAttributes);
                        }
                    }
                    while(enumerator.MoveNext());
                }
                return result;
            }
            else
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Material data keyed by Revit material. GetLcMaterial reads it.
        /// </summary>
        private IElementMap<MaterialData>             m_materials_by_id;
        /// <summary>
        /// Returned by GetLcMaterial for a null material, which is how ExportContext resets to "no
        /// material".
        /// </summary>
        private MaterialData                        m_blank_material;
        /// <summary>
        /// The single geometry Options object shared by Detail, SpecialDetail and SetActiveView.
        /// </summary>
        private Options                             m_geo_detail;
        /// <summary>
        /// Native scene node handles keyed by element, so geometry that was already built can be
        /// looked up again.
        /// </summary>
        private IElementMap<NwcNodeHandle>              m_instances_by_id;
        /// <summary>
        /// Lazily built NwProperties for each element, filled by the GetNwProperties overloads.
        /// </summary>
        private IElementMap<NwProperties>             m_data_by_id;
        private IElementMap<PerTabProperties>         m_named_data_by_id;
        private unsafe std.NativeUrlMap*              m_url_by_id;
        private unsafe LcNwcURLAttribute*            m_empty_url_attribute;
        private unsafe std.NativeViewList*         m_views;
        private unsafe std.NativeViewFolders*    m_view_folders;
        private FieldsProperties                    m_fields_properties;
        private Dictionary<Object, PropertyAttribute> m_dic_property_attribute;
    
        /// <summary>
        /// Room attributes keyed by the room's integer id.
        /// </summary>
        private Dictionary<int, RoomAttributes> m_doc_rooms;
        /// <summary>
        /// For an element's integer id, the ids of the rooms associated with it. GetRoomAttributes
        /// resolves these through m_doc_rooms.
        /// </summary>
        private Dictionary<int, List<int>> m_around_rooms;

        #region Dispose
        /// <summary>
        /// Both branches end in ReleaseStates.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if(disposing)
            {
                Destroy();
                return;
            }
            ReleaseStates();
        }
        #endregion
        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
    #endregion

    #region RoomAttributes
    /// <summary>
    /// Pairs a room name with an optional native property attribute. The attribute is owned by this
    /// object.
    /// </summary>
    public class RoomAttributes: IDisposable
    {
        public string Name;
        public PropertyAttribute Attributes;

        public RoomAttributes(string name)
        {
            this.Name = name;
        }

        private void ReleaseAttributes()
        {
            PropertyAttribute propertyAttribute = Attributes;
            if (propertyAttribute != null)
            {
                propertyAttribute.Dispose();
            }
        }
        /// <summary>
        /// The attribute is disposed whatever the value of disposing, and a null Attributes is
        /// skipped.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            this.ReleaseAttributes();
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
    #endregion

    #region PropertyAttribute
    /// <summary>
    /// Owns an 8-byte native holder whose data_object points to a native attribute. Dispose
    /// destroys the attribute and frees the holder.
    /// </summary>
    public class PropertyAttribute : IDisposable
    {
        #region ReleaseData
        /// <summary>
        /// Destroys the attribute, frees the holder, and nulls m_data, so a second Dispose does
        /// nothing.
        /// </summary>
        private unsafe void ReleaseData()
        {
            LcNwcPropertyAttribute* attribute;
            LcNwcPropertyAttribute* data = m_data;
            if(data != null)
            {
                attribute = data;
                NwcNative.LiNwcAttributeDestroy(attribute->data_object);
                NwcNative.delete((void*)attribute, 8ul);
                m_data = null;
            }
            GC.KeepAlive(this);
        }
        #endregion
        #region Dispose
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            ReleaseData();
        }
        #endregion
        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Wraps a new reference created from obj's attribute rather than taking obj itself.
        /// Destroying this wrapper therefore releases only that reference, and obj stays with its
        /// owner.
        /// </summary>
        public unsafe PropertyAttribute(LcNwcPropertyAttribute* obj)
        {
            LcNwcPropertyAttribute* _result;
            LcNwcPropertyAttribute* holder = (LcNwcPropertyAttribute*)NwcNative.@new(8ul);
            Boolean constructed = false;
            try
            {
                if(holder != null)
                {
                    // obj must be non-null: its data_object is read without a check.
                    LcNwcAttribute__Handle* source = obj->data_object;
                    holder->data_object = NwcNative.LiNwcAttributeCreateRef(source);
                    _result = holder;
                }
                else
                {
                    _result = null;
                }
                constructed = true;
            }
            finally
            {
                if(!constructed)
                {
                    // Frees the holder only if creating the reference threw, so a failed
                    // construction does not leak the 8 bytes.
                    NwcNative.delete((void*)holder, 8ul);
                }
            }
            m_data = _result;
            GC.KeepAlive(this);
        }
        #endregion
        #region IsValid
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe Boolean IsValid()
        {
            // Reads through m_data, so this relies on the holder having been allocated and not yet
            // released by Dispose.
            Boolean valid = m_data->data_object != null;
            GC.KeepAlive(this);
            return valid;
        }
        #endregion
        #region Instance
        /// <summary>
        /// Returns the raw holder pointer, which this object still owns. It becomes invalid after
        /// Dispose.
        /// </summary>
        public unsafe LcNwcPropertyAttribute* Instance()
        {
            return m_data;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Builds a fresh, empty native property attribute instead of referencing an existing one.
        /// </summary>
        public unsafe PropertyAttribute()
        {
            LcNwcPropertyAttribute* _result;
            LcNwcPropertyAttribute* holder = (LcNwcPropertyAttribute*)NwcNative.@new(8ul);
            Boolean constructed = false;
            try
            {
                if(holder != null)
                {
                    holder->data_object = NwcNative.LiNwcPropertyAttributeCreate();
                    _result = holder;
                }
                else
                {
                    _result = null;
                }
                constructed = true;
            }
            finally
            {
                if(!constructed)
                {
                    NwcNative.delete((void*)holder, 8ul);
                }
            }
            m_data = _result;
            GC.KeepAlive(this);
        }
        #endregion

        private unsafe LcNwcPropertyAttribute* m_data;
    }
    #endregion

    #region RevitProgress
    /// <summary>
    /// Progress sink used during export. ExportContext.IsCanceled polls GetKeepGoing to decide
    /// whether to stop.
    /// </summary>
    public abstract class RevitProgress
    {
        public abstract unsafe void BeginSubOp(float percent, Char* msg);
        public abstract void EndSubOp();
        public abstract void SetProgressLabel(String str);
        public abstract void SetProgress(double val);
        public abstract void SetKeepGoing([MarshalAs(UnmanagedType.U1)] Boolean going);
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract Boolean GetKeepGoing();
    }
    #endregion

    #region ExportContext
    partial class ExportContext : IModelExportContext, IDisposable
    {
        #region Start
        /// <summary>
        /// Reports ready only when the document, the native scene and the output group list are all
        /// set. A false return tells Revit's exporter not to proceed.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe Boolean Start()
        {
            if(m_document != null && m_scene != null && m_pGroups != null)
            {
                return true;
            }
            return false;
        }
        #endregion
        #region Finish
        /// <summary>
        /// Disposes each cached reusable instance and empties the cache, so nothing from this
        /// export carries into the next one.
        /// </summary>
        public virtual void Finish()
        {
            foreach(IDisposable disposable in m_instanceData.Values)
            {
                if(disposable != null)
                {
                    disposable.Dispose();
                }
            }
            m_instanceData.Clear();
        }
        #endregion
        #region IsCanceled
        /// <summary>
        /// Reports cancelled as soon as the progress object says not to keep going, which lets
        /// Revit stop the walk early.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean IsCanceled()
        {
            if(ExporterStates.GetProgress().GetKeepGoing())
            {
                return false;
            }
            return true;
        }
        #endregion
        #region OnViewEnd
        /// <summary>
        /// For a 3D view, creates an environment asset from the view and adds it to the native
        /// scene. A view that yields no asset adds nothing.
        /// </summary>
        public virtual unsafe void OnViewEnd(ElementId elementId)
        {
            View3D view_3d = this.m_document.GetElement(elementId) as View3D;
            if(view_3d != null)
            {
                LcOglProteinAsset* result_environment = NwcNative.CreateEnvironmentAsset(view_3d);
                if(result_environment != null)
                {
                    NwcNative.LiNwcSceneAddAutodeskEnvironment(m_scene->data_object, (LcNwcAutodeskAsset__Handle*)result_environment);
                }
            }
            GC.KeepAlive(this);
        }
        #endregion
        #region OnElementBegin
        /// <summary>
        /// The node and the collector context are pushed before any early return, so both stacks
        /// gain one entry whatever the outcome, and OnElementEnd pops one of each. ClearMaterials
        /// resets to the blank material so a material from the previous element does not carry
        /// over.
        /// </summary>
        public virtual RenderNodeAction OnElementBegin(ElementId elementId)
        {
            Element element = GetElement(elementId);
            GroupTreeInstance instance = new GroupTreeInstance(element, null);
            this.m_nodeStack.Push(instance);
            m_collectedContext.PushCurrent(element);
            ClearMaterials();
            if(element != null)
            {
                // The selection filter applies only in the host document. Elements walked inside a
                // linked model are not checked against m_elemSet, and a null selection means no
                // filtering.
                if(m_linkDocument == null)
                {
                    ElementSet selection = m_elemSet;
                    if(selection != null && selection.Contains(element) == false)
                    {
                        return RenderNodeAction.Skip;
                    }
                }
                // When linked CAD export is off, an import instance is skipped by the extension of
                // its import symbol name. For example, "site.dwg" gives ".dwg", which matches, so
                // the element is skipped.
                if(m_exportLinkedCAD == false && element is ImportInstance)
                {
                    Parameter parameter = element.get_Parameter(BuiltInParameter.IMPORT_SYMBOL_NAME);
                    if(parameter != null)
                    {
                        String extension;
                        extension = Path.GetExtension(parameter.AsString());
                        if(extension.Contains(".dwg") || extension.Contains(".dxf") || extension.Contains(".dgn") || extension.Contains(".sat") || extension.Contains(".skp"))
                        {
                            return RenderNodeAction.Skip;
                        }
                    }
                }
                return RenderNodeAction.Proceed;
            }
            // An id that resolves to no element in the current document (host or link) is skipped.
            return RenderNodeAction.Skip;
        }
        #endregion
        #region OnElementEnd
        /// <summary>
        /// Pops in the reverse order of OnElementBegin.
        /// </summary>
        public virtual void OnElementEnd(ElementId elementId)
        {
            m_collectedContext.PopCurrent();
            GroupTreeInstance instance = this.m_nodeStack.Pop();
            // A node with items is attached to the enclosing node, or added to the top-level
            // groups when the stack is now empty, and then closed. An empty node is cleaned up and
            // leaves no trace.
            if(instance.HasItems())
            {
                if(this.m_nodeStack.Count == 0)
                {
                    this.m_pGroups.Add(instance.Group());
                }
                else
                {
                    this.m_nodeStack.Peek().AddChild(instance);
                }
                instance.Close();
            }
            else
            {
                instance.CleanUp();
            }
        }
        #endregion
        #region OnFaceBegin
        /// <summary>
        /// Faces are filtered by graphics style only when bounding-box export is off. With it on,
        /// or with no face, every face proceeds.
        /// </summary>
        public virtual RenderNodeAction OnFaceBegin(FaceNode node)
        {
            if(m_exportBoundingBox == false && node != null)
            {
                Face face = node.GetFace();
                if(face != null)
                {
                    ElementId graphicsStyleId = face.GraphicsStyleId;
                    return TestGraphicsStyle(graphicsStyleId);
                }
            }
            return RenderNodeAction.Proceed;
        }
        #endregion
        #region OnFaceEnd
        public virtual void OnFaceEnd(FaceNode node)
        {
        }
        #endregion
        #region OnInstanceBegin
        /// <summary>
        /// When the symbol cannot be resolved, the enclosing node's children are cleared before the
        /// new node is pushed. A new node is pushed in every case so that OnInstanceEnd can pop it.
        /// </summary>
        public virtual RenderNodeAction OnInstanceBegin(InstanceNode node)
        {
            Transform transform = node.GetTransform();
            ElementId symbolId = node.GetSymbolId();
            Element symbol = GetElement(symbolId);
            if(symbol == null)
            {
                this.m_nodeStack.Peek().ClearChildren();
            }
            GroupTreeInstance instance = new GroupTreeInstance(symbol, transform);
            this.m_nodeStack.Push(instance);
            m_collectedContext.PushCurrent(symbol);
            ElementExportContext context = m_collectedContext.PeekCurrent();
            // The key comes from the collector context of the symbol just pushed, and a null
            // context means no key.
            int? instanceKey = null;
            if(context != null)
            {
                instanceKey = context.GetInstanceKey();
            }
            GroupTreeInstance existing = null;
            // Reuse is limited to family symbols. If a node built earlier exists for the same key,
            // its content is shared, the walk into this instance is skipped, and m_usingExisting
            // tells OnInstanceEnd not to cache it again.
            if(instanceKey.HasValue && symbol is FamilySymbol)
            {
                if(m_instanceData.TryGetValue(instanceKey.Value, out existing))
                {
                    instance.SetContent(existing);
                    m_usingExisting = true;
                    return RenderNodeAction.Skip;
                }
            }
            // Reached only when nothing is reused. The instance starts from the blank material,
            // and the flag is reset.
            ClearMaterials();
            m_usingExisting = false;
            return RenderNodeAction.Proceed;
        }
        #endregion
        #region OnInstanceEnd
        public virtual void OnInstanceEnd(InstanceNode node)
        {
            ElementId symbolId = node.GetSymbolId();
            Element symbol = GetElement(symbolId);
            // The context is read before PopCurrent, because popping removes it from the
            // collector's top.
            ElementExportContext context = m_collectedContext.PeekCurrent();
            m_collectedContext.PopCurrent();
            GroupTreeInstance instance = this.m_nodeStack.Pop();
            // As in OnElementEnd, a node with items goes to its parent, which must exist because
            // an instance is always nested in an element node.
            if(instance.HasItems())
            {
                this.m_nodeStack.Peek().AddChild(instance);
                instance.Close();
                // A node is cached for reuse only if it was walked rather than reused, belongs to
                // a family symbol, has a context, and contains no light. Its content must also not
                // be cut by a section box. Later instances with the same key then skip their walk.
                if(m_usingExisting == false && symbol is FamilySymbol && context != null && context.HasLight() == false)
                {
                    int? instanceKey = context.GetInstanceKey();
                    if(instanceKey.HasValue && m_bSectionBox == false)
                    {
                        m_instanceData.Add(context.GetInstanceKey().Value, instance);
                    }
                }
            }
            else
            {
                instance.CleanUp();
            }
            // The enclosing instance, if any, is being walked, not reused.
            m_usingExisting = false;
        }
        #endregion
        #region OnLinkBegin
        /// <summary>
        /// From here on, GetElement resolves ids in the linked document. The style cache is emptied
        /// because its ids belonged to the previous document, and the link's transform is placed on
        /// the node currently on top of the stack.
        /// </summary>
        public virtual RenderNodeAction OnLinkBegin(LinkNode node)
        {
            this.m_linkDocument = node.GetDocument();
            m_stylesToSkip.Clear();
            Transform transform = node.GetTransform();
            m_nodeStack.Peek().SetTransform(transform);
            return RenderNodeAction.Proceed;
        }
        #endregion
        #region OnLinkEnd
        public virtual void OnLinkEnd(LinkNode node)
        {
            // Back in the document holding the link: the host, or the linked model of a nested link.
            Document outer = m_nodeStack.Peek().Group().GetElementInfo().GetDocument();
            // The host document is represented by a null m_linkDocument, so GetElement falls back
            // to m_document.
            this.m_linkDocument = outer == m_document ? null : outer;
            // Cleared again so that style results cached for the linked document's ids are not
            // applied to the outer one.
            m_stylesToSkip.Clear();
        }
        #endregion
        #region OnLight
        /// <summary>
        /// Flags the current context as containing a light, which keeps OnInstanceEnd from caching
        /// the enclosing instance for reuse.
        /// </summary>
        public virtual void OnLight(LightNode node)
        {
            m_collectedContext.PeekCurrent()?.SetHasLight();
        }
        #endregion
        #region OnRPC
        public virtual void OnRPC(RPCNode node)
        {
        }
        #endregion
        #region OnMaterial
        /// <summary>
        /// Sets the material used for the geometry that follows. Consecutive nodes with the same id
        /// return at once without another lookup.
        /// </summary>
        public virtual void OnMaterial(MaterialNode node)
        {
            Material material;
            ElementId materialId = node.MaterialId;
            if(materialId == m_currentMaterialId)
            {
                return;
            }
            material = null;
            if(materialId != ElementId.InvalidElementId)
            {
                material = GetMaterial(materialId);
                // An id that does not resolve to a Material is treated as invalid, so the geometry
                // falls back to the blank material.
                if(material == null)
                {
                    materialId = ElementId.InvalidElementId;
                }
            }
            this.m_currentMaterialId = materialId;
            StateDictionary states = ExporterStates.GetStates();
            // A null material returns the blank material. Only a real material with no existing
            // data returns null and leads to creation below.
            MaterialData info = states.GetLcMaterial(material);
            m_currentMaterial = info;
            if(info == null)
            {
                Asset asset;
                asset = null;
                // An appearance override on the node takes precedence. Otherwise the node's
                // appearance is used only when the material has an appearance asset, and the asset
                // is null in all other cases.
                if(node.HasOverriddenAppearance)
                {
                    asset = node.GetAppearanceOverride();
                }
                else if(material != null && material.AppearanceAssetId != ElementId.InvalidElementId)
                {
                    asset = node.GetAppearance();
                }
                m_currentMaterial = states.CreateLcMaterial(material, asset);
            }
        }
        #endregion
        #region OnCurve
        public virtual RenderNodeAction OnCurve(CurveNode node)
        {
            return RenderNodeAction.Proceed;
        }
        #endregion
        #region OnPolyline
        public virtual RenderNodeAction OnPolyline(PolylineNode node)
        {
            return RenderNodeAction.Proceed;
        }
        #endregion
        #region OnPoint
        /// <summary>
        /// Points are never exported. Curves and polylines proceed, but nothing is recorded for
        /// them in this context.
        /// </summary>
        public virtual RenderNodeAction OnPoint(PointNode node)
        {
            return RenderNodeAction.Skip;
        }
        #endregion
        #region OnText
        public virtual void OnText(TextNode node)
        {
        }
        #endregion
        #region Initialise
        /// <summary>
        /// Resets per-export state: no section box, and element lookups start in the host document.
        /// </summary>
        private void Initialise()
        {
            m_bSectionBox = false;
            m_linkDocument = null;
        }
        #endregion
        #region ClearMaterials
        /// <summary>
        /// Sets the id to invalid together with the blank material. A following OnMaterial with an
        /// invalid id then hits the same-id shortcut and keeps the blank material.
        /// </summary>
        private void ClearMaterials()
        {
            m_currentMaterialId = ElementId.InvalidElementId;
            StateDictionary states = ExporterStates.GetStates();
            m_currentMaterial = states.GetLcMaterial(null);
        }
        #endregion
        #region GetMaterial
        /// <summary>
        /// Returns null for the invalid id or for an element that is not a Material. Lookups go
        /// through GetElement, so they use the linked document while inside a link.
        /// </summary>
        private Material GetMaterial(ElementId id)
        {
            if(id == ElementId.InvalidElementId)
            {
                return null;
            }
            return GetElement(id) as Material;
        }
        #endregion
        #region TestGraphicsStyle
        /// <summary>
        /// The result is cached per style id of the document walked (host or link), including ids
        /// that resolve to no style, which are cached as not hidden. Later faces with the same
        /// style skip the document lookup.
        /// </summary>
        private RenderNodeAction TestGraphicsStyle(ElementId graphicsStyleId)
        {
            Boolean hidden = false;
            if(m_stylesToSkip.TryGetValue(graphicsStyleId, out hidden) == false)
            {
                GraphicsStyle style = GetElement(graphicsStyleId) as GraphicsStyle;
                if(style != null)
                {
                // hidden starts false, so this is just the category test: a style whose category
                // name is exactly "Box" is skipped.
                hidden = hidden || style.GraphicsStyleCategory.Name == "Box";
                }
                m_stylesToSkip.Add(graphicsStyleId, hidden);
            }
            return hidden?RenderNodeAction.Skip : RenderNodeAction.Proceed;
        }
        #endregion
        #region GetElement
        /// <summary>
        /// Every id lookup in this class goes through here, so ids are read in the linked model
        /// while one is being walked and in the host document otherwise.
        /// </summary>
        private Element GetElement(ElementId id)
        {
            Document link_doc = m_linkDocument;
            if(link_doc != null)
            {
                return link_doc.GetElement(id);
            }
            else
            {
                return m_document.GetElement(id);
            }
        }
        #endregion
        #region Dispose
        /// <summary>
        /// Holds no unmanaged resources of its own. Cached instances are released in Finish
        /// instead.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }
        #endregion
        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// The host document being exported. Start requires it, and GetElement falls back to it.
        /// </summary>
        Document                              m_document;
        /// <summary>
        /// The optional selection that limits which host elements are exported.
        /// </summary>
        ElementSet                          m_elemSet;
        /// <summary>
        /// Top-level groups collected by OnElementEnd. Start requires this list.
        /// </summary>
        List<GroupTree>                     m_pGroups;
        /// <summary>
        /// Per-element context stack, pushed and popped in step with m_nodeStack.
        /// </summary>
        ExportContextCollector              m_collectedContext;
        /// <summary>
        /// When false, import instances whose symbol names CAD file extensions are skipped.
        /// </summary>
        Boolean                             m_exportLinkedCAD;
        /// <summary>
        /// When true, faces bypass the graphics style test.
        /// </summary>
        Boolean                             m_exportBoundingBox;
        Boolean                             m_exportElementIds;
        /// <summary>
        /// When set, instance content is not cached for reuse.
        /// </summary>
        Boolean                             m_bSectionBox;
        /// <summary>
        /// The material id applied last. OnMaterial uses it to skip repeated ids.
        /// </summary>
        ElementId                           m_currentMaterialId;
        MaterialData                        m_currentMaterial;
        /// <summary>
        /// Open group nodes: one per element or instance being walked, with the innermost on top.
        /// </summary>
        Stack<GroupTreeInstance>            m_nodeStack;
        /// <summary>
        /// True while the instance on top reuses cached content, so OnInstanceEnd does not cache it
        /// again.
        /// </summary>
        Boolean                             m_usingExisting;
        /// <summary>
        /// Nodes that can be reused, keyed by the collector's instance key. They are disposed and
        /// cleared in Finish.
        /// </summary>
        Dictionary<int, GroupTreeInstance>  m_instanceData;
        /// <summary>
        /// The linked document being walked, or null while in the host.
        /// </summary>
        Document                              m_linkDocument;
        unsafe NativeScene*                   m_scene;
        /// <summary>
        /// Graphics style id mapped to whether faces with that style are skipped, valid only for
        /// the document currently being walked.
        /// </summary>
        Dictionary<ElementId, Boolean>      m_stylesToSkip;
    }
    #endregion
}
