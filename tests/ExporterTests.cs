/*
 * Tests the exporter from start to finish. Each test writes a text model and its annex to a new
 * temp directory and opens it. It then runs either the export command or Exporter.Export with a
 * progress object. Last, it reads the scene text written beside the model with the .nwc extension.
 * Node cuts one named node and its deeper-indented lines out of that text, so each assertion looks
 * at one element only. Some tests drive ExportContext, StateDictionary or NwProperties directly.
 * Those tests call ExporterStates.Reset first, because the states are set through static calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;
using ZalneRex;

// The exporter add-in, run as the CAD program runs it: through its command
// on a model file, reading the scene file it writes.
[Collection("exporter")]
public unsafe class ExporterTests
{
	/// <summary>
	/// The main model. North Wall has a second box with style Box and one parameter of each kind,
	/// two of them shared with a _Pricing suffix. Chairs 1 and 2 share the type Chair Oak, and
	/// Chair 2 is rotated 90. The import is named site.dwg. The link places annex.txt at 40 0 0,
	/// rotated 90. Only Street is a perspective view.
	/// </summary>
	const string House = @"
level ""Ground Floor"" elevation 0
level ""First Floor"" elevation 10
material Brick color 180 60 40 transparency 20 shininess 64 appearance ""Brick Red""
type ""Brick 200"" category Walls
  param ""Fire Rating"" string ""60 min""
family Chair category Furniture
  type ""Chair Oak""
    box 0 0 0 1 1 2
family Door category Doors
  type ""Door 900""
    box -1 -0.5 0 1 0.5 7
style Box
wall ""North Wall"" type ""Brick 200"" level ""Ground Floor""
  box 0 19.5 0 30 20 10 material Brick
  box 0 19.5 10 30 20 11 style Box
  param Length double 30
  param Layers integer 3
  param ""Base Constraint"" id ""Ground Floor""
  param ""Maker URL"" string https://example.com/brick
  param Cost_Pricing double 1200 shared
  param Supplier_Pricing string Stone shared
wall ""South Wall"" type ""Brick 200"" level ""Ground Floor""
  box 0 0 0 30 0.5 10 material Brick
wall ""Upper Wall"" type ""Brick 200"" level ""First Floor""
  box 0 0 10 30 0.5 20
instance ""Chair 1"" type ""Chair Oak"" level ""Ground Floor"" at 5 5 0
instance ""Chair 2"" type ""Chair Oak"" level ""Ground Floor"" at 10 5 0 rotate 90
instance ""Chair 3"" type ""Chair Oak"" level ""First Floor"" at 5 5 10
instance ""Front Door"" type ""Door 900"" level ""Ground Floor"" at 15 0.25 0
room Lounge number 101 level ""Ground Floor""
  box 0 0.5 0 30 19.5 9
import Site level ""Ground Floor""
  param ""Import Symbol Name"" string site.dwg builtin IMPORT_SYMBOL_NAME
  triangle 0 0 0 40 0 0 0 40 0
link annex.txt at 40 0 0 rotate 90
view3d ""{3D}"" eye -50 -50 40 forward 1 1 -0.6 up 0 0 1
view3d Street eye 15 -60 6 forward 0 1 0 up 0 0 1 perspective
";

	/// <summary>
	/// The linked model. Model writes it as annex.txt, the name that the House link line refers to.
	/// Its Glass Wall must show up under the link's node.
	/// </summary>
	const string Annex = @"
level ""Annex Ground"" elevation 0
wall ""Glass Wall"" level ""Annex Ground""
  box 0 0 0 10 0.2 8
";

	/// <summary>
	/// Each call uses a new GUID-named directory, so one run never sees another run's model or
	/// scene file. The annex is written first, so the link resolves when house.txt is opened. The
	/// method returns the path of house.txt, and the scene is later read from house.nwc next to it.
	/// </summary>
	static string Model(string text, string annex = Annex)
	{
		string dir = Path.Combine(Path.GetTempPath(), "exporter-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "annex.txt"), annex);
		string path = Path.Combine(dir, "house.txt");
		File.WriteAllText(path, text);
		return path;
	}

	// Opens the model, selects the named elements, runs the command with the options and returns
	// its result, its message and the scene file it wrote (null when none).
	static (Result result, string message, string scene) Run(string text, string[] select = null, ExportProgress progress = null, params string[] options)
	{
		// An existing file path, as ALinkedModelIsReadByItsOwnIds passes, is opened as it is; any
		// other text is written out as a new model first.
		Document doc = new Application().OpenDocumentFile(File.Exists(text) ? text : Model(text));
		UIDocument uidoc = new UIDocument(doc);
		// The export works on the first View3D that the collector returns, set here as the active
		// view.
		uidoc.ActiveView = new FilteredElementCollector(doc).OfClass(typeof(View3D)).Cast<View3D>().First();
		// Elements are selected by name; with select null nothing is selected.
		uidoc.Selection.SetElementIds(new FilteredElementCollector(doc).Where(e => select != null && select.Contains(e.Name)).Select(e => e.Id).ToList());
		ExternalCommandData data = new ExternalCommandData(new UIApplication(new Application()) { ActiveUIDocument = uidoc }, uidoc.ActiveView);
		// Each option is split at its first '='. For example, "PropertyTabs=_Pricing=Pricing"
		// gives the key PropertyTabs and the value "_Pricing=Pricing", because Substring starts
		// just after that first '='.
		foreach (string option in options)
			data.JournalData[option.Split('=')[0]] = option.Substring(option.IndexOf('=') + 1);
		string message = "";
		Result result;
		// With a progress object, the command is bypassed and Exporter.Export is called, so that
		// object receives the events. The message then stays empty, and the result comes only from
		// Canceled.
		if (progress == null)
			result = new ExportCommand().Execute(data, ref message, new ElementSet());
		else
		{
			ExportResult r = Exporter.Export(doc, (View3D)uidoc.ActiveView, null, Path.ChangeExtension(doc.PathName, ".nwc"), new ExportOptions(), progress);
			result = r.Canceled ? Result.Cancelled : Result.Succeeded;
		}
		// When no scene file was written, for example after a cancel, the scene comes back null.
		string file = Path.ChangeExtension(doc.PathName, ".nwc");
		return (result, message, File.Exists(file) ? File.ReadAllText(file) : null);
	}

	// The lines of the scene's node with the given name, itself and what is indented under it.
	static string Node(string scene, string name)
	{
		string[] lines = scene.Split('\n');
		// A node header is a line of leading spaces, then group, layer or geometry, then the
		// quoted name. The name is regex-escaped so that its characters match literally.
		int at = Array.FindIndex(lines, l => Regex.IsMatch(l, "^ *(group|layer|geometry) \"" + Regex.Escape(name) + "\""));
		Assert.True(at >= 0, "no node " + name);
		// The indent is the count of leading whitespace. The block runs on while the following
		// lines are indented deeper. For example, with a header at 2 spaces, lines at 4 are taken
		// and the next line at 2 ends the block.
		int indent = lines[at].Length - lines[at].TrimStart().Length;
		int end = at + 1;
		while (end < lines.Length && lines[end].Length - lines[end].TrimStart().Length > indent)
			end++;
		return string.Join("\n", lines.Skip(at).Take(end - at));
	}

	[Fact]
	public void ExportsGroupsInstancesGeometryAndLinks()
	{
		var run = Run(House);
		Assert.Equal(Result.Succeeded, run.result);
		string wall = Node(run.scene, "North Wall");
		// One box gives 6 faces of 2 triangles each, so 12 triangles. The next line is the first
		// triangle, lying on the wall's bottom face at z 0.
		Assert.Contains("triangles 12", wall);
		Assert.Contains("(0, 19.5, 0) (0, 20, 0) (30, 20, 0)", wall);
		Assert.Contains("triangles 12", Node(run.scene, "Chair 1"));
		string chair = Node(run.scene, "Chair 2");
		Assert.Contains("group \"Chair Oak\"", chair);
		// Rotating 90 sends the x axis to (0,1,0) and the y axis to (-1,0,0), which are the first
		// two triples. The translation 10,5,0 comes last. Chair 2 reuses Chair 1's geometry
		// instead of repeating it.
		Assert.Contains("transform matrix=0,1,0,0,-1,0,0,0,0,0,1,0,10,5,0,1", chair);
		Assert.Contains("group (shared, as above)", chair);
		string link = Node(run.scene, "annex");
		Assert.Contains("transform matrix=0,1,0,0,-1,0,0,0,0,0,1,0,40,0,0,1", link);
		Assert.Contains("group \"Glass Wall\"", link);
	}

	[Fact]
	public void CopiesOfOneSymbolShareGeometryExceptUnderASectionBox()
	{
		// A valve already cached, then placed inside each pump: the pump is still shared.
		string plant = "level L\nfamily Valve category Valves\n  type Valve\n    box 0 0 0 1 1 1\nfamily Pump category Pumps\n  type Pump\n"
			+ "    box 0 0 0 3 2 2\n    symbol Valve at 3 0 0\ninstance Loose type Valve level L\ninstance P1 type Pump level L\ninstance P2 type Pump level L at 9 0 0\nview3d V\n";
		// The Loose valve caches Valve before either pump is reached. P2 must still come out as a
		// shared reference to P1 with no triangles of its own.
		string scene = Run(plant).scene;
		Assert.Contains("triangles 12", Node(scene, "P1"));
		Assert.Contains("group (shared, as above)", Node(scene, "P2"));
		Assert.DoesNotContain("triangles", Node(scene, "P2"));

		// Adding a section box to the active view turns sharing off, so Chair 2 carries its own 12
		// triangles.
		scene = Run(House.Replace("view3d \"{3D}\"", "view3d \"{3D}\" sectionbox")).scene;
		Assert.DoesNotContain("shared", Node(scene, "Chair 2"));
		Assert.Contains("triangles 12", Node(scene, "Chair 2"));
	}

	[Fact]
	public void AnInstanceWithALightIsNotShared()
	{
		// This test drives ExportContext by hand for two chairs of one type. Each chair gets a
		// light callback between OnInstanceBegin and the polymesh.
		Document doc = new Application().OpenDocumentFile(Model(House));
		ExporterStates.Reset();
		ExporterStates.SetStates(new StateDictionary(doc));
		ExporterStates.SetProgress(new ExportProgress());
		NativeScene scene;
		scene.data_object = Module1.LiNwcSceneCreate();
		List<GroupTree> groups = new List<GroupTree>();
		FamilyInstance[] chairs = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(f => f.Name.StartsWith("Chair")).ToArray();
		// Any one triangulated face will do; it only gives each instance some geometry to record.
		PolymeshTopology triangle = new PolymeshTopology(chairs[0].Symbol.get_Geometry(new Options()).OfType<Solid>().First().Faces.get_Item(0).Triangulate());
		ExportContext context = new ExportContext(doc, &scene, groups, null, false, false, true);
		context.Start();
		foreach (FamilyInstance chair in chairs.Take(2))
		{
			context.OnElementBegin(chair.Id);
			InstanceNode node = new InstanceNode(chair.GetTypeId(), chair.GetTransform());
			Assert.Equal(RenderNodeAction.Proceed, context.OnInstanceBegin(node));
			context.OnLight(null);
			context.OnPolymesh(triangle);
			context.OnInstanceEnd(node);
			context.OnElementEnd(chair.Id);
		}
		// Each chair's element tree must end in its own innermost group. The light keeps the
		// second chair from reusing the first chair's group.
		Assert.NotSame(groups[0].m_groups[0].m_groups[0], groups[1].m_groups[0].m_groups[0]);
		ExporterStates.Reset();
	}

	// A linked model's ids name its own elements: its styles decide which of its faces are boxes,
	// an instance in it shows the linked room it stands in, not a host room of the same id, and
	// after a link nested in it its own elements follow.
	[Fact]
	public void ALinkedModelIsReadByItsOwnIds()
	{
		// The host defines only Box; the annex defines Hatch before Box. The annex also holds a
		// nested link, inner.txt.
		string host = "style Box\nlevel L\nroom Hall level L\n  box 0 0 0 10 10 3\nwall W level L\n  box 0 0 0 1 1 1 style Box\nlink annex.txt\nview3d V\n";
		string annex = "style Hatch\nlevel A\nroom Annex level A\n  box 0 0 0 10 10 3\nstyle Box\nlink inner.txt\nfamily Chair category Furniture\n  type Std\n"
			+ "    box 0 0 0 1 1 1 style Hatch\n    box 0 0 1 1 1 2 style Box\ninstance C type Std level A at 2 2 0\n";
		string path = Model(host, annex);
		// inner.txt is written into the same directory as the annex, so the annex's nested link
		// can be found.
		File.WriteAllText(Path.Combine(Path.GetDirectoryName(path), "inner.txt"), "wall Inner\n  box 0 0 0 1 1 1\n");
		string scene = Run(path).scene;
		string chair = Node(scene, "C");
		// Box-styled faces are left out by default, as the next test shows. So of the chair's two
		// boxes, only the Hatch one gives triangles.
		Assert.Single(Regex.Matches(chair, "triangles 12"));
		Assert.Matches("properties class=\"Room\"/LcRevitRoom\n *Name = \"Annex\"", chair);
		Assert.Contains("group \"Inner\"", Node(scene, "inner"));
	}

	[Fact]
	public void SelectionLinkedCadBoxFacesAndElementIdsFollowTheOptions()
	{
		// By default the Site import is left out, box-styled faces are dropped (only one
		// 12-triangle set), and element ids are written.
		var run = Run(House);
		Assert.DoesNotContain("\"Site\"", run.scene);
		Assert.Single(Regex.Matches(Node(run.scene, "North Wall"), "triangles 12"));
		Assert.Contains("class=\"Element ID\"", Node(run.scene, "North Wall"));

		// Each of the three options flips one of those defaults. Selecting North Wall and Site
		// limits the export to them, which also drops the link's Glass Wall.
		run = Run(House, new[] { "North Wall", "Site" }, null, "ExportLinkedCAD=1", "ExportBoundingBox=1", "ExportElementIds=0");
		Assert.Contains("group \"Site\"", run.scene);
		Assert.Equal(2, Regex.Matches(Node(run.scene, "North Wall"), "triangles 12").Count);
		Assert.DoesNotContain("Element ID", run.scene);
		Assert.DoesNotContain("South Wall", run.scene);
		Assert.DoesNotContain("Chair", run.scene);
		Assert.DoesNotContain("Glass Wall", run.scene);

		// The extension test is case-sensitive.
		run = Run(House.Replace("site.dwg", "site.DWG"));
		Assert.Contains("group \"Site\"", run.scene);
	}

	[Fact]
	public void MaterialsAppearanceAndTheBlankDefault()
	{
		var run = Run(House);
		string wall = Node(run.scene, "North Wall");
		// Colour channels are divided by 255 (180/255 = 0.705882), transparency 20 becomes 0.2 and
		// shininess 64 becomes 0.5. The raw 20 is kept in the properties.
		Assert.Contains("material \"Brick\" color=0.705882,0.235294,0.156863 transparency=0.2 shininess=0.5", wall);
		Assert.Contains("appearance \"Brick Red\"", wall);
		Assert.Contains("properties \"Brick\" class=\"Material\"/LcRevitMaterialProperties", wall);
		Assert.Contains("Transparency = 20", wall);
		Assert.Contains("AppearanceAssetId = \"Brick Red\"", wall);
		string upper = Node(run.scene, "Upper Wall");
		// Upper Wall names no material, so it gets the blank default: white, opaque, no shine.
		Assert.Contains("material color=1,1,1 transparency=0 shininess=0", upper);
	}

	[Fact]
	public void TheMaterialCacheKeepsLinkedMaterialsApart()
	{
		// The annex puts two levels before its material, the same as the host, so both Bricks end
		// up with the same id, as asserted next.
		Document doc = new Application().OpenDocumentFile(Model(House, "level A\nlevel B\nmaterial Brick color 0 0 255 appearance Blue\n"));
		Document annex = new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>().Single().GetLinkDocument();
		Material brick = new FilteredElementCollector(doc).OfClass(typeof(Material)).Cast<Material>().Single();
		Material linked = new FilteredElementCollector(annex).OfClass(typeof(Material)).Cast<Material>().Single();
		Assert.Equal(brick.Id, linked.Id);
		using (StateDictionary states = new StateDictionary(doc))
		{
			// The cache starts empty. The linked Brick must miss even with the same id and must
			// get its own entry. A null material maps to one shared entry.
			Assert.Null(states.GetLcMaterial(brick));
			MaterialData data = states.CreateLcMaterial(brick, null);
			Assert.Same(data, states.GetLcMaterial(brick));
			Assert.Null(states.GetLcMaterial(linked));
			Assert.NotSame(data, states.CreateLcMaterial(linked, null));
			Assert.Same(states.GetLcMaterial(null), states.GetLcMaterial(null));
		}
	}

	[Fact]
	public void ParametersBecomePropertyTabsUrlsAndAGuid()
	{
		// The option maps the suffix _Pricing to a Pricing tab. Shared parameters ending in it
		// move there with the suffix removed, so Cost_Pricing shows up as Cost.
		var run = Run(House, null, null, "PropertyTabs=_Pricing=Pricing");
		string wall = Node(run.scene, "North Wall");
		Assert.Contains("Length = 30", wall);
		Assert.Contains("Layers = 3", wall);
		Assert.Contains("Base Constraint = \"Ground Floor\"", wall);
		Assert.Matches("properties class=\"Pricing\"/LcRevitData_Pricing\n *Cost = 1200\n *Supplier = \"Stone\"", wall);
		Assert.DoesNotContain("Cost_Pricing", wall);
		Assert.Matches("properties class=\"Type\"/LcRevitData_Type\n *Fire Rating = \"60 min\"", wall);
		// The Maker URL parameter comes out as a url line, not as a property.
		Assert.Contains("url \"Maker URL\" = https://example.com/brick", wall);
		Assert.Matches("group \"North Wall\" .* guid=[0-9a-f-]{36}", wall);
		string door = Node(run.scene, "Front Door");
		// The door, placed in a wall, gets a Host tab.
		Assert.Matches("properties class=\"Host\"/LcRevitData_Host\n", door);

		Document doc = new Application().OpenDocumentFile(Model(House));
		Element north = new FilteredElementCollector(doc).First(e => e.Name == "North Wall");
		// NwProperties marks the shared parameter as custom and the built-in-style Length as not.
		using (NwProperties props = new NwProperties(north))
		{
			Assert.True(props.GetValue("Cost_Pricing").m_custom);
			Assert.False(props.GetValue("Length").m_custom);
		}
	}

	[Fact]
	public void LevelLayersInElevationOrderWithCategoryFamilyAndTypeGroups()
	{
		// Ground Floor is moved to after First Floor in the file, so layers must follow elevation,
		// not file order.
		string text = House.Replace("level \"Ground Floor\" elevation 0\n", "").Replace("type \"Brick 200\"", "level \"Ground Floor\" elevation 0\ntype \"Brick 200\"");
		var run = Run(text);
		Assert.True(run.scene.IndexOf("layer \"Ground Floor\"") < run.scene.IndexOf("layer \"First Floor\""));
		string ground = Node(run.scene, "Ground Floor");
		Assert.Contains("class=\"Level\"/LcRevitLayer", ground);
		Assert.Matches("group \"Furniture\" class=\"Furniture\"/LcRevitCategory\n *group \"Chair\" class=\"Furniture/Chair\"/LcRevitFamily\n *group \"Chair Oak\" class=\"Furniture/Chair/Chair Oak\"/LcRevitType\n *group \"Chair 1\"", ground);
		Assert.DoesNotContain("Chair 3", ground);
		Assert.Contains("Chair 3", Node(run.scene, "First Floor"));
	}

	[Fact]
	public void RoomsOnTheElementsInAndAroundThem()
	{
		var run = Run(House);
		// Chair 1 at (5,5,0) lies inside the Lounge box from (0,0.5,0) to (30,19.5,9). The South
		// Wall, from y 0 to 0.5, meets the room's edge and gets Around Room. The Front Door at y
		// 0.25 gets To Room.
		Assert.Matches("properties class=\"Room\"/LcRevitRoom\n *Name = \"Lounge\"\n *Number = \"101\"", Node(run.scene, "Chair 1"));
		Assert.Contains("properties class=\"Around Room\"/LcRevitRoom", Node(run.scene, "South Wall"));
		Assert.Contains("properties class=\"To Room\"/LcRevitRoom", Node(run.scene, "Front Door"));
		// Upper Wall starts at z 10, above the room's top at 9, and Chair 3 is on First Floor;
		// neither is given a room.
		Assert.DoesNotContain("Room", Node(run.scene, "Upper Wall"));
		Assert.DoesNotContain("Room", Node(run.scene, "Chair 3"));
		// The room itself is exported under a Rooms group as hidden geometry.
		Assert.Matches("group \"Lounge\" class=\"Rooms\"/LcRevitGroup .*\n(.*\n)* *geometry hidden\n(.*\n)* *triangles 12", Node(run.scene, "Lounge"));
	}

	[Fact]
	public void ViewpointsInFoldersByViewTypeAndTheEnvironment()
	{
		var run = Run(House);
		// Views are foldered by view type. {3D}, without perspective, comes out as orthographic,
		// and it also names the environment.
		Assert.Matches("views\n  folder \"3D View\"\n    view \"\\{3D\\}\" eye=\\(-50, -50, 40\\) .* orthographic\n    view \"Street\" eye=\\(15, -60, 6\\) forward=\\(0, 1, 0\\) up=\\(0, 0, 1\\) perspective", run.scene);
		Assert.Contains("environment \"{3D}\"", run.scene);
	}

	[Fact]
	public void ProgressWarningsAndCancel()
	{
		ExportProgress progress = new ExportProgress();
		List<string> labels = new List<string>();
		// Every progress change is recorded as its label and value.
		progress.Changed += p => labels.Add(p.Label + " " + p.Value.ToString("0.##"));
		var run = Run(House, null, progress);
		Assert.Equal(Result.Succeeded, run.result);
		Assert.Equal("Exporting {3D} 0", labels.First());
		Assert.Equal(1.0, progress.Value, 6);

		// A view whose forward vector is zero cannot be converted. The export still succeeds,
		// reports the view in the message and leaves it out of the scene.
		run = Run(House + "view3d Broken eye 0 0 0 forward 0 0 0\n");
		Assert.Equal(Result.Succeeded, run.result);
		Assert.Matches("^Failed to convert view \\(View3D #\\d+ \"Broken\"\\)\n$", run.message);
		Assert.DoesNotContain("Broken", run.scene);

		ExportProgress cancel = new ExportProgress();
		// Asking to stop at the first change cancels the export, and no scene file is left.
		cancel.Changed += p => p.SetKeepGoing(false);
		run = Run(House, null, cancel);
		Assert.Equal(Result.Cancelled, run.result);
		Assert.Null(run.scene);
	}
}
