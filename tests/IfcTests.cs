/*
 * Tests the IFC reader. Read puts a data section under a fixed header and a units line and writes
 * it to a temp file. It then runs ConsumerProcessor.Read into a new scene with a progress handle
 * and returns the scene as text. InOrder checks that text fragments appear in the given order.
 * Other tests parse the header through IfcFile across buffer ends, or build elements by hand on a
 * Consumer to check how HierarchyBuilder picks parents.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using PelvoTor;
using Xunit;

// The IFC reader, run through its entry as the viewer runs it.
[Collection("Readers")]
public unsafe class IfcTests
{
	/// <summary>
	/// The header has comments in several places. Its FILE_NAME fields come back later as scene
	/// properties.
	/// </summary>
	const string Header = "ISO-10303-21;\nHEADER;\nFILE_DESCRIPTION(('d'),'2;1');\n/* who */ FILE_NAME(/* c */'a.ifc','2026-12-01T10:00:00',('Me'),('Org'),'pre','sys','auth');\nFILE_SCHEMA((/* s */'IFC4'));\nENDSEC;\nDATA;\n";
	/// <summary>
	/// The default length unit is millimetres: an SI metre with the MILLI prefix.
	/// </summary>
	const string MM = "#3=IFCSIUNIT(*,.LENGTHUNIT.,.MILLI.,.METRE.);\n";

	// Storeys listed upper first, a wall with a property set, a space, a desk type placed in the
	// space and on the upper storey, a layer named "L1; L2".
	const string Office = @"#1=IFCPROJECT('P000000000000000000000',$,'P',$,$,$,$,$,$);
