using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Visual;

namespace ZalneRex
{
    partial class MaterialParams
    {
        [return: MarshalAs(UnmanagedType.U1)]
        private static unsafe Boolean AddParam(String value, NativeNwcData* pData)
        {
            if (value == null)
            {
                return false;
            }
            fixed (char* text = value)
            {
                Module1.LiNwcDataSetWideString(pData->data_object, text);
            }
            return true;
        }

        /// <summary>
        /// Writes the readable fields of an object (a material) into a property attribute, one
        /// datum each, set through the AddParam overload of the field's type. Element ids are
        /// written as the name of the element they name (the object's own id as a number);
        /// fields that give no value are left out.
        /// </summary>
        public static unsafe void AddParams(Object obj, List<Field> fields, Document doc, LcNwcPropertyAttribute* into)
        {
            foreach (Field field in fields)
            {
                Object value;
                try
                {
                    value = field.m_method.Invoke(obj, null);
                }
                catch (System.Reflection.TargetInvocationException)
                {
                    continue;
                }
                if (value == null)
                {
                    continue;
                }
                NativeNwcData data;
                data.data_object = Module1.LiNwcDataCreate();
                Boolean added;
                if (value is ElementId)
                {
                    Element named = doc.GetElement((ElementId)value);
                    added = AddParam(named as FillPatternElement, &data);
                    if (!added && named != null)
                    {
                        added = named == obj ? AddParam(named.Id.IntegerValue, &data) : AddParam(named.Name, &data);
                    }
                }
                else if (value is Color)
                {
                    Color color = (Color)value;
                    added = AddParam(color.Red + "," + color.Green + "," + color.Blue, &data);
                }
                else
                {
                    switch (field.m_type)
                    {
                        case LtNwcDataType__tag.LcNwcDataType_kBoolean__3: added = AddParam((Boolean)value, &data); break;
                        case LtNwcDataType__tag.LcNwcDataType_kInt32__3: added = AddParam((Int32)value, &data); break;
                        case LtNwcDataType__tag.LcNwcDataType_kDouble__3: added = AddParam((Double)value, &data); break;
                        case LtNwcDataType__tag.LcNwcDataType_kString__3: added = AddParam((String)value, &data); break;
                        case LtNwcDataType__tag.LcNwcDataType_kEnum__3: added = AddParam(value.ToString(), &data); break;
                        default: added = false; break;
                    }
                }
                if (added)
                {
                    NwProperties.AddDatum(into->data_object, field.m_name, "lcldrevit_field_" + field.m_name, data.data_object);
                }
                Module1.LiNwcDataDestroy(data.data_object);
            }
        }
    }

    partial class ExportContext
    {
        public unsafe ExportContext(Document document, NativeScene* scene, List<GroupTree> groups, ElementSet elemSet, Boolean exportLinkedCAD, Boolean exportBoundingBox, Boolean exportElementIds)
        {
            m_document = document;
            m_scene = scene;
            m_pGroups = groups;
            m_elemSet = elemSet;
            m_exportLinkedCAD = exportLinkedCAD;
            m_exportBoundingBox = exportBoundingBox;
            m_exportElementIds = exportElementIds;
            m_collectedContext = new ExportContextCollector();
            m_nodeStack = new Stack<GroupTreeInstance>();
            m_instanceData = new Dictionary<int, GroupTreeInstance>();
            m_stylesToSkip = new Dictionary<ElementId, Boolean>();
            Initialise();
            ClearMaterials();
        }

        /// <summary>
        /// Copies of a family are not shared while the view cuts the model with a section box,
        /// since each copy may be cut differently.
        /// </summary>
        public virtual RenderNodeAction OnViewBegin(ViewNode node)
        {
            View3D view = m_document.GetElement(node.ViewId) as View3D;
            m_bSectionBox = view != null && view.IsSectionBoxActive;
            ExporterStates.GetStates().SetActiveView(view);
            return RenderNodeAction.Proceed;
        }

