/*
 * Holds export state for one document: element maps for materials, instances and properties, the
 * geometry options, and saved views waiting to be written. NewMaterialData converts a material,
 * and CreateLcMaterial also registers the result by element. Views go from ConvertView3D to
 * AddView, which files each one under a folder named after its view type. WriteViews adds one
 * folder per entry to the scene. Release disposes the maps and destroys every stored view. View
 * handles are kept as long values so they can be stored in managed lists.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using ZalneRex;

namespace PelvoTor
{
    partial class StateDictionary
    {
        /// <summary>
        /// Converted views by folder (the view type's name), in name order.
        /// </summary>
        private SortedDictionary<string, List<long>> m_view_lists;

        public StateDictionary(Document doc)
        {
            m_materials_by_id = new ElementMap<MaterialData>();
            m_geo_detail = new Options();
            m_instances_by_id = new ElementMap<NodeHandle>();
            m_data_by_id = new ElementMap<NwProperties>();
            m_named_data_by_id = new ElementMap<PerTabProperties>();
            m_view_lists = new SortedDictionary<string, List<long>>();
        }

        private unsafe void Release()
        {
            m_materials_by_id?.Dispose();
            m_instances_by_id?.Dispose();
            m_data_by_id?.Dispose();
            m_named_data_by_id?.Dispose();
            m_materials_by_id = null;
            m_instances_by_id = null;
            m_data_by_id = null;
            m_named_data_by_id = null;
            if (m_view_lists != null)
            {
                // The stored view handles are destroyed here, and nulling m_view_lists makes a
                // second Release skip this step.
                foreach (List<long> views in m_view_lists.Values)
                    foreach (long view in views)
                        Module1.LiNwcViewDestroy((LcNwcView__Handle*)view);
                m_view_lists = null;
            }
        }

        public View ActiveView()
        {
            // The view comes from the geometry options and is null once those options are gone.
            return m_geo_detail?.View;
        }

        /// <summary>
        /// The scene material for a CAD material: its colour, transparency and shininess, named as
        /// the material, with a Material tab of its name and class.
        /// </summary>
        public static unsafe MaterialData NewMaterialData(Material material)
        {
            MaterialData data = new MaterialData();
            LcNwcAttribute__Handle* native = *(LcNwcAttribute__Handle**)data.Material();
            Color color = material.Color;
            // Colour channels are scaled from 0..255 to 0..1, so red 255 gives 1.0 and 128 about
            // 0.502. Transparency and shininess are divided by 100, so 50 gives 0.5.
            Module1.LiNwcMaterialSetDiffuseColor(native, color.Red / 255.0, color.Green / 255.0, color.Blue / 255.0);
            Module1.LiNwcMaterialSetTransparency(native, material.Transparency / 100.0);
            Module1.LiNwcMaterialSetShininess(native, material.Shininess / 100.0);
            fixed (char* name = material.Name)
                Module1.LiNwcAttributeSetName(native, name);
            LcNwcAttribute__Handle* tab = *(LcNwcAttribute__Handle**)data.Properties();
            fixed (char* tabName = "Material")
            {
                Module1.LiNwcAttributeSetName(tab, tabName);
                Module1.LiNwcAttributeSetClassName(tab, tabName, tabName);
            }
            AddStringProperty(tab, "Name", material.Name);
            AddStringProperty(tab, "Class", material.MaterialClass);
            // The id pairs the material's name with its integer element id.
            data.SetId(material.Name, material.Id.IntegerValue);
            return data;
        }

        static unsafe void AddStringProperty(LcNwcAttribute__Handle* tab, string name, string value)
        {
            // The NamedData is disposed once the tab has been given the property.
            using (NamedData data = NamedData.Create(name, BuiltInParameter.INVALID, BuiltInParameterGroup.INVALID, value))
                fixed (char* user = data.m_public_name, priv = data.m_private_name)
                    Module1.LiNwcPropertyAttributeAddProperty(tab, user, priv, data.Handle());
        }

        /// <summary>
        /// Makes and registers the scene material of a material not seen before.
        /// </summary>
        public MaterialData CreateLcMaterial(Material material)
        {
            MaterialData data = NewMaterialData(material);
            // Registers the new data under the material so later lookups in m_materials_by_id can
            // find it.
            m_materials_by_id.Add(material, data);
            return data;
        }

        /// <summary>
        /// A saved viewpoint from the view's camera.
        /// </summary>
        public unsafe LcNwcView__Handle* ConvertView3D(View3D view_3d, string created_view_name)
        {
            ViewOrientation3D o = view_3d.GetOrientation();
            // A missing orientation, or a zero-length forward or up vector, throws before any
            // native view is created.
            if (o == null || o.ForwardDirection.GetLength() == 0.0 || o.UpDirection.GetLength() == 0.0)
                throw new Autodesk.Revit.Exceptions.ArgumentException("the view has no camera direction");
            LcNwcView__Handle* view;
            fixed (char* name = created_view_name)
                view = Module1.LiNwcViewCreate(name);
            // The eye, forward and up vectors are passed as separate coordinates, followed by
            // whether the camera is perspective.
            Module1.LiNwcViewSetCamera(view, o.EyePosition.X, o.EyePosition.Y, o.EyePosition.Z,
                o.ForwardDirection.X, o.ForwardDirection.Y, o.ForwardDirection.Z,
                o.UpDirection.X, o.UpDirection.Y, o.UpDirection.Z, view_3d.IsPerspective);
            return view;
        }

        public unsafe void AddView(LcNwcView__Handle* view, Element view_type)
        {
            // Views with no view type go in a folder named Views. m_view_lists is sorted by folder
            // name, so WriteViews emits folders in that order.
            string folder = view_type?.Name ?? "Views";
            List<long> views;
            if (!m_view_lists.TryGetValue(folder, out views))
            {
                views = new List<long>();
                m_view_lists.Add(folder, views);
            }
            // The handle is stored as a long and stays in the list until Release destroys it.
            views.Add((long)view);
        }

        /// <summary>
        /// Adds the views to the scene, one folder per view type.
        /// </summary>
        public unsafe void WriteViews(LcNwcScene__Handle* scene)
        {
            foreach (KeyValuePair<string, List<long>> entry in m_view_lists)
            {
                LcNwcView__Handle* folder;
                fixed (char* name = entry.Key)
                    folder = Module1.LiNwcViewFolderCreate(name);
                foreach (long view in entry.Value)
                    Module1.LiNwcViewFolderAddView(folder, (LcNwcView__Handle*)view);
                Module1.LiNwcSceneAddView(scene, folder);
                // The folder handle is destroyed once it is added to the scene, while the view
                // handles stay in m_view_lists for Release.
                Module1.LiNwcViewDestroy(folder);
            }
        }
    }
}