#10=IFCCARTESIANPOINT((0.,0.,0.));
#11=IFCAXIS2PLACEMENT3D(#10,$,$);
#12=IFCLOCALPLACEMENT($,#11);
#15=IFCCARTESIANPOINT((0.,0.,3000.));
#16=IFCAXIS2PLACEMENT3D(#15,$,$);
#17=IFCLOCALPLACEMENT(#12,#16);
#20=IFCSITE('S000000000000000000000',$,'Site',$,$,#12,$,$,$,$,$,$,$,$);
#21=IFCBUILDING('B000000000000000000000',$,'Bldg',$,$,#12,$,$,$,$,$,$);
#22=IFCBUILDINGSTOREY('U000000000000000000000',$,'Upper',$,$,#17,$,$,$,3000.);
#23=IFCBUILDINGSTOREY('G000000000000000000000',$,'Ground',$,$,#12,$,$,$,0.);
#24=IFCSPACE('R000000000000000000000',$,'Room',$,$,#12,$,$,$,$,$);
#25=IFCRELAGGREGATES('A100000000000000000000',$,$,$,#1,(#20));
#26=IFCRELAGGREGATES('A200000000000000000000',$,$,$,#20,(#21));
#27=IFCRELAGGREGATES('A300000000000000000000',$,$,$,#21,(#22,#23));
#28=IFCRELAGGREGATES('A400000000000000000000',$,$,$,#23,(#24));
#30=IFCCARTESIANPOINTLIST3D(((0.,0.,0.),(1000.,0.,0.),(0.,0.,500.)));
#31=IFCTRIANGULATEDFACESET(#30,$,$,((1,2,3)),$);
#32=IFCSHAPEREPRESENTATION($,'Body','Tessellation',(#31));
#33=IFCPRODUCTDEFINITIONSHAPE($,$,(#32));
#45=IFCWALL('W000000000000000000000',$,'Wall',$,$,#17,#33,$,$);
#50=IFCPROPERTYSINGLEVALUE('IsExternal',$,IFCBOOLEAN(.T.),$);
#51=IFCPROPERTYSINGLEVALUE('Width',$,IFCLENGTHMEASURE(200.),$);
#52=IFCPROPERTYSINGLEVALUE('Area',$,IFCAREAMEASURE(2000000.),$);
#53=IFCPROPERTYSET('Q000000000000000000000',$,'Pset_WallCommon',$,(#50,#51,#52));
#54=IFCRELDEFINESBYPROPERTIES('Q100000000000000000000',$,$,$,(#45),#53);
#80=IFCCARTESIANPOINTLIST3D(((0.,0.,0.),(100.,0.,0.),(0.,100.,0.)));
#81=IFCTRIANGULATEDFACESET(#80,$,$,((1,2,3)),$);
#82=IFCSHAPEREPRESENTATION($,'Body','Tessellation',(#81));
#83=IFCREPRESENTATIONMAP(#11,#82);
#88=IFCFURNITURETYPE('T000000000000000000000',$,'Desk',$,$,$,(#83),$,$,$);
#91=IFCCARTESIANTRANSFORMATIONOPERATOR3D($,$,#10,$,$);
#92=IFCMAPPEDITEM(#83,#91);
#93=IFCSHAPEREPRESENTATION($,'Body','MappedRepresentation',(#92,#92));
#94=IFCPRODUCTDEFINITIONSHAPE($,$,(#93));
#101=IFCFURNITURE('D100000000000000000000',$,'D1',$,$,#12,#94,$,$);
#102=IFCFURNITURE('D200000000000000000000',$,'D2',$,$,#17,#94,$,$);
#103=IFCRELDEFINESBYTYPE('Y000000000000000000000',$,$,$,(#101,#102),#88);
#110=IFCRELCONTAINEDINSPATIALSTRUCTURE('C100000000000000000000',$,$,$,(#45,#102),#22);
#111=IFCRELCONTAINEDINSPATIALSTRUCTURE('C200000000000000000000',$,$,$,(#101),#24);
#120=IFCPRESENTATIONLAYERASSIGNMENT('L1; L2',$,(#32),$);
ENDSEC;
";

	/// <summary>
	/// Keeps the progress value of the last Read for the test to check.
	/// </summary>
	static double s_progress;

	static string Read(string data, string units = MM)
	{
		string path = Path.GetTempFileName();
		// ENDSEC is appended unless the data brings its own, as Office does.
		File.WriteAllText(path, Header + units + data + (data.Contains("ENDSEC;") ? "" : "ENDSEC;\n"));
		LcNwcScene__Handle* scene = Module1.LiNwcSceneCreate();
		LcNwcProgress__Handle* progress = Module1.LiNwcProgressCreate();
		ConsumerProcessor.Read(new FileInfo(path), new Document(), scene, progress);
		File.Delete(path);
		s_progress = Module1.LiNwcProgressGetProgress(progress);
		// No progress object may still be registered once reading has finished.
		Assert.Null(ExporterStates.GetProgress());
		return NwcStore.SceneText(scene);
	}

	static void InOrder(string text, params string[] parts)
	{
		int at = -1;
		foreach (string part in parts)
		{
			// Each search starts just after the previous match, so the same text listed twice
			// needs two occurrences.
			int next = text.IndexOf(part, at + 1, StringComparison.Ordinal);
			Assert.True(next > at, "missing or out of order: " + part + "\n" + text);
			at = next;
		}
	}

	[Fact]
	public void ReadsIfcIntoSiteBuildingStoreyHierarchy()
	{
		string text = Read(Office);
		// Ground comes before Upper even though the file lists Upper first. D1 sits in Room under
		// Ground. D2 and the Wall use the placement at z 3000. Area keeps its unit, as mm², while
		// Width is a plain number.
		InOrder(text, "scene units=Millimeters", "group \"Site\"", "group \"Bldg\"",
			"layer \"Ground\"", "IfcElevation = 0", "group \"D1\" class=\"IfcFurniture: Desk\"", "triangles 1", "(0, 0, 0) (100, 0, 0) (0, 100, 0)", "group \"Room\"",
			"layer \"Upper\"", "IfcElevation = 3000",
			"group \"D2\"", "properties \"Type\"", "IfcName = \"Desk\"", "matrix=1,0,0,0,0,1,0,0,0,0,1,0,0,0,3000,1", "group (shared, as above)",
			"group \"Wall\"", "properties \"Pset_WallCommon\"", "Area = \"2000000 mm²\"", "IsExternal = true", "Width = 200",
			"0,0,3000,1", "(0, 0, 0) (1000, 0, 0) (0, 0, 500)");
		// Only the desk and the wall give triangles. The desk's mapped item is listed twice in its
		// representation, yet D2 still comes out as one shared reference.
		Assert.Equal(2, text.Split('\n').Count(l => l.Trim().StartsWith("triangles")));
		Assert.Equal(1, text.Split('\n').Count(l => l.EndsWith("(shared, as above)")));
		Assert.True(s_progress > 0);
	}

	[Fact]
	public void WritesIfcSelectionSetsByContainerAndLayer()
	{
		string text = Read(Office);
		// Containers become selections per storey or space. The layer name "L1; L2" is split at
		// ';' into two selections, each holding the Wall whose representation is assigned.
		InOrder(text, "saved sets", "folder \"IFC\"", "folder \"Container\"",
			"selection \"Upper\" items=\"Wall\",\"D2\"", "selection \"Room\" items=\"D1\"",
			"folder \"Layer\"", "selection \"L1\" items=\"Wall\"", "selection \"L2\" items=\"Wall\"");
	}

	[Fact]
	public void PutsTheFileHeaderOnTheScene()
	{
		// With empty data, only the header is read, and its fields fill the IFC File tab.
		InOrder(Read(""), "properties \"IFC File\"", "Description = \"d\"", "Name = \"a.ifc\"", "Time Stamp = \"2026-12-01T10:00:00\"",
			"Author = \"Me\"", "Organization = \"Org\"", "Preprocessor = \"pre\"", "Originating System = \"sys\"", "Authorization = \"auth\"", "Schema = \"IFC4\"");
	}

	// Wherever the 128-character buffer ends, comments and quotes in the header read the same.
	[Fact]
	public void ReadsHeaderAcrossBufferEnds()
	{
		string path = Path.GetTempFileName();
		// Padding of 0 to 129 spaces moves the header text across the 128-character boundary at
		// every offset. The doubled quote in 'it''s' must read as one quote.
		for (int pad = 0; pad < 130; pad++)
		{
			File.WriteAllText(path, Header.Replace("HEADER;", "HEADER;" + new string(' ', pad)).Replace("'sys'", "'it''s'"));
			using (IfcFile file = new IfcFile(path))
			{
				file.ParseHeader();
				Assert.Equal("a.ifc", file.Name);
				Assert.Equal("it's", file.OriginatingSystem);
				Assert.Equal("IFC4", file.Schema);
			}
		}
		File.Delete(path);
	}

	// Geometry (given to the reader in feet) and placements come out in the file's units.
	[Theory]
	[InlineData("#3=IFCSIUNIT(*,.LENGTHUNIT.,$,.METRE.);", "Meters", "1", "1 m²")]
	[InlineData("#3=IFCCONVERSIONBASEDUNIT($,.LENGTHUNIT.,'FOOT',$);", "Feet", "1", "1 ft²")]
	public void ReadsLengthsInTheFilesUnits(string unit, string sceneUnits, string length, string area)
	{
		// L is replaced with the length and A with the area number, so every coordinate and the
		// area are 1 in the file's unit. The given unit line replaces the millimetre one.
		string text = Read(("#10=IFCCARTESIANPOINT((0.,0.,L.));\n#11=IFCAXIS2PLACEMENT3D(#10,$,$);\n#12=IFCLOCALPLACEMENT($,#11);\n" +
			"#30=IFCCARTESIANPOINTLIST3D(((0.,0.,0.),(L.,0.,0.),(0.,L.,0.)));\n#31=IFCTRIANGULATEDFACESET(#30,$,$,((1,2,3)),$);\n" +
			"#32=IFCSHAPEREPRESENTATION($,'Body','Tessellation',(#31));\n#33=IFCPRODUCTDEFINITIONSHAPE($,$,(#32));\n" +
			"#45=IFCSLAB('W000000000000000000000',$,'Slab',$,$,#12,#33,$,$);\n#50=IFCPROPERTYSINGLEVALUE('Area',$,IFCAREAMEASURE(A.),$);\n" +
			"#53=IFCPROPERTYSET('Q000000000000000000000',$,'Pset_SlabCommon',$,(#50));\n#54=IFCRELDEFINESBYPROPERTIES('Q100000000000000000000',$,$,$,(#45),#53);\n")
			.Replace("L.", length + ".").Replace("A.", area.Split(' ')[0] + "."), unit + "\n");
		InOrder(text, "scene units=" + sceneUnits, "group \"Slab\"", "Area = \"" + area + "\"", "0,0," + length + ",1",
			"(0, 0, 0) (" + length + ", 0, 0) (0, " + length + ", 0)");
		// With no containers or layers, no saved sets are written.
		Assert.DoesNotContain("saved sets", text);
	}

	static ConsumerElement Add(Consumer c, int id, string guid, string type, string name, params string[] props)
	{
		// The element is created with -1 as its parent. Its props are read in name-value pairs,
		// and a trailing name with no value is skipped.
		c.CreateElement(id, guid, type, -1);
		ConsumerElement e = (ConsumerElement)c.GetElementFromStepId(id);
		e.AddParameter(id, "IfcName", name);
		for (int i = 0; i + 1 < props.Length; i += 2)
			e.AddParameter(id, props[i], props[i + 1]);
		return e;
	}

	// Decomposition first, then the container by GUID (deciding even when it finds nothing), then
	// by name; a space gives way to its own parent unless spaces are allowed.
	[Fact]
	public void FindsParentsByPriorityAndSwapsSpacesForTheirParent()
	{
		Consumer c = new Consumer();
		// The length unit is reported before any element is added.
		c.ReportLengthUnits(UnitTypeId.Meters);
		ConsumerElement l1 = Add(c, 1, "S1", "IfcBuildingStorey", "L1");
		ConsumerElement l2 = Add(c, 2, "S2", "IfcBuildingStorey", "L2");
		ConsumerElement room = Add(c, 3, "SP", "IfcSpace", "Room", "IfcDecomposesGUID", "S1");
		ConsumerElement byName = Add(c, 4, "E4", "IfcWall", "A", "IfcSpatialContainer", "L2");
		ConsumerElement byGuid = Add(c, 5, "E5", "IfcWall", "B", "IfcSpatialContainer GUID", "S2");
		ConsumerElement inSpaceByGuid = Add(c, 6, "E6", "IfcWall", "C", "IfcSpatialContainer GUID", "SP");
		ConsumerElement inSpaceByName = Add(c, 7, "E7", "IfcWall", "D", "IfcSpatialContainer", "Room");
		ConsumerElement decomposed = Add(c, 8, "E8", "IfcWall", "E", "IfcDecomposesGUID", "S2", "IfcSpatialContainer GUID", "S1");
		// The GUID "none" matches nothing, and because a GUID lookup decides even on failure, the
		// name L1 is never tried.
		ConsumerElement unknownGuid = Add(c, 9, "E9", "IfcWall", "F", "IfcSpatialContainer GUID", "none", "IfcSpatialContainer", "L1");
		ConsumerElement[] all = { l1, l2, room, byName, byGuid, inSpaceByGuid, inSpaceByName, decomposed, unknownGuid };
		HierarchyBuilder hierarchy = new HierarchyBuilder(c, all);
		hierarchy.ResolveParents();
		Assert.Same(l1, room.GetParent());
		Assert.Same(l2, byName.GetParent());
		Assert.Same(l2, byGuid.GetParent());
		// The wall's container SP is a space, so it takes the space's own parent, L1. Lookups with
		// spaces allowed return the room itself.
		Assert.Same(l1, inSpaceByGuid.GetParent());
		Assert.Same(l1, inSpaceByName.GetParent());
		// Decomposition to S2 wins over the container GUID S1.
		Assert.Same(l2, decomposed.GetParent());
		Assert.Null(unknownGuid.GetParent());
		Assert.Same(room, hierarchy.GetContainer("Room", true));
		Assert.Same(room, hierarchy.GetContainerByGuid("SP", true));
		c.CleanUp();
	}
}
