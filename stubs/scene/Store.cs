// Stand-in for the viewer's native scene library: the in-memory objects behind the handles
// (scenes with attributes, groups and geometry nodes, attributes, data, GUIDs, views, saved sets,
// progress) and the readable indented text file a scene is written to on save. The LiNwc*
// functions are in Scene.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

public static unsafe partial class NwcStore
{
	public partial class Obj { public int Refs = 1; }

	public partial class SceneObj : Obj
	{
		public List<NodeObj> Nodes = new List<NodeObj>();
		public List<SetObj> Sets = new List<SetObj>();
		public List<ViewObj> Views = new List<ViewObj>();
		public LtNwcLinearUnits__tag Units = LtNwcLinearUnits__tag.LcNwcLengthUnitType_Feet;
		public AttrObj Environment;
		public List<AttrObj> Attrs = new List<AttrObj>();
	}

	public partial class NodeObj : Obj
	{
		public bool IsGroup, Layer, Hidden;
		public string Name, ClassUser, ClassInternal;
		public Guid? Guid;
		public List<NodeObj> Children = new List<NodeObj>();
		public List<AttrObj> Attrs = new List<AttrObj>();
		public List<StreamObj> Streams = new List<StreamObj>();
	}

	public partial class AttrObj : Obj
	{
		public string Kind, Name, ClassUser, ClassInternal;
		public double[] Color, Matrix;
		public double Transparency, Shininess;
		public List<KeyValuePair<string, DataObj>> Props = new List<KeyValuePair<string, DataObj>>();
		public List<KeyValuePair<string, string>> Urls = new List<KeyValuePair<string, string>>();
	}

	public partial class DataObj : Obj
	{
		public LtNwcDataType__tag Type;
		public object Value;
		public override string ToString()
		{
			switch (Type)
			{
				case LtNwcDataType__tag.LcNwcDataType_kString__3: return "\"" + Value + "\"";
				case LtNwcDataType__tag.LcNwcDataType_kDouble__3:
				case LtNwcDataType__tag.LcNwcDataType_kLinearDouble__3: return Num((double)Value);
				case LtNwcDataType__tag.LcNwcDataType_kBoolean__3: return (bool)Value ? "true" : "false";
				case LtNwcDataType__tag.LcNwcDataType_kNone__3: return "(none)";
				default: return Convert.ToString(Value, CultureInfo.InvariantCulture);
			}
		}
	}

	public partial class GuidObj : Obj { public Guid Value; }

	public partial class StreamObj : Obj
	{
		public NodeObj Owner;
		public List<double[]> Triangles = new List<double[]>();
		public List<double[]> Lines = new List<double[]>();
		public uint Flags;
		public List<double> Pending = new List<double>();
	}

	public partial class ViewObj : Obj
	{
		public string Name;
		public bool IsFolder, Perspective;
		public double[] Eye, Forward, Up;
		public List<ViewObj> Children = new List<ViewObj>();
	}

	public partial class SetObj : Obj
	{
		public string Name;
		public bool IsFolder;
		public List<SetObj> Children = new List<SetObj>();
		public List<NodeObj> Nodes = new List<NodeObj>();
	}

	public partial class ListObj : Obj { public List<long> Items = new List<long>(); }

	public partial class ProgressObj : Obj
	{
		public bool KeepGoing = true;
		public double Value;
		public string Label;
		public int Depth;
	}

	static readonly Dictionary<long, Obj> s_table = new Dictionary<long, Obj>();
	static long s_next = 16;

	public static long Add(Obj o)
	{
		lock (s_table)
		{
			long key = s_next;
			s_next += 16;
			s_table.Add(key, o);
			return key;
		}
	}

	public static T Get<T>(long key) where T : Obj
	{
		lock (s_table)
		{
			Obj o;
			if (key == 0 || !s_table.TryGetValue(key, out o))
				throw new InvalidOperationException("scene: no object for handle " + key);
			T t = o as T;
			if (t == null)
				throw new InvalidCastException("scene: handle " + key + " is a " + o.GetType().Name + ", not a " + typeof(T).Name);
			return t;
		}
	}

	public static T Get<T>(void* key) where T : Obj { return Get<T>((long)key); }

	public static long AddRef(long key)
	{
		if (key != 0)
			Get<Obj>(key).Refs++;
		return key;
	}

	public static void Release(long key)
	{
		if (key == 0)
			return;
		lock (s_table)
		{
			Obj o;
			if (s_table.TryGetValue(key, out o) && --o.Refs <= 0)
				s_table.Remove(key);
		}
	}

	public static int LiveCount()
	{
		lock (s_table)
			return s_table.Count;
	}

	public static string Str(char* s) { return s == null ? null : new string(s); }

	public static string Num(double d) { return Math.Round(d, 6).ToString("0.######", CultureInfo.InvariantCulture); }

	static string Vec(double[] v) { return "(" + Num(v[0]) + ", " + Num(v[1]) + ", " + Num(v[2]) + ")"; }

	static string Q(string s) { return "\"" + s + "\""; }