        /// <summary>
        /// The triangles go into the open node's stream for the current material.
        /// </summary>
        public virtual unsafe void OnPolymesh(PolymeshTopology node)
        {
            LcNwcGeometryStream* stream = m_nodeStack.Peek().AddGeometry(m_currentMaterial);
            long handle = *(long*)stream;
            IList<XYZ> points = node.GetPoints();
            Module1.LiNwcGeometryStreamBegin(handle, 0u);
            foreach (PolymeshFacet facet in node.GetFacets())
            {
                foreach (int index in new int[] { facet.V1, facet.V2, facet.V3 })
                {
                    XYZ p = points[index];
                    Module1.LiNwcGeometryStreamTriangleVertex(handle, p.X, p.Y, p.Z);
                }
            }
            Module1.LiNwcGeometryStreamEnd(handle);
        }

        public virtual void OnLineSegment(LineSegment segment)
        {
            WriteLines(new List<XYZ> { segment.StartPoint, segment.EndPoint });
        }

        public virtual void OnPolylineSegments(PolylineSegments segments)
        {
            WriteLines(segments.GetVertices());
        }

        /// <summary>
        /// Lines between consecutive points go into the open node's stream for the current
        /// material.
        /// </summary>
        private unsafe void WriteLines(IList<XYZ> points)
        {
            if (points.Count < 2)
            {
                return;
            }
            long handle = *(long*)m_nodeStack.Peek().AddGeometry(m_currentMaterial);
            Module1.LiNwcGeometryStreamBegin(handle, 1u);
            for (int i = 0; i + 1 < points.Count; i++)
            {
                Module1.LiNwcGeometryStreamLineVertex(handle, points[i].X, points[i].Y, points[i].Z);
                Module1.LiNwcGeometryStreamLineVertex(handle, points[i + 1].X, points[i + 1].Y, points[i + 1].Z);
            }
            Module1.LiNwcGeometryStreamEnd(handle);
        }
    }

    public partial class StateDictionary
    {
        public StateDictionary(Document doc)
        {
            m_materials_by_id = new ElementMap<MaterialData>();
            m_blank_material = new MaterialData();
            m_blank_material.SetId(null, ElementId.InvalidElementId.IntegerValue);
            m_geo_detail = new Options();
            m_instances_by_id = new ElementMap<NwcNodeHandle>();
            m_data_by_id = new ElementMap<NwProperties>();
            m_named_data_by_id = new ElementMap<PerTabProperties>();
            m_fields_properties = new FieldsProperties();
            m_dic_property_attribute = new Dictionary<Object, PropertyAttribute>();
            m_doc_rooms = new Dictionary<int, RoomAttributes>();
            m_around_rooms = new Dictionary<int, List<int>>();
            m_view_list = new List<KeyValuePair<string, IntPtr>>();
            m_url_attributes = new Dictionary<string, NwcUrlAttributeHandle>();
            m_document = doc;
            if (doc != null)
            {
                AddRooms(doc);
            }
        }

        private Document m_document;

        public Document Document
        {
            get { return m_document; }
        }

        public int GetRoomId(RoomAttributes room)
        {
            return m_doc_rooms.First(r => r.Value == room).Key;
        }
        private List<KeyValuePair<string, IntPtr>> m_view_list;
        private Dictionary<string, NwcUrlAttributeHandle> m_url_attributes;

        private void ReleaseStates()
        {
            m_materials_by_id?.Dispose();
            m_materials_by_id = null;
            m_blank_material?.Dispose();
            m_blank_material = null;
            m_instances_by_id?.Dispose();
            m_instances_by_id = null;
            m_data_by_id?.Dispose();
            m_data_by_id = null;
            m_named_data_by_id?.Dispose();
            m_named_data_by_id = null;
            if (m_dic_property_attribute != null)
            {
                foreach (PropertyAttribute attribute in m_dic_property_attribute.Values)
                    attribute.Dispose();
                m_dic_property_attribute = null;
            }
            if (m_doc_rooms != null)
            {
                foreach (RoomAttributes room in m_doc_rooms.Values)
                    room.Dispose();
                m_doc_rooms = null;
            }
            if (m_url_attributes != null)
            {
                foreach (NwcUrlAttributeHandle url in m_url_attributes.Values)
                    url.Dispose();
                m_url_attributes = null;
            }
            if (m_view_list != null)
            {
                unsafe
                {
                    foreach (KeyValuePair<string, IntPtr> view in m_view_list)
                        Module1.LiNwcViewDestroy((LcNwcView__Handle*)view.Value);
                }
                m_view_list = null;
            }
        }

