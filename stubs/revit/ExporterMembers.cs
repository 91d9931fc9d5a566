// Stand-in for the parts of the CAD program's API only the exporter add-in calls, added
// to the shared stand-ins (DB.cs, Geometry.cs, Export.cs, Namespaces.cs): unique ids, bounding
// boxes, worksets, solid volumes, the wall a door or window is hosted by, the rooms an instance
// stands in, the walls bounding a room and a room's volume (from the rooms' boxes), structural types by category,
// and the journal data a command is run with. Written from what the add-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
	public partial class Element
	{
		// The model's own GUID (from its path) and the element's id in hex.
		public string UniqueId
		{
			get
			{
				using (MD5 md5 = MD5.Create())
					return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Document?.PathName ?? ""))) + "-" + Id.IntegerValue.ToString("x8");
			}
		}

		public WorksetId WorksetId { get; internal set; } = WorksetId.InvalidWorksetId;

		// The box around the element's geometry as placed; null for an element without geometry.
		public BoundingBoxXYZ get_BoundingBox(View view)
		{
			List<XYZ> points = new List<XYZ>();
			Collect(get_Geometry(new Options()), Transform.Identity, points);
			if (points.Count == 0)
				return null;
			return new BoundingBoxXYZ
			{
				Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
				Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z)),
			};
		}

		static void Collect(IEnumerable<GeometryObject> geometry, Transform t, List<XYZ> into)
		{
			if (geometry == null)
				return;
			foreach (GeometryObject g in geometry)
			{
				if (g is Solid)
					foreach (Face f in ((Solid)g).Faces)
						into.AddRange(f.Triangulate().Vertices.Select(t.OfPoint));
				else if (g is Mesh)
					into.AddRange(((Mesh)g).Vertices.Select(t.OfPoint));
				else if (g is GeometryInstance)
					Collect(((GeometryInstance)g).GetSymbolGeometry(), t.Multiply(((GeometryInstance)g).Transform), into);
				else if (g is GeometryElement)
					Collect((GeometryElement)g, t, into);
			}
		}
	}

	public partial class BoundingBoxXYZ
	{
		public XYZ Min { get; set; } = XYZ.Zero;
		public XYZ Max { get; set; } = XYZ.Zero;
	}

	public partial class WorksetId
	{
		public WorksetId(int id) { IntegerValue = id; }
		public int IntegerValue { get; }
		public static WorksetId InvalidWorksetId { get; } = new WorksetId(-1);
	}

	public partial class Workset
	{
		public WorksetId Id { get; internal set; }
		public string Name { get; internal set; } = "";
	}

	public partial class WorksetTable
	{
		internal readonly List<Workset> m_worksets = new List<Workset>();
		public Workset GetWorkset(WorksetId id) { return m_worksets.FirstOrDefault(w => w.Id.IntegerValue == id.IntegerValue); }
	}

	public partial class Document
	{
		readonly WorksetTable m_worksetTable = new WorksetTable();
		// A model is shared once it has worksets.
		public bool IsWorkshared { get { return m_worksetTable.m_worksets.Count > 0; } }
		public WorksetTable GetWorksetTable() { return m_worksetTable; }
	}

	public partial class Solid
	{
		// The enclosed volume, summed over the faces' triangles as cones from the origin.
		public double Volume
		{
			get
			{
				double v = 0;
				foreach (Face f in Faces)
					foreach (XYZ[] t in f.m_triangles)
						v += t[0].DotProduct(t[1].CrossProduct(t[2])) / 6.0;
				return Math.Abs(v);
			}
		}
	}

	public partial class FamilyInstance
	{
		// A door or window is hosted by the wall its placement point is in.
		public Element Host
		{
			get
			{
				if (!IsOpening())
					return null;
				XYZ p = m_transform.Origin;
				return Document.Elements.OfType<Wall>().FirstOrDefault(w =>
				{
					BoundingBoxXYZ b = w.get_BoundingBox(null);
					return b != null && p.X >= b.Min.X && p.X <= b.Max.X && p.Y >= b.Min.Y && p.Y <= b.Max.Y && p.Z >= b.Min.Z && p.Z <= b.Max.Z;
				});
			}
		}

		// Columns and framing by the category of the instance.
		public StructuralType StructuralType
		{
			get
			{
				string category = Category?.Name;
				if (category == "Structural Columns")
					return StructuralType.Column;
				if (category == "Structural Framing")
					return StructuralType.Beam;
				return StructuralType.NonStructural;
			}
		}

		// The room the instance's placement point is in.
		public Room Room { get { return RoomAt(m_transform.Origin); } }

		// A door or window leads from the room behind it to the room it faces.
		public Room FromRoom { get { return IsOpening() ? RoomAt(m_transform.Origin.Subtract(m_transform.BasisY)) : null; } }
		public Room ToRoom { get { return IsOpening() ? RoomAt(m_transform.Origin.Add(m_transform.BasisY)) : null; } }

		bool IsOpening()
		{
			int category = Category?.Id.IntegerValue ?? 0;
			return category == (int)BuiltInCategory.OST_Doors || category == (int)BuiltInCategory.OST_Windows;
		}

		Room RoomAt(XYZ point)
		{
			return Document.Elements.OfType<Room>().FirstOrDefault(r => r.IsPointInRoom(point));
		}
	}

	public partial class SpatialElementBoundaryOptions { }

	public partial class BoundarySegment
	{
		public ElementId ElementId { get; internal set; } = ElementId.InvalidElementId;
	}
}

namespace Autodesk.Revit.DB.Architecture
{
	public partial class Room
	{
		// The room's volume: its boxes as solids.
		public override GeometryElement get_Geometry(Options options)
		{
			List<GeometryObject> boxes = m_boxes.Select(b => (GeometryObject)Solid.Box(b[0], b[1], ElementId.InvalidElementId, ElementId.InvalidElementId)).ToList();
			return boxes.Count == 0 ? null : new GeometryElement(boxes);
		}

		public double Area { get { return m_boxes.Sum(b => (b[1].X - b[0].X) * (b[1].Y - b[0].Y)); } }

		// One loop per box: the walls whose geometry touches the box's sides.
		public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options)
		{
			const double tolerance = 0.01;
			List<IList<BoundarySegment>> loops = new List<IList<BoundarySegment>>();
			foreach (XYZ[] b in m_boxes)
			{
				List<BoundarySegment> loop = new List<BoundarySegment>();
				foreach (Wall wall in Document.Elements.OfType<Wall>())
				{
					BoundingBoxXYZ w = wall.get_BoundingBox(null);
					if (w == null)
						continue;
					bool overlaps = w.Min.X <= b[1].X + tolerance && w.Max.X >= b[0].X - tolerance
						&& w.Min.Y <= b[1].Y + tolerance && w.Max.Y >= b[0].Y - tolerance
						&& w.Min.Z <= b[1].Z && w.Max.Z >= b[0].Z;
					bool inside = w.Min.X > b[0].X + tolerance && w.Max.X < b[1].X - tolerance
						&& w.Min.Y > b[0].Y + tolerance && w.Max.Y < b[1].Y - tolerance;
					if (overlaps && !inside)
						loop.Add(new BoundarySegment { ElementId = wall.Id });
				}
				loops.Add(loop);
			}
			return loops;
		}
	}
}

namespace Autodesk.Revit.UI
{
	public partial class ExternalCommandData
	{
		public IDictionary<string, string> JournalData { get; } = new Dictionary<string, string>();
	}
}
