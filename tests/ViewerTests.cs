/*
 * Brings the viewer bridge up once per test class through InitDll.Init, with unattended message
 * boxes and a deep-recursion start-up routine, and shuts it down with InitDll.Term. The tests then
 * call Module1, Bridge and AppFrameBridge entry points the way the application and its native side
 * do. They check the form, status bar, option and container state these calls leave behind. The
 * form and static flags live across tests, so tests that change an option, hook or event
 * subscription put it back. Chars makes the strings for native calls.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.Pelvotor.Gui;
using Autodesk.Pelvotor.Gui.Command;
using Autodesk.Pelvotor.Gui.ToolkitWrappers;
using Autodesk.Pelvotor.OdViewDll;
using Xunit;
using StatusBar = Autodesk.Pelvotor.OdViewDll.StatusBar;

// The viewer bridge, brought up once through InitDll.Init as the viewer application does, then
// called as the application and its native side call it.
public sealed class BridgeFixture : IDisposable
{
	public readonly DeepStartup Startup = new DeepStartup();
	public readonly NWForm Form;

	public BridgeFixture()
	{
		// With Unattended set, ShowMessage returns an answer without waiting for a user, which
		// MessageBoxesAnswerTheChosenButton depends on.
		NWMessageBox.Unattended = true;
		// Set before Init so Init finds and runs it; StartRanTheStartupRoutineAndHooks checks the
		// result.
		StackOverflowProtectedStartup.m_startup = Startup;
		Form = InitDll.Init();
	}

	public void Dispose()
	{
		InitDll.Term();
		StackOverflowProtectedStartup.m_startup = null;
	}
}

// A start-up routine; it notes whether it runs on the main form's thread, where it can show the form.
public sealed class DeepStartup : StackOverflowProtectedStartup
{
	public int Depth;
	public bool OnFormThread;

	public override void Run()
	{
		// 1000 nested calls must complete, after which Depth equals 1000.
		Depth = Recurse(1000);
		// InvokeRequired is false only on the thread that created the main window.
		OnFormThread = !NWForm.ApplicationMainWnd.InvokeRequired;
	}

	private static int Recurse(int n) => n == 0 ? 0 : 1 + Recurse(n - 1);
}

public unsafe class ViewerTests : IClassFixture<BridgeFixture>
{
	private readonly BridgeFixture m_bridge;

	public ViewerTests(BridgeFixture bridge)
	{
		m_bridge = bridge;
	}

	/// <summary>
	/// Unmanaged, null-terminated UTF-16 copy that native entry points read as char*.
	/// </summary>
	private static IntPtr Chars(string s) => Marshal.StringToHGlobalUni(s);

	[Fact]
	public void ExceptionDetailsAsTags()
	{
		// Each non-empty field becomes a tag. The null and empty arguments here add none, and the
		// final true adds the empty Verbose tag.
		Assert.Equal("<nwAPI.ExceptionType>IOException</nwAPI.ExceptionType><nwAPI.ExceptionMessage>locked</nwAPI.ExceptionMessage><nwAPI.ExceptionParamName>path</nwAPI.ExceptionParamName><nwAPI.Verbose/>",
			Marshaller.ExceptionToString("IOException", "locked", null, "", "path", true));
		// A null exception type gives an empty string, whatever the other fields hold.
		Assert.Equal("", Marshaller.ExceptionToString(null, "locked", "b", "s", "p", true));
	}

	[Fact]
	public void ExportCommandQueue()
	{
		// Commands keep their order, so index 1 is the second one added; ClearCommands empties the
		// queue for other tests.
		OdExportCommand.AddCommand("export dwf");
		OdExportCommand.AddCommand("export fbx");
		Assert.Equal(2, OdExportCommand.Count);
		Assert.Equal("export fbx", OdExportCommand.get_Command(1));
		OdExportCommand.ClearCommands();
		Assert.Equal(0, OdExportCommand.Count);
	}

	[Fact]
	public void RecentFilesKeepPinnedFilesWithinTheMaxFilesOption()
	{
		IntPtr name = Marshal.StringToHGlobalAnsi("Interface.RecentFiles.Number");
		// The option is written natively, MaxFiles reflects it, and ReadOption makes the
		// recent-file list apply it.
		NativeMethods.AdUIWriteIntOption((sbyte*)name, 2);
		Assert.Equal(2, MruState.MaxFiles);
		MruState.ReadOption();
		foreach (string file in new[] { "/tmp/recent/a.ifc", "/tmp/recent/b.ifc" })
		{
			// Paths are stored as file URIs, newest first.
			Module1.AddRecentFile((char*)Chars(file));
		}
		Assert.Equal("file:///tmp/recent/b.ifc", MruState.GetAt(0));
		MruState.SetIsPinned("file:///tmp/recent/a.ifc", true);
		// With the limit at 2 and a pinned, adding c drops the unpinned b. That leaves c first and
		// the pinned a second.
		Module1.AddRecentFile((char*)Chars("/tmp/recent/c.ifc"));
		Assert.Equal(2u, Module1.GetRecentFileCount(null));
		Assert.Equal("file:///tmp/recent/c.ifc", MruState.GetAt(0));
		Assert.True(MruState.GetIsPinned(MruState.GetAt(1)));
		// The limit goes back to 10 so later recent-file tests are not cut to two.
		NativeMethods.AdUIWriteIntOption((sbyte*)name, 10);
		MruState.ReadOption();
	}

	[Fact]
	public void RecentFilesDisableNests()
	{
		Module1.AddRecentFile((char*)Chars("/tmp/recent/first.ifc"));
		// Disabling counts: two disables need two enables, so after one enable the list still
		// rejects skipped.ifc.
		Module1.DisableRecentFiles();
		Module1.DisableRecentFiles();
		Module1.EnableRecentFiles();
		Module1.AddRecentFile((char*)Chars("/tmp/recent/skipped.ifc"));
		Assert.True(Module1.IsRecentFilesDisabled());
		Assert.Equal("file:///tmp/recent/first.ifc", MruState.GetAt(0));
		Module1.EnableRecentFiles();
		Module1.AddRecentFile((char*)Chars("/tmp/recent/added.ifc"));
		Assert.False(Module1.IsRecentFilesDisabled());
		Assert.Equal("file:///tmp/recent/added.ifc", MruState.GetAt(0));
	}

	[Fact]
	public void StatusTextAndOptionalPane()
	{
		Module1.SetStatusBarText(null, (char*)Chars("Loading site.ifc"));
		Assert.Equal("Loading site.ifc", m_bridge.Form.StatusBarText);
		// The pane's control exists from the start but has no parent until CreateOptionalBar and a
		// refresh place it; other optional panes stay unparented.
		Control pane = StatusBar.GetControl((int)LcOmFrame.Pane.glstatspane);
		Assert.Null(pane.Parent);
		Module1.CreateOptionalBar(null, (int)LcOmFrame.Pane.glstatspane);
		StatusBar.RefreshActiveStatusBarControls();
		Assert.NotNull(pane.Parent);
		Assert.Null(StatusBar.GetControl((int)LcOmFrame.Pane.modelsourcepane).Parent);
	}

	[Fact]
	public void ProgressBarInTheStatusBar()
	{
		int pane = (int)LcOmFrame.Pane.scenestatspane;
		// The fraction becomes a percentage with the fraction dropped, so 0.375 gives 37, not 38;
		// the fourth argument is the icon offset.
		Module1.SetProgress(null, pane, 0.375, 2, 1);
		Assert.Equal(37, StatusBar.GetBar(pane).Value);
		Assert.Equal(2, StatusBar.GetBar(pane).IconOffset);
		Module1.SetProgressImageIndex(null, pane, 3);
		Module1.InvalidateProgress(null, pane);
		Assert.Equal(3, StatusBar.GetBar(pane).BaseImageIndex);
		Assert.Null(StatusBar.GetBar((int)LcOmFrame.Pane.msgpane));
	}

	[Fact]
	public void ProgressIsClamped()
	{
		int pane = (int)LcOmFrame.Pane.memstatspane;
		// Values are held within 0 to 100: 1.7 gives 100 and -0.2 gives 0.
		Module1.SetProgress(null, pane, 1.7, 0, 1);
		Assert.Equal(100, StatusBar.GetBar(pane).Value);
		Module1.SetProgress(null, pane, -0.2, 0, 0);
		Assert.Equal(0, StatusBar.GetBar(pane).Value);
	}

	[Fact]
	public void ProgressSplashAndAutomation()
	{
		// Native.s_frameProgress follows show and hide, and the COM automation setting is read
		// back through both Module1 and Bridge.
		Bridge.HideProgress();
		Assert.False(Native.s_frameProgress);
		Bridge.ShowProgress();
		Assert.True(Native.s_frameProgress);
		Bridge.RemoveSplashScreen();
		Assert.False(Bridge.IsSplashScreenDisplayed());
		Bridge.SetCOMAutomationAction(true);
		Assert.True(Module1.IsAutomationAction());
		Bridge.SetCOMAutomationAction(false);
		Assert.False(Bridge.IsAutomated());
	}

	[Fact]
	public void ActiveDocument()
	{
		// GetTempFileName creates the file, so this path opens, while the same path plus .missing
		// does not.
		string model = Path.GetTempFileName();
		char** names = stackalloc char*[1];
		names[0] = (char*)Chars(model + ".missing");
		ATL.FileNameList files = new ATL.FileNameList { Items = names, Count = 1 };
		Assert.False(Module1.OpenDocuments(Module1.GetDocState(), &files));
		names[0] = (char*)Chars(model);
		Assert.True(Module1.OpenDocuments(Module1.GetDocState(), &files));
		Units units;
		// With a document open, the units, viewer, material and display-name calls work, and
		// UpdateKernel moves QueryKernel from 0 to 1.
		Assert.True(Bridge.GetPartitionLinearUnitsSafe(out units));
		Assert.Equal("Metres", units.Name);
		Assert.True(Bridge.EditViewer() != null);
		Assert.True(Module1.GetCurrentMaterial(Module1.GetDoc()) != null);
		Module1.DisableRecentFiles();
		Assert.True(Bridge.IsMRUDisabled());
		Module1.EnableRecentFiles();
		Module1.UseDisplayNames(Module1.GetDoc());
		Assert.Equal(0, Module1.QueryKernel(Module1.GetDoc()));
		Module1.UpdateKernel(Module1.GetDoc());
		Assert.Equal(1, Module1.QueryKernel(Module1.GetDoc()));
	}

	[Fact]
	public void MainWindowShowHiddenAndFullScreen()
	{
		NWForm form = m_bridge.Form;
		Module1.MarkMainWindowHidden();
		Assert.True(Module1.IsMainWindowHidden());
		// ShowMainWindow clears the hidden mark and makes the form visible.
		Module1.ShowMainWindow();
		Assert.False(Module1.IsMainWindowHidden());
		Assert.True(form.Visible);
		Assert.Equal(form.Handle, (IntPtr)Module1.GetMainWindowHandle());
		Assert.Equal(0x40000, Module1.GetWindowLongW(Module1.GetMainWindowHandle(), -20) & 0x40000);
		// Full screen removes the border, and leaving it restores Sizable.
		Module1.SetFullScreen(true);
		Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
		Module1.SetFullScreen(false);
		Assert.False(Module1.GetFullScreen());
		Assert.Equal(FormBorderStyle.Sizable, form.FormBorderStyle);
	}

	[Fact]
	public void AppFrameMessagesEnableAndTheme()
	{
		Assert.Equal(m_bridge.Form.Handle, AppFrameBridge.GetAppFrameHwnd());
		// Message 0x86 is handled and returns true; 0x05 is not.
		Assert.True(AppFrameBridge.ProcessMainFrameMessage(0x86, null, null));
		Assert.False(AppFrameBridge.ProcessMainFrameMessage(0x05, null, null));
		Module1.DisableAppFrame(null);
		Assert.False(NativeMethods.s_ribbonEnabled);
		Module1.EnableAppFrame(null);
		Assert.True(NativeMethods.s_ribbonEnabled);
		int raised = 0;
		EventHandler count = (s, e) => raised++;
		// One apply raises the event once and sets the shared theme. The handler is removed right
		// after, so other tests' theme changes don't count.
		AppFrameBridge.AIRLookThemeChanged += count;
		AppFrameBridge.ApplyAIRLookTheme(AppFrameBridge.ColorTheme.eDark);
		AppFrameBridge.AIRLookThemeChanged -= count;
		Assert.Equal(1, raised);
		Assert.Same(Autodesk.Internal.Windows.Themes.Dark, Autodesk.Windows.ComponentManager.CurrentTheme);
		Assert.Equal("Dark", NativeMethods.s_theme);
	}

	[Fact]
	public void SignInEventsAndEntitlement()
	{
		Module1.LoadWebServices(null);
		string seen = "";
		// SignedIn passes Application.Gui as its sender, and seen records the order the three
		// events fire in.
		EventHandler signedIn = (s, e) => seen += s == Autodesk.Pelvotor.Api.Application.Gui ? "in," : "?,";
		EventHandler signingOut = (s, e) => seen += "signing-out,";
		EventHandler signedOut = (s, e) => seen += "out";
		AppFrameBridge.SignedIn += signedIn;
		AppFrameBridge.SigningOut += signingOut;
		AppFrameBridge.SignedOut += signedOut;
		Assert.True(AppFrameBridge.Login());
		Assert.True(AppFrameBridge.IsLoginValid());
		Assert.Equal(Autodesk.Pelvotor.Api.ServerType.Live, AppFrameBridge.GetServerType());
		Assert.True(AppFrameBridge.Logout());
		AppFrameBridge.SignedIn -= signedIn;
		AppFrameBridge.SigningOut -= signingOut;
		AppFrameBridge.SignedOut -= signedOut;
		Assert.Equal("in,signing-out,out", seen);
		Assert.False(AppFrameBridge.CheckServiceEntitlement("Rendering"));
		// The denied entitlement query is recorded by name.
		Assert.Equal("Rendering", NativeMethods.s_lastEntitlementQuery);
	}

	[Fact]
	public void MessageBoxesAnswerTheChosenButton()
	{
		char* m = (char*)Chars("Overwrite?"), c = (char*)Chars("Save"), d = (char*)Chars("details"), h = (char*)Chars("topic");
		char* b1 = (char*)Chars("Keep"), b2 = (char*)Chars("Replace"), b3 = (char*)Chars("Skip");
		// Unattended, each call answers with the first button of its set: OK, Yes, Retry, Abort,
		// Yes.
		Assert.Equal(IFramework.IDialogResult.OK, Module1.ShowMessage(null, m, c));
		Assert.Equal(IFramework.IDialogResult.Yes, Module1.ShowMessage(null, m, c, IFramework.IDialogButtons.YesNoCancel, IFramework.IMessageBoxIcon.Question, d, h));
		Assert.Equal(IFramework.IDialogResult.Retry, Module1.ShowMessage(null, m, IFramework.IDialogButtons.RetryCancel, d, h));
		Assert.Equal(IFramework.IDialogResult.Abort, Module1.ShowMessage(null, m, c, IFramework.IDialogButtons.AbortRetryIgnore, b1, b2, b3, h));
		Assert.Equal(IFramework.IDialogResult.Yes, Module1.ShowMessage(null, m, c, IFramework.IDialogButtons.YesNo, IFramework.IMessageBoxIcon.Warning, b1, b2, b3, d, h));
	}

	[Fact]
	public void ToggleCommandAndDockWindow()
	{
		// The command must be registered with CommandManager to be found by name, and each execute
		// flips Checked.
		ToggleCommand grid = new ToggleCommand("View.Grid", null);
		CommandManager.Add(grid);
		Module1.ExecuteToggleCommand(null, (char*)Chars("View.Grid"));
		Assert.True(grid.Checked);
		Module1.ExecuteToggleCommand(null, (char*)Chars("View.Grid"));
		Assert.False(grid.Checked);
		DockWindow dock = m_bridge.Form.AddDockWindow("Tree", "Selection Tree");
		dock.Closed = true;
		// The first show reopens the closed window without activating it, and a second show
		// activates it.
		Module1.ShowDockWindow(null, (char*)Chars("Tree"));
		Assert.False(dock.Closed);
		Assert.False(dock.IsActive);
		Module1.ShowDockWindow(null, (char*)Chars("Tree"));
		Assert.True(dock.IsActive);
	}

	[Fact]
	public void HelpOverrideHandlersAttachedWithPlusEqualsAreCalled()
	{
		Module1.EnableHelpRequests(null);
		MFCHelp help = new MFCHelp("Schedule");
		int called = 0;
		// A handler that sets Handled takes over, so ShowHelp calls it once and the default help
		// is not shown.
		help.OverrideHelpEvent += (s, e) => { called++; e.Handled = true; };
		help.ShowHelp();
		Assert.Equal(1, called);
		Assert.NotEqual("placeholder.hlp::Schedule", NWHelp.LastShown);
		// With no handler, the default help is shown as file::topic.
		new MFCHelp("Clash").ShowHelp();
		Assert.Equal("placeholder.hlp::Clash", NWHelp.LastShown);
	}

	private sealed class OptionsHook : GlobalOptionsHook
	{
		public string Seen;
		/// <summary>
		/// Records the path and mode Launch receives, joined by a bar.
		/// </summary>
		public override void Launch(string path, eOptionsMode advanced) { Seen = path + "|" + advanced; }
	}

	[Fact]
	public void StartRanTheStartupRoutineAndHooks()
	{
		Assert.True(InitDll.IsInit());
		Assert.Equal(1000, m_bridge.Startup.Depth);
		Assert.True(m_bridge.Startup.OnFormThread);
		OptionsHook hook = new OptionsHook();
		// The assigned hook receives LaunchGlobalOptions calls and is cleared afterwards for other
		// tests.
		Bridge.GlobalOptionsHookFunc = hook;
		Module1.LaunchGlobalOptions(null, (sbyte*)Marshal.StringToHGlobalAnsi("/opt"), IFramework.eOptionsMode.eADVANCED);
		Assert.Equal("/opt|eADVANCED", hook.Seen);
		Bridge.GlobalOptionsHookFunc = null;
	}

	[Fact]
	public void DialogHandleIsReusedByIdUntilDestroyed()
	{
		// Handles are cached by id: the same id returns the same object, an id with no dialog
		// returns null, and Destroy drops the cached one.
		DialogHandle bar = DialogHandle.GetById(ToolbarEnum.FindItems);
		Assert.NotNull(bar);
		Assert.Same(bar, DialogHandle.GetById(ToolbarEnum.FindItems));
		Assert.Null(DialogHandle.GetById((ToolbarEnum)7));
		bar.Destroy();
		Assert.NotSame(bar, DialogHandle.GetById(ToolbarEnum.FindItems));
	}

	[Fact]
	public void ModalFrameEndsOnceWhenTheLastScopeEnds()
	{
		// Modal scopes nest. The form and ribbon stay disabled while any scope is open, disposing
		// outer twice counts once, and only the inner dispose re-enables them.
		MakeFrameModal outer = new MakeFrameModal();
		MakeFrameModal inner = new MakeFrameModal();
		outer.Dispose();
		outer.Dispose();
		Assert.False(m_bridge.Form.Enabled);
		Assert.False(NativeMethods.s_ribbonEnabled);
		inner.Dispose();
		Assert.True(m_bridge.Form.Enabled);
		Assert.True(NativeMethods.s_ribbonEnabled);
	}

	[Fact]
	public void DateTextToSecondsSince1970()
	{
		// Surrounding spaces are ignored, and one day and ten seconds past the epoch gives 86400 +
		// 10 = 86410.
		Assert.Equal(86410L, Module1.ParseDateTime(null, (char*)Chars(" 2 Jan 1970 00:00:10 ")));
		// 1797120000 is 20800 whole days of 86400 seconds. Text that doesn't parse, or doesn't
		// match the exact format, gives 0.
		Assert.Equal(1797120000L, Module1.ParseDateTimeExact(null, (char*)Chars("13/12/2026"), (char*)Chars("dd/MM/yyyy")));
		Assert.Equal(0L, Module1.ParseDateTime(null, (char*)Chars("not a date")));
		Assert.Equal(0L, Module1.ParseDateTimeExact(null, (char*)Chars("2026-12-13"), (char*)Chars("dd/MM/yyyy")));
	}

	[Fact]
	public void PageOutStatusAndGlobalObject()
	{
		u.GCPageOutObserver a = default, b = default;
		// Status is kept per observer, and an observer never set reads Idle.
		Module1.SetPageOutStatus(&a, LcUPage.PageOutStatus.Active);
		Assert.Equal(LcUPage.PageOutStatus.Active, Module1.GetPageOutStatus(&a));
		Assert.Equal(LcUPage.PageOutStatus.Idle, Module1.GetPageOutStatus(&b));
		Assert.False(Module1.PageOutCollectGarbage(null, default, default, default, 3, null));
		Assert.True(Module1.PageOutCollectGarbage(null, default, default, default, 9, null));
		// RAWgsoReset keeps the value behind a GCHandle, which RAWgsoGet returns.
		Module1.RAWgsoReset("settings");
		Assert.Equal("settings", ((GCHandle)Module1.RAWgsoGet()).Target);
	}

	[Fact]
	public void AtlArithmeticOverflowPaths()
	{
		int i = 7;
		// Success returns 0 and stores the sum (-1 + 0 = -1). On overflow the call returns the
		// error code and leaves the target unchanged, so i stays -1.
		Assert.Equal(0, Module1.AtlAddInt(&i, -1, 0));
		Assert.Equal(-1, i);
		Assert.Equal(unchecked((int)0x80070216), Module1.AtlAddInt(&i, int.MaxValue, 1));
		Assert.Equal(unchecked((int)0x80070216), Module1.AtlAddInt(&i, int.MinValue, -1));
		Assert.Equal(-1, i);
		uint n = 9;
		// 65536 × 65536 = 2^32 does not fit in a uint, so n stays 9.
		Assert.Equal(unchecked((int)0x80070216), Module1.AtlMultiplyUInt(&n, 65536, 65536));
		Assert.Equal(9u, n);
		ulong l = 0;
		Assert.Equal(unchecked((int)0x80070216), Module1.AtlAddULong(&l, ulong.MaxValue, 1));
		// 2 × 2^63 = 2^64 overflows, while a product with 0 succeeds.
		Assert.Equal(unchecked((int)0x80070216), Module1.AtlMultiplyULong(&l, 2, ulong.MaxValue / 2 + 1));
		Assert.Equal(0, Module1.AtlMultiplyULong(&l, 0, 5));
	}

	[Fact]
	public void AtlExceptionsCriticalSectionAndBstr()
	{
		// The first code surfaces as OutOfMemoryException, and the other code tried here comes
		// back as a COMException carrying that code.
		Assert.Throws<OutOfMemoryException>(() => Module1.AtlThrowImpl(unchecked((int)0x8007000E)));
		Assert.Equal(unchecked((int)0x80004005), Assert.Throws<COMException>(() => Module1.AtlThrowImpl(unchecked((int)0x80004005))).ErrorCode);
		ATL.CComCriticalSection cs = default;
		Assert.Equal(0, Module1.InitCriticalSection(&cs));
		Assert.Equal(0, Module1.TermCriticalSection(&cs));
		Assert.Equal(unchecked((int)0x80070057), Module1.InitCriticalSection(null));
		ATL.CComBSTR empty = default;
		Assert.True(Module1.CopyBstr(&empty) == null);
		ATL.CComBSTR b = default;
		// The length is in bytes, so 10 bytes hold the 5 UTF-16 characters of hello; the copy gets
		// its own buffer.
		b.Str = Module1.SysAllocStringByteLen((long)Chars("hello"), 10);
		char* copy = Module1.CopyBstr(&b);
		Assert.Equal("hello", new string(copy));
		Assert.True(copy != b.Str);
	}

	[Fact]
	public void ContainerPlumbing()
	{
		std.CharAllocator al;
		Assert.True(Module1.AllocateChars(&al, 0) == null);
		Assert.True(Module1.AllocateAligned(5000) != null);
		std.aaz v = default;
		for (int i = 0; i < 5; i++)
		{
			std.gy g = new std.gy { A = i * 10 };
			Module1.PushBack(&v, &g);
		}
		// The items hold 0, 10, 20, 30 and 40, so index 3 holds 30; TidyVector frees the storage
		// and nulls First.
		Assert.Equal(30L, Module1.ElementAt(&v, 3)->A);
		Module1.TidyVector(&v);
		Assert.True(v.First == null);
		char* w = (char*)Chars("abcdef");
		// The move may overlap: abc is copied one place right, so abcdef becomes aabcef.
		Module1.MoveWideChars(w + 1, w, 3);
		Assert.Equal("aabcef", new string(w));
		// Smallest exponent whose power of two covers the input: 1 gives 0, 5 gives 3 since 8 ≥ 5,
		// and 64 gives 6.
		Assert.Equal(0u, Module1.CeilLog2(1));
		Assert.Equal(3u, Module1.CeilLog2(5));
		Assert.Equal(6u, Module1.CeilLog2(64));
		PageVector pages;
		Module1.ConstructPageVector(&pages);
		Module1.AddPage(&pages, (CPropertyPage*)Module1.@new(8));
		Module1.AddPage(&pages, (CPropertyPage*)Module1.@new(8));
		// Two added pages put the end two slots past the start, and DestroyPages leaves the first
		// slot null.
		Assert.Equal(2L, Module1.PagesEnd(&pages) - Module1.PagesBegin(&pages));
		Module1.DestroyPages(&pages);
		Assert.True(*Module1.PagesBegin(&pages) == null);
		CDialog dialog = default;
		// Only the low 16 bits of the template id are kept, so 0x10065 gives 0x65.
		Assert.Equal(1, Module1.CreateDialogFromTemplate(&dialog, 0x10065, null));
		Assert.Equal(0x65u, dialog.TemplateId);
	}
}
