// Stand-in for the IFC import core's reading of a file (Revit.IFC.Import.Core): a plain importer of
// small IFC STEP text files. It reads the DATA section and reports to an IFCNavisProcessor: the
// length unit (IFCSIUNIT, or IFCCONVERSIONBASEDUNIT 'FOOT'), the types (entities named ...TYPE) with
// their representation maps, and the products (any other entity of 7 or more attributes with a
// 22-character GUID first that is no relationship, property set or project) with their name, elevation (storeys), placement and
// geometry (IFCTRIANGULATEDFACESET, IFCMAPPEDITEM of a type's map), coloured by IFCSTYLEDITEM. The
// relationships become parameters of the elements: IFCRELAGGREGATES "IfcDecomposesGUID",
// IFCRELCONTAINEDINSPATIALSTRUCTURE "IfcSpatialContainer" and "IfcSpatialContainer GUID",
// IFCPRESENTATIONLAYERASSIGNMENT "IfcPresentationLayer", property sets "Name(Pset)"; and
// IFCRELDEFINESBYTYPE gives an element its type. Geometry is given in feet, as the CAD program keeps it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace Revit.IFC.Import.Core
{
	public static partial class Importer
	{
		/// <summary>
		/// Reads the IFC file and reports its entities to the processor; materials of the file's
		/// surface styles are made in the document.
		/// </summary>
		public static void Import(string path, Document document, IFCNavisProcessor processor)
		{
			new StepReader(File.ReadAllText(path), document, processor).Run();
		}
	}

	sealed class StepRef { public int Id; }
	sealed class StepEnum { public string Name; }
	sealed class StepTyped { public string Type; public object Value; }
	sealed class StepEntity
	{
		public int Id;
		public string Type;
		public List<object> Args;
		public object this[int i] { get { return i < Args.Count ? Args[i] : null; } }
	}

	sealed class StepReader
	{
		readonly string m_text;
		int m_pos;
		readonly Document m_doc;
		readonly IFCNavisProcessor m_processor;
		readonly Dictionary<int, StepEntity> m_entities = new Dictionary<int, StepEntity>();
		readonly Dictionary<int, int> m_mapToType = new Dictionary<int, int>();
		readonly Dictionary<int, ElementId> m_itemMaterial = new Dictionary<int, ElementId>();
		ForgeTypeId m_unit = UnitTypeId.Meters;
		double m_toFeet;

		public StepReader(string text, Document doc, IFCNavisProcessor processor)
		{
			m_text = text;
			m_doc = doc;
			m_processor = processor;
		}

		static readonly string[] s_names =
		{
			"IfcSite", "IfcBuilding", "IfcBuildingStorey", "IfcSpace", "IfcWall", "IfcWallStandardCase", "IfcSlab", "IfcDoor",
			"IfcWindow", "IfcColumn", "IfcBeam", "IfcRoof", "IfcStair", "IfcFurniture", "IfcFurnishingElement", "IfcOpeningElement",
			"IfcElementAssembly", "IfcBuildingElementProxy", "IfcWallType", "IfcSlabType", "IfcDoorType", "IfcWindowType",
			"IfcColumnType", "IfcBeamType", "IfcFurnitureType", "IfcBuildingElementProxyType",
		};

		// The entity's name as IFC writes it, e.g. IFCBUILDINGSTOREY as IfcBuildingStorey.
		static string EntityName(string type)
		{
			string known = s_names.FirstOrDefault(n => String.Equals(n, type, StringComparison.OrdinalIgnoreCase));
			return known ?? "Ifc" + type.Substring(3, 1) + type.Substring(4).ToLowerInvariant();
		}

		public void Run()
		{
			Parse();
			ReadUnits();
			using (Transaction transaction = new Transaction(m_doc, "IFC materials"))
			{
				transaction.Start();
				ReadStyles();
				transaction.Commit();
			}
			List<StepEntity> all = m_entities.Values.OrderBy(e => e.Id).ToList();
			foreach (StepEntity e in all.Where(IsType))
				ReadType(e);
			foreach (StepEntity e in all.Where(IsProduct))
				ReadProduct(e);
			foreach (StepEntity e in all)
				ReadRelation(e);
		}

		// Entities

		// A product or type: a 22-character GUID first, then owner, name, description and more.
		static bool HasGuid(StepEntity e) { return e.Args.Count >= 7 && (e[0] as string)?.Length == 22; }
		static bool IsType(StepEntity e) { return HasGuid(e) && e.Type.EndsWith("TYPE"); }
		static bool IsProduct(StepEntity e)
		{
			return HasGuid(e) && !IsType(e) && !e.Type.StartsWith("IFCREL") && e.Type != "IFCPROJECT" &&
				e.Type != "IFCPROPERTYSET" && e.Type != "IFCELEMENTQUANTITY";
		}

		StepEntity Get(object value)
		{
			StepRef r = value as StepRef;
			StepEntity e;
			return r != null && m_entities.TryGetValue(r.Id, out e) ? e : null;
		}

		static List<object> List(object value) { return value as List<object> ?? new List<object>(); }

		static double Num(object value) { return value is double ? (double)value : 0.0; }

		void ReadUnits()
		{
			foreach (StepEntity e in m_entities.Values)
			{
				if (e.Type == "IFCSIUNIT" && (e[1] as StepEnum)?.Name == "LENGTHUNIT")
				{
					string prefix = (e[2] as StepEnum)?.Name;
					m_unit = prefix == "MILLI" ? UnitTypeId.Millimeters : prefix == "CENTI" ? UnitTypeId.Centimeters : UnitTypeId.Meters;
				}
				else if (e.Type == "IFCCONVERSIONBASEDUNIT" && (e[1] as StepEnum)?.Name == "LENGTHUNIT" &&
					String.Equals(e[2] as string, "FOOT", StringComparison.OrdinalIgnoreCase))
					m_unit = UnitTypeId.Feet;
			}
			m_toFeet = UnitUtils.Convert(1.0, m_unit, UnitTypeId.Feet);
			m_processor.ReportLengthUnits(m_unit);
		}

		// One material per surface style, given to the items styled with it.
		void ReadStyles()
		{
			Dictionary<int, ElementId> materials = new Dictionary<int, ElementId>();
			foreach (StepEntity styled in m_entities.Values.Where(e => e.Type == "IFCSTYLEDITEM"))
			{
				StepEntity style = List(styled[1]).Select(Get).FirstOrDefault(s => s?.Type == "IFCSURFACESTYLE");
				StepRef item = styled[0] as StepRef;
				if (style == null || item == null)
					continue;
				ElementId id;
				if (!materials.TryGetValue(style.Id, out id))
				{
					Material material = new Material { m_name = style[0] as string ?? "Style " + style.Id };
					StepEntity shading = List(style[2]).Select(Get).FirstOrDefault(s => s != null && s.Type.StartsWith("IFCSURFACESTYLE"));
					StepEntity colour = Get(shading?[0]);
					if (colour != null)
						material.Color = new Color(Byte(colour[1]), Byte(colour[2]), Byte(colour[3]));
					if (shading != null && shading[1] is double)
						material.Transparency = (int)Math.Round(Num(shading[1]) * 100);
					id = materials[style.Id] = m_doc.AddElement(material);
				}
				m_itemMaterial[item.Id] = id;
			}
		}

		static byte Byte(object value) { return (byte)Math.Round(Math.Max(0, Math.Min(1, Num(value))) * 255); }

		void Named(IElement element, StepEntity e)
		{
			if (e[2] is string)
				element.AddParameter(e.Id, "IfcName", (string)e[2]);
			if (e[3] is string)
				element.AddParameter(e.Id, "IfcDescription", (string)e[3]);
		}

		void ReadType(StepEntity e)
		{
			m_processor.CreateTypeElement(e.Id, (string)e[0], EntityName(e.Type), -1);
			IElement element = m_processor.GetElementFromStepId(e.Id);
			Named(element, e);
			foreach (StepEntity pset in List(e[5]).Select(Get))
				AddPropertySet(element, pset);
			List<GeometryObject> geometry = new List<GeometryObject>();
			foreach (StepEntity map in List(e[6]).Select(Get).Where(m => m != null))
			{
				int before = geometry.Count;
				geometry.AddRange(Items(Get(map[1])));
				if (geometry.Count > before)
					m_mapToType[map.Id] = e.Id;
			}
			if (geometry.Count > 0)
				element.SetGeometry(geometry);
		}

		void ReadProduct(StepEntity e)
		{
			m_processor.CreateElement(e.Id, (string)e[0], EntityName(e.Type), -1);
			IElement element = m_processor.GetElementFromStepId(e.Id);
			Named(element, e);
			if (e.Type == "IFCBUILDINGSTOREY" && e[9] is double)
				element.AddParameter(e.Id, "IfcElevation", Num(e[9]), SpecTypeId.Length, m_unit);
			if (Get(e[5]) != null)
				element.SetTransform(Placement(Get(e[5])));
			List<GeometryObject> geometry = new List<GeometryObject>();
			foreach (StepEntity shape in Shapes(e))
			{
				foreach (StepEntity item in List(shape[3]).Select(Get).Where(i => i != null))
				{
					int typeId;
					// A mapped item counts only when its representation map is a type's map that
					// gave meshes, recorded in ReadType. In this stub, any other mapped item falls
					// to Items, which returns nothing for it, whereas the Revit IFC importer also
					// places geometry from mapped items in general.
					if (item.Type == "IFCMAPPEDITEM" && Get(item[0]) != null && m_mapToType.TryGetValue(Get(item[0]).Id, out typeId))
						element.SetGeometry(m_processor.GetElementFromStepId(typeId), Operator(Get(item[1])).Multiply(Axes(Get(Get(item[0])[0]))));
					else
						geometry.AddRange(Items(shape, item));
				}
			}
			if (geometry.Count > 0)
				element.SetGeometry(geometry);
		}

		IEnumerable<StepEntity> Shapes(StepEntity product)
		{
			return List(Get(product[6])?[2]).Select(Get).Where(s => s != null);
		}

		void ReadRelation(StepEntity e)
		{
			switch (e.Type)
			{
				case "IFCRELAGGREGATES":
					foreach (object part in List(e[5]))
						Parameter(part, "IfcDecomposesGUID", Get(e[4])?[0] as string);
					break;
				case "IFCRELCONTAINEDINSPATIALSTRUCTURE":
					foreach (object contained in List(e[4]))
					{
						Parameter(contained, "IfcSpatialContainer", Get(e[5])?[2] as string);
						Parameter(contained, "IfcSpatialContainer GUID", Get(e[5])?[0] as string);
					}
					break;
				case "IFCRELDEFINESBYPROPERTIES":
					foreach (object related in List(e[4]))
						AddPropertySet(Element(related), Get(e[5]));
					break;
				case "IFCRELDEFINESBYTYPE":
					foreach (object related in List(e[4]))
						Element(related)?.SetType(Element(e[5]));
					break;
				case "IFCPRESENTATIONLAYERASSIGNMENT":
					HashSet<int> items = new HashSet<int>(List(e[2]).OfType<StepRef>().Select(r => r.Id));
					foreach (StepEntity product in m_entities.Values.Where(IsProduct))
						if (Shapes(product).Any(s => items.Contains(s.Id)))
							Parameter(new StepRef { Id = product.Id }, "IfcPresentationLayer", e[0] as string);
					break;
			}
		}

		IElement Element(object reference)
		{
			StepRef r = reference as StepRef;
			return r == null ? null : m_processor.GetElementFromStepId(r.Id);
		}

		void Parameter(object element, string name, string value)
		{
			if (value != null)
				Element(element)?.AddParameter((element as StepRef).Id, name, value);
		}

		// Single values of a property set, named "Name(Set name)".
		void AddPropertySet(IElement element, StepEntity pset)
		{
			if (element == null || pset == null || pset.Type != "IFCPROPERTYSET")
				return;
			foreach (StepEntity property in List(pset[4]).Select(Get).Where(p => p?.Type == "IFCPROPERTYSINGLEVALUE"))
			{
				StepTyped value = property[2] as StepTyped;
				if (value == null)
					continue;
				string name = property[0] + "(" + pset[2] + ")";
				switch (value.Type)
				{
					case "IFCLABEL": case "IFCTEXT": case "IFCIDENTIFIER":
						element.AddParameter(pset.Id, name, value.Value as string ?? "");
						break;
					case "IFCBOOLEAN": case "IFCLOGICAL":
						element.AddParameter(pset.Id, name, (value.Value as StepEnum)?.Name == "T");
						break;
					case "IFCINTEGER": case "IFCCOUNTMEASURE":
						element.AddParameter(pset.Id, name, (int)Num(value.Value));
						break;
					case "IFCLENGTHMEASURE": case "IFCPOSITIVELENGTHMEASURE":
						element.AddParameter(pset.Id, name, Num(value.Value), SpecTypeId.Length, m_unit);
						break;
					case "IFCAREAMEASURE":
						element.AddParameter(pset.Id, name, Num(value.Value), SpecTypeId.Area, Power(2));
						break;
					case "IFCVOLUMEMEASURE":
						element.AddParameter(pset.Id, name, Num(value.Value), SpecTypeId.Volume, Power(3));
						break;
					default:
						element.AddParameter(pset.Id, name, Num(value.Value), SpecTypeId.Number, null);
						break;
				}
			}
		}

		// The area (2) or volume (3) unit of the file's length unit.
		ForgeTypeId Power(int power)
		{
			double feet = UnitTypeId.s_units[m_unit].Item2;
			return UnitTypeId.s_units.First(u => u.Value.Item1 == power && u.Value.Item2 == feet).Key;
		}

		// Geometry

		IEnumerable<GeometryObject> Items(StepEntity shape)
		{
			return List(shape?[3]).Select(Get).Where(i => i != null).SelectMany(i => Items(shape, i));
		}

		IEnumerable<GeometryObject> Items(StepEntity shape, StepEntity item)
		{
			// Only triangulated face sets become meshes here. Any other item, such as an extruded
			// area solid or a faceted brep, yields no geometry in this stub, whereas the Revit IFC
			// importer also builds geometry from those representation items.
			if (item.Type != "IFCTRIANGULATEDFACESET")
				yield break;
			List<XYZ> points = List(Get(item[0])?[0]).Select(p => Point(List(p))).ToList();
			Mesh mesh = new Mesh();
			ElementId material;
			if (m_itemMaterial.TryGetValue(item.Id, out material))
				mesh.MaterialElementId = material;
			foreach (object triangle in List(item[3]))
			{
				List<int> index = List(triangle).Select(i => (int)Num(i) - 1).ToList();
				mesh.AddTriangle(points[index[0]], points[index[1]], points[index[2]]);
			}
			yield return mesh;
		}

		XYZ Point(List<object> coordinates)
		{
			return new XYZ(Num(coordinates.ElementAtOrDefault(0)), Num(coordinates.ElementAtOrDefault(1)), Num(coordinates.ElementAtOrDefault(2))).Multiply(m_toFeet);
		}

		XYZ Direction(StepEntity direction, XYZ fallback)
		{
			return direction == null ? fallback : new XYZ(Num(List(direction[0]).ElementAtOrDefault(0)), Num(List(direction[0]).ElementAtOrDefault(1)), Num(List(direction[0]).ElementAtOrDefault(2))).Normalize();
		}

		// The absolute placement: a local placement relative to the one it is placed in.
		Transform Placement(StepEntity placement)
		{
			if (placement == null || placement.Type != "IFCLOCALPLACEMENT")
				return Transform.Identity;
			return Placement(Get(placement[0])).Multiply(Axes(Get(placement[1])));
		}

		// IFCAXIS2PLACEMENT3D(location, axis (z), reference direction (x)).
		Transform Axes(StepEntity axes)
		{
			return Frame(axes, 1, 2, 0);
		}

		// IFCCARTESIANTRANSFORMATIONOPERATOR3D(axis1 (x), axis2, origin, scale, axis3 (z)).
		Transform Operator(StepEntity op)
		{
			return Frame(op, 4, 0, 2);
		}

		// The frame of z and x directions and an origin at the entity's given arguments.
		Transform Frame(StepEntity entity, int zAt, int xAt, int originAt)
		{
			Transform t = Transform.Identity;
			if (entity == null)
				return t;
			XYZ z = Direction(Get(entity[zAt]), XYZ.BasisZ);
			XYZ x = Direction(Get(entity[xAt]), XYZ.BasisX);
			x = x.Subtract(z.Multiply(x.DotProduct(z))).Normalize();
			t.BasisX = x;
			t.BasisY = z.CrossProduct(x);
			t.BasisZ = z;
			t.Origin = Point(List(Get(entity[originAt])?[0]));
			return t;
		}

		// STEP text

		void Parse()
		{
			int data = m_text.IndexOf("DATA;", StringComparison.OrdinalIgnoreCase);
			if (data < 0)
				throw new FormatException("IFC: no DATA section");
			m_pos = data + 5;
			while (true)
			{
				Skip();
				if (m_pos >= m_text.Length || String.Compare(m_text, m_pos, "ENDSEC", 0, 6, StringComparison.OrdinalIgnoreCase) == 0)
					break;
				Expect('#');
				int id = (int)Number();
				Expect('=');
				Skip();
				string type = Word();
				Skip();
				StepEntity e = new StepEntity { Id = id, Type = type.ToUpperInvariant(), Args = ParseList() };
				Expect(';');
				m_entities[id] = e;
			}
		}

		void Skip()
		{
			while (m_pos < m_text.Length)
			{
				if (Char.IsWhiteSpace(m_text[m_pos]))
					m_pos++;
				else if (String.CompareOrdinal(m_text, m_pos, "/*", 0, 2) == 0)
				{
					int end = m_text.IndexOf("*/", m_pos + 2, StringComparison.Ordinal);
					m_pos = end < 0 ? m_text.Length : end + 2;
				}
				else
					break;
			}
		}

		void Expect(char c)
		{
			Skip();
			if (m_pos >= m_text.Length || m_text[m_pos] != c)
				throw new FormatException("IFC: '" + c + "' expected at " + m_pos);
			m_pos++;
		}

		string Word()
		{
			int start = m_pos;
			while (m_pos < m_text.Length && (Char.IsLetterOrDigit(m_text[m_pos]) || m_text[m_pos] == '_'))
				m_pos++;
			return m_text.Substring(start, m_pos - start);
		}

		double Number()
		{
			int start = m_pos;
			while (m_pos < m_text.Length && "+-.0123456789Ee".IndexOf(m_text[m_pos]) >= 0)
				m_pos++;
			return double.Parse(m_text.Substring(start, m_pos - start), NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		List<object> ParseList()
		{
			Expect('(');
			List<object> items = new List<object>();
			Skip();
			if (m_pos < m_text.Length && m_text[m_pos] == ')')
			{
				m_pos++;
				return items;
			}
			while (true)
			{
				items.Add(Value());
				Skip();
				if (m_pos < m_text.Length && m_text[m_pos] == ',')
					m_pos++;
				else
				{
					Expect(')');
					return items;
				}
			}
		}

		object Value()
		{
			Skip();
			char c = m_pos < m_text.Length ? m_text[m_pos] : '\0';
			// A quoted string is kept as written apart from the doubled quote, so the ISO 10303-21
			// backslash escapes (such as \X2\ … \X0\) stay undecoded in this stub, whereas a full
			// STEP reader decodes them into the characters they encode.
			if (c == '\'')
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				for (m_pos++; m_pos < m_text.Length; m_pos++)
				{
					if (m_text[m_pos] == '\'')
					{
						if (m_pos + 1 < m_text.Length && m_text[m_pos + 1] == '\'')
							m_pos++;
						else
							break;
					}
					sb.Append(m_text[m_pos]);
				}
				m_pos++;
				return sb.ToString();
			}
			if (c == '#')
			{
				m_pos++;
				return new StepRef { Id = (int)Number() };
			}
			if (c == '$' || c == '*')
			{
				m_pos++;
				return null;
			}
			if (c == '.')
			{
				int end = m_text.IndexOf('.', m_pos + 1);
				string name = m_text.Substring(m_pos + 1, end - m_pos - 1);
				m_pos = end + 1;
				return new StepEnum { Name = name };
			}
			if (c == '(')
				return ParseList();
			if (Char.IsLetter(c))
			{
				string type = Word().ToUpperInvariant();
				List<object> inner = ParseList();
				return new StepTyped { Type = type, Value = inner.FirstOrDefault() };
			}
			return Number();
		}
	}
}
