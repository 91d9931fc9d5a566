/*
 * Caches per-element data during an export: materials, already built geometry nodes and property
 * objects, each keyed by Revit element, plus the geometry Options shared by every extraction and
 * converted 3D views. GetNwProperties creates and stores property objects on a miss, while
 * materials and geometry are only looked up or added by callers. Both Options properties return
 * the same object after setting its visibility flag, so the most recent property read decides how
 * that object behaves.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;

using ZalneRex;

namespace PelvoTor
{
    partial class StateDictionary : IDisposable
    {
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        private void Destroy()
        {
            Release();
        }

        /// <summary>
        /// A null material gives the default white material. An unknown material gives null and is
        /// not added to the cache.
        /// </summary>
        public unsafe MaterialData GetLcMaterial(Autodesk.Revit.DB.Material material)
        {
            MaterialData entry;

            if (material is not null)
            {
                entry = null;
                if (m_materials_by_id.TryGetValue(material, ref entry))
                {
                    return entry;
                }

                return null;
            }

            return MaterialData.White();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Destroy();
                return;
            }

            Release();
        }

        /// <summary>
        /// Returns the shared Options with non-visible objects excluded. A reference kept from
        /// SpecialDetail changes too, because both properties return the same object.
        /// </summary>
        public Autodesk.Revit.DB.Options Detail
        {
            get
            {
                m_geo_detail.IncludeNonVisibleObjects = false;
                return m_geo_detail;
            }
        }

        public Autodesk.Revit.DB.Options SpecialDetail
        {
            get
            {
                m_geo_detail.IncludeNonVisibleObjects = true;
                return m_geo_detail;
            }
        }

        /// <summary>
        /// Returns true and fills into when geometry for the element was cached by AddGeometry.
        /// Callers check here before adding.
        /// </summary>
        public bool GetExistingGeometry(Autodesk.Revit.DB.Element id, ref NodeHandle into)
        {
            return m_instances_by_id.TryGetValue(id, ref into);
        }

        public void AddGeometry(Autodesk.Revit.DB.Element id, NodeHandle from)
        {
            m_instances_by_id.Add(id, from);
        }

        /// <summary>
        /// A null view is ignored, leaving the previous view in the options.
        /// </summary>
        public void SetActiveView(Autodesk.Revit.DB.View view)
        {
            if (view is not null)
            {
                m_geo_detail.View = view;
                return;
            }
        }

        /// <summary>
        /// Looks the id up in the given document. On a miss, it fetches the element and caches the
        /// new properties under that element, so later calls with either overload find them.
        /// </summary>
        public NwProperties GetNwProperties(Autodesk.Revit.DB.ElementId elem_id, Autodesk.Revit.DB.Document doc)
        {
            Autodesk.Revit.DB.Element cached_element;
            
            NwProperties cached_properties = null;
            if (!m_data_by_id.TryGetValue(elem_id, doc, ref cached_properties))
            {
                cached_element = doc.GetElement(elem_id);
                NwProperties added_entry = new NwProperties(cached_element);
                m_data_by_id.Add(cached_element, added_entry);
                return added_entry;
            }
            
            return cached_properties;
        }

        public NwProperties GetNwProperties(Autodesk.Revit.DB.Element element)
        {
            NwProperties cached_properties = null;
            if (!m_data_by_id.TryGetValue(element, ref cached_properties))
            {
                NwProperties added_entry = new NwProperties(element);
                m_data_by_id.Add(element, added_entry);
                return added_entry;
            }
            
            return cached_properties;
        }

        /// <summary>
        /// Only Revit's InternalException and ArgumentException are caught; they leave view null,
        /// which records a warning instead. Any other exception reaches the caller. On success, the
        /// view's type element is taken from the view's own document and passed on with the handle.
        /// </summary>
        public unsafe void AddView(View3D view_3d, string created_view_name)
        {
            LcNwcView__Handle* view = null;
            Autodesk.Revit.DB.Element view_type;
            Autodesk.Revit.DB.ElementId view_type_id;

            try
            {
                view = ConvertView3D(view_3d, created_view_name);
            }
            catch (InternalException)
            {
                
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
                
            }

            if (view != null)
            {
                view_type_id = view_3d.GetTypeId();
                var v_doc = view_3d.Document;
                view_type = v_doc.GetElement(view_type_id);
                AddView(view, view_type);
            }
            else
            {
                ExporterStates.AddWarning("Failed to convert view", view_3d);
            }
        }

        private IElementMap<MaterialData> m_materials_by_id;
        private Autodesk.Revit.DB.Options m_geo_detail;
        private IElementMap<NodeHandle> m_instances_by_id;
        private IElementMap<NwProperties> m_data_by_id;
        private IElementMap<PerTabProperties> m_named_data_by_id;

        private unsafe std.NativeUrlTable* m_url_by_id;
        private unsafe LcNwcURLAttribute* m_empty_url_attribute;

        private unsafe std.MapHandle* m_views;
        private unsafe std.NativeViewFolderList* m_view_folders;
    }
}
