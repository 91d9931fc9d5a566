// Stand-in for the CAD program's database API (Autodesk.Revit.DB and the namespaces the code
// import): ids, elements and their subclasses, documents opened from a model text file
// (ModelFile.cs), categories, parameters, transactions, collectors and 3D views. Written from what
// the code calls; plain working behaviour, no canned answers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public partial class ElementId : IEquatable<ElementId>, IComparable<ElementId>
	{
		public ElementId(int id) { IntegerValue = id; }
		public ElementId(BuiltInCategory id) { IntegerValue = (int)id; }
		public ElementId(BuiltInParameter id) { IntegerValue = (int)id; }
		public int IntegerValue { get; }
		public static ElementId InvalidElementId { get; } = new ElementId(-1);
		public bool Equals(ElementId other) { return !(other is null) && other.IntegerValue == IntegerValue; }
		public override bool Equals(object obj) { return Equals(obj as ElementId); }
		public override int GetHashCode() { return IntegerValue; }
		public int CompareTo(ElementId other) { return IntegerValue.CompareTo(other.IntegerValue); }
		public override string ToString() { return IntegerValue.ToString(); }
		public static bool operator ==(ElementId a, ElementId b) { return a is null ? b is null : a.Equals(b); }
		public static bool operator !=(ElementId a, ElementId b) { return !(a == b); }
	}

	public enum BuiltInParameter
	{
		INVALID = -1,
		IFC_GUID = -1001,
		IFC_TYPE_GUID = -1002,
		ELEM_IFC_TYPE_NAME = -1003,
		IMPORT_SYMBOL_NAME = -1004,
		ALL_MODEL_MARK = -1005,
		ALL_MODEL_URL = -1006,
		ALL_MODEL_TYPE_MARK = -1007,
		LEVEL_PARAM = -1008,
		ROOM_NAME = -1009,
		ROOM_NUMBER = -1010,
		WALL_BASE_CONSTRAINT = -1011,
	}

	public enum BuiltInParameterGroup
	{
		INVALID = -1,
		PG_ANALYSIS_RESULTS = -5001,
		PG_IDENTITY_DATA = -5002,
		PG_CONSTRAINTS = -5003,
		PG_DIMENSIONS = -5004,
		PG_MATERIALS = -5005,
		PG_GEOMETRY = -5006,
		PG_DATA = -5007,
		PG_TEXT = -5008,
		PG_IFC = -5009,
		PG_GENERAL = -5010,
		PG_PHASING = -5011,
	}

	public enum BuiltInCategory
	{
		INVALID = -1,
		OST_RvtLinks = -2001001,
		OST_Walls = -2001002,
		OST_Floors = -2001003,
		OST_Doors = -2001004,
		OST_Windows = -2001005,
		OST_Furniture = -2001006,
		OST_GenericModel = -2001007,
		OST_Rooms = -2001008,
		OST_Levels = -2001009,
		OST_Materials = -2001010,
		OST_Views = -2001011,
		OST_Grids = -2001012,
	}

	public enum StorageType { None, Integer, Double, String, ElementId }
	public enum ViewFamily { Invalid, ThreeDimensional, FloorPlan, Walkthrough }
	public enum ViewType { Undefined, ThreeD, FloorPlan, Walkthrough }
	public enum DisplayStyle { Undefined, Wireframe, HLR, Shading, ShadingWithEdges, Realistic }
	public enum TransactionStatus { Uninitialized, Started, Committed, RolledBack }

	public partial class Color
	{
		public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
		public byte Red { get; }
		public byte Green { get; }
		public byte Blue { get; }
		public bool IsValid { get { return true; } }
	}

	public partial class Category
	{
		public ElementId Id { get; internal set; }
		public string Name { get; internal set; }
		public Category Parent { get; internal set; }
		public CategoryType CategoryType { get; internal set; } = CategoryType.Model;
	}

	public enum CategoryType { Model, Annotation, Internal }

	public partial class Categories : IEnumerable<Category>
	{
		internal readonly List<Category> m_list = new List<Category>();
		public int Size { get { return m_list.Count; } }
		public Category get_Item(string name) { return m_list.FirstOrDefault(c => c.Name == name); }
		public Category get_Item(BuiltInCategory id) { return m_list.FirstOrDefault(c => c.Id.IntegerValue == (int)id); }
		public IEnumerator<Category> GetEnumerator() { return m_list.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public partial class Settings
	{
		public Categories Categories { get; } = new Categories();
	}

	public abstract partial class Definition
	{
		public string Name { get; internal set; }
		public BuiltInParameterGroup ParameterGroup { get; internal set; } = BuiltInParameterGroup.INVALID;
	}

	public partial class InternalDefinition : Definition
	{
		public BuiltInParameter BuiltInParameter { get; internal set; } = BuiltInParameter.INVALID;
		public ElementId Id { get; internal set; }
	}

	public partial class ExternalDefinition : Definition
	{
		public Guid GUID { get; internal set; }
	}

	public partial class Parameter
	{
		internal object m_value;
		public Element Element { get; internal set; }
		public Definition Definition { get; internal set; }
		public StorageType StorageType { get; internal set; }
		public bool HasValue { get { return m_value != null; } }
		public bool IsShared { get { return Definition is ExternalDefinition; } }
		/// <summary>
		/// IsReadOnly is fixed at false in this stub, so every parameter looks settable; Revit
		/// reports true for parameters that cannot be set.
		/// </summary>
		public bool IsReadOnly { get { return false; } }
		public Guid GUID { get { return (Definition as ExternalDefinition)?.GUID ?? Guid.Empty; } }
		public ElementId Id { get { return (Definition as InternalDefinition)?.Id ?? ElementId.InvalidElementId; } }
		public string AsString() { return StorageType == StorageType.String ? (string)m_value : null; }
		public double AsDouble() { return StorageType == StorageType.Double && m_value != null ? (double)m_value : 0.0; }
		public int AsInteger() { return StorageType == StorageType.Integer && m_value != null ? (int)m_value : 0; }
		public ElementId AsElementId() { return StorageType == StorageType.ElementId && m_value != null ? (ElementId)m_value : ElementId.InvalidElementId; }
		// The value as shown to a user: numbers as written, an element id as the element's name.
		public string AsValueString()
		{
			switch (StorageType)
			{
				// Doubles are written here in the stored units with up to three decimals and no
				// unit symbol; Revit formats them in the document's display units.
				case StorageType.Double: return HasValue ? AsDouble().ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) : null;
				case StorageType.Integer: return HasValue ? AsInteger().ToString() : null;
				case StorageType.ElementId: return Element?.Document?.GetElement(AsElementId())?.Name;
				default: return AsString();
			}
		}
	}

	public partial class Element
	{
		internal List<Parameter> m_params = new List<Parameter>();
		internal List<GeometryObject> m_geometry = new List<GeometryObject>();
		internal ElementId m_typeId = ElementId.InvalidElementId;
		internal string m_name = "";

		public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
		public virtual string Name { get { return m_name; } set { Document?.CheckModifiable(); m_name = value; } }
		public Document Document { get; internal set; }
		public Category Category { get; internal set; }
		public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;
		public bool IsValidObject { get { return Document != null && Document.GetElement(Id) == this; } }
		public ElementId GetTypeId() { return m_typeId; }
		public IList<Parameter> GetOrderedParameters() { return m_params.ToList(); }
		public IList<Parameter> GetParameters(string name) { return m_params.Where(p => p.Definition.Name == name).ToList(); }
		public Parameter LookupParameter(string name) { return m_params.FirstOrDefault(p => p.Definition.Name == name); }
		public Parameter get_Parameter(BuiltInParameter parameterId)
		{
			return m_params.FirstOrDefault(p => parameterId != BuiltInParameter.INVALID && (p.Definition as InternalDefinition)?.BuiltInParameter == parameterId);
		}
		/// <summary>
		/// The options are ignored here, so a view, a detail level or IncludeNonVisibleObjects
		/// changes nothing; Revit's get_Geometry honours them, and the same holds for the
		/// FamilyInstance override below.
		/// </summary>
		public virtual GeometryElement get_Geometry(Options options) { return m_geometry.Count == 0 ? null : new GeometryElement(m_geometry); }
		public bool IsHidden(View view) { return view != null && view.m_hiddenElements.Contains(Id.IntegerValue); }
	}

	public partial class ElementType : Element
	{
		public string FamilyName { get; internal set; } = "";
		public virtual ElementType Duplicate(string name)
		{
			Document.CheckModifiable();
			if (Document.Elements.Any(e => e.GetType() == GetType() && e.Name == name))
				throw new Autodesk.Revit.Exceptions.ArgumentException("name \"" + name + "\" is already in use");
			ElementType copy = (ElementType)MemberwiseClone();
			copy.m_name = name;
			copy.m_params = m_params.Select(p => new Parameter { Element = copy, Definition = p.Definition, StorageType = p.StorageType, m_value = p.m_value }).ToList();
			copy.m_geometry = new List<GeometryObject>(m_geometry);
			Document.AddElement(copy);
			return copy;
		}
	}

	public partial class Family : Element { }
	public partial class FamilySymbol : ElementType { public Family Family { get; internal set; } }
	public partial class WallType : ElementType { }
	public partial class Level : Element { public double Elevation { get; internal set; } public double ProjectElevation { get { return Elevation; } } }
	public partial class Grid : Element { }
	public partial class Wall : Element { }
	public partial class Floor : Element { }
	public partial class GraphicsStyle : Element { public Category GraphicsStyleCategory { get; internal set; } }
	public partial class FillPatternElement : Element { }
	public partial class ImportInstance : Element { }

	public partial class FamilyInstance : Element
	{
		internal Transform m_transform = Transform.Identity;
		public FamilySymbol Symbol { get { return Document.GetElement(m_typeId) as FamilySymbol; } }
		public Transform GetTransform() { return m_transform; }
		public override GeometryElement get_Geometry(Options options)
		{
			List<GeometryObject> geometry = new List<GeometryObject>(m_geometry);
			FamilySymbol symbol = Symbol;
			if (symbol != null && symbol.m_geometry.Count > 0)
				geometry.Add(new GeometryInstance(symbol, m_transform));
			return geometry.Count == 0 ? null : new GeometryElement(geometry);
		}
	}

	public partial class RevitLinkInstance : Element
	{
		internal Document m_link;
		internal Transform m_transform = Transform.Identity;
		public Document GetLinkDocument() { return m_link; }
		public Transform GetTotalTransform() { return m_transform; }
		public Transform GetTransform() { return m_transform; }
	}

	public partial class Material : Element
	{
		public Color Color { get; internal set; } = new Color(127, 127, 127);
		public int Transparency { get; internal set; }
		public int Shininess { get; internal set; }
		public int Smoothness { get; internal set; } = 50;
		public string MaterialClass { get; internal set; } = "";
		public ElementId AppearanceAssetId { get; internal set; } = ElementId.InvalidElementId;
	}

	public partial class AppearanceAssetElement : Element
	{
		internal Autodesk.Revit.DB.Visual.Asset m_asset;
		public Autodesk.Revit.DB.Visual.Asset GetRenderingAsset() { return m_asset; }
	}

	public partial class View : Element
	{
		internal readonly HashSet<int> m_hiddenCategories = new HashSet<int>();
		internal readonly HashSet<int> m_hiddenElements = new HashSet<int>();
		internal DisplayStyle m_style = DisplayStyle.Shading;
		public override string Name
		{
			get { return base.Name; }
			set
			{
				if (Document != null && Document.Elements.OfType<View>().Any(v => v != this && v.Name == value))
					throw new Autodesk.Revit.Exceptions.ArgumentException("view name \"" + value + "\" is already in use");
				base.Name = value;
			}
		}
		public ViewType ViewType { get; internal set; } = ViewType.ThreeD;
		public bool IsTemplate { get; internal set; }
		public DisplayStyle DisplayStyle { get { return m_style; } set { Document.CheckModifiable(); m_style = value; } }
		/// <summary>
		/// Any category in the document's settings counts as hideable here; Revit also refuses
		/// categories that the given view cannot hide.
		/// </summary>
		public bool CanCategoryBeHidden(ElementId categoryId) { return Document.Settings.Categories.Any(c => c.Id == categoryId); }
		public bool GetCategoryHidden(ElementId categoryId) { return m_hiddenCategories.Contains(categoryId.IntegerValue); }
		public void SetCategoryHidden(ElementId categoryId, bool hide)
		{
			Document.CheckModifiable();
			if (!CanCategoryBeHidden(categoryId))
				throw new Autodesk.Revit.Exceptions.ArgumentException("category cannot be hidden");
			if (hide) m_hiddenCategories.Add(categoryId.IntegerValue); else m_hiddenCategories.Remove(categoryId.IntegerValue);
		}
	}

	public partial class ViewOrientation3D
	{
		public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection)
		{
			EyePosition = eyePosition;
			UpDirection = upDirection;
			ForwardDirection = forwardDirection;
		}
		public XYZ EyePosition { get; }
		public XYZ UpDirection { get; }
		public XYZ ForwardDirection { get; }
	}

	public partial class View3D : View
	{
		internal ViewOrientation3D m_orientation = new ViewOrientation3D(new XYZ(-100, -100, 100), new XYZ(-1, -1, 2).Normalize(), new XYZ(1, 1, -1).Normalize());
		public bool IsPerspective { get; internal set; }
		public bool IsSectionBoxActive { get; internal set; }
		public ViewOrientation3D GetOrientation() { return m_orientation; }
		public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
		{
			document.CheckModifiable();
			ViewFamilyType type = document.GetElement(viewFamilyTypeId) as ViewFamilyType;
			if (type == null || type.ViewFamily != ViewFamily.ThreeDimensional)
				throw new Autodesk.Revit.Exceptions.ArgumentException("not a 3D view family type");
			View3D view = new View3D { m_typeId = viewFamilyTypeId };
			view.m_name = "{3D} " + (document.Elements.OfType<View3D>().Count() + 1);
			document.AddElement(view);
			return view;
		}
	}

	public partial class ViewFamilyType : ElementType
	{
		public ViewFamily ViewFamily { get; internal set; } = ViewFamily.ThreeDimensional;
		ElementId m_template = ElementId.InvalidElementId;
		public ElementId DefaultTemplateId { get { return m_template; } set { Document.CheckModifiable(); m_template = value; } }
	}

	public partial class Options
	{
		public bool IncludeNonVisibleObjects { get; set; }
		public bool ComputeReferences { get; set; }
		public View View { get; set; }
	}

	public partial class ElementSet : IEnumerable
	{
		readonly List<Element> m_list = new List<Element>();
		public int Size { get { return m_list.Count; } }
		public bool IsEmpty { get { return m_list.Count == 0; } }
		public bool Insert(Element element) { if (Contains(element)) return false; m_list.Add(element); return true; }
		public bool Contains(Element element) { return element != null && m_list.Any(e => e.Id == element.Id && e.Document == element.Document); }
		public IEnumerator GetEnumerator() { return m_list.GetEnumerator(); }
	}

	public partial class FilteredElementCollector : IEnumerable<Element>
	{
		IEnumerable<Element> m_items;
		/// <summary>
		/// A collector with no filter enumerates every element in this stub; Revit throws when a
		/// collector is iterated or converted before any filter is applied.
		/// </summary>
		public FilteredElementCollector(Document document) { m_items = document.Elements.ToList(); }
		/// <summary>
		/// Any type is accepted here and matched with IsInstanceOfType; Revit throws
		/// ArgumentException for some API classes it cannot filter on natively.
		/// </summary>
		public FilteredElementCollector OfClass(Type type) { m_items = m_items.Where(type.IsInstanceOfType).ToList(); return this; }
		public FilteredElementCollector OfCategory(BuiltInCategory category) { m_items = m_items.Where(e => e.Category != null && e.Category.Id.IntegerValue == (int)category).ToList(); return this; }
		public FilteredElementCollector WhereElementIsNotElementType() { m_items = m_items.Where(e => !(e is ElementType)).ToList(); return this; }
		public IList<Element> ToElements() { return m_items.ToList(); }
		public ICollection<ElementId> ToElementIds() { return m_items.Select(e => e.Id).ToList(); }
		public IEnumerator<Element> GetEnumerator() { return m_items.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	// Shared-parameter bindings of a document, as the code walks them.
	public partial class BindingMap
	{
		internal readonly List<Definition> m_definitions = new List<Definition>();
		public int Size { get { return m_definitions.Count; } }
		public DefinitionBindingMapIterator ForwardIterator() { return new DefinitionBindingMapIterator(m_definitions); }
	}

	public partial class DefinitionBindingMapIterator
	{
		readonly List<Definition> m_list;
		int m_index = -1;
		internal DefinitionBindingMapIterator(List<Definition> list) { m_list = list; }
		public bool MoveNext() { return ++m_index < m_list.Count; }
		public void Reset() { m_index = -1; }
		public Definition Key { get { return m_list[m_index]; } }
	}

	public partial class Document
	{
		readonly List<Element> m_elements = new List<Element>();
		readonly Dictionary<int, Element> m_byId = new Dictionary<int, Element>();
		internal Transaction m_transaction;
		internal bool m_loading;
		internal int m_nextId = 1000;

		public string Title { get; internal set; } = "";
		public string PathName { get; internal set; } = "";
		public bool IsLinked { get; internal set; }
		public Settings Settings { get; } = new Settings();
		public BindingMap ParameterBindings { get; } = new BindingMap();
		public bool IsModifiable { get { return m_loading || m_transaction != null; } }
		internal IEnumerable<Element> Elements { get { return m_elements; } }

		public Element GetElement(ElementId id)
		{
			Element e;
			return id != null && m_byId.TryGetValue(id.IntegerValue, out e) ? e : null;
		}

		internal void CheckModifiable()
		{
			if (!IsModifiable)
				throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException("the document can be changed only inside a transaction");
		}

		internal ElementId AddElement(Element element)
		{
			CheckModifiable();
			element.Document = this;
			element.Id = new ElementId(m_nextId++);
			m_elements.Add(element);
			m_byId.Add(element.Id.IntegerValue, element);
			m_transaction?.m_added.Add(element);
			return element.Id;
		}

		public ICollection<ElementId> Delete(ElementId id)
		{
			CheckModifiable();
			Element e = GetElement(id);
			if (e == null)
				throw new Autodesk.Revit.Exceptions.ArgumentException("no element " + id);
			RemoveElement(e);
			m_transaction?.m_removed.Add(e);
			// Only the given id is removed and returned here; Revit also deletes the elements that
			// depend on it and returns all of their ids.
			return new List<ElementId> { id };
		}

		internal void RemoveElement(Element e)
		{
			m_elements.Remove(e);
			m_byId.Remove(e.Id.IntegerValue);
		}

		internal void RestoreElement(Element e)
		{
			m_elements.Add(e);
			m_byId[e.Id.IntegerValue] = e;
		}

		/// <summary>
		/// Closing does nothing here and always returns true; Revit closes the document and throws
		/// when asked to close the active one.
		/// </summary>
		public bool Close(bool saveModified) { return true; }
	}

	// One open transaction per document; a roll back (or a dispose without commit) removes what
	// the transaction added and restores what it deleted.
	public partial class Transaction : IDisposable
	{
		readonly Document m_document;
		internal readonly List<Element> m_added = new List<Element>();
		internal readonly List<Element> m_removed = new List<Element>();
		TransactionStatus m_status = TransactionStatus.Uninitialized;

		public Transaction(Document document, string name) { m_document = document; Name = name; }
		public string Name { get; }
		public TransactionStatus GetStatus() { return m_status; }

		/// <summary>
		/// Start does not check the transaction's name in this stub; Revit refuses to start a
		/// transaction whose name is empty.
		/// </summary>
		public TransactionStatus Start()
		{
			if (m_document.m_transaction != null || m_status != TransactionStatus.Uninitialized)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("a transaction is already open");
			m_document.m_transaction = this;
			return m_status = TransactionStatus.Started;
		}

		/// <summary>
		/// Commit always succeeds here; in Revit, failures found while committing can roll the
		/// transaction back, and the returned status says so.
		/// </summary>
		public TransactionStatus Commit()
		{
			if (m_status != TransactionStatus.Started)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("the transaction is not open");
			m_document.m_transaction = null;
			return m_status = TransactionStatus.Committed;
		}

		/// <summary>
		/// Roll back here undoes only additions and deletions, so changed names, parameter values,
		/// display styles and hidden categories keep their new values; Revit restores every change
		/// made in the transaction.
		/// </summary>
		public TransactionStatus RollBack()
		{
			if (m_status != TransactionStatus.Started)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("the transaction is not open");
			foreach (Element e in m_added)
				m_document.RemoveElement(e);
			foreach (Element e in m_removed)
				m_document.RestoreElement(e);
			m_document.m_transaction = null;
			return m_status = TransactionStatus.RolledBack;
		}

		public void Dispose()
		{
			if (m_status == TransactionStatus.Started)
				RollBack();
		}
	}
}
