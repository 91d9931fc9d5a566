// Does the CAD program's part in running the exporter add-in: opens a model file, makes its first
// 3D view active, selects the elements whose ids are given, runs the add-in's command with the
// options given as name=value (journal data), and prints the scene file the command wrote.
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

static class Program
{
	static int Main(string[] args)
	{
		if (args.Length == 0)
		{
			Console.Error.WriteLine("usage: Exporter.exe MODEL-FILE [ELEMENT-ID...] [OPTION=VALUE...]");
			return 2;
		}
		Application app = new Application();
		Document doc = app.OpenDocumentFile(args[0]);
		UIDocument uidoc = new UIDocument(doc);
		uidoc.ActiveView = new FilteredElementCollector(doc).OfClass(typeof(View3D)).Cast<View3D>().FirstOrDefault(v => !v.IsTemplate);
		uidoc.Selection.SetElementIds(args.Skip(1).Where(a => !a.Contains("=")).Select(a => new ElementId(int.Parse(a))).ToList());
		UIApplication uiapp = new UIApplication(app) { ActiveUIDocument = uidoc };
		ExternalCommandData data = new ExternalCommandData(uiapp, uidoc.ActiveView);
		foreach (string option in args.Skip(1).Where(a => a.Contains("=")))
			data.JournalData[option.Substring(0, option.IndexOf('='))] = option.Substring(option.IndexOf('=') + 1);
		string message = "";
		Result result = new ZalneRex.ExportCommand().Execute(data, ref message, new ElementSet());
		Console.WriteLine("result: " + result);
		if (message.Length > 0)
			Console.Write("messages:\n" + message);
		string scene = Path.ChangeExtension(doc.PathName, ".nwc");
		if (File.Exists(scene))
		{
			Console.WriteLine("scene file " + scene + ":");
			Console.Write(File.ReadAllText(scene));
		}
		return result == Result.Succeeded ? 0 : 1;
	}
}
