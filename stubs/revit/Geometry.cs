// Stand-in for the CAD program's geometry API (Autodesk.Revit.DB): points, transforms, solids
// with faces that triangulate, meshes, curves, polylines and geometry instances.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public partial class XYZ
	{
		public XYZ() { }
		public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
		public double X { get; }
		public double Y { get; }
		public double Z { get; }
		public static XYZ Zero { get; } = new XYZ(0, 0, 0);
		public static XYZ BasisX { get; } = new XYZ(1, 0, 0);
		public static XYZ BasisY { get; } = new XYZ(0, 1, 0);
		public static XYZ BasisZ { get; } = new XYZ(0, 0, 1);
		public double get_Item(int i) { return i == 0 ? X : i == 1 ? Y : Z; }
		public XYZ Add(XYZ o) { return new XYZ(X + o.X, Y + o.Y, Z + o.Z); }
		public XYZ Subtract(XYZ o) { return new XYZ(X - o.X, Y - o.Y, Z - o.Z); }
		public XYZ Multiply(double f) { return new XYZ(X * f, Y * f, Z * f); }
		public double DotProduct(XYZ o) { return X * o.X + Y * o.Y + Z * o.Z; }
		public XYZ CrossProduct(XYZ o) { return new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X); }
		public double GetLength() { return Math.Sqrt(DotProduct(this)); }
		public XYZ Normalize() { double l = GetLength(); return l == 0 ? this : Multiply(1 / l); }
		public bool IsAlmostEqualTo(XYZ o) { return Subtract(o).GetLength() < 1e-9; }
		public static XYZ operator +(XYZ a, XYZ b) { return a.Add(b); }
		public static XYZ operator -(XYZ a, XYZ b) { return a.Subtract(b); }
		public static XYZ operator *(XYZ a, double f) { return a.Multiply(f); }
		public override string ToString() { return "(" + X + ", " + Y + ", " + Z + ")"; }
	}

	public partial class Transform
	{
		public Transform(Transform source)
		{
			Origin = source.Origin; BasisX = source.BasisX; BasisY = source.BasisY; BasisZ = source.BasisZ;
		}
		Transform() { }
		public XYZ Origin { get; set; } = XYZ.Zero;
		public XYZ BasisX { get; set; } = XYZ.BasisX;
		public XYZ BasisY { get; set; } = XYZ.BasisY;
		public XYZ BasisZ { get; set; } = XYZ.BasisZ;
		public static Transform Identity { get { return new Transform(); } }
		public bool IsIdentity { get { return AlmostEqual(Identity); } }
		public static Transform CreateTranslation(XYZ vector) { return new Transform { Origin = vector }; }
		// A rotation by angle (radians) about an axis through point.
		public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ point)
		{
			XYZ a = axis.Normalize();
			Func<XYZ, XYZ> rot = v => v.Multiply(Math.Cos(angle)).Add(a.CrossProduct(v).Multiply(Math.Sin(angle))).Add(a.Multiply(a.DotProduct(v) * (1 - Math.Cos(angle))));
			Transform t = new Transform { BasisX = rot(XYZ.BasisX), BasisY = rot(XYZ.BasisY), BasisZ = rot(XYZ.BasisZ) };
			t.Origin = point.Subtract(t.OfVector(point));
			return t;
		}
		public static Transform CreateRotation(XYZ axis, double angle) { return CreateRotationAtPoint(axis, angle, XYZ.Zero); }
		public XYZ OfVector(XYZ v) { return BasisX.Multiply(v.X).Add(BasisY.Multiply(v.Y)).Add(BasisZ.Multiply(v.Z)); }
		public XYZ OfPoint(XYZ p) { return Origin.Add(OfVector(p)); }
		// this * right: right is applied first.
		public Transform Multiply(Transform right)
		{
			return new Transform { BasisX = OfVector(right.BasisX), BasisY = OfVector(right.BasisY), BasisZ = OfVector(right.BasisZ), Origin = OfPoint(right.Origin) };
		}
		public static Transform operator *(Transform a, Transform b) { return a.Multiply(b); }
		public bool AlmostEqual(Transform o)
		{
			return o != null && Origin.IsAlmostEqualTo(o.Origin) && BasisX.IsAlmostEqualTo(o.BasisX) && BasisY.IsAlmostEqualTo(o.BasisY) && BasisZ.IsAlmostEqualTo(o.BasisZ);
		}
	}

	public abstract partial class GeometryObject
	{
		public ElementId GraphicsStyleId { get; internal set; } = ElementId.InvalidElementId;
		/// <summary>
		/// Always true in this stub; in Revit, geometry not taken from an element, such as a solid
		/// built with GeometryCreationUtilities, reports false.
		/// </summary>
		public bool IsElementGeometry { get { return true; } }
	}

	public partial class Point : GeometryObject
	{
		public Point(XYZ coord) { Coord = coord; }
		public XYZ Coord { get; }
	}

	public partial class MeshTriangle
	{
		readonly Mesh m_mesh;
		readonly int[] m_index;
		internal MeshTriangle(Mesh mesh, int a, int b, int c) { m_mesh = mesh; m_index = new[] { a, b, c }; }
		public XYZ get_Vertex(int i) { return m_mesh.Vertices[m_index[i]]; }
		public int get_Index(int i) { return m_index[i]; }
	}

	public partial class Mesh : GeometryObject
	{
		internal readonly List<XYZ> m_vertices = new List<XYZ>();
		internal readonly List<int> m_indices = new List<int>();
		public IList<XYZ> Vertices { get { return m_vertices; } }
		public int NumTriangles { get { return m_indices.Count / 3; } }
		public ElementId MaterialElementId { get; internal set; } = ElementId.InvalidElementId;
		public MeshTriangle get_Triangle(int i) { return new MeshTriangle(this, m_indices[i * 3], m_indices[i * 3 + 1], m_indices[i * 3 + 2]); }
		internal void AddTriangle(XYZ a, XYZ b, XYZ c)
		{
			foreach (XYZ p in new[] { a, b, c })
			{
				int at = m_vertices.FindIndex(v => v.IsAlmostEqualTo(p));
				if (at < 0) { at = m_vertices.Count; m_vertices.Add(p); }
				m_indices.Add(at);
			}
		}
	}

	// A planar face given by its triangles.
	public partial class Face : GeometryObject
	{
		internal readonly List<XYZ[]> m_triangles = new List<XYZ[]>();
		public ElementId MaterialElementId { get; internal set; } = ElementId.InvalidElementId;
		public Mesh Triangulate() { return Triangulate(0.5); }
		// A curved face is cut into 8 + 24 * levelOfDetail segments (levelOfDetail 0..1).
		internal Func<int, List<XYZ[]>> m_curved;
		public Mesh Triangulate(double levelOfDetail)
		{
			Mesh mesh = new Mesh { MaterialElementId = MaterialElementId, GraphicsStyleId = GraphicsStyleId };
			int segments = 8 + (int)Math.Round(Math.Max(0.0, Math.Min(1.0, levelOfDetail)) * 24);
			foreach (XYZ[] t in m_curved != null ? m_curved(segments) : m_triangles)
				mesh.AddTriangle(t[0], t[1], t[2]);
			return mesh;
		}
		/// <summary>
		/// Only stored triangles count, so a curved face, as made by Cylinder, has area 0 here and
		/// adds nothing to Solid.SurfaceArea, whereas Revit's Face.Area gives the face's actual
		/// area.
		/// </summary>
		public double Area { get { return m_triangles.Sum(t => t[1].Subtract(t[0]).CrossProduct(t[2].Subtract(t[0])).GetLength() / 2); } }
	}

	public partial class FaceArray : IEnumerable<Face>
	{
		internal readonly List<Face> m_faces = new List<Face>();
		public int Size { get { return m_faces.Count; } }
		public bool IsEmpty { get { return m_faces.Count == 0; } }
		public Face get_Item(int i) { return m_faces[i]; }
		public IEnumerator<Face> GetEnumerator() { return m_faces.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public partial class Solid : GeometryObject
	{
		public FaceArray Faces { get; } = new FaceArray();
		public double SurfaceArea { get { return Faces.Sum(f => f.Area); } }
		// An axis-aligned box from min to max: six faces of two triangles each.
		internal static Solid Box(XYZ min, XYZ max, ElementId material, ElementId style)
		{
			Solid s = new Solid { GraphicsStyleId = style };
			double[] x = { min.X, max.X }, y = { min.Y, max.Y }, z = { min.Z, max.Z };
			Func<int, int, int, XYZ> P = (i, j, k) => new XYZ(x[i], y[j], z[k]);
			XYZ[][] quads =
			{
				new[] { P(0,0,0), P(0,1,0), P(1,1,0), P(1,0,0) }, new[] { P(0,0,1), P(1,0,1), P(1,1,1), P(0,1,1) },
				new[] { P(0,0,0), P(1,0,0), P(1,0,1), P(0,0,1) }, new[] { P(0,1,0), P(0,1,1), P(1,1,1), P(1,1,0) },
				new[] { P(0,0,0), P(0,0,1), P(0,1,1), P(0,1,0) }, new[] { P(1,0,0), P(1,1,0), P(1,1,1), P(1,0,1) },
			};
			foreach (XYZ[] q in quads)
			{
				Face f = new Face { MaterialElementId = material, GraphicsStyleId = style };
				f.m_triangles.Add(new[] { q[0], q[1], q[2] });
				f.m_triangles.Add(new[] { q[0], q[2], q[3] });
				s.Faces.m_faces.Add(f);
			}
			return s;
		}
	}

	public partial class Solid
	{
		// An upright cylinder on base: a bottom and a top disc and a side, all curved faces.
		internal static Solid Cylinder(XYZ center, double radius, double height, ElementId material, ElementId style)
		{
			Solid s = new Solid { GraphicsStyleId = style };
			Func<int, int, double, XYZ> P = (i, n, z) => new XYZ(center.X + radius * Math.Cos(2 * Math.PI * i / n), center.Y + radius * Math.Sin(2 * Math.PI * i / n), center.Z + z);
			Func<int, List<XYZ[]>> bottom = n => Enumerable.Range(0, n).Select(i => new[] { center, P(i + 1, n, 0), P(i, n, 0) }).ToList();
			Func<int, List<XYZ[]>> top = n => Enumerable.Range(0, n).Select(i => new[] { center.Add(new XYZ(0, 0, height)), P(i, n, height), P(i + 1, n, height) }).ToList();
			Func<int, List<XYZ[]>> side = n => Enumerable.Range(0, n).SelectMany(i => new[] { new[] { P(i, n, 0), P(i + 1, n, 0), P(i + 1, n, height) }, new[] { P(i, n, 0), P(i + 1, n, height), P(i, n, height) } }).ToList();
			foreach (var curved in new[] { bottom, top, side })
				s.Faces.m_faces.Add(new Face { MaterialElementId = material, GraphicsStyleId = style, m_curved = curved });
			return s;
		}
	}

	public abstract partial class Curve : GeometryObject
	{
		public abstract XYZ GetEndPoint(int index);
		public virtual IList<XYZ> Tessellate() { return new List<XYZ> { GetEndPoint(0), GetEndPoint(1) }; }
	}

	public partial class Line : Curve
	{
		XYZ m_start, m_end;
		public static Line CreateBound(XYZ start, XYZ end) { return new Line { m_start = start, m_end = end }; }
		public override XYZ GetEndPoint(int index) { return index == 0 ? m_start : m_end; }
		public XYZ Direction { get { return m_end.Subtract(m_start).Normalize(); } }
	}

	public partial class PolyLine : GeometryObject
	{
		internal List<XYZ> m_points = new List<XYZ>();
		public static PolyLine Create(IList<XYZ> points) { return new PolyLine { m_points = points.ToList() }; }
		public IList<XYZ> GetCoordinates() { return m_points.ToList(); }
		public int NumberOfCoordinates { get { return m_points.Count; } }
	}

	public partial class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
	{
		readonly List<GeometryObject> m_items;
		internal GeometryElement(IEnumerable<GeometryObject> items) { m_items = items.ToList(); }
		public Material MaterialElement { get; internal set; }
		public IEnumerator<GeometryObject> GetEnumerator() { return m_items.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	// A symbol's geometry placed by a transform.
	public partial class GeometryInstance : GeometryObject
	{
		readonly ElementType m_symbol;
		internal GeometryInstance(ElementType symbol, Transform transform) { m_symbol = symbol; Transform = transform; }
		public Transform Transform { get; }
		public ElementType Symbol { get { return m_symbol; } }
		public GeometryElement GetSymbolGeometry() { return new GeometryElement(m_symbol.m_geometry); }
		public GeometryElement GetInstanceGeometry() { return new GeometryElement(m_symbol.m_geometry.Select(g => Transformed(g, Transform))); }

		internal static GeometryObject Transformed(GeometryObject g, Transform t)
		{
			Solid s = g as Solid;
			if (s != null)
			{
				Solid r = new Solid { GraphicsStyleId = s.GraphicsStyleId };
				foreach (Face f in s.Faces)
				{
					Face nf = new Face { MaterialElementId = f.MaterialElementId, GraphicsStyleId = f.GraphicsStyleId };
					nf.m_triangles.AddRange(f.m_triangles.Select(tri => tri.Select(t.OfPoint).ToArray()));
					r.Faces.m_faces.Add(nf);
				}
				return r;
			}
			Mesh m = g as Mesh;
			if (m != null)
			{
				Mesh r = new Mesh { MaterialElementId = m.MaterialElementId, GraphicsStyleId = m.GraphicsStyleId };
				for (int i = 0; i < m.NumTriangles; i++)
					r.AddTriangle(t.OfPoint(m.get_Triangle(i).get_Vertex(0)), t.OfPoint(m.get_Triangle(i).get_Vertex(1)), t.OfPoint(m.get_Triangle(i).get_Vertex(2)));
				return r;
			}
			Curve c = g as Curve;
			if (c != null)
				return new Line { GraphicsStyleId = c.GraphicsStyleId }.With(t.OfPoint(c.GetEndPoint(0)), t.OfPoint(c.GetEndPoint(1)));
			// Points and polylines come back unmoved here, while Revit's GetInstanceGeometry gives
			// the symbol's points and polylines in the instance's coordinates too.
			return g;
		}
	}

	public partial class Line
	{
		internal Line With(XYZ start, XYZ end) { m_start = start; m_end = end; return this; }
	}
}