        /// <summary>
        /// A material becomes a scene material (colour, transparency, shininess), an appearance
        /// material built from its appearance asset, and a "Material" property tab with its fields.
        /// The result is cached under the material.
        /// </summary>
        public unsafe MaterialData CreateLcMaterial(Material material, Asset asset)
        {
            if (material == null)
            {
                return m_blank_material;
            }
            MaterialData data = new MaterialData();
            Color color = material.Color;
            LcNwcAttribute__Handle* native = data.Material()->data_object;
            if (color != null && color.IsValid)
            {
                Module1.LiNwcMaterialSetDiffuseColor(native, color.Red / 255.0, color.Green / 255.0, color.Blue / 255.0);
            }
            Module1.LiNwcMaterialSetTransparency(native, material.Transparency / 100.0);
            Module1.LiNwcMaterialSetShininess(native, material.Shininess / 128.0);
            fixed (char* name = material.Name)
            {
                Module1.LiNwcAttributeSetName(native, name);
                Module1.LiNwcAttributeSetName(data.Properties()->data_object, name);
            }
            if (asset != null)
            {
                LcNwcAttribute__Handle* adsk = data.AdskMaterial()->data_object;
                fixed (char* name = asset.Name)
                {
                    Module1.LiNwcAttributeSetName(adsk, name);
                }
                NwProperties.AddString(adsk, "Title", "lcldrevit_appearance_title", asset.Title);
            }
            fixed (char* tab = "Material")
            fixed (char* intern = "LcRevitMaterialProperties")
            {
                Module1.LiNwcAttributeSetClassName(data.Properties()->data_object, tab, intern);
            }
            MaterialParams.AddParams(material, GetFields(material), material.Document, data.Properties());
            data.SetId(material.Name, material.Id.IntegerValue);
            m_materials_by_id.Add(material, data);
            return data;
        }

        /// <summary>
        /// A 3D view as a saved viewpoint: its eye, direction and up vector, perspective or not. A
        /// view without a direction cannot be converted.
        /// </summary>
        public unsafe LcNwcView__Handle* ConvertView3D(View3D view_3d, String created_view_name)
        {
            ViewOrientation3D orientation = view_3d.GetOrientation();
            if (orientation == null || orientation.ForwardDirection.GetLength() == 0.0 || orientation.UpDirection.GetLength() == 0.0)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("the view has no camera direction");
            }
            XYZ eye = orientation.EyePosition;
            XYZ forward = orientation.ForwardDirection;
            XYZ up = orientation.UpDirection;
            LcNwcView__Handle* view;
            fixed (char* name = created_view_name ?? view_3d.Name)
            {
                view = Module1.LiNwcViewCreate(name);
            }
            Module1.LiNwcViewSetCamera(view, eye.X, eye.Y, eye.Z, forward.X, forward.Y, forward.Z, up.X, up.Y, up.Z, view_3d.IsPerspective);
            return view;
        }

        /// <summary>
        /// Views are kept in the order added, filed under the name of their view type.
        /// </summary>
        public unsafe void AddView(LcNwcView__Handle* view, Element view_type)
        {
            string folder = view_type != null ? view_type.Name : "3D Views";
            m_view_list.Add(new KeyValuePair<string, IntPtr>(folder ?? "", (IntPtr)view));
        }

        /// <summary>
        /// Puts the saved viewpoints into the scene, one folder per view type.
        /// </summary>
        public unsafe void WriteViews(NativeScene* scene)
        {
            foreach (IGrouping<string, KeyValuePair<string, IntPtr>> folder in m_view_list.GroupBy(v => v.Key))
            {
                LcNwcView__Handle* node;
                fixed (char* name = folder.Key)
                {
                    node = Module1.LiNwcViewFolderCreate(name);
                }
                foreach (KeyValuePair<string, IntPtr> view in folder)
                {
                    Module1.LiNwcViewFolderAddView(node, (LcNwcView__Handle*)view.Value);
                }
                Module1.LiNwcSceneAddView(scene->data_object, node);
                Module1.LiNwcViewDestroy(node);
            }
        }

