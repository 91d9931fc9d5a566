// Stand-in for the viewer's native scene library functions (LiNwc*), one body each, as members of
// Module1: scenes, group and geometry nodes, geometry streams, materials, property attributes,
// data, transforms, URLs, GUIDs, views, saved sets and progress, kept in memory (Store.cs) and
// written on save as a readable indented text file. Other names the code reaches them by
// (LcNwc, NativeMethods, NativeModule, NwcNative) forward here from Names.cs.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static NwcStore;

internal unsafe partial class Module1
{
	// Scenes
	internal static LcNwcScene__Handle* LiNwcSceneCreate() { return (LcNwcScene__Handle*)Add(new SceneObj()); }
	internal static void LiNwcSceneDestroy(LcNwcScene__Handle* scene) { Release((long)scene); }
	internal static void LiNwcSceneAddNode(LcNwcScene__Handle* scene, LcNwcNode__Handle* node) { Get<SceneObj>(scene).Nodes.Add(Get<NodeObj>(node)); }
	internal static void LiNwcSceneAddSavedSet(LcNwcScene__Handle* scene, LcNwcSavedSet__Handle* set) { Get<SceneObj>(scene).Sets.Add(Get<SetObj>(set)); }
	internal static void LiNwcSceneAddView(LcNwcScene__Handle* scene, LcNwcView__Handle* view) { Get<SceneObj>(scene).Views.Add(Get<ViewObj>(view)); }
	internal static void LiNwcSceneSetLinearUnits(LcNwcScene__Handle* scene, LtNwcLinearUnits__tag units) { Get<SceneObj>(scene).Units = units; }
	internal static LtNwcLinearUnits__tag LiNwcSceneGetLinearUnits(LcNwcScene__Handle* scene) { return Get<SceneObj>(scene).Units; }
	internal static void LiNwcSceneAddAutodeskEnvironment(LcNwcScene__Handle* scene, LcNwcAutodeskAsset__Handle* asset) { Get<SceneObj>(scene).Environment = Get<AttrObj>(asset); }
	internal static LcNwcAutodeskAsset__Handle* LiNwcAutodeskAssetCreate(char* name) { return (LcNwcAutodeskAsset__Handle*)Add(new AttrObj { Kind = "environment", Name = Str(name) }); }
	internal static void LiNwcSceneAddAttribute(LcNwcScene__Handle* scene, LcNwcAttribute__Handle* attribute) { Get<SceneObj>(scene).Attrs.Add(Get<AttrObj>(attribute)); }
	/// <summary>
	/// The scene is written as readable indented text, while the viewer's scene library writes its
	/// own binary scene file, which this output cannot stand in for.
	/// </summary>
	internal static void LiNwcSceneWrite(LcNwcScene__Handle* scene, char* path) { WriteFile(Get<SceneObj>(scene), Str(path)); }

	// Nodes
	internal static LcNwcNode__Handle* LiNwcGroupCreate() { return (LcNwcNode__Handle*)Add(new NodeObj { IsGroup = true }); }
	internal static LcNwcNode__Handle* LiNwcGeometryCreate() { return (LcNwcNode__Handle*)Add(new NodeObj()); }
	internal static LcNwcNode__Handle* LiNwcNodeCreateRef(LcNwcNode__Handle* node) { return (LcNwcNode__Handle*)AddRef((long)node); }
	internal static void LiNwcNodeDestroy(LcNwcNode__Handle* node) { Release((long)node); }
	internal static void LiNwcNodeDestroy(long node) { LiNwcNodeDestroy((LcNwcNode__Handle*)node); }
	internal static void LiNwcNodeSetName(LcNwcNode__Handle* node, char* name) { Get<NodeObj>(node).Name = Str(name); }
	internal static void LiNwcNodeSetClassName(LcNwcNode__Handle* node, char* userName, char* internalName)
	{
		NodeObj n = Get<NodeObj>(node);
		n.ClassUser = Str(userName);
		n.ClassInternal = Str(internalName);
	}
	internal static void LiNwcNodeSetHidden(LcNwcNode__Handle* node, [MarshalAs(UnmanagedType.U1)] bool hidden) { Get<NodeObj>(node).Hidden = hidden; }
	internal static void LiNwcNodeSetGuid(LcNwcNode__Handle* node, LcNwcGuid__Handle* guid) { Get<NodeObj>(node).Guid = Get<GuidObj>(guid).Value; }
	internal static void LiNwcNodeAddAttribute(LcNwcNode__Handle* node, LcNwcAttribute__Handle* attribute) { Get<NodeObj>(node).Attrs.Add(Get<AttrObj>(attribute)); }
	internal static void LiNwcGroupAddNode(LcNwcGroup__Handle* group, LcNwcNode__Handle* child)
	{
		NodeObj g = Get<NodeObj>(group);
		if (!g.IsGroup)
			throw new InvalidOperationException("scene: not a group");
		g.Children.Add(Get<NodeObj>(child));
	}
	internal static int LiNwcGroupGetNumChildren(LcNwcGroup__Handle* group) { return Get<NodeObj>(group).Children.Count; }
	internal static void LiNwcGroupSetLayer(LcNwcGroup__Handle* group, [MarshalAs(UnmanagedType.U1)] bool layer) { Get<NodeObj>(group).Layer = layer; }

