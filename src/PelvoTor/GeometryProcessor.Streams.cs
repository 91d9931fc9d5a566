/*
 * Turns CAD meshes and curves into geometry streams, scaled from feet to the scene's units. A mesh
 * goes to the stream of its material, which is looked up by id and cached. A curve or polyline
 * whose graphics style is not skipped is written as line segments to the white stream. All streams
 * come from the GeometrySet passed in, so one set gathers all the geometry of a group.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using ZalneRex;

namespace PelvoTor
{
    internal partial class GeometryProcessor
    {
        /// <summary>
        /// The CAD geometry is in feet; the scene is in the units the IFC file reported.
        /// </summary>
        double m_scale = Consumer.GetConsumer().ScaleLengthFromFeet(1.0);

        /// <summary>
        /// Triangles go to the stream of their material, in scene units; an unknown or missing
        /// material is white.
        /// </summary>
        unsafe void ProcessMesh(Mesh mesh, ElementId materialId, ElementId styleId, GeometrySet geomSet)
        {
            // Each call begins and ends its own block on the material's stream, so meshes that
            // share a material add to the same stream.
            long stream = (long)geomSet.Get(GetMaterial(materialId)).Stream();
            Module1.LiNwcGeometryStreamBegin(stream, 0u);
            for (int i = 0; i < mesh.NumTriangles; i++)
            {
                MeshTriangle triangle = mesh.get_Triangle(i);
                for (int v = 0; v < 3; v++)
                {
                    XYZ p = triangle.get_Vertex(v);
                    // Every coordinate is multiplied by m_scale; for example, with m_scale at
                    // 0.3048, an x of 10 becomes 3.048.
                    Module1.LiNwcGeometryStreamTriangleVertex(stream, p.X * m_scale, p.Y * m_scale, p.Z * m_scale);
                }
            }
            Module1.LiNwcGeometryStreamEnd(stream);
        }

        MaterialData GetMaterial(ElementId materialId)
        {
            MaterialData data;
            // The cache is keyed by the integer id. A missing material returns white without being
            // cached, so its lookup runs again on every call.
            if (!m_matMap.TryGetValue(materialId.IntegerValue, out data))
            {
                Material material = m_doc?.GetElement(materialId) as Material;
                if (material == null)
                    return MaterialData.White();
                data = StateDictionary.NewMaterialData(material);
                m_matMap.Add(materialId.IntegerValue, data);
            }
            return data;
        }

        void Parse(Curve curve, GeometrySet geomSet)
        {
            if (ShouldSkip(curve.GraphicsStyleId))
                return;
            // Tessellate gives the curve as points, which WriteLines joins into segments.
            WriteLines(curve.Tessellate(), geomSet);
        }

        void Parse(PolyLine line, GeometrySet geomSet)
        {
            if (ShouldSkip(line.GraphicsStyleId))
                return;
            WriteLines(line.GetCoordinates(), geomSet);
        }

        unsafe void WriteLines(IList<XYZ> points, GeometrySet geomSet)
        {
            long stream = (long)geomSet.Get(MaterialData.White()).Stream();
            Module1.LiNwcGeometryStreamBegin(stream, 1u);
            // Inner points are written twice, once as the end of one segment and once as the start
            // of the next, because each segment is sent as its own pair.
            for (int i = 0; i + 1 < points.Count; i++)
            {
                Module1.LiNwcGeometryStreamLineVertex(stream, points[i].X * m_scale, points[i].Y * m_scale, points[i].Z * m_scale);
                Module1.LiNwcGeometryStreamLineVertex(stream, points[i + 1].X * m_scale, points[i + 1].Y * m_scale, points[i + 1].Z * m_scale);
            }
            Module1.LiNwcGeometryStreamEnd(stream);
        }
    }
}
