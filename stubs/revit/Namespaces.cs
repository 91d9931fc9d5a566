// Stand-in for the rest of the CAD program's API the code imports: appearance assets
// (DB.Visual), rooms (DB.Architecture), the other DB namespaces, the API exceptions, the
// application that opens a model file, and the add-in command interface (UI, Attributes).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Visual
{
	public partial class Asset
	{
		public string Name { get; internal set; } = "";
		public string Title { get; internal set; } = "";
	}
}

namespace Autodesk.Revit.DB.Architecture
{
	public partial class Room : SpatialElement
	{
		public string Number { get; internal set; } = "";
		// Inside when the point lies within one of the room's boxes (bottom and sides closed).
		public bool IsPointInRoom(XYZ point)
		{
			// This stub treats the room as the union of axis-aligned boxes in m_boxes, with every
			// face inclusive, while Revit tests the point against the room's actual bounded
			// volume; a room with no boxes contains no point here.
			return m_boxes.Any(b => point.X >= b[0].X && point.X <= b[1].X && point.Y >= b[0].Y && point.Y <= b[1].Y && point.Z >= b[0].Z && point.Z <= b[1].Z);
		}
	}
}

namespace Autodesk.Revit.DB
{
	public partial class SpatialElement : Element
	{
		internal readonly List<XYZ[]> m_boxes = new List<XYZ[]>();
	}
}

namespace Autodesk.Revit.DB.Structure { public enum StructuralType { NonStructural, Beam, Column } }
namespace Autodesk.Revit.DB.Analysis { public partial class AnalysisDisplayStyle : Autodesk.Revit.DB.Element { } }
namespace Autodesk.Revit.DB.Electrical { public partial class ElectricalSystem : Autodesk.Revit.DB.Element { } }
namespace Autodesk.Revit.DB.PointClouds { public partial class PointCloudInstance : Autodesk.Revit.DB.Element { } }
namespace Autodesk.Revit.DB.IFC { public static partial class ExporterIFCUtils { } }

namespace Autodesk.Revit.Exceptions
{
	public partial class ApplicationException : System.Exception { public ApplicationException(string message) : base(message) { } }
	public partial class InternalException : ApplicationException { public InternalException(string message) : base(message) { } }
	public partial class ArgumentException : ApplicationException { public ArgumentException(string message) : base(message) { } }
	public partial class InvalidOperationException : ApplicationException { public InvalidOperationException(string message) : base(message) { } }
	public partial class ModificationOutsideTransactionException : InvalidOperationException { public ModificationOutsideTransactionException(string message) : base(message) { } }
	public partial class OperationCanceledException : ApplicationException { public OperationCanceledException(string message) : base(message) { } }
}

namespace Autodesk.Revit.ApplicationServices
{
	public partial class Application
	{
		// Opens a model text file (see ModelFile.cs) as a document.
		public Document OpenDocumentFile(string path) { return ModelFile.Open(path); }
	}
}

namespace Autodesk.Revit.Attributes
{
	public enum TransactionMode { Manual, ReadOnly }
	[AttributeUsage(AttributeTargets.Class)]
	public partial class TransactionAttribute : Attribute
	{
		public TransactionAttribute(TransactionMode mode) { Mode = mode; }
		public TransactionMode Mode { get; }
	}
}

namespace Autodesk.Revit.UI
{
	/// <summary>
	/// The names match Revit's Result but the numbers do not: here Succeeded is 0, Failed 1 and
	/// Cancelled 2, while Revit gives Failed -1, Succeeded 0 and Cancelled 1.
	/// </summary>
	public enum Result { Succeeded, Failed, Cancelled }

	public partial interface IExternalCommand
	{
		Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
	}

	public partial class UIDocument
	{
		public UIDocument(Document document) { Document = document; Selection = new Autodesk.Revit.UI.Selection.Selection(); }
		public Document Document { get; }
		public View ActiveView { get; set; }
		public Autodesk.Revit.UI.Selection.Selection Selection { get; }
	}

	public partial class UIApplication
	{
		public UIApplication(Autodesk.Revit.ApplicationServices.Application application) { Application = application; }
		public Autodesk.Revit.ApplicationServices.Application Application { get; }
		public UIDocument ActiveUIDocument { get; set; }
	}

	public partial class ExternalCommandData
	{
		public ExternalCommandData(UIApplication application, View view) { Application = application; View = view; }
		public UIApplication Application { get; }
		public View View { get; }
	}
}

namespace Autodesk.Revit.UI.Selection
{
	public partial class Selection
	{
		readonly List<ElementId> m_ids = new List<ElementId>();
		public ICollection<ElementId> GetElementIds() { return m_ids.ToList(); }
		public void SetElementIds(ICollection<ElementId> ids) { m_ids.Clear(); m_ids.AddRange(ids); }
	}
}
