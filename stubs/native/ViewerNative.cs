// Stand-in for the viewer application's native side as the bridge reaches it through
// Native and NativeMethods: one application with one frame (over the bridge's main window), one
// document with one view, splash and progress state, control bars, options, the app frame and a
// web-services manager. Sign-in is plain; the service-entitlement and authorisation checks refuse.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.Pelvotor.OdViewDll;
using View = Autodesk.Pelvotor.OdViewDll.View;

internal static unsafe class Native
{
	public static bool StartHiddenFlag;

	internal static App* s_app;
	internal static Frame* s_frame;
	internal static HWND__* s_mainHwnd;
	internal static CObject* s_doc;
	internal static View* s_view;
	internal static LcOmViewer* s_viewer;
	internal static LcOaPartition* s_partition;
	internal static bool s_splash = true;
	internal static bool s_frameProgress;
	internal static bool s_progressWhenAutomated;
	internal static bool s_comAction;
	internal static bool s_inEnableWindow;
	internal static bool s_autoCacheRead, s_autoCacheWrite;
	internal static bool s_authorized;
	internal static bool s_appActive;
	internal static bool s_docModified;
	internal static bool s_analyticsConsent;
	internal static int s_appendCount, s_quickFindCount;
	internal static string s_docPath;
	private static readonly Dictionary<int, IntPtr> s_bars = new Dictionary<int, IntPtr>();

	internal static void* Block(int size)
	{
		byte* p = (byte*)Marshal.AllocHGlobal(size);
		for (int i = 0; i < size; i++)
		{
			p[i] = 0;
		}
		return p;
	}

	internal static Control FromHwnd(HWND__* hwnd)
	{
		return hwnd == null ? null : Control.FromHandle((IntPtr)hwnd);
	}

