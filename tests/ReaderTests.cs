/*
 * Writes a text model to a temporary file, opens it as a document, exports it through
 * DocumentProcessor.Process into a native scene and checks the scene's text dump. Read is the path
 * every export test takes. It applies an optional edit, sets the bounding-box, axes and scale
 * options, and can clear the keep-going flag first. After the export it checks that no exporter
 * state remains and that the view count is unchanged. The last two tests work directly on a
 * saved-set holder and on property-tab keys.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using PelvoTor;
using Xunit;

// The CAD model reader, run through its entry as the viewer runs it.
[Collection("Readers")]
public unsafe class ReaderTests
{
	/// <summary>
	/// Upper is listed before Ground, so layer order must come from elevation. Loose has no level,
	/// D2 is a rotated second instance of D1's type, and the Broken view has a zero forward vector.
	/// </summary>
	const string Office = @"
level Upper elevation 12
level Ground elevation 0
  param IfcName string Ground
  param IfcGUID string 0groundGUID builtin IFC_GUID
material Concrete color 128 128 128
material Glass color 200 230 255 transparency 60
category Walls
category Furniture
type Generic category Walls
family Desk category Furniture
  type ""Desk A""
    box 0 0 0 2 1 1
wall W1 type Generic level Ground
  param ""IsExternal(Pset_WallCommon)"" integer 1
  param Base id Ground
  param IfcGUID string 0w1GUID builtin IFC_GUID
  param URL string http://example.invalid/w1 builtin ALL_MODEL_URL
  param ClassificationCode string ""Pr_20: Walls""
  box 0 0 0 10 1 3 material Concrete
  box 2 0 1 4 1 2 material Glass
wall W2 type Generic level Upper
  box 0 0 12 10 1 15 material Concrete
instance D1 type ""Desk A"" level Ground at 1 2 0
  param Host id W1
  param IfcGUID string 0d1GUID builtin IFC_GUID
instance D2 type ""Desk A"" level Ground at 5 2 0 rotate 90
element Loose category Furniture
  box 0 0 0 1 1 1
view3d Front eye 0 -20 5 forward 0 1 0 up 0 0 1
view3d Broken eye 0 0 0 forward 0 0 0 up 0 0 1
";

	/// <summary>
	/// Overwritten by every Read, so once Read returns it still holds that export's progress for
	/// the final-progress check.
	/// </summary>
	static LcNwcProgress__Handle* s_progress;

	static string Read(string model, double scale = 1.0, bool box = false, bool axes = false, Action<Document> edit = null, bool cancel = false)
	{
		return Read(model, out _, scale, box, axes, edit, cancel);
	}

	static string Read(string model, out System.Collections.Generic.List<string> warnings, double scale = 1.0, bool box = false, bool axes = false, Action<Document> edit = null, bool cancel = false)
	{
		string path = Path.GetTempFileName();
		File.WriteAllText(path, model);
		// The file is deleted as soon as Open returns, so the export works on the document alone.
		Document doc = ModelFile.Open(path);
		File.Delete(path);
		edit?.Invoke(doc);
		// Counted before the export and compared again after it, so any view the export adds must
		// be gone once Process returns.
		int views = new FilteredElementCollector(doc).OfClass(typeof(View)).Count();
		LcNwcScene__Handle* scene = Module1.LiNwcSceneCreate();
		// Box and Axes decide whether geometry in the Box and Axis styles is kept, and ExportScale
		// sets the tessellation level, as the Styled tests show.
		LcIFCRCEParameters parameters = new LcIFCRCEParameters { BoundingBox = box, Axes = axes, ExportScale = scale };
		LcNwcProgress__Handle* progress = s_progress = Module1.LiNwcProgressCreate();
		// Clearing keep-going before Process cancels the export; CancelLeavesTheSceneEmpty expects
		// only the scene header.
		if (cancel)
			Module1.LiNwcProgressSetKeepGoing(progress, false);
		warnings = DocumentProcessor.Process(doc, scene, &parameters, progress);
		// Process must leave no exporter state behind, cancelled or not.
		Assert.Null(ExporterStates.GetStates());
		Assert.Equal(views, new FilteredElementCollector(doc).OfClass(typeof(View)).Count());
		return NwcStore.SceneText(scene);
	}

	static int At(string text, string part)
	{
		int at = text.IndexOf(part, StringComparison.Ordinal);
		Assert.True(at >= 0, "missing: " + part);
		return at;
	}

	[Fact]
	public void ReadsModelIntoLevelLayersWithTiming()
	{
		TextWriter console = Console.Out;
		StringWriter timing = new StringWriter();
		// Console output is captured for the TIMING lines and restored in finally, so a failing
		// Read still puts the console back.
		Console.SetOut(timing);
		string scene;
		try
		{
			scene = Read(Office);
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.Contains("TIMING: Export of view - ", timing.ToString());
		Assert.Contains("TIMING: Build of scene - ", timing.ToString());

		// Levels in elevation order, the elements with no level first, together.
		int none = At(scene, "\n  layer\n");
		int ground = At(scene, "  layer \"Ground\"");
		int upper = At(scene, "  layer \"Upper\"");
		Assert.True(none < ground && ground < upper);
		Assert.True(At(scene, "group \"Loose\"") < ground);
		// Category, type, element, geometry with its material and triangles.
		string groundLayer = scene.Substring(ground, upper - ground);
		Assert.True(At(groundLayer, "group \"Walls\"") < At(groundLayer, "group \"Generic\""));
		Assert.True(At(groundLayer, "group \"Generic\"") < At(groundLayer, "group \"W1\""));
		Assert.True(At(groundLayer, "group \"Furniture\"") < At(groundLayer, "group \"Desk A\" class=\"Type\""));
		// Colour channels are divided by 255 (128/255 = 0.501961, 230/255 = 0.901961) and
		// transparency by 100 (60 gives 0.6).
		Assert.Contains("material \"Concrete\" color=0.501961,0.501961,0.501961", groundLayer);
		Assert.Contains("material \"Glass\" color=0.784314,0.901961,1 transparency=0.6", groundLayer);
		Assert.Equal(1.0, Module1.LiNwcProgressGetProgress(s_progress));
		// A box gives 6 faces of 2 triangles each.
		Assert.Contains("triangles 12\n", groundLayer);
		// Each desk has its transform; the second shares the first one's geometry.
		Assert.Contains("transform matrix=1,0,0,0,0,1,0,0,0,0,1,0,1,2,0,1", groundLayer);
		Assert.Contains("transform matrix=0,1,0,0,-1,0,0,0,0,0,1,0,5,2,0,1", groundLayer);
		// D2 reuses D1's geometry, so exactly one line ends with the shared marker.
		Assert.Single(groundLayer.Split('\n'), l => l.EndsWith("(shared, as above)"));
		Assert.Contains("group \"W2\"", scene.Substring(upper));
	}

	[Fact]
	public void ElementDataConnectionsSetsAndViews()
	{
		string scene = Read(Office, out var warnings);
		// Only the Broken view fails, and its failure comes back as a warning while the rest of
		// the scene is still written.
		Assert.Equal(new[] { "Failed to convert view #1014 (View3D \"Broken\")\n" }, warnings);
		string w1 = scene.Substring(At(scene, "group \"W1\""));
		// The name IsExternal(Pset_WallCommon) is split into the property set Pset_WallCommon and
		// the property IsExternal.
		Assert.Contains("properties \"Pset_WallCommon\" class=\"Pset_WallCommon\"/Pset_WallCommon\n", w1);
		Assert.Contains("IsExternal = 1\n", w1);
		Assert.True(At(w1, "properties \"Classification\"") < At(w1, "ClassificationCode = \"Pr_20: Walls\""));
		Assert.Single(w1.Split('\n'), l => l.Contains("ClassificationCode"));
		Assert.Contains("Base = \"Ground\"\n", w1);
		Assert.Contains("url \"URL\" = http://example.invalid/w1\n", w1);
		// The level gives W1 its container; D1 takes its host's.
		Assert.Contains("IfcSpatialContainer = \"Ground\"\n", w1);
		string d1 = scene.Substring(At(scene, "group \"D1\""));
		// D1 gets Ground's container GUID, and it comes before D1's Desk A type group.
		Assert.True(At(d1, "IfcSpatialContainer GUID = \"0groundGUID\"") < At(d1, "group \"Desk A\""));
		Assert.Contains("selection \"Ground\" items=\"W1\",\"D1\"\n", scene.Substring(At(scene, "saved sets\n  folder \"IFC\"\n    folder \"Container\"")));
		Assert.Contains("views\n  folder \"3D View\"\n    view \"Front\" eye=(0, -20, 5) forward=(0, 1, 0) up=(0, 0, 1) orthographic\n", scene);
	}

	/// <summary>
	/// A column with an unstyled cylinder, a box in the Box style and a line in the Axis style.
	/// </summary>
	const string Styled = @"
level L elevation 0
style Box
style Axis
element Column category Columns level L
  cylinder 0 0 0 1 10
  box -2 -2 0 2 2 10 style Box
  line 0 0 0 0 0 10 style Axis
";

	[Fact]
	public void BoxAndAxisStylesFollowTheOptions()
	{
		string plain = Read(Styled);
		// Without the options, Box and Axis geometry is left out, so these 84 triangles are the
		// cylinder's alone.
		Assert.DoesNotContain("lines", plain);
		Assert.Contains("triangles 84\n", plain);
		string all = Read(Styled, box: true, axes: true);
		// 96 = 84 cylinder triangles + 12 for the box, and the axis adds one line from (0, 0, 0)
		// to (0, 0, 10).
		Assert.Contains("triangles 96\n", all);
		Assert.Contains("lines 1\n", all);
		Assert.Contains(" (0, 0, 0) (0, 0, 10)\n", all);
	}

	[Fact]
	public void LevelOfDetailFollowsTheExportScale()
	{
		// With no box, these counts are the cylinder's alone: the larger the scale, the finer the
		// tessellation, from 96 at 8 down to 32 at 0.
		Assert.Contains("triangles 96\n", Read(Styled, scale: 8));
		Assert.Contains("triangles 84\n", Read(Styled, scale: 1));
		Assert.Contains("triangles 76\n", Read(Styled, scale: 0.25));
		Assert.Contains("triangles 32\n", Read(Styled, scale: 0));
	}

	[Fact]
	public void UnresolvedSymbolClearsItsParentsChildren()
	{
		const string model = @"
level L elevation 0
family Post category Columns
  type P1
    box 0 0 0 1 1 1
family Lamp category Lighting
  type L1
    box 0 0 0 2 2 2
element Mixed category Columns level L
  symbol P1 at 5 0 0
  symbol L1 at 9 0 0
";
		Assert.Contains("group \"P1\"", Read(model));
		// The edit deletes type L1 inside a transaction before the export, so Mixed's second
		// symbol no longer resolves.
		string scene = Read(model, edit: doc =>
		{
			using (Transaction t = new Transaction(doc, "delete"))
			{
				t.Start();
				doc.Delete(new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).First(e => e.Name == "L1").Id);
				t.Commit();
			}
		});
		// The unresolved symbol empties Mixed's whole child list, taking P1 with it.
		Assert.DoesNotContain("P1", scene);
		Assert.Contains("(2, 2, 2)", scene);
	}

	// A family type holding another type twice is still shared by its next instance.
	[Fact]
	public void NestedSymbolsKeepTheirTypeShared()
	{
		string scene = Read(@"
level L elevation 0
family Chair category Furniture
  type C
    box 0 0 0 1 1 1
family Set category Furniture
  type S
    box 0 0 0 4 2 1
    symbol C at 0 -1 0
    symbol C at 3 -1 0
instance S1 type S level L
instance S2 type S level L at 10 0 0
");
		Assert.Contains("transform matrix=1,0,0,0,0,1,0,0,0,0,1,0,3,-1,0,1", scene);
		// Only two triangle lists exist, S's box and C's box, because the second C and S2 reuse
		// geometry.
		Assert.Equal(2, scene.Split('\n').Count(l => l.Trim().StartsWith("triangles")));
	}

	[Fact]
	public void CancelLeavesTheSceneEmpty()
	{
		Assert.Equal("scene units=Feet\n", Read(Office, cancel: true));
	}

	[Fact]
	public void ASavedSetHolderDisposedTwiceDestroysItsSetOnce()
	{
		fixed (char* name = "Set")
		{
			LcNwcSavedSet__Handle* set = Module1.LiNwcSelectionSetCreate(name);
			// An extra reference keeps the set alive past the holder. After two Dispose calls
			// exactly one reference remains, and the destroy call below drops it.
			NwcStore.AddRef((long)set);
			SavedSetHolder holder = new SavedSetHolder(set, "Set");
			holder.Dispose();
			holder.Dispose();
			Assert.Equal(1, NwcStore.Get<NwcStore.Obj>((long)set).Refs);
			Module1.LiNwcSavedSetDestroy(set);
		}
	}

	[Fact]
	public void PropertyTabKeysIgnoreCase()
	{
		// fixed keeps both pointers valid for the keys; the keys match although the text differs
		// in case.
		fixed (char* a = "Identity Data", b = "IDENTITY DATA")
		{
			var tabs = new System.Collections.Generic.Dictionary<PropertiesKey, int> { { new PropertiesKey(a, false), 1 } };
			Assert.True(tabs.ContainsKey(new PropertiesKey(b, false)));
		}
	}
}