	// Geometry streams: flags 0 takes triangles (three vertices each), 1 takes lines (two each).
	internal static LcNwcGeomStream__Handle* LiNwcGeometryOpenStream(LcNwcNode__Handle* geometry)
	{
		NodeObj g = Get<NodeObj>(geometry);
		StreamObj s = new StreamObj { Owner = g };
		g.Streams.Add(s);
		return (LcNwcGeomStream__Handle*)Add(s);
	}
	internal static void LiNwcGeometryCloseStream(LcNwcNode__Handle* geometry, LcNwcGeomStream__Handle* stream)
	{
		if (Get<StreamObj>(stream).Owner != Get<NodeObj>(geometry))
			throw new InvalidOperationException("scene: stream closed on another geometry");
		Release((long)stream);
	}
	internal static void LiNwcGeometryStreamBegin(long stream, uint flags)
	{
		StreamObj s = Get<StreamObj>(stream);
		s.Flags = flags;
		s.Pending.Clear();
	}
	static void StreamVertex(long stream, double x, double y, double z, int per, bool lines)
	{
		StreamObj s = Get<StreamObj>(stream);
		if ((s.Flags == 1) != lines)
			throw new InvalidOperationException("scene: vertex of the wrong primitive");
		s.Pending.Add(x);
		s.Pending.Add(y);
		s.Pending.Add(z);
		if (s.Pending.Count == per * 3)
		{
			for (int i = 0; i < per; i++)
				(lines ? s.Lines : s.Triangles).Add(new[] { s.Pending[i * 3], s.Pending[i * 3 + 1], s.Pending[i * 3 + 2] });
			s.Pending.Clear();
		}
	}
	internal static void LiNwcGeometryStreamTriangleVertex(long stream, double x, double y, double z) { StreamVertex(stream, x, y, z, 3, false); }
	internal static void LiNwcGeometryStreamLineVertex(long stream, double x, double y, double z) { StreamVertex(stream, x, y, z, 2, true); }
	internal static void LiNwcGeometryStreamEnd(long stream)
	{
		if (Get<StreamObj>(stream).Pending.Count != 0)
			throw new InvalidOperationException("scene: primitive left incomplete");
	}

