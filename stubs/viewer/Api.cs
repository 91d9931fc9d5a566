// Stand-in for the viewer application's managed API and services as the bridge calls
// them: the API application object, server types, the graphics interface's path to URI
// conversion, the API implementation's automation flag, the ribbon's component manager and
// themes, and the web-services server ids.
using System;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Autodesk.Pelvotor.Api
{
	public enum ServerType { None, Live, Staging, Developer }

	public static class Application
	{
		// The GUI application object: the sender of the bridge's web-services events.
		public static readonly object Gui = new object();
	}

	namespace DocumentParts { internal static class Empty { } }
}

namespace Autodesk.Pelvotor.Api.Interop
{
	public enum LcUCIPExecutionContext { None = 0, UserInterface = 64 }

	public class LcGrInterface
	{
		public static LcGrInterface Instance { get; } = new LcGrInterface();

		// A file path becomes an absolute file URI; a URI loses its query (the version part).
		public bool ToUnversionedUri(string path, ref string uri)
		{
			if (string.IsNullOrEmpty(path))
			{
				return false;
			}
			Uri parsed;
			if (!Uri.TryCreate(path, UriKind.Absolute, out parsed))
			{
				parsed = new Uri(Path.GetFullPath(path));
			}
			uri = parsed.IsFile ? parsed.AbsoluteUri : parsed.GetLeftPart(UriPartial.Path);
			return true;
		}
	}

	namespace ComApi { internal static class Empty { } }
}

namespace Autodesk.Pelvotor.Internal.ApiImplementation
{
	public class ResolveInteractiveImpl
	{
	}

	public static class ApplicationImpl
	{
		// The API's automation flag is the application's COM-automation state.
		public static bool IsAutomationAction
		{
			get { return Native.IsCOMAutomationAction(); }
		}
	}
}

namespace Autodesk.Internal.Windows
{
	public class Theme
	{
		public Theme(string name, Color back, Color fore)
		{
			Name = name;
			BackColor = back;
			ForeColor = fore;
		}

		public string Name { get; }
		public Color BackColor { get; }
		public Color ForeColor { get; }
	}

	public static class Themes
	{
		public static readonly Theme Dark = new Theme("Dark", Color.FromArgb(59, 68, 83), Color.Gainsboro);
		public static readonly Theme Light = new Theme("Light", Color.FromArgb(245, 245, 245), Color.Black);
	}
}

namespace Autodesk.Windows
{
	public static class ComponentManager
	{
		private static Autodesk.Internal.Windows.Theme s_theme = Autodesk.Internal.Windows.Themes.Light;

		// Setting the theme recolours the main form and the open forms.
		public static Autodesk.Internal.Windows.Theme CurrentTheme
		{
			get { return s_theme; }
			set
			{
				s_theme = value;
				System.Collections.Generic.List<Form> forms = new System.Collections.Generic.List<Form>(System.Windows.Forms.Application.OpenForms.Cast<Form>());
				if (Autodesk.Pelvotor.Gui.ToolkitWrappers.NWForm.ApplicationMainWnd != null && !forms.Contains(Autodesk.Pelvotor.Gui.ToolkitWrappers.NWForm.ApplicationMainWnd))
				{
					forms.Add(Autodesk.Pelvotor.Gui.ToolkitWrappers.NWForm.ApplicationMainWnd);
				}
				foreach (Form form in forms)
				{
					form.BackColor = value.BackColor;
					form.ForeColor = value.ForeColor;
				}
			}
		}
	}
}

namespace Autodesk.WebServices
{
	public enum Server { eNone, eServer, eStagingServer, eDevServer }
}
