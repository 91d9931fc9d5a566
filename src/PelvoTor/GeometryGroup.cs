/*
 * Groups Revit geometry objects by owner element so the geometry can be reused across instances.
 * It also pairs such a group with a transform and holds per-document conversion state.
 * GeometryGroup keeps a growing list of geometry objects, an instance flag, a sequential id and a
 * native node pointer. Representation holds one group plus a Revit transform and forwards
 * processing to that group. DocumentProcessor keeps the Revit document, a native scene pointer, a
 * list of group trees and a per-level map of layer trees; it creates a dedicated isometric 3D view
 * and assigns elements to level buckets. Each Dispose releases what its object holds: the geometry
 * set, the group, or the trees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace PelvoTor
{
    /// <summary>
    /// Encapsulate the geometry for the given element 
    /// to allow the geometry to be reused in instances
    /// </summary>
    partial class GeometryGroup : IDisposable
    {
        /// <summary>
        /// Shared counter read and advanced by every constructor, so groups get ids 1, 2, 3 and so
        /// on in construction order.
        /// </summary>
        static Int32 s_id = 1;

        Int32 m_id;
        ConsumerElement m_owner;
        List<GeometryObject> m_geoms;
        Boolean m_instance;
        GeometrySet m_geomSet = null;
        unsafe LcNwcNode__Handle* m_geomGroup = null;

        public unsafe GeometryGroup(ConsumerElement owner, IEnumerable<GeometryObject> geoms)
        {
            m_owner = owner;
            // ToList copies the sequence so that Add can append to it later; a lazily built
            // sequence is enumerated once, here.
            m_geoms = geoms.ToList();
            m_instance = false;
            m_id = s_id++;
            m_geomGroup = null;
        }
        void ReleaseGeometrySet()
        {
            // The field is cleared before Dispose is called, so a repeated release finds null and
            // does nothing more.
            GeometrySet temp = m_geomSet;
            m_geomSet = null;
            if (temp != null)
                temp.Dispose();
        }
        public void Add(IEnumerable<GeometryObject> geoms)
        {
            m_geoms.AddRange(geoms);
        }
        public void SetInstanceGeometry()
        {
            m_instance = true;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean IsInstance()
        {
            return m_instance;
        }
        public ConsumerElement GetOwner()
        {
            return m_owner;
        }
        /// <summary>
        /// Returns the stored native pointer without constructing anything; the constructor sets it
        /// to null.
        /// </summary>
        unsafe public LcNwcNode__Handle* Build()
        {
            return m_geomGroup;
        }

        /// <summary>
        /// The disposing flag is not consulted, so the same release runs whichever way this is
        /// reached.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            ReleaseGeometrySet();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    partial class Representation : IDisposable
    {
        GeometryGroup _geometry;
        Autodesk.Revit.DB.Transform _transform;
        public Representation(GeometryGroup geometry, Autodesk.Revit.DB.Transform transform)
        {
            _geometry = geometry;
            _transform = transform;
        }
        void ReleaseGeometry()
        {
            GeometryGroup temp = _geometry;
            _geometry = null;
            if (temp != null)
                temp.Dispose();
        }

        public GeometryGroup GetGeometry()
        {
            return _geometry;
        }
        /// <summary>
        /// Replaces the reference without disposing the previous group, so the old one stays the
        /// caller's to release; the new one is disposed together with this Representation.
        /// </summary>
        public void SetGeometry(GeometryGroup geometry)
        {
            _geometry = geometry;
        }
        public Autodesk.Revit.DB.Transform GetTransform()
        {
            return _transform;
        }
        /// <summary>
        /// Composes rather than replaces: with a non-identity current transform the result is
        /// transform × current, so a point is moved first by the current transform and then by the
        /// new one. Example: current shifts by (1,0,0) and the new one rotates 90° about Z; the
        /// origin goes to (1,0,0), then to (0,1,0). A null or identity current transform is simply
        /// overwritten.
        /// </summary>
        public void SetTransform(Autodesk.Revit.DB.Transform transform)
        {
            Autodesk.Revit.DB.Transform temp = _transform;
            if (temp != null && !temp.IsIdentity)
                _transform = transform.Multiply(_transform);
            else
                _transform = transform;
        }
        public void Process(GeometryProcessor proc)
        {
            GeometryGroup geometry = _geometry;
            if (geometry != null)
                geometry.Process(proc);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsInstance()
        {
            // A missing group counts as not instance geometry.
            GeometryGroup geometry = _geometry;
            if (geometry != null && geometry.IsInstance())
                return true;
            return false;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Disposes whatever group is held at this moment, including one handed out earlier
            // through GetGeometry.
            ReleaseGeometry();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    partial class DocumentProcessor : IDisposable
    {
        Autodesk.Revit.DB.Document m_document;
        unsafe LcNwcScene__Handle* m_scene;
        Autodesk.Revit.DB.View3D m_converted_view;
        List<GroupTree> m_pGroups;
        /// <summary>
        /// Maps a level element id to its layer tree. LayerGroupForElement fills it lazily when
        /// passed this map, and ReleaseGroups disposes the trees and empties it.
        /// </summary>
        Dictionary<Autodesk.Revit.DB.ElementId, LayerGroupTree> m_level_to_group;

        unsafe private DocumentProcessor(Autodesk.Revit.DB.Document inDocument, LcNwcScene__Handle* scene_handle)
        {
            m_document = inDocument;
            m_scene = scene_handle;
            m_pGroups = new List<GroupTree>();
            m_level_to_group = new Dictionary<ElementId, LayerGroupTree>();
        }
        /// <summary>
        /// Disposes every non-null tree in both collections and then empties them; the native scene
        /// pointer and the view are left alone.
        /// </summary>
        void ReleaseGroups()
        {
            foreach (GroupTree tree in m_pGroups)
                if (tree != null)
                    tree.Dispose();
            m_pGroups.Clear();
            IDisposable disposableGroups = m_pGroups as IDisposable;
            if (disposableGroups != null)
                disposableGroups.Dispose();
            foreach (LayerGroupTree tree in m_level_to_group.Values)
                if (tree != null)
                    tree.Dispose();
            m_level_to_group.Clear();
            IDisposable disposableLevels = m_level_to_group as IDisposable;
            if (disposableLevels != null)
                disposableLevels.Dispose();
        }

        /// <summary>
        /// Takes the first 3D view family type, duplicates it under a fixed name and clears its
        /// default template so no template overrides the settings applied below, then creates an
        /// isometric view from it. The loop stops after the first view is created; if
        /// CreateIsometric returns null the next 3D type is tried, and null is returned when none
        /// yields a view. These calls modify the document, so Revit requires an open transaction.
        /// </summary>
        View3D Create3DView()
        {
            IEnumerable<Element> viewFamilies =
                new FilteredElementCollector(m_document).OfClass(typeof(ViewFamilyType));
            View3D value = null;
            foreach (Element element in viewFamilies)
            {
                ViewFamilyType viewFamilyType = element as ViewFamilyType;
                if (viewFamilyType != null && viewFamilyType.ViewFamily == ViewFamily.ThreeDimensional)
                {
                    viewFamilyType = viewFamilyType.Duplicate("Pelvotor 3D") as ViewFamilyType;
                    viewFamilyType.DefaultTemplateId = ElementId.InvalidElementId;
                    value = View3D.CreateIsometric(m_document, viewFamilyType.Id);
                    if (value != null)
                    {
                        // A fresh GUID string as the view name keeps repeated calls from clashing
                        // with an existing view name.
                        Guid guid = Guid.NewGuid();
                        String viewName = guid.ToString();
                        value.Name = viewName;
                        try
                        {
                            //if the view is configured for hidden lines and wireframes, you cannot hide the links
                            value.DisplayStyle = DisplayStyle.ShadingWithEdges;
                        }
                        catch (Autodesk.Revit.Exceptions.InvalidOperationException) { }
                        try
                        {
                            // Looks for the Revit links category and makes it visible. If the view
                            // cannot hide that category the loop just stops, and an
                            // InvalidOperationException leaves the view as it is.
                            foreach (Category category in m_document.Settings.Categories)
                            {
                                if (category.Id.IntegerValue == (Int32)BuiltInCategory.OST_RvtLinks)
                                {
                                    if (!value.CanCategoryBeHidden(category.Id))
                                        break;
                                    value.SetCategoryHidden(category.Id, false);
                                    break;
                                }
                            }
                        }
                        catch (Autodesk.Revit.Exceptions.InvalidOperationException) { }    // end of try
                        break;
                    }     // end of if
                }    // end of if
            }    // end of foreach
            return value;
        }

        /// <summary>
        /// The level comes from the element's LevelId, falling back to the IFC properties only when
        /// that id is invalid and properties are supplied. Elements still without a level all share
        /// the tree stored under InvalidElementId. Each level id gets one tree, created on first
        /// use and reused afterwards, so all elements on a level land in the same bucket.
        /// </summary>
        LayerGroupTree LayerGroupForElement(IfcProperties ifcProps, Element elem, Dictionary<ElementId, LayerGroupTree> level_group)
        {
            ElementId levelId = ElementId.InvalidElementId;
            LayerGroupTree layerGroup = null;
            if (elem.LevelId != ElementId.InvalidElementId)
                levelId = elem.LevelId;
            if (levelId == ElementId.InvalidElementId && ifcProps != null)
            {
                levelId = ifcProps.GetLevelId(elem);
            }
            if (!level_group.TryGetValue(levelId, out layerGroup))
            {
                Document doc = elem.Document;
                layerGroup = new LayerGroupTree(doc.GetElement(levelId), doc);
                level_group.Add(levelId, layerGroup);
            }
            return layerGroup;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            ReleaseGroups();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