	// Attributes
	internal static long LiNwcMaterialCreate() { return Add(new AttrObj { Kind = "material", Color = new double[] { 1, 1, 1 } }); }
	internal static long LiNwcAutodeskMaterialCreate() { return Add(new AttrObj { Kind = "appearance" }); }
	internal static long LiNwcPropertyAttributeCreate() { return Add(new AttrObj { Kind = "properties" }); }
	internal static void LiNwcMaterialSetDiffuseColor(LcNwcAttribute__Handle* material, double r, double g, double b) { Get<AttrObj>(material).Color = new[] { r, g, b }; }
	internal static void LiNwcMaterialSetTransparency(LcNwcAttribute__Handle* material, double transparency) { Get<AttrObj>(material).Transparency = transparency; }
	internal static void LiNwcMaterialSetShininess(LcNwcAttribute__Handle* material, double shininess) { Get<AttrObj>(material).Shininess = shininess; }
	internal static void LiNwcAttributeSetName(LcNwcAttribute__Handle* attribute, char* name) { Get<AttrObj>(attribute).Name = Str(name); }
	internal static void LiNwcAttributeSetClassName(LcNwcAttribute__Handle* attribute, char* userName, char* internalName)
	{
		AttrObj a = Get<AttrObj>(attribute);
		a.ClassUser = Str(userName);
		a.ClassInternal = Str(internalName);
	}
	// The attribute keeps its own copy of the data.
	internal static void LiNwcPropertyAttributeAddProperty(LcNwcAttribute__Handle* attribute, char* userName, char* internalName, LcNwcData__Handle* data)
	{
		DataObj d = Get<DataObj>(data);
		// Only the user name is stored with the copied data and the internal name is dropped,
		// while the scene library keeps both names on each property.
		Get<AttrObj>(attribute).Props.Add(new KeyValuePair<string, DataObj>(Str(userName), new DataObj { Type = d.Type, Value = d.Value }));
	}
	internal static int LiNwcPropertyAttributeGetNumProperties(LcNwcAttribute__Handle* attribute) { return Get<AttrObj>(attribute).Props.Count; }
	// The matrix is 16 doubles: rows BasisX, BasisY, BasisZ and Origin, each followed by 0 (1 for Origin).
	internal static LcNwcAttribute__Handle* LiNwcTransformCreate(double* matrix)
	{
		double[] m = new double[16];
		for (int i = 0; i < 16; i++)
			m[i] = matrix[i];
		return (LcNwcAttribute__Handle*)Add(new AttrObj { Kind = "transform", Matrix = m });
	}
	internal static LcNwcAttribute__Handle* LiNwcURLAttributeCreate() { return (LcNwcAttribute__Handle*)Add(new AttrObj { Kind = "urls" }); }
	internal static void LiNwcURLAttributeAddURL(LcNwcAttribute__Handle* attribute, char* name, char* url) { Get<AttrObj>(attribute).Urls.Add(new KeyValuePair<string, string>(Str(name), Str(url))); }
	internal static LcNwcAttribute__Handle* LiNwcAttributeCreateRef(LcNwcAttribute__Handle* attribute) { return (LcNwcAttribute__Handle*)AddRef((long)attribute); }
	internal static void LiNwcAttributeDestroy(LcNwcAttribute__Handle* attribute) { Release((long)attribute); }
	internal static void LiNwcAttributeDestroy(long attribute) { LiNwcAttributeDestroy((LcNwcAttribute__Handle*)attribute); }

	// Data
	internal static LcNwcData__Handle* LiNwcDataCreate() { return (LcNwcData__Handle*)Add(new DataObj()); }
	internal static LcNwcData__Handle* LiNwcDataCreateCopy(LcNwcData__Handle* data)
	{
		DataObj d = Get<DataObj>(data);
		return (LcNwcData__Handle*)Add(new DataObj { Type = d.Type, Value = d.Value });
	}
	internal static void LiNwcDataDestroy(LcNwcData__Handle* data)
	{
		DataObj d = Get<DataObj>(data);
		if (d.Refs == 1)
			SetData(d, LtNwcDataType__tag.LcNwcDataType_kNone__3, null);
		Release((long)data);
	}
	static void SetData(DataObj d, LtNwcDataType__tag type, object value)
	{
		if (d.Text != IntPtr.Zero)
		{
			Marshal.FreeHGlobal(d.Text);
			d.Text = IntPtr.Zero;
		}
		d.Type = type;
		d.Value = value;
	}
	internal static void LiNwcDataSetWideString(LcNwcData__Handle* data, char* value) { SetData(Get<DataObj>(data), LtNwcDataType__tag.LcNwcDataType_kString__3, Str(value) ?? ""); }
	internal static void LiNwcDataSetFloat(LcNwcData__Handle* data, double value) { SetData(Get<DataObj>(data), LtNwcDataType__tag.LcNwcDataType_kDouble__3, value); }
	internal static void LiNwcDataSetLinearFloat(LcNwcData__Handle* data, double value) { SetData(Get<DataObj>(data), LtNwcDataType__tag.LcNwcDataType_kLinearDouble__3, value); }
	internal static void LiNwcDataSetBoolean(LcNwcData__Handle* data, [MarshalAs(UnmanagedType.U1)] bool value) { SetData(Get<DataObj>(data), LtNwcDataType__tag.LcNwcDataType_kBoolean__3, value); }
	internal static void LiNwcDataSetInt32(LcNwcData__Handle* data, int value) { SetData(Get<DataObj>(data), LtNwcDataType__tag.LcNwcDataType_kInt32__3, value); }
	internal static LtNwcDataType__tag LiNwcDataGetType(LcNwcData__Handle* data) { return Get<DataObj>(data).Type; }
	// The string stays valid until the data is changed or destroyed; null for data of another type.
	internal static char* LiNwcDataGetWideString(LcNwcData__Handle* data)
	{
		DataObj d = Get<DataObj>(data);
		if (d.Type != LtNwcDataType__tag.LcNwcDataType_kString__3)
			return null;
		if (d.Text == IntPtr.Zero)
			d.Text = Marshal.StringToHGlobalUni((string)d.Value);
		return (char*)d.Text;
	}
	internal static char* LiNwcDataGetWideString(long data) { return LiNwcDataGetWideString((LcNwcData__Handle*)data); }
	internal static double LiNwcDataGetLinearFloat(LcNwcData__Handle* data)
	{
		DataObj d = Get<DataObj>(data);
		return d.Value is double ? (double)d.Value : d.Value is int ? (int)d.Value : 0.0;
	}

