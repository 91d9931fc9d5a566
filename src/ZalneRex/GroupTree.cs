/*
 * Builds a tree for one Revit element: each node holds child trees, native geometry node handles,
 * and handles for material, properties, transform, hyperlink and guid. ParseGeometry sends a
 * geometry object to a parser chosen by its runtime type. A geometry element loads the node's
 * material handles from the exporter's material cache and feeds each child object back through
 * ParseGeometry, skipping light sources. Teardown has two layers: ReleaseResources disposes child
 * trees and geometry and then calls DestroyShallow, while DestroyShallow and ClearChildren free
 * this node's own handles without disposing child geometry, so children shared with another tree
 * survive. ChildrenHaveMaterials works out its answer once and keeps it in
 * m_childrenHaveMaterials.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace ZalneRex
{
    public partial class GroupTree : IDisposable
    {
        /// <summary>
        /// Child trees; ReleaseResources disposes them, but DestroyShallow and ClearChildren only
        /// drop or shallow-destroy them.
        /// </summary>
        public List<GroupTree> m_groups;
        /// <summary>
        /// Geometry node handles owned by this node; disposed by ReleaseResources and by
        /// ClearChildren(true).
        /// </summary>
        public List<NwcNodeHandle> m_geoms;
        /// <summary>
        /// Cached result of ChildrenHaveMaterials; null means it has not been worked out yet.
        /// </summary>
        public Nullable<bool> m_childrenHaveMaterials;
        /// <summary>
        /// The three material fields are replaced on every non-empty ParseGeometryElement call and
        /// released by DestroyShallow.
        /// </summary>
        public PropertyAttribute m_material_prop = null;
        public NwcMaterialHandle m_material = null;
        public NwcAutodeskMaterialHandle m_adsk_material = null;

        protected NwcGroupHandle m_node = null;

        private ElementInfo m_info;

        private NwcTransformHandle m_transform = null;

        private PropertyAttribute m_properties;

        private PropertyAttribute m_ele_properties;

        private NwcUrlAttributeHandle m_hyperlink = null;

        private NwcGuidHandle m_guid = null;

        /// <summary>
        /// Read and written through the two AddToLevel overloads; starts true.
        /// </summary>
        private bool m_add_to_level = true;

        /// <summary>
        /// Makes ClearChildren act only once per tree; later calls return at once.
        /// </summary>
        private bool m_content_cleared = false;

        /// <summary>
        /// Set by ParseGeometryElement when the element holds exactly one geometry object.
        /// </summary>
        private bool m_single_item = false;

        private GroupTreeType m_type;

        /// <summary>
        /// Counts point geometry; ParseGeometryElement compares it with its item count. It is never
        /// reset, so counts from earlier calls on the same node add up.
        /// </summary>
        private int m_num_primitives = 0;

        /// <summary>
        /// This list and the two below start null and are disposed entry by entry in
        /// DestroyShallow, which skips them while they are null.
        /// </summary>
        private List<PropertyAttribute> m_sub_properties;

        private List<PropertyAttribute> m_sub_ele_properties;

        private List<TypeRoomAttribute> m_room_attributes;

        /// <summary>
        /// Only the child and geometry lists are created here; every handle stays null until it is
        /// set, and the teardown methods check each one for null.
        /// </summary>
        public GroupTree(Element element, GroupTreeType type)
        {
            m_type = type;
            m_info = new ElementInfo(element);
            m_groups = new List<GroupTree>();
            m_geoms = new List<NwcNodeHandle>();
        }

        private void DisposeCore()
        {
            ReleaseResources();
        }

        /// <summary>
        /// m_groups is copied and set to null before the children are disposed, so the
        /// DestroyShallow call at the end skips its Clear. After this both lists are null and the
        /// tree cannot be parsed or queried again.
        /// </summary>
        private void ReleaseResources()
        {
            if (m_groups != null)
            {
                List<GroupTree> groups = m_groups.ToList();
                m_groups = null;
                foreach (GroupTree group in groups)
                {
                    if (group != null)
                        group.Dispose();
                }
            }

            if (m_geoms != null)
            {
                foreach (NwcNodeHandle geom in m_geoms)
                {
                    if (geom != null)
                        geom.Dispose();
                }
                (m_geoms as IDisposable)?.Dispose();
                m_geoms = null;
            }

            // This node's own handles are released last, after everything below it.
            DestroyShallow();
        }

        /// <summary>
        /// A null object returns without effect. The element is looked up again from m_info's id on
        /// every call. Type tests run in a fixed order: geometry element, solid, curve, instance,
        /// mesh, point, polyline. Any other type throws with its class name. A Point only increases
        /// m_num_primitives.
        /// </summary>
        public void ParseGeometry(Document doc, GeometryObject pGeom, [MarshalAs(UnmanagedType.U1)] Boolean isroomgeom)
        {
            if (pGeom == null)
                return;

            Element element = doc.GetElement(new ElementId(m_info.GetId()));

            GeometryElement pElement = (pGeom as GeometryElement);

            if (pElement != null)
            {
                ParseGeometryElement(pElement, element, isroomgeom);
            }
            else
            {
                Solid pSolid = (pGeom as Solid);

                if (pSolid != null)
                {
                    ParseSolid(pSolid, element, isroomgeom);
                }
                else
                {
                    Curve pCurve = (pGeom as Curve);

                    if (pCurve != null)
                    {
                        ParseCurve(pCurve, element, isroomgeom);
                    }
                    else
                    {
                        GeometryInstance pInstance = (pGeom as GeometryInstance);

                        if (pInstance != null)
                        {
                            ParseGeometryInstance(pInstance, element, isroomgeom);
                        }
                        else
                        {
                            Mesh pMesh = (pGeom as Mesh);

                            if (pMesh != null)
                            {
                                ParseMesh(pMesh, element, isroomgeom);
                            }
                            else
                            {
                                Point pPoint = (pGeom as Point);

                                if (pPoint != null)
                                {
                                    m_num_primitives++;
                                }
                                else
                                {
                                    PolyLine pPolyLine = (pGeom as PolyLine);

                                    if (pPolyLine != null)
                                    {
                                        ParsePolyLine(pPolyLine, element, isroomgeom);
                                    }
                                    else
                                    {
                                        String t = pGeom.GetType().Name;
                                        throw new Exception("Unrecognised geometry type: " + t);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the pointer in a new handle; DestroyShallow disposes it.
        /// </summary>
        public unsafe void SetTransform(LcNwcTransform* from)
        {
            m_transform = new NwcTransformHandle(from);
        }

        public void SetType(GroupTreeType type)
        {
            m_type = type;
        }

        public ElementInfo GetElementInfo()
        {
            return m_info;
        }

        /// <summary>
        /// Child trees are only removed from the list, not disposed, so a child still held
        /// elsewhere stays usable. Each handle is disposed and then set to null, so calling this
        /// again does nothing to already released handles.
        /// </summary>
        public void DestroyShallow()
        {
            if (m_groups != null)
            {
                m_groups.Clear();
            }

            if (m_node != null)
            {
                m_node.Dispose();
                m_node = null;
            }

            if (m_properties != null)
            {
                m_properties.Dispose();
                m_properties = null;
            }

            if (m_ele_properties != null)
            {
                m_ele_properties.Dispose();
                m_ele_properties = null;
            }

            if (m_hyperlink != null)
            {
                m_hyperlink.Dispose();
                m_hyperlink = null;
            }

            if (m_guid != null)
            {
                m_guid.Dispose();
                m_guid = null;
            }

            if (m_transform != null)
            {
                m_transform.Dispose();
                m_transform = null;
            }

            if (m_material != null)
            {
                m_material.Dispose();
                m_material = null;
            }

            if (m_material_prop != null)
            {
                m_material_prop.Dispose();
                m_material_prop = null;
            }

            if (m_adsk_material != null)
            {
                m_adsk_material.Dispose();
                m_adsk_material = null;
            }

            if (m_sub_properties != null)
            {
                foreach (PropertyAttribute attribute in m_sub_properties)
                {
                    if (attribute != null)
                        attribute.Dispose();
                }
                (m_sub_properties as IDisposable)?.Dispose();
                m_sub_properties = null;
            }

            if (m_sub_ele_properties != null)
            {
                foreach (PropertyAttribute attribute in m_sub_ele_properties)
                {
                    if (attribute != null)
                        attribute.Dispose();
                }
                (m_sub_ele_properties as IDisposable)?.Dispose();
                m_sub_ele_properties = null;
            }

            if (m_room_attributes != null)
            {
                // Only the property attribute inside each room entry holds a native resource.
                foreach (TypeRoomAttribute room in m_room_attributes)
                {
                    if (room.attribute != null)
                        room.attribute.Dispose();
                    (room as IDisposable)?.Dispose();
                }
                (m_room_attributes as IDisposable)?.Dispose();
                m_room_attributes = null;
            }
        }

        /// <summary>
        /// Children get DestroyShallow, so their handles are freed but their own geometry and
        /// subtrees are not disposed. With andGeometry false this node keeps its geometry handles.
        /// An Instance tree whose content has been cleared becomes Default.
        /// </summary>
        public void ClearChildren([MarshalAs(UnmanagedType.U1)] Boolean andGeometry)
        {
            if (!m_content_cleared)
            {
                m_content_cleared = true;

                if (m_groups != null)
                {
                    foreach (GroupTree group in m_groups)
                        group.DestroyShallow();
                    m_groups.Clear();
                }

                if (andGeometry)
                {
                    if (m_geoms != null)
                    {
                        foreach (NwcNodeHandle geom in m_geoms)
                        {
                            if (geom != null)
                                geom.Dispose();
                        }
                        m_geoms.Clear();
                    }
                }

                if (m_type == GroupTreeType.Instance)
                {
                    m_type = GroupTreeType.Default;
                }
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean AddToLevel()
        {
            return m_add_to_level;
        }

        public void AddToLevel([MarshalAs(UnmanagedType.U1)] Boolean val)
        {
            m_add_to_level = val;
        }

        protected String BuildPublicClassname()
        {
            String typename = m_info.GetTypeName();
            String family = m_info.GetFamily();
            String category = m_info.GetCategory();

            // Nested joins order the parts as category, then family, then type name.
            String full = Module1.JoinNames(category, Module1.JoinNames(family, typename));

            GC.KeepAlive(this);
            return full;
        }

        /// <summary>
        /// A cached value is returned at once. Any child answering false sets and returns false. If
        /// there is at least one child and all answer true, the result is true whatever this node's
        /// geometry. With no children it is true only when there is no geometry: no children and
        /// two geoms gives false; no children and no geoms gives true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private Boolean ChildrenHaveMaterials()
        {
            if (m_childrenHaveMaterials != null)
                return m_childrenHaveMaterials.Value;

            foreach (GroupTree group in m_groups)
            {
                if (!group.ChildrenHaveMaterials())
                {
                    m_childrenHaveMaterials = false;
                    return false;
                }
            }

            if (m_groups.Count > 0)
                m_childrenHaveMaterials = true;
            
            if (m_childrenHaveMaterials == null)
                m_childrenHaveMaterials = m_geoms.Count == 0;

            return m_childrenHaveMaterials.Value;
        }

        /// <summary>
        /// Reading MaterialElement can throw NullReferenceException or Revit's InternalException;
        /// either leaves pMaterial null, and null is still passed to the material lookup below. An
        /// element with no geometry objects returns before any handle is touched.
        /// </summary>
        private unsafe void ParseGeometryElement(GeometryElement pElement, Element element, [MarshalAs(UnmanagedType.U1)] Boolean isroomgeom)
        {
            Material pMaterial = null;
            try {
                pMaterial = pElement.MaterialElement;
            } catch (NullReferenceException) {
            } catch (Autodesk.Revit.Exceptions.InternalException) {
            }

            List<GeometryObject> geomList = new List<GeometryObject>(pElement);
            if (geomList.Count == 0)
                return;

            Int32 numItems = geomList.Count;
            m_single_item = numItems == 1;

            // The cached material for this Revit material is reused; a new one is created only on
            // a cache miss.
            MaterialData matData = ExporterStates.GetStates().GetLcMaterial(pMaterial) ?? ExporterStates.GetStates().CreateLcMaterial(pMaterial, null);

            // Handles from an earlier call (a tree parsed twice, or a nested geometry element)
            // are released before they are replaced.
            if (m_material != null)
                m_material.Dispose();
            if (m_adsk_material != null)
                m_adsk_material.Dispose();
            if (m_material_prop != null)
                m_material_prop.Dispose();
            m_material = new NwcMaterialHandle(matData.Material());
            m_adsk_material = new NwcAutodeskMaterialHandle(matData.AdskMaterial());
            m_material_prop = new PropertyAttribute(matData.Properties());

            // Objects drawn with the "Light Source" graphics style are skipped but still count in
            // numItems.
            foreach (var geom in geomList)
            {
                Document document = element.Document;
                ElementId styleId = geom.GraphicsStyleId;
                GraphicsStyle style = document.GetElement(styleId) as GraphicsStyle;
                if (style != null && style.GraphicsStyleCategory.Name == "Light Source")
                    continue;
                
                ParseGeometry(element.Document, geom, isroomgeom);
            }

            // The node becomes Instance when the primitive count equals the item count; for an
            // element of three points on a fresh node the count goes 0 to 3, matching numItems 3.
            // Because the counter adds up across calls, earlier parses change this test.
            if (numItems == m_num_primitives)
                m_type = GroupTreeType.Instance;
        }

        /// <summary>
        /// Like the Point branch of ParseGeometry, a point only adds to the primitive count.
        /// </summary>
        private void ParsePoint(Point pPoint, Element element, [MarshalAs(UnmanagedType.U1)] Boolean isroomgeom)
        {
            m_num_primitives++;
        }

        /// <summary>
        /// The stream pointer is read as a 64-bit value and passed to each native call. Vertices
        /// must come between Begin and End; each triangle sends its vertices in index order 0, 1,
        /// 2, so a mesh of 4 triangles makes 12 vertex calls.
        /// </summary>
        private unsafe void ParseMeshCommon(Mesh pMesh, LcNwcGeometryStream* stream)
        {
            Module1.LiNwcGeometryStreamBegin(*(long*)stream, 0u);

            Int32 t;
            Int32 v;

            Int32 triangles = pMesh.NumTriangles;
            for (t = 0; t != triangles; ++t)
            {
                MeshTriangle tri = pMesh.get_Triangle(t);
                for (v = 0; v != 3; ++v)
                {
                    XYZ vertex = tri.get_Vertex(v);

                    Double vertZ = vertex.Z;
                    Double vertY = vertex.Y;
                    Double vertX = vertex.X;

                    Module1.LiNwcGeometryStreamTriangleVertex(*(long*)stream, vertX, vertY, vertZ);
                }
            }

            Module1.LiNwcGeometryStreamEnd(*(long*)stream);

            GC.KeepAlive(this);
        }

        /// <summary>
        /// The disposing branch reaches ReleaseResources through DisposeCore, so both branches do
        /// the same teardown.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                this.DisposeCore();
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
