// The viewer's part of reading a CAD model, and no more: open the model file, make a scene and the
// reader parameters, call the reader's entry, save the scene and print it. An .ifc file is read by
// the IFC reader instead: make a scene, call its entry on the file, save the scene and print it.
// Usage: Reader.exe MODEL.txt|FILE.ifc [--box] [--axes] [--scale N] [--out SCENE.txt]
using System;
using System.IO;
using Autodesk.Revit.DB;

static unsafe class Program
{
	static int Main(string[] args)
	{
		if (args.Length == 0)
		{
			Console.Error.WriteLine("usage: Reader.exe MODEL.txt|FILE.ifc [--box] [--axes] [--scale N] [--out SCENE.txt]");
			return 2;
		}
		LcIFCRCEParameters parameters = new LcIFCRCEParameters { ExportScale = 1.0 };
		string output = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(args[0]) + ".scene.txt");
		for (int i = 1; i < args.Length; i++)
		{
			if (args[i] == "--box") parameters.BoundingBox = true;
			else if (args[i] == "--axes") parameters.Axes = true;
			else if (args[i] == "--scale") parameters.ExportScale = double.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture);
			else if (args[i] == "--out") output = args[++i];
		}
		LcNwcScene__Handle* scene = Module1.LiNwcSceneCreate();
		LcNwcProgress__Handle* progress = Module1.LiNwcProgressCreate();
		if (args[0].EndsWith(".ifc", StringComparison.OrdinalIgnoreCase))
			PelvoTor.ConsumerProcessor.Read(new FileInfo(args[0]), new Document(), scene, progress);
		else
		{
			Document doc = new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(args[0]);
			foreach (string warning in PelvoTor.DocumentProcessor.Process(doc, scene, &parameters, progress))
				Console.Error.Write("warning: " + warning);
		}
		fixed (char* path = output)
			Module1.LiNwcSceneWrite(scene, path);
		Console.Write(File.ReadAllText(output));
		return 0;
	}
}
