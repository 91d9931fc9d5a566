/*
 * Turns gathered element geometry and properties into scene nodes through a native library. The
 * Parse methods turn each host geometry object into geometry nodes. Solids are split by face
 * material and triangulated, meshes keep their own material, and curves and polylines become line
 * segments. Nested symbol instances become transformed child trees. KeepGeometry stores each node
 * and frees its temporary holder. Build walks a tree once, naming its group and attaching
 * transform, property, id, hyperlink, GUID and room attributes, with most tabs taken from the
 * export's shared StateDictionary. LayerGroupTree files each built element group under per-level
 * category, family and type groups, making each group once per key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace ZalneRex
{
    /// <summary>
    /// The rest of GroupTree: reading an element's geometry objects directly, and building the
    /// tree into scene nodes.
    /// </summary>
    public partial class GroupTree
    {
        /// <summary>
        /// A solid gives one geometry node per material of its faces.
        /// </summary>
        private unsafe void ParseSolid(Solid pSolid, Element element, [MarshalAs(UnmanagedType.U1)] Boolean isroomgeom)
        {
            // Faces are grouped by the integer value of their material id, so each group needs
            // only one geometry node, and the first face's material stands for the whole group.
            foreach (IGrouping<int, Face> faces in pSolid.Faces.Cast<Face>().GroupBy(f => f.MaterialElementId.IntegerValue))
            {
                NwGeom* geom = Module1.NwGeomCreate(MaterialOf(faces.First().MaterialElementId, element));
                foreach (Face face in faces)
                {
                    Mesh mesh = face.Triangulate();
                    // A face whose Triangulate gives null adds nothing, but the group's node is
                    // still kept by KeepGeometry below.
                    if (mesh != null)
                        ParseMeshCommon(mesh, Module1.NwGeomGetStream(geom));
                }
                KeepGeometry(geom, isroomgeom);
            }
        }

        private void ParseMesh(Mesh pMesh, Element element, [MarshalAs(UnmanagedType.U1)] Boolean isroomgeom)
        {
            AddMesh(pMesh, pMesh.MaterialElementId, element, isroomgeom);
        }

        private unsafe void ParseCurve(Curve pCurve, Element element, [MarshalAs(UnmanagedType.U1)] Boolean isroomgeom)
        {
            // Tessellate gives points along the curve, and AddLines draws them as consecutive
            // segments.
            AddLines(pCurve.Tessellate(), element, isroomgeom);
        }

        private unsafe void ParsePolyLine(PolyLine pPolyLine, Element element, [MarshalAs(UnmanagedType.U1)] Boolean isroomgeom)
        {
            AddLines(pPolyLine.GetCoordinates(), element, isroomgeom);
        }

        /// <summary>
        /// The geometry of a nested symbol goes into a child group under the instance's transform.
        /// </summary>
        private unsafe void ParseGeometryInstance(GeometryInstance pInstance, Element element, [MarshalAs(UnmanagedType.U1)] Boolean isroomgeom)
        {
            GroupTree child = new GroupTree(element, GroupTreeType.Default);
            child.AddToLevel(false);
            LcNwcTransform cell;
            // The transform attribute lives only across the SetTransform call and is destroyed
            // right after it.
            cell.data_object = Module1.CreateTransform(pInstance.Transform);
            child.SetTransform(&cell);
            Module1.LiNwcAttributeDestroy(cell.data_object);
            child.ParseGeometry(element.Document, pInstance.GetSymbolGeometry(), isroomgeom);
            // An instance whose symbol yields no geometry and no nested groups leaves no empty
            // child behind.
            if (child.m_geoms.Count > 0 || child.m_groups.Count > 0)
                m_groups.Add(child);
            else
                child.Dispose();
        }

        private MaterialData MaterialOf(ElementId materialId, Element element)
        {
            StateDictionary states = ExporterStates.GetStates();
            Material material = null;
            // A null or invalid id, or an id that does not resolve to a Material, falls through to
            // GetLcMaterial(null).
            if (materialId != null && materialId != ElementId.InvalidElementId)
                material = element.Document.GetElement(materialId) as Material;
            if (material == null)
                return states.GetLcMaterial(null);
            // A material is looked up in the shared state first and is only created when no entry
            // exists yet.
            return states.GetLcMaterial(material) ?? states.CreateLcMaterial(material, null);
        }

        /// <summary>
        /// Room geometry is written hidden, so the room's volume does not cover what is in it.
        /// </summary>
        private unsafe void AddMesh(Mesh mesh, ElementId materialId, Element element, Boolean isroomgeom)
        {
            NwGeom* geom = Module1.NwGeomCreate(MaterialOf(materialId, element));
            ParseMeshCommon(mesh, Module1.NwGeomGetStream(geom));
            KeepGeometry(geom, isroomgeom);
        }

        private unsafe void AddLines(IList<XYZ> points, Element element, Boolean isroomgeom)
        {
            // At least two points are needed to form a segment.
            if (points == null || points.Count < 2)
                return;
            NwGeom* geom = Module1.NwGeomCreate(MaterialOf(null, element));
            // The native stream handle is read as a 64-bit value from the start of the holder's
            // stream cell.
            long stream = *(long*)Module1.NwGeomGetStream(geom);
            Module1.LiNwcGeometryStreamBegin(stream, 1u);
            // Each neighbouring pair of points is written as its own segment, so inner points are
            // sent twice. For example, 4 points give 3 segments and 6 vertices.
            for (int i = 0; i + 1 < points.Count; i++)
            {
                Module1.LiNwcGeometryStreamLineVertex(stream, points[i].X, points[i].Y, points[i].Z);
                Module1.LiNwcGeometryStreamLineVertex(stream, points[i + 1].X, points[i + 1].Y, points[i + 1].Z);
            }
            // The stream is ended here, before KeepGeometry tears down the holder.
            Module1.LiNwcGeometryStreamEnd(stream);
            KeepGeometry(geom, isroomgeom);
        }

        private unsafe void KeepGeometry(NwGeom* geom, Boolean isroomgeom)
        {
            if (isroomgeom)
                Module1.LiNwcNodeSetHidden(geom->node, true);
            // The node is wrapped in a handle before the holder goes away. NwGeomDestroy then
            // closes any open stream, calls LiNwcNodeDestroy on the holder's pointer and clears
            // it. The 16-byte holder itself is freed last.
            LcNwcNode node;
            node.data_object = geom->node;
            m_geoms.Add(new NwcNodeHandle(&node));
            Module1.NwGeomDestroy(geom);
            Module1.delete((void*)geom, 0x10UL);
        }

        /// <summary>
        /// Builds this tree into a scene group: name, class name, transform, the element's
        /// attributes, then its children and geometry. A tree shared by copies of one symbol is
        /// built once and its group added under each copy. An empty tree gives null.
        /// </summary>
        internal unsafe LcNwcNode__Handle* Build(Boolean exportElementIds)
        {
            // Later calls return the group made by the first call, without adding attributes or
            // children again.
            if (m_node != null)
                return *(LcNwcNode__Handle**)m_node.Instance();
            // An empty tree leaves m_node null, so a later call checks it again.
            if (m_groups.Count == 0 && m_geoms.Count == 0)
                return null;
            m_node = new NwcGroupHandle();
            LcNwcNode__Handle* node = *(LcNwcNode__Handle**)m_node.Instance();
            // Instance trees and all other trees get different internal class names.
            SetNames(node, m_info.GetName(), BuildPublicClassname(), m_type == GroupTreeType.Instance ? "LcRevitInstance" : "LcRevitGroup");
            if (m_transform != null)
                Module1.LiNwcNodeAddAttribute(node, *(LcNwcAttribute__Handle**)m_transform.Instance());
            Document doc = m_info.GetDocument();
            // When the document is null or no element has the stored id, the group gets no element
            // attributes.
            Element element = doc?.GetElement(new ElementId(m_info.GetId()));
            if (element != null)
                AddElementAttributes(node, element, exportElementIds);
            foreach (GroupTree group in m_groups)
            {
                // Children are built recursively, and empty ones (null) are skipped. Child groups
                // are added before this tree's own geometry nodes.
                LcNwcNode__Handle* child = group.Build(exportElementIds);
                if (child != null)
                    Module1.LiNwcGroupAddNode((LcNwcGroup__Handle*)node, child);
            }
            foreach (NwcNodeHandle geom in m_geoms)
                Module1.LiNwcGroupAddNode((LcNwcGroup__Handle*)node, *(LcNwcNode__Handle**)geom.Instance());
            // Keeps this tree, whose handles hold the native nodes used above, from being
            // collected before the native calls finish.
            GC.KeepAlive(this);
            return node;
        }

        internal static unsafe void SetNames(LcNwcNode__Handle* node, string name, string className, string internalName)
        {
            // An empty name leaves the node unnamed, and an empty className skips the class name
            // entirely, internal name included.
            if (!String.IsNullOrEmpty(name))
            {
                fixed (char* text = name)
                    Module1.LiNwcNodeSetName(node, text);
            }
            if (!String.IsNullOrEmpty(className))
            {
                fixed (char* user = className)
                fixed (char* intern = internalName)
                    Module1.LiNwcNodeSetClassName(node, user, intern);
            }
        }

        /// <summary>
        /// The element's property tabs, its element id, the tabs of the elements it refers to,
        /// its hyperlinks, its GUID and its rooms.
        /// </summary>
        private unsafe void AddElementAttributes(LcNwcNode__Handle* node, Element element, Boolean exportElementIds)
        {
            StateDictionary states = ExporterStates.GetStates();
            NwProperties props = states.GetNwProperties(element);
            m_sub_properties = new List<PropertyAttribute>();
            // The Element tab is kept apart in m_properties so that it comes first among the
            // attributes added below.
            foreach (KeyValuePair<string, List<NamedData>> tab in props.GetTabs())
            {
                PropertyAttribute attribute = NwProperties.BuildTab(tab.Key, tab.Value);
                if (tab.Key == NwProperties.ElementTab)
                    m_properties = attribute;
                else
                    m_sub_properties.Add(attribute);
            }
            if (exportElementIds)
            {
                // The Element ID tab holds a single Int32 datum named "Value"; the temporary data
                // is destroyed once AddDatum has been given it.
                m_ele_properties = new PropertyAttribute();
                LcNwcAttribute__Handle* ids = m_ele_properties.Instance()->data_object;
                fixed (char* tab = "Element ID")
                fixed (char* intern = "LcRevitId")
                    Module1.LiNwcAttributeSetClassName(ids, tab, intern);
                NativeNwcData value;
                value.data_object = Module1.LiNwcDataCreate();
                Module1.LiNwcDataSetInt32(value.data_object, element.Id.IntegerValue);
                NwProperties.AddDatum(ids, "Value", "lcldrevit_elementid", value.data_object);
                Module1.LiNwcDataDestroy(value.data_object);
            }
            m_sub_ele_properties = new List<PropertyAttribute>();
            // For each referenced element, such as a host or type, only that element's Element tab
            // data is shown. A reference with no such data is skipped unless it is forced. Tabs
            // are cached by document, element id and tab name, so elements sharing one type share
            // one tab attribute.
            foreach (ElementItem item in props.GetElemIds())
            {
                Element referenced = element.Document.GetElement(item.m_id);
                if (referenced == null)
                    continue;
                NwProperties refProps = states.GetNwProperties(referenced);
                List<NamedData> data = refProps.GetTabs().Where(t => t.Key == NwProperties.ElementTab).SelectMany(t => t.Value).ToList();
                if (data.Count > 0 || item.m_force)
                    m_sub_ele_properties.Add(states.CachedTab(Tuple.Create(referenced.Document, referenced.Id.IntegerValue, item.m_property_name), () => NwProperties.BuildTab(item.m_property_name, data)));
            }
            // Attributes go on in this order: element tab, element id tab, other tabs, then
            // referenced-element tabs. A null element tab or a missing id tab is skipped.
            foreach (PropertyAttribute attribute in new[] { m_properties, m_ele_properties }.Concat(m_sub_properties).Concat(m_sub_ele_properties))
            {
                if (attribute != null)
                    Module1.LiNwcNodeAddAttribute(node, attribute.Instance()->data_object);
            }
            // The state gives a URL attribute for the element's collected addresses; when it
            // returns null, no hyperlink is added.
            NwcUrlAttributeHandle urls = states.GetUrlAttribute(props.GetURLs());
            if (urls != null)
            {
                m_hyperlink = new NwcUrlAttributeHandle(urls.Instance());
                Module1.LiNwcNodeAddAttribute(node, *(LcNwcAttribute__Handle**)m_hyperlink.Instance());
            }
            Guid guid = NwProperties.ExportGuid(element);
            LcNwcGuid cell;
            // The GUID string is parsed by the native side, and the temporary GUID is destroyed
            // once a handle wraps it.
            fixed (char* text = guid.ToString())
                cell.data_object = Module1.LiNwcGuidCreate(text);
            m_guid = new NwcGuidHandle(&cell);
            Module1.LiNwcGuidDestroy(cell.data_object);
            Module1.LiNwcNodeSetGuid(node, *(LcNwcGuid__Handle**)m_guid.Instance());
            AddRoomAttributes(node, element, states);
        }

        private unsafe void AddRoomAttributes(LcNwcNode__Handle* node, Element element, StateDictionary states)
        {
            m_room_attributes = new List<TypeRoomAttribute>();
            FamilyInstance instance = element as FamilyInstance;
            if (instance != null)
            {
                // The rooms read up front are the host's; an instance in a linked model shows its own.
                if (instance.Room != null && element.Document != states.Document)
                    m_room_attributes.Add(new TypeRoomAttribute { name = instance.Room.Name, type = RoomRelation.InRoom, attribute = RoomTab(states, instance.Room, "Room") });
                else if (instance.Room != null)
                {
                    RoomAttributes room = states.GetRoomAttribute(instance.Room.Id.IntegerValue);
                    if (room != null && room.Attributes != null)
                        m_room_attributes.Add(new TypeRoomAttribute { name = room.Name, type = RoomRelation.InRoom, attribute = new PropertyAttribute(room.Attributes.Instance()) });
                }
                if (instance.FromRoom != null)
                    m_room_attributes.Add(new TypeRoomAttribute { name = instance.FromRoom.Name, type = RoomRelation.FromRoom, attribute = RoomTab(states, instance.FromRoom, "From Room") });
                if (instance.ToRoom != null)
                    m_room_attributes.Add(new TypeRoomAttribute { name = instance.ToRoom.Name, type = RoomRelation.ToRoom, attribute = RoomTab(states, instance.ToRoom, "To Room") });
            }
            // Bounding rooms are read only for elements in the export's own document. A room id
            // that does not resolve is skipped without using up a number. For example, with three
            // bounding rooms where the second fails to resolve, the tabs are "Around Room" and
            // "Around Room 2".
            IEnumerable<RoomAttributes> around = states.GetRoomAttributes(element.Id.IntegerValue);
            if (around != null && element.Document == states.Document)
            {
                int n = 0;
                foreach (RoomAttributes room in around)
                {
                    Room roomElement = element.Document.GetElement(new ElementId(states.GetRoomId(room))) as Room;
                    if (roomElement != null)
                        m_room_attributes.Add(new TypeRoomAttribute { name = room.Name, type = RoomRelation.AroundRoom, attribute = RoomTab(states, roomElement, ++n == 1 ? "Around Room" : "Around Room " + n) });
                }
            }
            // Room tabs are added after the GUID, in the order gathered: in, from, to, then
            // around.
            foreach (TypeRoomAttribute room in m_room_attributes)
                Module1.LiNwcNodeAddAttribute(node, room.attribute.Instance()->data_object);
        }

        private static PropertyAttribute RoomTab(StateDictionary states, Room room, string tab)
        {
            // The cache key includes the tab name, so the same room seen as "From Room" and as "To
            // Room" gives two separate tabs.
            return states.CachedTab(Tuple.Create(room.Document, room.Id.IntegerValue, tab), () => states.BuildRoomAttribute(room, tab));
        }
    }

    /// <summary>
    /// The level layers: a layer per level, holding category, family and type groups, with each
    /// element's group under its type.
    /// </summary>
    public partial class LayerGroupTree
    {
        internal unsafe LcNwcNode__Handle* BuildLayer()
        {
            // The layer group is made and flagged as a layer only on the first call; later calls
            // reuse it.
            if (m_node == null)
            {
                m_node = new NwcGroupHandle();
                LcNwcNode__Handle* layer = *(LcNwcNode__Handle**)m_node.Instance();
                SetNames(layer, GetElementInfo().GetName(), "Level", "LcRevitLayer");
                Module1.LiNwcGroupSetLayer((LcNwcGroup__Handle*)layer, true);
            }
            return *(LcNwcNode__Handle**)m_node.Instance();
        }

        /// <summary>
        /// Puts an element's group under its category, family and type groups in this layer,
        /// making them as they are first needed.
        /// </summary>
        internal unsafe void AddElement(GroupTree tree, Boolean exportElementIds)
        {
            // The element group is built first, so an empty tree creates no category, family or
            // type groups.
            LcNwcNode__Handle* node = tree.Build(exportElementIds);
            if (node == null)
                return;
            ElementInfo info = tree.GetElementInfo();
            // Null names become empty, and an empty level is skipped. For example, category
            // "Walls", no family and type "Generic" gives layer, then Walls, then Generic, with
            // keys "Walls" and "Walls\n\nGeneric".
            string category = info.GetCategory() ?? "";
            string family = info.GetFamily() ?? "";
            string type = info.GetTypeName() ?? "";
            LcNwcNode__Handle* parent = BuildLayer();
            if (category.Length > 0)
                parent = Subgroup(m_categories, category, parent, category, category, "LcRevitCategory");
            // Keys carry the names above them joined by newlines, so one family name under two
            // categories gives two groups. The class name joins the parts with "/", for example
            // "Walls/Basic Wall".
            if (family.Length > 0)
                parent = Subgroup(m_families, category + "\n" + family, parent, family, Module1.JoinNames(category, family), "LcRevitFamily");
            if (type.Length > 0)
                parent = Subgroup(m_types, category + "\n" + family + "\n" + type, parent, type, Module1.JoinNames(category, Module1.JoinNames(family, type)), "LcRevitType");
            Module1.LiNwcGroupAddNode((LcNwcGroup__Handle*)parent, node);
        }

        private static unsafe LcNwcNode__Handle* Subgroup(SortedDictionary<string, NwcGroupHandle> map, string key, LcNwcNode__Handle* parent, string name, string className, string internalName)
        {
            NwcGroupHandle group;
            // A group is created and attached to parent only the first time its key is seen. Later
            // calls return that group and ignore the parent passed in.
            if (!map.TryGetValue(key, out group))
            {
                group = new NwcGroupHandle();
                SetNames(*(LcNwcNode__Handle**)group.Instance(), name, className, internalName);
                Module1.LiNwcGroupAddNode((LcNwcGroup__Handle*)parent, *(LcNwcNode__Handle**)group.Instance());
                map.Add(key, group);
            }
            return *(LcNwcNode__Handle**)group.Instance();
        }
    }
}
