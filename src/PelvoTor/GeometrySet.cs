/*
 * Wraps native geometry nodes keyed by material. NwGeom creates a node, attaches the material and,
 * when it has any properties, its property tab, then opens a stream for writing geometry into it.
 * GeometrySet hands out one NwGeom per material, creating it on the first Get and returning the
 * same one after that. Disposing the set disposes each NwGeom, and each one closes its stream and
 * then destroys its node. NwTransforms turns a CAD transform into a native transform attribute and
 * attaches it to a node, skipping null and identity transforms.
 */
using System;
using System.Collections.Generic;

using ZalneRex;

namespace PelvoTor
{
    /// <summary>
    /// One native geometry node with its material, and the stream open on it until Dispose.
    /// </summary>
    unsafe class NwGeom : IDisposable
    {
        LcNwcNode__Handle* m_node;
        LcNwcGeomStream__Handle* m_stream;

        public NwGeom(MaterialData material)
        {
            m_node = Module1.LiNwcGeometryCreate();
            if (material != null)
            {
                // A non-null material always contributes its material attribute; a null material
                // leaves the node with no attributes at all.
                Module1.LiNwcNodeAddAttribute(m_node, *(LcNwcAttribute__Handle**)material.Material());
                LcNwcAttribute__Handle* properties = *(LcNwcAttribute__Handle**)material.Properties();
                // The property tab is attached only when it holds at least one property, so an
                // empty tab never reaches the node.
                if (Module1.LiNwcPropertyAttributeGetNumProperties(properties) > 0)
                    Module1.LiNwcNodeAddAttribute(m_node, properties);
            }
            // The stream is opened after the attributes are attached and stays open until Dispose.
            m_stream = Module1.LiNwcGeometryOpenStream(m_node);
        }

        public LcNwcGeomStream__Handle* Stream()
        {
            return m_stream;
        }

        public LcNwcNode__Handle* Node()
        {
            return m_node;
        }

        public void Dispose()
        {
            // The stream is closed before the node is destroyed, because closing takes the node as
            // well. Nulling each field makes a second Dispose do nothing.
            if (m_stream != null)
            {
                Module1.LiNwcGeometryCloseStream(m_node, m_stream);
                m_stream = null;
            }
            if (m_node != null)
            {
                Module1.LiNwcNodeDestroy(m_node);
                m_node = null;
            }
        }
    }

    /// <summary>
    /// The geometry of one group, one node per material; disposing closes the streams.
    /// </summary>
    class GeometrySet : IDisposable
    {
        /// <summary>
        /// Add throws on a material already present, which Get avoids by looking the material up
        /// first.
        /// </summary>
        Dictionary<MaterialData, NwGeom> m_geoms = new Dictionary<MaterialData, NwGeom>();

        public bool TryGetValue(MaterialData material, ref NwGeom geom)
        {
            return m_geoms.TryGetValue(material, out geom);
        }

        public void Add(MaterialData material, NwGeom geom)
        {
            m_geoms.Add(material, geom);
        }

        public NwGeom Get(MaterialData material)
        {
            NwGeom geom = null;
            if (!TryGetValue(material, ref geom))
            {
                geom = new NwGeom(material);
                Add(material, geom);
            }
            return geom;
        }

        public IEnumerable<NwGeom> Geometries()
        {
            return m_geoms.Values;
        }

        public void Dispose()
        {
            foreach (NwGeom geom in m_geoms.Values)
                geom.Dispose();
            // The set is cleared after disposing, so a later Get makes a fresh node instead of
            // returning a disposed one.
            m_geoms.Clear();
        }
    }
}

namespace PelvoTor
{
    /// <summary>
    /// A CAD transform as a native transform attribute.
    /// </summary>
    static unsafe class NwTransforms
    {
        public static LcNwcAttribute__Handle* Create(Autodesk.Revit.DB.Transform t)
        {
            // Row r holds BasisX, BasisY, BasisZ, then Origin, each followed by 0, and the origin
            // row ends in 1. For example, a move by (5,0,0) gives m[12..15] = 5, 0, 0, 1.
            double* m = stackalloc double[16];
            Autodesk.Revit.DB.XYZ[] rows = { t.BasisX, t.BasisY, t.BasisZ, t.Origin };
            for (int r = 0; r < 4; r++)
            {
                m[r * 4] = rows[r].X;
                m[r * 4 + 1] = rows[r].Y;
                m[r * 4 + 2] = rows[r].Z;
                m[r * 4 + 3] = r == 3 ? 1.0 : 0.0;
            }
            return Module1.LiNwcTransformCreate(m);
        }

        /// <summary>
        /// Puts the transform on the node; an identity or missing transform adds nothing.
        /// </summary>
        public static void Add(LcNwcNode__Handle* node, Autodesk.Revit.DB.Transform t)
        {
            if (t == null || t.IsIdentity)
                return;
            LcNwcAttribute__Handle* attribute = Create(t);
            Module1.LiNwcNodeAddAttribute(node, attribute);
            // The attribute made by Create is destroyed right after the add call, so Add leaves no
            // handle for its caller to release.
            Module1.LiNwcAttributeDestroy(attribute);
        }
    }
}