        /// <summary>
        /// One URL attribute per address, shared by every node that links there.
        /// </summary>
        public unsafe NwcUrlAttributeHandle GetUrlAttribute(IEnumerable<URLParameter> urls)
        {
            List<URLParameter> list = urls?.ToList();
            if (list == null || list.Count == 0)
            {
                return null;
            }
            string key = string.Join("\n", list.Select(u => u.m_property_name + "\n" + u.m_url));
            NwcUrlAttributeHandle handle;
            if (!m_url_attributes.TryGetValue(key, out handle))
            {
                LcNwcURLAttribute cell;
                cell.data_object = Module1.LiNwcURLAttributeCreate();
                foreach (URLParameter url in list)
                {
                    fixed (char* name = url.m_property_name)
                    fixed (char* address = url.m_url)
                    {
                        Module1.LiNwcURLAttributeAddURL(cell.data_object, name, address);
                    }
                }
                handle = new NwcUrlAttributeHandle(&cell);
                Module1.LiNwcAttributeDestroy(cell.data_object);
                m_url_attributes.Add(key, handle);
            }
            return handle;
        }

        /// <summary>
        /// Reads the rooms of the document: a "Room" tab per room, and for each element bounding a
        /// room, the rooms it bounds.
        /// </summary>
        private unsafe void AddRooms(Document doc)
        {
            foreach (Element element in new FilteredElementCollector(doc).OfClass(typeof(SpatialElement)))
            {
                Room room = element as Room;
                if (room == null)
                {
                    continue;
                }
                int roomId = room.Id.IntegerValue;
                RoomAttributes attributes = new RoomAttributes(room.Name);
                attributes.Attributes = BuildRoomAttribute(room, "Room");
                m_doc_rooms[roomId] = attributes;
                IList<IList<BoundarySegment>> loops = room.GetBoundarySegments(new SpatialElementBoundaryOptions());
                if (loops == null)
                {
                    continue;
                }
                foreach (BoundarySegment segment in loops.SelectMany(l => l))
                {
                    int elementId = segment.ElementId.IntegerValue;
                    List<int> rooms;
                    if (!m_around_rooms.TryGetValue(elementId, out rooms))
                    {
                        rooms = new List<int>();
                        m_around_rooms.Add(elementId, rooms);
                    }
                    if (!rooms.Contains(roomId))
                    {
                        rooms.Add(roomId);
                    }
                }
            }
        }

        /// <summary>
        /// A tab shared by every node that shows it: built once under its key, and handed out as a
        /// new reference each time.
        /// </summary>
        public unsafe PropertyAttribute CachedTab(Object key, Func<PropertyAttribute> build)
        {
            PropertyAttribute cached;
            if (!m_dic_property_attribute.TryGetValue(key, out cached))
            {
                cached = build();
                m_dic_property_attribute.Add(key, cached);
            }
            return new PropertyAttribute(cached.Instance());
        }

        /// <summary>
        /// A tab of the given name with the room's name, number, level and area.
        /// </summary>
        public unsafe PropertyAttribute BuildRoomAttribute(Room room, string tab)
        {
            PropertyAttribute attribute = new PropertyAttribute();
            LcNwcAttribute__Handle* native = attribute.Instance()->data_object;
            fixed (char* name = tab)
            fixed (char* intern = "LcRevitRoom")
            {
                Module1.LiNwcAttributeSetClassName(native, name, intern);
            }
            NwProperties.AddString(native, "Name", "lcldrevit_room_name", room.Name);
            NwProperties.AddString(native, "Number", "lcldrevit_room_number", room.Number);
            Element level = room.Document.GetElement(room.LevelId);
            if (level != null)
            {
                NwProperties.AddString(native, "Level", "lcldrevit_room_level", level.Name);
            }
            NativeNwcData area;
            area.data_object = Module1.LiNwcDataCreate();
            Module1.LiNwcDataSetFloat(area.data_object, room.Area);
            NwProperties.AddDatum(native, "Area", "lcldrevit_room_area", area.data_object);
            Module1.LiNwcDataDestroy(area.data_object);
            return attribute;
        }
    }
}
