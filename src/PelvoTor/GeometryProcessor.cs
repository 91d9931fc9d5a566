/*
 * Turns Revit geometry objects into meshes added to a GeometrySet, dispatching on the concrete
 * geometry type. Solids are triangulated face by face at a detail factor that the constructor
 * derives from the exporter's scale parameter, while meshes pass through directly. Before anything
 * is emitted, the graphics style of each mesh or face is checked: boxes and axes are dropped
 * according to export settings, and footprints always, with each decision cached per style id. A
 * material cache is disposed together with the processor.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

using ZalneRex;

namespace PelvoTor
{
    // Generate geometry representation for the given Revit element
    internal partial class GeometryProcessor : IDisposable
    {
        Document m_doc = null;
        Dictionary<Int32, MaterialData> m_matMap = null;
        /// <summary>
        /// Cache of ShouldSkip results keyed by graphics-style id, so each style element is fetched
        /// and judged once.
        /// </summary>
        Dictionary<Int32, Boolean> m_shouldSkip = null;
        Boolean m_shouldSkipBoxes, m_shouldSkipAxes;
        /// <summary>
        /// Triangulation detail in steps of 1/16 from 0 to 1, passed to Face.Triangulate.
        /// </summary>
        float m_lodFactor;

        unsafe public GeometryProcessor(Document doc)
        {
            m_doc = doc;
            m_matMap = new Dictionary<Int32, MaterialData>();
            m_shouldSkip = new Dictionary<Int32, Boolean>();
            LcIFCRCEParameters* lodParams = ExporterStates.GetParameters();
            m_shouldSkipBoxes = !Module1.ExportBoundingBox(lodParams);
            m_shouldSkipAxes = !Module1.ExportAxes(lodParams);
            int level = 8;
            double lod = Module1.ExportScale(ExporterStates.GetParameters());
            // Halving raises the level once for each factor of two at or above 2. Example: an lod
            // of 8.0 halves to 4.0 (level 9), 2.0 (level 10) and 1.0, where the loop stops; the
            // next loop leaves 1.0 alone, giving 10/16 = 0.625.
            while (lod >= 2.0)
            {
                lod *= 0.5;
                level += 1;
            }
            // Values in (0.5, 2.0) leave the level at 8, so an lod of 1.0 gives a factor of 0.5. A
            // non-positive lod never rises above 0.5 by doubling, so the loop also ends once the
            // level goes out of range, and the clamp below gives 0.
            while (lod <= 0.5 && level >= 0)
            {
                lod *= 2.0;
                level += -1;
            }
            // The clamp bounds the level to 0..16. An lod of 0.25 doubles to 0.5 and then 1.0,
            // ending at level 6 (0.375); any lod of 256 or more reaches at least level 16 and
            // gives 1.0.
            if (level < 0)
                level = 0;
            else if (level > 16)
                level = 16;
            m_lodFactor = ((float)level) * (1.0f / 16.0f);
            GC.KeepAlive(this);
        }
        void ReleaseMaterials()
        {
			foreach (MaterialData mat in m_matMap.Values)
				if (mat != null)
					mat.Dispose();
        }

        /// <summary>
        /// Checks run in a fixed order and each match returns; a null, a Point or any type not
        /// listed produces nothing.
        /// </summary>
        public void Process(GeometryObject geomObj, GeometrySet geomSet)
        {
            if (geomObj == null)
                return;
            else if (geomObj as GeometryElement != null)
                return; // Unresolved instance geometry.
            Solid solid = geomObj as Solid;
            if (solid != null)
            {
                Parse(solid, geomSet);
                return;
            }
            Curve curve = geomObj as Curve;
            if (curve != null)
            {
                Parse(curve, geomSet);
                return;
            }
            else if (geomObj as GeometryInstance != null)
                return; // Unresolved instance geometry.
            Mesh mesh = geomObj as Mesh;
            if (mesh != null)
            {
                Parse(mesh, geomSet);
                return;
            }
            if (geomObj as Point != null)
                return; // Point has no supported translations.
            PolyLine line = geomObj as PolyLine;
            if (line != null)
            {
                Parse(line, geomSet);
                return;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        bool ShouldSkip(ElementId graphicStyleId)
        {
            // Category names are compared exactly and case-sensitively. A style id that does not
            // resolve to a GraphicsStyle is never skipped, while FootPrint is skipped regardless
            // of the settings. The result is cached even when it is false.
            Boolean skip = false;
            if (!m_shouldSkip.TryGetValue(graphicStyleId.IntegerValue, out skip))
            {
                GraphicsStyle graphicStyle = m_doc.GetElement(graphicStyleId) as GraphicsStyle;
                if (graphicStyle != null)
                {
                    string categoryName = graphicStyle.GraphicsStyleCategory.Name;
                    if (categoryName == "Box")
                    {
                        if (m_shouldSkipBoxes)
                        {
                            skip = true;
                        }
                    }
                    else if (categoryName == "Axis")
                    {
                        if (m_shouldSkipAxes)
                        {
                            skip = true;
                        }
                    }
                    else if (categoryName == "FootPrint")
                    {
                        skip = true;
                    }
                }
                m_shouldSkip.Add(graphicStyleId.IntegerValue, skip);
            }
            return skip;
        }

        void Parse(Point point, GeometrySet geomSet)
        {
        }

        void Parse(Mesh mesh, GeometrySet geomSet)
        {
            if (ShouldSkip(mesh.GraphicsStyleId))
                return;
            ProcessMesh(mesh, mesh.MaterialElementId, mesh.GraphicsStyleId, geomSet);
        }

        void Parse(Solid solid, GeometrySet geomSet)
        {
            // Skipping and materials are decided per face, so a solid can lose some faces and keep
            // others, and each kept face carries its own material into the output.
            foreach (Face face in solid.Faces)
            {
                if (ShouldSkip(face.GraphicsStyleId))
                    continue;
                Mesh mesh = face.Triangulate(this.m_lodFactor);
                ProcessMesh(mesh, face.MaterialElementId, face.GraphicsStyleId, geomSet);
            } // foreach
        }

        [HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			ReleaseMaterials();
		}

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
