// Stand-in for the CAD program's custom export API (Autodesk.Revit.DB): the export context
// interfaces, the render nodes, polymesh topology and a CustomExporter that walks a 3D view of a
// document and calls the context's callbacks in the host's order: view, then per element
// (element, its own geometry, an instance with its transform and its symbol's geometry, a link
// with its document and transform and the linked elements), per face (face, material, polymesh;
// curved faces finer at a higher level of detail), and curves and polylines with their segments.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public enum RenderNodeAction { Proceed, Skip }

	public abstract partial class RenderNode { public string NodeName { get; internal set; } = ""; }

	public partial class ViewNode : RenderNode
	{
		internal ViewNode(View view) { ViewId = view.Id; NodeName = view.Name; }
		public ElementId ViewId { get; }
		public int LevelOfDetail { get; set; } = 8;
	}

	public partial class SymbolGeometryId
	{
		internal SymbolGeometryId(ElementId symbolId) { SymbolId = symbolId; }
		public ElementId SymbolId { get; }
	}

	public partial class InstanceNode : RenderNode
	{
		readonly ElementId m_symbol;
		readonly Transform m_transform;
		internal InstanceNode(ElementId symbolId, Transform transform) { m_symbol = symbolId; m_transform = transform; }
		public ElementId GetSymbolId() { return m_symbol; }
		public SymbolGeometryId GetSymbolGeometryId() { return new SymbolGeometryId(m_symbol); }
		public Transform GetTransform() { return m_transform; }
	}

	public partial class LinkNode : RenderNode
	{
		readonly Document m_document;
		readonly Transform m_transform;
		internal LinkNode(ElementId linkId, Document document, Transform transform) { LinkInstanceId = linkId; m_document = document; m_transform = transform; }
		public ElementId LinkInstanceId { get; }
		public Document GetDocument() { return m_document; }
		public Transform GetTransform() { return m_transform; }
	}

	public partial class FaceNode : RenderNode
	{
		readonly Face m_face;
		internal FaceNode(Face face) { m_face = face; }
		public Face GetFace() { return m_face; }
	}

	public partial class MaterialNode : RenderNode
	{
		readonly Material m_material;
		internal MaterialNode(ElementId materialId, Material material)
		{
			MaterialId = materialId;
			m_material = material;
			NodeName = material?.Name ?? "";
		}
		public ElementId MaterialId { get; }
		public Color Color { get { return m_material?.Color ?? new Color(127, 127, 127); } }
		public double Transparency { get { return (m_material?.Transparency ?? 0) / 100.0; } }
		public int Glossiness { get { return m_material?.Shininess ?? 0; } }
		/// <summary>
		/// HasOverriddenAppearance is fixed at false and GetAppearanceOverride at null here; Revit
		/// reports an override and returns its asset when the appearance has been overridden.
		/// </summary>
		public bool HasOverriddenAppearance { get { return false; } }
		public Autodesk.Revit.DB.Visual.Asset GetAppearanceOverride() { return null; }
		public Autodesk.Revit.DB.Visual.Asset GetAppearance()
		{
			return m_material == null ? null : (m_material.Document.GetElement(m_material.AppearanceAssetId) as AppearanceAssetElement)?.GetRenderingAsset();
		}
	}

	public partial class CurveNode : RenderNode
	{
		readonly Curve m_curve;
		internal CurveNode(Curve curve) { m_curve = curve; }
		public Curve GetCurve() { return m_curve; }
	}

	public partial class PolylineNode : RenderNode
	{
		readonly PolyLine m_polyline;
		internal PolylineNode(PolyLine polyline) { m_polyline = polyline; }
		public PolyLine GetPolyline() { return m_polyline; }
	}

	public partial class PointNode : RenderNode { }
	public partial class TextNode : RenderNode { }
	public partial class LightNode : RenderNode { }
	public partial class RPCNode : RenderNode { }

	public partial struct PolymeshFacet
	{
		public PolymeshFacet(int v1, int v2, int v3) { V1 = v1; V2 = v2; V3 = v3; }
		public int V1 { get; }
		public int V2 { get; }
		public int V3 { get; }
	}

	public partial class PolymeshTopology
	{
		readonly List<XYZ> m_points;
		readonly List<PolymeshFacet> m_facets = new List<PolymeshFacet>();
		internal PolymeshTopology(Mesh mesh)
		{
			m_points = mesh.Vertices.ToList();
			for (int i = 0; i < mesh.NumTriangles; i++)
			{
				MeshTriangle t = mesh.get_Triangle(i);
				m_facets.Add(new PolymeshFacet(t.get_Index(0), t.get_Index(1), t.get_Index(2)));
			}
		}
		public int NumberOfPoints { get { return m_points.Count; } }
		public int NumberOfFacets { get { return m_facets.Count; } }
		public IList<XYZ> GetPoints() { return m_points.ToList(); }
		public IList<PolymeshFacet> GetFacets() { return m_facets.ToList(); }
		public XYZ GetPoint(int index) { return m_points[index]; }
		public PolymeshFacet GetFacet(int index) { return m_facets[index]; }
	}

	public partial class LineSegment
	{
		internal LineSegment(XYZ start, XYZ end) { StartPoint = start; EndPoint = end; }
		public XYZ StartPoint { get; }
		public XYZ EndPoint { get; }
	}

	public partial class PolylineSegments
	{
		readonly List<XYZ> m_points;
		internal PolylineSegments(IEnumerable<XYZ> points) { m_points = points.ToList(); }
		public IList<XYZ> GetVertices() { return m_points.ToList(); }
	}

	public partial interface IExportContext
	{
		bool Start();
		void Finish();
		bool IsCanceled();
		RenderNodeAction OnViewBegin(ViewNode node);
		void OnViewEnd(ElementId elementId);
		RenderNodeAction OnElementBegin(ElementId elementId);
		void OnElementEnd(ElementId elementId);
		RenderNodeAction OnInstanceBegin(InstanceNode node);
		void OnInstanceEnd(InstanceNode node);
		RenderNodeAction OnLinkBegin(LinkNode node);
		void OnLinkEnd(LinkNode node);
		RenderNodeAction OnFaceBegin(FaceNode node);
		void OnFaceEnd(FaceNode node);
		/// <summary>
		/// This exporter never calls OnLight or OnRPC, nor OnPoint or OnText on a model context;
		/// Revit calls them for lights, RPC content, points and text.
		/// </summary>
		void OnLight(LightNode node);
		void OnRPC(RPCNode node);
		void OnMaterial(MaterialNode node);
		void OnPolymesh(PolymeshTopology node);
	}

	public partial interface IModelExportContext : IExportContext
	{
		RenderNodeAction OnCurve(CurveNode node);
		RenderNodeAction OnPolyline(PolylineNode node);
		void OnLineSegment(LineSegment segment);
		void OnPolylineSegments(PolylineSegments segments);
		RenderNodeAction OnPoint(PointNode node);
		void OnText(TextNode node);
	}

	public partial class CustomExporter : IDisposable
	{
		readonly Document m_document;
		readonly IExportContext m_context;
		bool m_canceled;
		int m_levelOfDetail = 8;

		public CustomExporter(Document document, IExportContext context)
		{
			m_document = document ?? throw new Autodesk.Revit.Exceptions.ArgumentException("no document");
			m_context = context ?? throw new Autodesk.Revit.Exceptions.ArgumentException("no context");
		}

		/// <summary>
		/// Both settings are stored but never read here; in Revit, IncludeGeometricObjects set to
		/// false leaves out faces, curves and polylines, and ShouldStopOnError decides whether an
		/// error in the context ends the export.
		/// </summary>
		public bool IncludeGeometricObjects { get; set; } = true;
		public bool ShouldStopOnError { get; set; } = true;
		public bool IsCanceled { get { return m_canceled; } }

		public void Export(View view)
		{
			View3D view3d = view as View3D;
			if (view3d == null || view3d.Document != m_document)
				throw new Autodesk.Revit.Exceptions.ArgumentException("a 3D view of the exported document is needed");
			m_canceled = false;
			if (!m_context.Start())
				return;
			try
			{
				ViewNode viewNode = new ViewNode(view3d);
				RenderNodeAction action = m_context.OnViewBegin(viewNode);
				m_levelOfDetail = Math.Max(0, Math.Min(15, viewNode.LevelOfDetail));
				if (action == RenderNodeAction.Proceed)
					WalkDocument(m_document, view3d);
				m_context.OnViewEnd(view3d.Id);
			}
			finally
			{
				m_context.Finish();
			}
		}

		public void Export(IList<ElementId> viewIds)
		{
			foreach (ElementId id in viewIds)
				Export(m_document.GetElement(id) as View);
		}

		// Model elements only: types, levels, materials, styles, views and rooms have no render
		// geometry of their own. Elements hidden in the view, or in a hidden category, are left out.
		static bool IsExported(Element e, View view)
		{
			if (e is ElementType || e is Level || e is Material || e is GraphicsStyle || e is View || e is AppearanceAssetElement
				|| e is Family || e is Autodesk.Revit.DB.Architecture.Room || e is FillPatternElement)
				return false;
			if (view != null && (e.IsHidden(view) || (e.Category != null && view.GetCategoryHidden(e.Category.Id))))
				return false;
			return e.m_geometry.Count > 0 || e.m_placements.Count > 0 || e is RevitLinkInstance;
		}

		bool WalkDocument(Document document, View view)
		{
			foreach (Element e in document.Elements.ToList())
			{
				if (!IsExported(e, view))
					continue;
				if (m_context.IsCanceled())
				{
					m_canceled = true;
					return false;
				}
				bool go = true;
				if (m_context.OnElementBegin(e.Id) == RenderNodeAction.Proceed)
					go = WalkElement(e);
				m_context.OnElementEnd(e.Id);
				if (!go)
					return false;
			}
			return true;
		}

		bool WalkElement(Element e)
		{
			WalkGeometry(e.Document, e.m_geometry);
			WalkPlacements(e.Document, e.m_placements);
			RevitLinkInstance link = e as RevitLinkInstance;
			if (link != null && link.m_link != null)
			{
				LinkNode node = new LinkNode(link.Id, link.m_link, link.m_transform);
				bool go = true;
				if (m_context.OnLinkBegin(node) == RenderNodeAction.Proceed)
					go = WalkDocument(link.m_link, null);
				m_context.OnLinkEnd(node);
				return go;
			}
			return true;
		}

		// Each placed symbol with its geometry and, nested inside it, the symbols placed in it.
		void WalkPlacements(Document document, IEnumerable<Tuple<ElementId, Transform, List<GeometryObject>>> placements)
		{
			foreach (var placement in placements)
			{
				InstanceNode node = new InstanceNode(placement.Item1, placement.Item2);
				if (m_context.OnInstanceBegin(node) == RenderNodeAction.Proceed)
				{
					WalkGeometry(document, placement.Item3);
					Element symbol = document.GetElement(placement.Item1);
					if (symbol != null)
						WalkPlacements(document, symbol.m_placements);
				}
				m_context.OnInstanceEnd(node);
			}
		}

		void WalkGeometry(Document document, IEnumerable<GeometryObject> geometry)
		{
			IModelExportContext model = m_context as IModelExportContext;
			foreach (GeometryObject g in geometry)
			{
				if (g is Solid)
				{
					foreach (Face face in ((Solid)g).Faces)
					{
						FaceNode node = new FaceNode(face);
						if (m_context.OnFaceBegin(node) == RenderNodeAction.Proceed)
						{
							m_context.OnMaterial(new MaterialNode(face.MaterialElementId, document.GetElement(face.MaterialElementId) as Material));
							m_context.OnPolymesh(new PolymeshTopology(face.Triangulate(m_levelOfDetail / 15.0)));
						}
						m_context.OnFaceEnd(node);
					}
				}
				else if (g is Mesh)
				{
					Mesh mesh = (Mesh)g;
					m_context.OnMaterial(new MaterialNode(mesh.MaterialElementId, document.GetElement(mesh.MaterialElementId) as Material));
					m_context.OnPolymesh(new PolymeshTopology(mesh));
				}
				else if (g is Curve && model != null)
				{
					Curve curve = (Curve)g;
					if (model.OnCurve(new CurveNode(curve)) == RenderNodeAction.Proceed)
					{
						IList<XYZ> points = curve.Tessellate();
						for (int i = 0; i + 1 < points.Count; i++)
							model.OnLineSegment(new LineSegment(points[i], points[i + 1]));
					}
				}
				else if (g is PolyLine && model != null)
				{
					PolyLine line = (PolyLine)g;
					if (model.OnPolyline(new PolylineNode(line)) == RenderNodeAction.Proceed)
						model.OnPolylineSegments(new PolylineSegments(line.GetCoordinates()));
				}
			}
		}

		public void Dispose() { }
	}

	// A symbol placed in an element: the symbol's id, the transform, and the symbol's geometry,
	// kept so the placement still renders if the symbol is deleted.
	public partial class Element
	{
		internal readonly List<Tuple<ElementId, Transform, List<GeometryObject>>> m_placements = new List<Tuple<ElementId, Transform, List<GeometryObject>>>();
	}
}