	// The scene as indented text: nodes, then saved sets, then views.
	public static string Write(SceneObj scene)
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("scene units=").Append(scene.Units.ToString().Replace("LcNwcLengthUnitType_", "")).Append('\n');
		if (scene.Environment != null)
			WriteAttr(sb, scene.Environment, 1);
		foreach (AttrObj a in scene.Attrs)
			WriteAttr(sb, a, 1);
		HashSet<NodeObj> seen = new HashSet<NodeObj>();
		foreach (NodeObj n in scene.Nodes)
			WriteNode(sb, n, 1, seen);
		if (scene.Sets.Count > 0)
		{
			sb.Append("saved sets\n");
			foreach (SetObj s in scene.Sets)
				WriteSet(sb, s, 1);
		}
		if (scene.Views.Count > 0)
		{
			sb.Append("views\n");
			foreach (ViewObj v in scene.Views)
				WriteView(sb, v, 1);
		}
		return sb.ToString();
	}

	static StringBuilder Ind(StringBuilder sb, int depth) { return sb.Append(' ', depth * 2); }

	// A node placed under several parents is written in full the first time only.
	static void WriteNode(StringBuilder sb, NodeObj n, int d, HashSet<NodeObj> seen)
	{
		bool again = !seen.Add(n);
		Ind(sb, d).Append(n.IsGroup ? (n.Layer ? "layer" : "group") : "geometry");
		if (n.Name != null) sb.Append(' ').Append(Q(n.Name));
		if (n.ClassUser != null || n.ClassInternal != null)
			sb.Append(" class=").Append(Q(n.ClassUser ?? "")).Append('/').Append(n.ClassInternal ?? "");
		if (n.Guid.HasValue) sb.Append(" guid=").Append(n.Guid.Value.ToString());
		if (n.Hidden) sb.Append(" hidden");
		if (again) sb.Append(" (shared, as above)");
		sb.Append('\n');
		if (again)
			return;
		foreach (AttrObj a in n.Attrs)
			WriteAttr(sb, a, d + 1);
		foreach (StreamObj s in n.Streams)
		{
			if (s.Triangles.Count > 0)
			{
				Ind(sb, d + 1).Append("triangles ").Append(s.Triangles.Count / 3).Append('\n');
				for (int i = 0; i + 2 < s.Triangles.Count; i += 3)
					Ind(sb, d + 2).Append(Vec(s.Triangles[i])).Append(' ').Append(Vec(s.Triangles[i + 1])).Append(' ').Append(Vec(s.Triangles[i + 2])).Append('\n');
			}
			if (s.Lines.Count > 0)
			{
				Ind(sb, d + 1).Append("lines ").Append(s.Lines.Count / 2).Append('\n');
				for (int i = 0; i + 1 < s.Lines.Count; i += 2)
					Ind(sb, d + 2).Append(Vec(s.Lines[i])).Append(' ').Append(Vec(s.Lines[i + 1])).Append('\n');
			}
		}
		foreach (NodeObj c in n.Children)
			WriteNode(sb, c, d + 1, seen);
	}

	static void WriteAttr(StringBuilder sb, AttrObj a, int d)
	{
		Ind(sb, d).Append(a.Kind);
		if (a.Name != null) sb.Append(' ').Append(Q(a.Name));
		if (a.ClassUser != null || a.ClassInternal != null)
			sb.Append(" class=").Append(Q(a.ClassUser ?? "")).Append('/').Append(a.ClassInternal ?? "");
		if (a.Color != null)
			sb.Append(" color=").Append(Num(a.Color[0])).Append(',').Append(Num(a.Color[1])).Append(',').Append(Num(a.Color[2]))
				.Append(" transparency=").Append(Num(a.Transparency)).Append(" shininess=").Append(Num(a.Shininess));
		if (a.Matrix != null)
		{
			sb.Append(" matrix=");
			for (int i = 0; i < 16; i++)
				sb.Append(i == 0 ? "" : ",").Append(Num(a.Matrix[i]));
		}
		sb.Append('\n');
		foreach (var p in a.Props)
			Ind(sb, d + 1).Append(p.Key).Append(" = ").Append(p.Value.ToString()).Append('\n');
		foreach (var u in a.Urls)
			Ind(sb, d + 1).Append("url ").Append(Q(u.Key)).Append(" = ").Append(u.Value).Append('\n');
	}

	static void WriteSet(StringBuilder sb, SetObj s, int d)
	{
		Ind(sb, d).Append(s.IsFolder ? "folder " : "selection ").Append(Q(s.Name));
		if (!s.IsFolder)
		{
			sb.Append(" items=");
			for (int i = 0; i < s.Nodes.Count; i++)
				sb.Append(i == 0 ? "" : ",").Append(Q(s.Nodes[i].Name ?? ""));
		}
		sb.Append('\n');
		foreach (SetObj c in s.Children)
			WriteSet(sb, c, d + 1);
	}

	static void WriteView(StringBuilder sb, ViewObj v, int d)
	{
		Ind(sb, d).Append(v.IsFolder ? "folder " : "view ").Append(Q(v.Name));
		if (!v.IsFolder && v.Eye != null)
			sb.Append(" eye=").Append(Vec(v.Eye)).Append(" forward=").Append(Vec(v.Forward)).Append(" up=").Append(Vec(v.Up))
				.Append(v.Perspective ? " perspective" : " orthographic");
		sb.Append('\n');
		foreach (ViewObj c in v.Children)
			WriteView(sb, c, d + 1);
	}

	public static void WriteFile(SceneObj scene, string path)
	{
		File.WriteAllText(path, Write(scene));
	}
}