	// A switch on the process command line, as /name or -name.
	internal static bool HasSwitch(string name)
	{
		foreach (string arg in Environment.GetCommandLineArgs())
		{
			if ((arg.StartsWith("/") || arg.StartsWith("-")) && string.Equals(arg.TrimStart('/', '-'), name, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}
		return false;
	}

	public static bool IsStartHiddenRequested() => HasSwitch("Hidden");

	public static App* GetApp()
	{
		if (s_app == null)
		{
			s_app = (App*)Block(8);
		}
		return s_app;
	}

	public static void* GetWinApp() => GetApp();

	public static void OnActivateApp(void* app, bool active) { s_appActive = active; }

	// No licence server can be reached: authorisation is refused at once.
	public static void WaitForAuthorization(App* app) { s_authorized = false; }

	public static void SetAutoCacheRead(bool b) { s_autoCacheRead = b; }
	public static void SetAutoCacheWrite(bool b) { s_autoCacheWrite = b; }

	// Started by COM (-Embedding) or by automation (-Automation).
	public static bool IsAutomated() => HasSwitch("Embedding") || HasSwitch("Automation");
	public static void EnableProgressWhenAutomated() { s_progressWhenAutomated = true; }
	public static void DisableProgressWhenAutomated() { s_progressWhenAutomated = false; }
	public static bool IsCOMAutomationAction() => s_comAction;
	public static void SetCOMAutomationAction(bool b) { s_comAction = b; }
	public static bool IsInAppEnableWindowCode() => s_inEnableWindow;

	// The frame exists once the app frame is attached to the main window.
	public static void* GetMainFrame() => s_frame;
	public static void HideFrameProgress(Frame* frame) { s_frameProgress = false; }
	public static void ShowFrameProgress(Frame* frame) { s_frameProgress = true; }
	public static void RemoveSplashScreen(App* app) { s_splash = false; }
	public static bool IsSplashScreenDisplayed(App* app) => s_splash;

	// The usage-data consent dialog: the answer is kept.
	public static void DisplayDADialog(Frame* frame, bool forced)
	{
		s_analyticsConsent = Autodesk.Pelvotor.Gui.NWMessageBox.Show("Send anonymous usage data to help improve this program?", "Usage data",
			Autodesk.Pelvotor.Gui.Interface.DialogButtons.YesNo, Autodesk.Pelvotor.Gui.NWMessageBox.Icon.Question,
			Autodesk.Pelvotor.Gui.Interface.DialogButtonID.Button1, "", "", "", "") == DialogResult.Yes;
	}

	// The one document, made through its runtime class the first time it is asked for.
	public static void* GetActiveDoc()
	{
		if (s_doc == null)
		{
			s_doc = Module1.CreateDocObject();
		}
		return s_doc;
	}

	public static void* GetActiveView(LcOmDoc* doc)
	{
		if (doc == null || doc != (LcOmDoc*)s_doc)
		{
			return null;
		}
		if (s_view == null)
		{
			s_view = (View*)Block(8);
		}
		return s_view;
	}

	public static LcOmViewer* GetEditViewer(LcOmView* view)
	{
		if (view == null)
		{
			return null;
		}
		if (s_viewer == null)
		{
			s_viewer = (LcOmViewer*)Block(8);
		}
		return s_viewer;
	}

	// Appending a model changes the document.
	public static void DoAppend(DocState* doc)
	{
		s_appendCount++;
		s_docModified = true;
	}

	// A changed document asks whether to save; Cancel keeps it open.
	public static bool CanCloseDoc(DocState* doc)
	{
		if (doc == null || !s_docModified)
		{
			return true;
		}
		return Autodesk.Pelvotor.Gui.NWMessageBox.Show("Save changes to the document?", "Close",
			Autodesk.Pelvotor.Gui.Interface.DialogButtons.YesNoCancel, Autodesk.Pelvotor.Gui.NWMessageBox.Icon.Question,
			Autodesk.Pelvotor.Gui.Interface.DialogButtonID.Button1, "", "", "", "") != DialogResult.Cancel;
	}

	public static void QuickFindNext(Doc* doc) { s_quickFindCount++; }

	// The model partition exists once a file is open in the document.
	public static LcOaPartition* GetPartition(DocState* doc)
	{
		if (doc == null || s_docPath == null)
		{
			return null;
		}
		if (s_partition == null)
		{
			s_partition = (LcOaPartition*)Block(8);
		}
		return s_partition;
	}

	public static Units GetLinearUnits(LcOaPartition* partition)
	{
		return new Units { Name = "Metres", Metres = 1.0 };
	}

	// The document's recent-files state is the framework's.
	public static bool IsMRUDisabled(DocState* doc) => Module1.IsRecentFilesDisabled();

	// The frame's docking bars, one per ToolbarEnum id.
	public static LcOmResizableControlBar* FindControlBar(int id)
	{
		if (s_frame == null || !Enum.IsDefined(typeof(ToolbarEnum), id))
		{
			return null;
		}
		IntPtr bar;
		if (!s_bars.TryGetValue(id, out bar))
		{
			bar = (IntPtr)Block(sizeof(LcOmResizableControlBar));
			((LcOmResizableControlBar*)bar)->Id = id;
			s_bars[id] = bar;
		}
		return (LcOmResizableControlBar*)bar;
	}

	public static int GetControlBarId(LcOmResizableControlBar* bar) => bar->Id;
	public static void DestroyControlBar(CWnd* bar) { ((LcOmResizableControlBar*)bar)->Destroyed = 1; }
	public static void RestoreControlBarWindow(CWnd* bar, HWND__* hwnd) { ((LcOmResizableControlBar*)bar)->Window = hwnd; }

	public static HWND__* GetParent(HWND__* hwnd)
	{
		Control c = FromHwnd(hwnd);
		return c == null || c.Parent == null ? null : (HWND__*)c.Parent.Handle;
	}
}

internal static unsafe partial class NativeMethods
{
	internal static void* pxLoginObserver;
	internal static bool appFrameSessionInitialized;

	private static AdApplicationFrame* s_appFrame;
	private static void* s_adApplication;
	private static void* s_webServices;
	private static readonly List<IntPtr> s_observers = new List<IntPtr>();
	private static readonly Dictionary<string, int> s_options = new Dictionary<string, int>();
	internal static bool s_loginSession, s_wsrVersion, s_wsrOptions, s_progressiveDocs;
	internal static bool s_menuVisible = true, s_appButtonEnabled = true, s_ribbonEnabled = true, s_menuEnabled = true;
	internal static string s_theme = "Light";
	internal static bool s_signedIn;
	internal static Autodesk.WebServices.Server s_server = Autodesk.WebServices.Server.eServer;
	internal static string s_lastEntitlementQuery;

	// Attaches the app frame (title bar, application button, menu) and the main frame to a window.
	internal static AdApplicationFrame* AdApplicationFrameCreate(HWND__* hwnd)
	{
		if (s_appFrame == null)
		{
			s_appFrame = (AdApplicationFrame*)Native.Block(8);
			Native.s_frame = (Frame*)Native.Block(8);
		}
		Native.s_mainHwnd = hwnd;
		pxLoginObserver = Native.Block(8);
		s_wsrVersion = true;
		return s_appFrame;
	}

	internal static AdApplicationFrame* GetAppFrame() => s_appFrame;

	public static void PxLoginTerminate(void* observer)
	{
		if (observer != null && observer == pxLoginObserver)
		{
			Marshal.FreeHGlobal((IntPtr)observer);
			pxLoginObserver = null;
		}
	}

	public static void PxLoginSessionInitialized(AdApplicationFrame* frame) { s_loginSession = frame != null; }
	public static void WsRVersionTerminate() { s_wsrVersion = false; }
	public static void WsRVersionInitSetOptions() { s_wsrOptions = true; }
	public static void WsRVersionTermFreeOptions() { s_wsrOptions = false; }
	public static void OnProgressiveDocHandlingEnabledChanged(AdApplicationFrame* frame, bool enabled) { s_progressiveDocs = enabled; }

	// The app frame draws the non-client area: those messages (WM_NCCREATE..WM_NCXBUTTONDBLCLK) are
	// handled (nonzero), all others are left to the window.
	public static long ProcessMainFrameMessage(AdApplicationFrame* frame, HWND__* hwnd, uint msg, void* wParam, void* lParam)
	{
		return frame != null && msg >= 0x0081 && msg <= 0x00AD ? 1L : 0L;
	}

	public static HWND__* GetMainHwnd(AdApplicationFrame* frame) => frame == null ? null : Native.s_mainHwnd;

	public static void ShowMenu(AdApplicationFrame* frame, bool visible)
	{
		s_menuVisible = visible;
		Form form = Native.FromHwnd(Native.s_mainHwnd) as Form;
		if (form != null && form.MainMenuStrip != null)
		{
			form.MainMenuStrip.Visible = visible;
		}
	}

	public static void ForceRepaint(AdApplicationFrame* frame, HWND__* hwnd)
	{
		Native.FromHwnd(hwnd)?.Refresh();
	}

	public static void EnableApplicationButton(AdApplicationFrame* frame, bool enabled) { s_appButtonEnabled = enabled; }

	public static void* GetAdApplication()
	{
		if (s_adApplication == null)
		{
			s_adApplication = Native.Block(8);
		}
		return s_adApplication;
	}

	public static void ApplyAIRDarkTheme(void* app) { s_theme = "Dark"; }
	public static void ApplyAIRLightTheme(void* app) { s_theme = "Light"; }

	// RDW_INVALIDATE marks the window for redraw; RDW_UPDATENOW paints it at once.
	public static bool RedrawWindow(HWND__* hwnd, void* rect, void* region, uint flags)
	{
		Control c = Native.FromHwnd(hwnd);
		if (c == null)
		{
			return false;
		}
		if ((flags & 0x0001) != 0)
		{
			c.Invalidate();
		}
		if ((flags & 0x0100) != 0)
		{
			c.Update();
		}
		return true;
	}

	public static void* LcWebServicesManagerGetInstance()
	{
		if (s_webServices == null)
		{
			s_webServices = Native.Block(8);
		}
		return s_webServices;
	}

	internal static void LcWebServicesManagerAddObserver(WebServicesObserver* observer)
	{
		if (!s_observers.Contains((IntPtr)observer))
		{
			s_observers.Add((IntPtr)observer);
		}
	}

	private static void Notify(LcWebServicesManagerObserver.ChangeType change)
	{
		foreach (IntPtr observer in s_observers.ToArray())
		{
			Module1.OnWebServicesChanged((WebServicesObserver*)observer, change);
		}
	}

	public static bool LcWebServicesManagerLogin(void* manager)
	{
		if (!s_signedIn)
		{
			s_signedIn = true;
			Notify(LcWebServicesManagerObserver.ChangeType.SignedIn);
		}
		return true;
	}

	public static bool LcWebServicesManagerLogout(void* manager)
	{
		if (!s_signedIn)
		{
			return false;
		}
		Notify(LcWebServicesManagerObserver.ChangeType.SigningOut);
		s_signedIn = false;
		Notify(LcWebServicesManagerObserver.ChangeType.SignedOut);
		return true;
	}

	public static bool LcWebServicesManagerIsLoginValid(void* manager) => s_signedIn;

	public static Autodesk.WebServices.Server LcWebServicesManagerGetServerType(void* manager) => s_server;

	// No entitlement server can be reached: every service is refused.
	public static bool LcWebServicesManagerCheckServiceEntitlement(void* manager, char* serviceName)
	{
		s_lastEntitlementQuery = new string(serviceName);
		return false;
	}

	// Integer options by name; an option never written reads 0.
	public static int AdUIReadIntOption(sbyte* name)
	{
		int value;
		return name != null && s_options.TryGetValue(new string(name), out value) ? value : 0;
	}

	public static void AdUIWriteIntOption(sbyte* name, int value)
	{
		s_options[new string(name)] = value;
	}
}
