// The viewer application's part, and no more: it starts the bridge, calls it as the application
// does, prints what each call returned and shows the main window.
// --close-after N (or VIEWER_CLOSE_AFTER=N) closes the window after N seconds and answers message
// boxes with their default button, so the run ends by itself.
using System;
using System.Windows.Forms;
using Autodesk.Pelvotor.Gui;
using Autodesk.Pelvotor.Gui.Command;
using Autodesk.Pelvotor.Gui.ToolkitWrappers;
using Autodesk.Pelvotor.OdViewDll;
using StatusBar = Autodesk.Pelvotor.OdViewDll.StatusBar;
using Timer = System.Windows.Forms.Timer;

/// <summary>
/// Runs each bridge call in turn on the single form returned by InitDll.Init, and prints that
/// form's state after each call so its effect can be checked.
/// </summary>
internal static unsafe class Program
{
	[STAThread]
	private static int Main(string[] args)
	{
		int at = Array.IndexOf(args, "--close-after");
		// The command-line value wins over the environment variable. "--close-after" as the last
		// argument has no value, so the variable is read instead, and if neither is set the window
		// stays open until it is closed by hand.
		string closeAfter = at >= 0 && at + 1 < args.Length ? args[at + 1] : Environment.GetEnvironmentVariable("VIEWER_CLOSE_AFTER");
		if (closeAfter != null)
		{
			// This is set before any call that can show a message box, so ShowMessage below
			// returns the default button instead of waiting for a user.
			NWMessageBox.Unattended = true;
		}

		// Init comes first: every later Module1 call passes null for the window, and the printed
		// results are read from this form.
		NWForm form = InitDll.Init();
		Console.WriteLine("InitDll.Init -> {0} (IsInit {1})", form.GetType().Name, InitDll.IsInit());

		// fixed pins the string only inside its block, and the call that takes the pointer is made
		// there.
		fixed (char* text = "Ready")
		{
			Module1.SetStatusBarText(null, text);
		}
		Console.WriteLine("SetStatusBarText(\"Ready\") -> status bar \"{0}\"", form.StatusBarText);

		// The pane enum is cast to int for the bridge calls, and the same number is used to look
		// the bar up again.
		int pane = (int)LcOmFrame.Pane.scenestatspane;
		Module1.CreateOptionalBar(null, pane);
		StatusBar.RefreshActiveStatusBarControls();
		Console.WriteLine("CreateOptionalBar(scenestatspane) -> {0} panes on the status bar", form.StatusControlCount);

		Module1.SetProgress(null, pane, 0.375, 1, 1);
		Console.WriteLine("SetProgress(scenestatspane, 0.375) -> bar {0} of {1}", StatusBar.GetBar(pane).Value, StatusBar.GetBar(pane).Maximum);

		foreach (string file in new[] { "/tmp/models/site.ifc", "/tmp/models/tower.ifc", "/tmp/models/bridge.ifc" })
		{
			fixed (char* p = file)
			{
				Module1.AddRecentFile(p);
			}
		}
		// This pins the entry at index 2 of MruState, so the listing below shows one entry marked
		// pinned.
		MruState.SetIsPinned(MruState.GetAt(2), true);
		Console.WriteLine("AddRecentFile x3 -> {0} recent files", Module1.GetRecentFileCount(null));
		// The entries are listed in MruState's own order, which need not match the order they were
		// added.
		for (int i = 0; i < MruState.Count; i++)
		{
			Console.WriteLine("  {0}: {1}{2}", i, MruState.GetAt(i), MruState.GetIsPinned(MruState.GetAt(i)) ? " (pinned)" : "");
		}

		Module1.SetFullScreen(true);
		Console.WriteLine("SetFullScreen(true) -> GetFullScreen {0}", Module1.GetFullScreen());

		// The handler is subscribed before the theme is applied, so an event raised by
		// ApplyAIRLookTheme is printed.
		AppFrameBridge.AIRLookThemeChanged += (s, e) => Console.WriteLine("  AIRLookThemeChanged raised");
		AppFrameBridge.ApplyAIRLookTheme(AppFrameBridge.ColorTheme.eDark);
		Console.WriteLine("ApplyAIRLookTheme(eDark) -> theme {0}", Autodesk.Windows.ComponentManager.CurrentTheme.Name);

		// All four strings stay pinned for the whole block, because ShowMessage takes all four
		// pointers in one call.
		fixed (char* message = "Save changes to site.ifc?")
		fixed (char* caption = "Viewer")
		fixed (char* details = "The model has unsaved viewpoints.")
		fixed (char* help = "SaveChanges")
		{
			IFramework.IDialogResult answer = Module1.ShowMessage(null, message, caption, IFramework.IDialogButtons.YesNoCancel, IFramework.IMessageBoxIcon.Question, details, help);
			Console.WriteLine("ShowMessage(YesNoCancel) -> {0}", answer);
		}

		// The command is registered before ExecuteToggleCommand looks it up by the same id, and
		// its Checked state is then read back through CommandManager.
		CommandManager.Add(new ToggleCommand("View.StatusBar", on => Console.WriteLine("  View.StatusBar toggled to {0}", on)));
		fixed (char* id = "View.StatusBar")
		{
			Module1.ExecuteToggleCommand(null, id);
		}
		Console.WriteLine("ExecuteToggleCommand(View.StatusBar) -> checked {0}", ((ToggleCommand)CommandManager.FindCommand("View.StatusBar")).Checked);

		// The dock window is marked closed first, so the printed Closed value shows what
		// ShowDockWindow did to it.
		form.AddDockWindow("Properties", "Properties").Closed = true;
		fixed (char* id = "Properties")
		{
			Module1.ShowDockWindow(null, id);
		}
		Console.WriteLine("ShowDockWindow(Properties) -> closed {0}", form.GetDockWindow("Properties").Closed);

		// ParseDateTimeExact is given the date text together with the format it is written in.
		fixed (char* date = "2026-12-13 12:30:00")
		fixed (char* format = "yyyy-MM-dd HH:mm:ss")
		{
			Console.WriteLine("ParseDateTimeExact(2026-12-13 12:30:00) -> {0}", Module1.ParseDateTimeExact(null, date, format));
		}

		Module1.ShowMainWindow();
		Console.WriteLine("ShowMainWindow -> visible {0}, hidden flag {1}", form.Visible, Module1.IsMainWindowHidden());

		if (closeAfter != null)
		{
			// The value is in seconds and may be fractional; for example, "2.5" gives an interval
			// of 2500 ms.
			Timer timer = new Timer { Interval = (int)(double.Parse(closeAfter) * 1000) };
			timer.Tick += (s, e) => form.Close();
			timer.Start();
		}
		// This blocks until the form closes, whether by the user or by the timer. Term runs only
		// after that, and IsInit is printed again to show its result.
		Application.Run(form);
		InitDll.Term();
		Console.WriteLine("InitDll.Term -> IsInit {0}", InitDll.IsInit());
		return 0;
	}
}
