// Stand-in for the CAD program's model file: a document read from a small indented text file a
// user writes (format in the README). One line per item, words split on spaces, "quoted words"
// kept whole, '#' starts a comment; a line indented under another belongs to it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
	public static partial class ModelFile
	{
		public static Document Open(string path)
		{
			Document doc = new Document { PathName = Path.GetFullPath(path), Title = Path.GetFileNameWithoutExtension(path), m_loading = true };
			Loader loader = new Loader(doc, Path.GetDirectoryName(Path.GetFullPath(path)));
			string[] lines = File.ReadAllLines(path);
			for (int i = 0; i < lines.Length; i++)
			{
				try
				{
					loader.Line(lines[i]);
				}
				catch (Exception e) when (!(e is FormatException && e.Message.StartsWith(path)))
				{
					throw new FormatException(path + ":" + (i + 1) + ": " + e.Message, e);
				}
			}
			doc.m_loading = false;
			return doc;
		}

		sealed partial class Loader
		{
			readonly Document m_doc;
			readonly string m_dir;
			readonly Stack<KeyValuePair<int, object>> m_open = new Stack<KeyValuePair<int, object>>();

			public Loader(Document doc, string dir)
			{
				m_doc = doc;
				m_dir = dir;
				Cat("RVT Links");
				m_doc.AddElement(new ViewFamilyType { m_name = "3D View", ViewFamily = ViewFamily.ThreeDimensional });
			}

			static List<string> Words(string line)
			{
				List<string> words = new List<string>();
				int i = 0;
				while (i < line.Length)
				{
					if (char.IsWhiteSpace(line[i])) { i++; continue; }
					if (line[i] == '#') break;
					if (line[i] == '"')
					{
						int end = line.IndexOf('"', i + 1);
						if (end < 0) throw new FormatException("unclosed quote");
						words.Add(line.Substring(i + 1, end - i - 1));
						i = end + 1;
						continue;
					}
					int start = i;
					while (i < line.Length && !char.IsWhiteSpace(line[i])) i++;
					words.Add(line.Substring(start, i - start));
				}
				return words;
			}

			static double Num(string s) { return double.Parse(s, CultureInfo.InvariantCulture); }

			static string Opt(List<string> w, string key)
			{
				int at = w.IndexOf(key, 2);
				if (at < 0) return null;
				if (at + 1 >= w.Count) throw new FormatException("'" + key + "' needs a value");
				return w[at + 1];
			}

			static XYZ Vec(List<string> w, string key)
			{
				int at = w.IndexOf(key, 2);
				if (at < 0) return null;
				return new XYZ(Num(w[at + 1]), Num(w[at + 2]), Num(w[at + 3]));
			}

			T Find<T>(string name, string what) where T : Element
			{
				if (name == null) return null;
				T e = m_doc.Elements.OfType<T>().LastOrDefault(x => x.Name == name);
				if (e == null) throw new FormatException("no " + what + " named \"" + name + "\"");
				return e;
			}

			Category Cat(string name)
			{
				if (name == null) return null;
				Category c = m_doc.Settings.Categories.get_Item(name);
				if (c == null)
				{
					BuiltInCategory bic;
					int id = Enum.TryParse("OST_" + name.Replace(" ", ""), out bic) ? (int)bic : -3000000 - m_doc.Settings.Categories.Size;
					c = new Category { Id = new ElementId(id), Name = name };
					m_doc.Settings.Categories.m_list.Add(c);
				}
				return c;
			}

			public void Line(string line)
			{
				List<string> w = Words(line);
				if (w.Count == 0) return;
				int indent = line.Length - line.TrimStart().Length;
				while (m_open.Count > 0 && m_open.Peek().Key >= indent) m_open.Pop();
				object parent = m_open.Count > 0 ? m_open.Peek().Value : null;
				object item = parent == null ? Top(w) : Child(parent, w);
				m_open.Push(new KeyValuePair<int, object>(indent, item));
			}

			object Top(List<string> w)
			{
				string name = w.Count > 1 ? w[1] : throw new FormatException("'" + w[0] + "' needs a name");
				switch (w[0])
				{
					case "title": m_doc.Title = name; return null;
					case "category": return Cat(name);
					case "level":
						return Add(new Level { m_name = name, Elevation = Num(Opt(w, "elevation") ?? "0"), Category = Cat("Levels") });
					case "style":
						return Add(new GraphicsStyle { m_name = name, GraphicsStyleCategory = new Category { Id = new ElementId(-4000000 - m_doc.Elements.Count()), Name = name } });
					case "material":
					{
						Material m = new Material { m_name = name, Category = Cat("Materials") };
						if (Opt(w, "color") != null) { int at = w.IndexOf("color"); m.Color = new Color(byte.Parse(w[at + 1]), byte.Parse(w[at + 2]), byte.Parse(w[at + 3])); }
						m.Transparency = int.Parse(Opt(w, "transparency") ?? "0");
						m.Shininess = int.Parse(Opt(w, "shininess") ?? "0");
						m.MaterialClass = Opt(w, "class") ?? "";
						if (Opt(w, "appearance") != null)
							m.AppearanceAssetId = Add(new AppearanceAssetElement { m_name = Opt(w, "appearance"), m_asset = new Autodesk.Revit.DB.Visual.Asset { Name = Opt(w, "appearance"), Title = Opt(w, "appearance") } }).Id;
						return Add(m);
					}
					case "type":
					{
						Category c = Cat(Opt(w, "category"));
						return Add(c != null && c.Name == "Walls" ? new WallType { m_name = name, Category = c } : new ElementType { m_name = name, Category = c });
					}
					case "family": return Add(new Family { m_name = name, Category = Cat(Opt(w, "category")) });
					case "link":
					{
						Document linked = ModelFile.Open(Path.Combine(m_dir, name));
						linked.IsLinked = true;
						RevitLinkInstance link = new RevitLinkInstance { m_name = linked.Title, m_link = linked, m_transform = Place(w), Category = Cat("RVT Links") };
						return Add(link);
					}
					case "view3d":
					{
						View3D v = new View3D { m_name = name, m_typeId = m_doc.Elements.OfType<ViewFamilyType>().First().Id, IsPerspective = w.Contains("perspective"), IsSectionBoxActive = w.Contains("sectionbox") };
						if (Vec(w, "eye") != null)
							v.m_orientation = new ViewOrientation3D(Vec(w, "eye"), (Vec(w, "up") ?? XYZ.BasisZ).Normalize(), (Vec(w, "forward") ?? XYZ.BasisX).Normalize());
						return Add(v);
					}
					case "wall": return Placed(new Wall(), w);
					case "floor": return Placed(new Floor(), w);
					case "element": return Placed(new Element(), w);
					case "import": return Placed(new ImportInstance(), w);
					case "grid": return Placed(new Grid(), w);
					case "room": return Placed(new Room { Number = Opt(w, "number") ?? "" }, w);
					case "instance":
					{
						FamilySymbol symbol = Find<FamilySymbol>(Opt(w, "type") ?? throw new FormatException("an instance needs a type"), "family type");
						FamilyInstance fi = new FamilyInstance { m_transform = Place(w) };
						fi.m_placements.Add(Tuple.Create(symbol.Id, fi.m_transform, symbol.m_geometry));
						return Placed(fi, w);
					}
				}
				throw new FormatException("unknown item '" + w[0] + "'");
			}

			static Transform Place(List<string> w)
			{
				Transform t = Transform.CreateRotation(XYZ.BasisZ, Num(Opt(w, "rotate") ?? "0") * Math.PI / 180);
				XYZ at = Vec(w, "at");
				return at == null ? t : Transform.CreateTranslation(at).Multiply(t);
			}

			Element Placed(Element e, List<string> w)
			{
				e.m_name = w[1];
				ElementType type = Find<ElementType>(Opt(w, "type"), "type");
				if (type != null) e.m_typeId = type.Id;
				e.Category = Cat(Opt(w, "category")) ?? type?.Category ?? (e is Room ? Cat("Rooms") : e is Grid ? Cat("Grids") : null);
				Level level = Find<Level>(Opt(w, "level"), "level");
				if (level != null) e.LevelId = level.Id;
				return Add(e);
			}

			Element Add(Element e) { m_doc.AddElement(e); return e; }

			object Child(object parent, List<string> w)
			{
				if (parent is Family && w[0] == "type")
				{
					Family f = (Family)parent;
					return Add(new FamilySymbol { m_name = w[1], Family = f, FamilyName = f.Name, Category = f.Category });
				}
				View3D view = parent as View3D;
				if (view != null && w[0] == "hide")
				{
					if (w[1] == "category") view.m_hiddenCategories.Add(Cat(w[2]).Id.IntegerValue);
					else if (w[1] == "element") view.m_hiddenElements.Add(Find<Element>(w[2], "element").Id.IntegerValue);
					else throw new FormatException("hide category NAME or hide element NAME");
					return null;
				}
				Element e = parent as Element;
				if (e == null) throw new FormatException("'" + w[0] + "' cannot go here");
				ElementId material = Find<Material>(Opt(w, "material"), "material")?.Id ?? ElementId.InvalidElementId;
				ElementId style = Find<GraphicsStyle>(Opt(w, "style"), "style")?.Id ?? ElementId.InvalidElementId;
				Func<int, XYZ> P = i => new XYZ(Num(w[i]), Num(w[i + 1]), Num(w[i + 2]));
				switch (w[0])
				{
					case "param": return Param(e, w);
					case "box":
						if (e is Room) ((Room)e).m_boxes.Add(new[] { P(1), P(4) });
						else e.m_geometry.Add(Solid.Box(P(1), P(4), material, style));
						return null;
					case "cylinder":
						e.m_geometry.Add(Solid.Cylinder(P(1), Num(w[4]), Num(w[5]), material, style));
						return null;
					case "symbol":
					{
						FamilySymbol symbol = Find<FamilySymbol>(w[1], "family type");
						e.m_placements.Add(Tuple.Create(symbol.Id, Place(w), symbol.m_geometry));
						return null;
					}
					case "triangle":
					{
						Mesh m = new Mesh { MaterialElementId = material, GraphicsStyleId = style };
						m.AddTriangle(P(1), P(4), P(7));
						e.m_geometry.Add(m);
						return null;
					}
					case "line":
						Autodesk.Revit.DB.Line l = Autodesk.Revit.DB.Line.CreateBound(P(1), P(4));
						l.GraphicsStyleId = style;
						e.m_geometry.Add(l);
						return null;
					case "polyline":
					{
						List<XYZ> points = new List<XYZ>();
						for (int i = 1; i + 2 < w.Count && double.TryParse(w[i], NumberStyles.Float, CultureInfo.InvariantCulture, out _); i += 3)
							points.Add(P(i));
						PolyLine pl = PolyLine.Create(points);
						pl.GraphicsStyleId = style;
						e.m_geometry.Add(pl);
						return null;
					}
				}
				throw new FormatException("unknown item '" + w[0] + "'");
			}

			object Param(Element e, List<string> w)
			{
				if (w.Count < 4) throw new FormatException("param NAME string|double|integer|id VALUE");
				Parameter p = new Parameter { Element = e };
				BuiltInParameterGroup group = BuiltInParameterGroup.INVALID;
				if (Opt(w, "group") != null) group = (BuiltInParameterGroup)Enum.Parse(typeof(BuiltInParameterGroup), Opt(w, "group"));
				if (w.Contains("shared"))
				{
					ExternalDefinition def = (ExternalDefinition)m_doc.ParameterBindings.m_definitions.FirstOrDefault(d => d.Name == w[1]);
					if (def == null)
					{
						def = new ExternalDefinition { Name = w[1], ParameterGroup = group, GUID = Guid.NewGuid() };
						m_doc.ParameterBindings.m_definitions.Add(def);
					}
					p.Definition = def;
				}
				else
				{
					BuiltInParameter bip = Opt(w, "builtin") == null ? BuiltInParameter.INVALID : (BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), Opt(w, "builtin"));
					p.Definition = new InternalDefinition { Name = w[1], ParameterGroup = group, BuiltInParameter = bip, Id = new ElementId(bip == BuiltInParameter.INVALID ? -6000000 - e.m_params.Count : (int)bip) };
				}
				switch (w[2])
				{
					case "string": p.StorageType = StorageType.String; p.m_value = w[3]; break;
					case "double": p.StorageType = StorageType.Double; p.m_value = Num(w[3]); break;
					case "integer": p.StorageType = StorageType.Integer; p.m_value = int.Parse(w[3]); break;
					case "id": p.StorageType = StorageType.ElementId; p.m_value = Find<Element>(w[3], "element").Id; break;
					default: throw new FormatException("unknown storage type '" + w[2] + "'");
				}
				e.m_params.Add(p);
				return null;
			}
		}
	}
}
