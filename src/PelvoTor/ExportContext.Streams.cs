/*
 * Writes the exporter's polymesh and line callbacks into geometry streams made by
 * CreateGeomStream. Facets become triangle vertices and points become line segments, and each call
 * opens and ends its own stream block. Coordinates are passed through without scaling.
 */
using System;

using Autodesk.Revit.DB;

namespace PelvoTor
{
    unsafe partial class ExportContext
    {
        /// <summary>
        /// Writes the facets into the current node's stream for the current material.
        /// </summary>
        public virtual void OnPolymesh(PolymeshTopology node)
        {
            LcNwcGeometryStream stream;
            CreateGeomStream(&stream);
            // The stream struct is read as its 8-byte handle, which is what the stream functions
            // take.
            long handle = *(Int64*)&stream;
            // Mode 0 opens triangles here, while WriteLines opens mode 1 for lines.
            Module1.LiNwcGeometryStreamBegin(handle, 0u);
            foreach (PolymeshFacet facet in node.GetFacets())
            {
                foreach (int v in new[] { facet.V1, facet.V2, facet.V3 })
                {
                    XYZ p = node.GetPoint(v);
                    Module1.LiNwcGeometryStreamTriangleVertex(handle, p.X, p.Y, p.Z);
                }
            }
            Module1.LiNwcGeometryStreamEnd(handle);
        }

        public virtual void OnLineSegment(LineSegment segment)
        {
            WriteLines(new[] { segment.StartPoint, segment.EndPoint });
        }

        public virtual void OnPolylineSegments(PolylineSegments segments)
        {
            WriteLines(segments.GetVertices());
        }

        void WriteLines(System.Collections.Generic.IList<XYZ> points)
        {
            LcNwcGeometryStream stream;
            CreateGeomStream(&stream);
            long handle = *(Int64*)&stream;
            Module1.LiNwcGeometryStreamBegin(handle, 1u);
            // Each pair of neighbouring points makes one segment; for example, 4 points give 3
            // segments and 6 vertices. Fewer than 2 points leave the block empty.
            for (int i = 0; i + 1 < points.Count; i++)
            {
                Module1.LiNwcGeometryStreamLineVertex(handle, points[i].X, points[i].Y, points[i].Z);
                Module1.LiNwcGeometryStreamLineVertex(handle, points[i + 1].X, points[i + 1].Y, points[i + 1].Z);
            }
            Module1.LiNwcGeometryStreamEnd(handle);
        }
    }
}