	// GUIDs: text that is no GUID is hashed to a stable one.
	internal static LcNwcGuid__Handle* LiNwcGuidCreate(char* text)
	{
		string s = Str(text) ?? "";
		Guid g;
		if (!Guid.TryParse(s, out g))
			using (var md5 = System.Security.Cryptography.MD5.Create())
				g = new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(s)));
		return (LcNwcGuid__Handle*)Add(new GuidObj { Value = g });
	}
	internal static LcNwcGuid__Handle* LiNwcGuidCreateCopy(LcNwcGuid__Handle* guid) { return (LcNwcGuid__Handle*)Add(new GuidObj { Value = Get<GuidObj>(guid).Value }); }
	internal static void LiNwcGuidDestroy(LcNwcGuid__Handle* guid) { Release((long)guid); }
	internal static void LiNwcGuidDestroy(long guid) { LiNwcGuidDestroy((LcNwcGuid__Handle*)guid); }

	// Views and view folders
	internal static LcNwcView__Handle* LiNwcViewCreate(char* name) { return (LcNwcView__Handle*)Add(new ViewObj { Name = Str(name) }); }
	internal static LcNwcView__Handle* LiNwcViewFolderCreate(char* name) { return (LcNwcView__Handle*)Add(new ViewObj { Name = Str(name), IsFolder = true }); }
	internal static void LiNwcViewSetCamera(LcNwcView__Handle* view, double ex, double ey, double ez, double fx, double fy, double fz, double ux, double uy, double uz, [MarshalAs(UnmanagedType.U1)] bool perspective)
	{
		ViewObj v = Get<ViewObj>(view);
		v.Eye = new[] { ex, ey, ez };
		v.Forward = new[] { fx, fy, fz };
		v.Up = new[] { ux, uy, uz };
		v.Perspective = perspective;
	}
	internal static void LiNwcViewFolderAddView(LcNwcView__Handle* folder, LcNwcView__Handle* view)
	{
		ViewObj f = Get<ViewObj>(folder);
		if (!f.IsFolder)
			throw new InvalidOperationException("scene: not a view folder");
		f.Children.Add(Get<ViewObj>(view));
	}
	internal static void LiNwcViewDestroy(LcNwcView__Handle* view) { Release((long)view); }

	// Saved sets: selection sets of nodes, in folders.
	internal static LcNwcSavedSet__Handle* LiNwcSelectionSetCreate(char* name) { return (LcNwcSavedSet__Handle*)Add(new SetObj { Name = Str(name) }); }
	internal static LcNwcSavedSet__Handle* LiNwcSavedSetFolderCreate(char* name) { return (LcNwcSavedSet__Handle*)Add(new SetObj { Name = Str(name), IsFolder = true }); }
	internal static void LiNwcSelectionSetAddNode(LcNwcSavedSet__Handle* set, LcNwcNode__Handle* node)
	{
		SetObj s = Get<SetObj>(set);
		if (s.IsFolder)
			throw new InvalidOperationException("scene: a folder holds no nodes");
		s.Nodes.Add(Get<NodeObj>(node));
	}
	internal static void LiNwcSelectionSetAddNode(LcNwcSavedSet__Handle* set, long node) { LiNwcSelectionSetAddNode(set, (LcNwcNode__Handle*)node); }
	internal static void LiNwcSavedSetFolderAddSet(LcNwcSavedSet__Handle* folder, LcNwcSavedSet__Handle* set)
	{
		SetObj f = Get<SetObj>(folder);
		if (!f.IsFolder)
			throw new InvalidOperationException("scene: not a folder");
		f.Children.Add(Get<SetObj>(set));
	}
	internal static void LiNwcSavedSetDestroy(LcNwcSavedSet__Handle* set) { Release((long)set); }

	// Progress
	internal static LcNwcProgress__Handle* LiNwcProgressCreate() { return (LcNwcProgress__Handle*)Add(new ProgressObj()); }
	internal static void LiNwcProgressDestroy(LcNwcProgress__Handle* progress) { Release((long)progress); }
	internal static bool LiNwcProgressGetKeepGoing(LcNwcProgress__Handle* progress) { return Get<ProgressObj>(progress).KeepGoing; }
	internal static void LiNwcProgressSetKeepGoing(LcNwcProgress__Handle* progress, [MarshalAs(UnmanagedType.U1)] bool keepGoing) { Get<ProgressObj>(progress).KeepGoing = keepGoing; }
	internal static void LiNwcProgressSetProgress(LcNwcProgress__Handle* progress, double value) { Get<ProgressObj>(progress).Value = value; }
	internal static double LiNwcProgressGetProgress(LcNwcProgress__Handle* progress) { return Get<ProgressObj>(progress).Value; }
	internal static void LiNwcProgressSetLabel(LcNwcProgress__Handle* progress, char* label) { Get<ProgressObj>(progress).Label = Str(label); }
	internal static void LiNwcProgressBeginSubOp(LcNwcProgress__Handle* progress, float percent, char* message)
	{
		ProgressObj p = Get<ProgressObj>(progress);
		// The percent argument is ignored, so only the nesting depth and the label change, while
		// the scene library uses it to give the sub-operation its share of the overall progress.
		p.Depth++;
		p.Label = Str(message);
	}
	internal static void LiNwcProgressEndSubOp(LcNwcProgress__Handle* progress)
	{
		ProgressObj p = Get<ProgressObj>(progress);
		if (p.Depth == 0)
			throw new InvalidOperationException("scene: no sub-operation to end");
		p.Depth--;
	}

	// Native lists of attribute handles (std::list copy, destroy, clear, push).
	internal static std.ListHandle* LiNwcListCopy(std.ListHandle* dst, std.ListHandle* src)
	{
		ListObj copy = new ListObj();
		if (src != null && src->key != 0)
			foreach (long a in Get<ListObj>(src->key).Items)
				copy.Items.Add(AddRef(a));
		dst->key = Add(copy);
		return dst;
	}
	internal static void LiNwcListClear(std.ListHandle* list)
	{
		if (list->key == 0)
			return;
		ListObj l = Get<ListObj>(list->key);
		foreach (long a in l.Items)
			Release(a);
		l.Items.Clear();
	}
	internal static void LiNwcListDestroy(std.ListHandle* list)
	{
		LiNwcListClear(list);
		Release(list->key);
		list->key = 0;
	}
	internal static void LiNwcListPushBack(std.ListHandle* list, LcNwcAttribute__Handle* attribute)
	{
		if (list->key == 0)
			list->key = Add(new ListObj());
		Get<ListObj>(list->key).Items.Add(AddRef((long)attribute));
	}
}

public static partial class NwcStore
{
	public partial class DataObj { public IntPtr Text; }

	// The text a saved scene holds, read back for printing.
	public static unsafe string SceneText(LcNwcScene__Handle* scene) { return Write(Get<SceneObj>(scene)); }
}
