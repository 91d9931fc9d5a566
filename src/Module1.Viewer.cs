/*
 * Implements the static callbacks that native code calls through a framework pointer. Each
 * callback turns null-terminated UTF-16 pointers into managed strings and forwards them to the
 * main window, recent-file list, status bar panes, message boxes, dock windows, commands and the
 * app frame. None of the framework pointer arguments is read; every call acts on global managed
 * objects instead. Three pieces of static state live here: the main window's hidden flag, which
 * MarkMainWindowHidden sets and ShowMainWindow clears; a page-out status table keyed by observer
 * address; and one GCHandle pointer that keeps a managed object reachable from native code.
 */
using System;
using Autodesk.Pelvotor.OdViewDll;
using Autodesk.Pelvotor.Gui.ToolkitWrappers;
using DialogButtonID = Autodesk.Pelvotor.Gui.Interface.DialogButtonID;
using DialogButtons = Autodesk.Pelvotor.Gui.Interface.DialogButtons;
using NWMessageBox = Autodesk.Pelvotor.Gui.NWMessageBox;

partial class Module1
{
	/// <summary>
	/// Win32 index of the extended window style, used with GetWindowLongW and SetWindowLongPtrW.
	/// </summary>
	private const int GwlExStyle = -20;
	/// <summary>
	/// Extended style bit that gives a visible top-level window a taskbar button; ShowMainWindow
	/// ORs it into the current style.
	/// </summary>
	private const int WsExAppWindow = 0x40000;
	/// <summary>
	/// Context handed to each command that ExecuteToggleCommand runs, so changing it changes how
	/// every such command is invoked.
	/// </summary>
	private const Autodesk.Pelvotor.Api.Interop.LcUCIPExecutionContext ToggleCommandContext = (Autodesk.Pelvotor.Api.Interop.LcUCIPExecutionContext)64;
	/// <summary>
	/// The main window was marked hidden and has not been shown since.
	/// </summary>
	private static bool s_mainWindowHidden;
	/// <summary>
	/// GCHandle (as a pointer) of the one global static object; null when none is stored.
	/// </summary>
	private static unsafe void* gsoHandle;
	/// <summary>
	/// Page-out status of each observer, by its address.
	/// </summary>
	private static readonly System.Collections.Generic.Dictionary<IntPtr, LcUPage.PageOutStatus> s_pageOutStatus = new System.Collections.Generic.Dictionary<IntPtr, LcUPage.PageOutStatus>();

	internal static bool GetFullScreen()
	{
		return MainWindowBridge.FullScreen;
	}

	internal static void SetFullScreen(bool active)
	{
		MainWindowBridge.FullScreen = active;
	}

	internal static void ShowAppButtonTooltip()
	{
		MainWindowBridge.ShowAppButtonTooltip();
	}

	internal static void CloseAppButtonTooltip()
	{
		MainWindowBridge.CloseAppButtonTooltip();
	}

	internal static void MarkMainWindowHidden()
	{
		s_mainWindowHidden = true;
	}

	internal static bool IsMainWindowHidden()
	{
		return s_mainWindowHidden;
	}

	/// <summary>
	/// Reading Handle on a WinForms control creates its native window if none exists yet, so this
	/// never returns a handle for an uncreated form.
	/// </summary>
	internal static unsafe HWND__* GetMainWindowHandle()
	{
		IntPtr handle = OdViewFrame.MainForm.Handle;
		return (HWND__*)handle.ToPointer();
	}

	/// <summary>
	/// While the bridge is closing this does nothing at all, not even clearing the hidden flag.
	/// </summary>
	internal static unsafe void ShowMainWindow()
	{
		if (!Bridge.Closing)
		{
			// The direct cast throws if the main form is not an NWForm, so the null test below
			// guards only against a missing form.
			Autodesk.Pelvotor.Gui.ToolkitWrappers.NWForm form = (Autodesk.Pelvotor.Gui.ToolkitWrappers.NWForm)(object)OdViewFrame.MainForm;
			if ((object)form != null)
			{
				HWND__* handle = GetMainWindowHandle();
				// The taskbar bit is added to the existing style rather than replacing it, so
				// other extended bits survive. It is set before Visible so that the window appears
				// with it.
				int exStyle = GetWindowLongW(handle, GwlExStyle) | WsExAppWindow;
				SetWindowLongPtrW(handle, GwlExStyle, exStyle);
				((System.Windows.Forms.Control)form).Visible = true;
				// Brings the newly shown window to the front after it becomes visible.
				SetForegroundWindow(handle);
			}
			// The hidden flag is cleared whenever the bridge is not closing, even if there is no main
			// form. While it is closing, nothing changes.
			s_mainWindowHidden = false;
		}
	}

	/// <summary>
	/// Ignores the framework pointer and reads the same flag as the parameterless overload.
	/// </summary>
	internal static unsafe bool IsMainWindowHidden(IFrameworkImpl* framework)
	{
		return s_mainWindowHidden;
	}

	internal static unsafe void SetTitleName(char* name)
	{
	}

	/// <summary>
	/// A null pointer becomes an empty string here, because that is how the string constructor
	/// treats a null char pointer. The same holds in every method below that builds a string this
	/// way.
	/// </summary>
	internal static unsafe void AddRecentFile(char* path)
	{
		MruState.Add(new string(path));
	}

	internal static void DisableRecentFiles()
	{
		MruState.DisableMRU();
	}

	internal static void EnableRecentFiles()
	{
		MruState.EnableMRU();
	}

	internal static bool IsRecentFilesDisabled()
	{
		return MruState.IsMRUDisabled();
	}

	/// <summary>
	/// Both this and GetDoc reinterpret the same active-document pointer, only as different types.
	/// </summary>
	internal static unsafe DocState* GetDocState()
	{
		return (DocState*)Native.GetActiveDoc();
	}

	internal static unsafe Doc* GetDoc()
	{
		return (Doc*)Native.GetActiveDoc();
	}

	/// <summary>
	/// Only pass 9 does work and reports true; every other pass returns false at once. The collect,
	/// wait-for-finalizers, collect sequence lets objects released by finalizers be reclaimed in
	/// the same call.
	/// </summary>
	internal static unsafe bool PageOutCollectGarbage(u.GCPageOut* pageOut, LcUPage.Context context, LcUPage.Action action, LcUPage.Priority priority, int pass, LcUPageOutProgress* progress)
	{
		if (pass != 9)
		{
			return false;
		}
		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();
		return true;
	}

	internal static unsafe LcUPage.PageOutStatus GetPageOutStatus(u.GCPageOutObserver* observer)
	{
		LcUPage.PageOutStatus status;
		// An observer that was never stored yields the default status, the enum's zero value,
		// because TryGetValue leaves the default on a miss.
		s_pageOutStatus.TryGetValue((IntPtr)observer, out status);
		return status;
	}

	internal static unsafe void SetPageOutStatus(u.GCPageOutObserver* observer, LcUPage.PageOutStatus status)
	{
		// The indexer adds or overwrites the entry. Nothing here removes entries, so each observer
		// address stays in the table.
		s_pageOutStatus[(IntPtr)observer] = status;
	}

	internal static unsafe void EnableHelpRequests(IFrameworkImpl* framework)
	{
		Autodesk.Pelvotor.Gui.NWHelp.IgnoreHelpRequest = false;
	}

	internal static unsafe uint GetRecentFileCount(IFrameworkImpl* framework)
	{
		return (uint)MruState.Count;
	}

	internal static unsafe void LaunchGlobalOptions(IFrameworkImpl* framework, sbyte* path, IFramework.eOptionsMode optmode)
	{
		// With no hook registered the request is silently dropped.
		GlobalOptionsHook hook = Bridge.GlobalOptionsHookFunc;
		if (hook != null)
		{
			// This tests for null explicitly so that the hook receives null, not the empty string
			// a null pointer would otherwise produce.
			string pathText = path != null ? new string(path) : null;
			hook.Launch(pathText, (GlobalOptionsHook.eOptionsMode)optmode);
		}
	}

	internal static unsafe void ExecuteToggleCommand(IFrameworkImpl* framework, char* commandId)
	{
		// An unknown id yields null and nothing runs. A found command that is not an
		// IToggleCommand makes the cast throw.
		Autodesk.Pelvotor.Gui.Interface.IToggleCommand command = (Autodesk.Pelvotor.Gui.Interface.IToggleCommand)(object)Autodesk.Pelvotor.Gui.Command.CommandManager.FindCommand(new string(commandId));
		if ((object)command != null)
		{
			command.Execute((object)null, ToggleCommandContext);
		}
	}

	internal static unsafe void ShowDockWindow(IFrameworkImpl* framework, char* Id)
	{
		// The main window is used without a null check, so this must not run before it exists.
		Autodesk.Pelvotor.Gui.ToolkitWrappers.NWForm mainWindow = Autodesk.Pelvotor.Gui.ToolkitWrappers.NWForm.ApplicationMainWnd;
		Autodesk.Pelvotor.Gui.Interface.IDockWindow dockWindow = mainWindow.GetDockWindow(new string(Id));
		if ((object)dockWindow != null)
		{
			// A closed dock window is reopened by clearing Closed, and an open one is activated;
			// one call never does both.
			if (((Autodesk.Pelvotor.Gui.Interface.IDock)dockWindow).Closed)
			{
				((Autodesk.Pelvotor.Gui.Interface.IDock)dockWindow).Closed = false;
			}
			else
			{
				dockWindow.Activate();
			}
		}
	}

	/// <summary>
	/// Every ShowMessage overload casts the framework's button, icon and result enums to the
	/// toolkit's by numeric value, so both enum sets must keep matching values. Omitted captions
	/// become empty strings, and omitted buttons, icon and default button take their enums' zero
	/// values.
	/// </summary>
	internal static unsafe IFramework.IDialogResult ShowMessage(IFrameworkImpl* framework, char* message, char* caption)
	{
		return (IFramework.IDialogResult)NWMessageBox.Show(new string(message), new string(caption));
	}

	internal static unsafe IFramework.IDialogResult ShowMessage(IFrameworkImpl* framework, char* message, char* caption, char* details, char* helpTopic)
	{
		return (IFramework.IDialogResult)NWMessageBox.Show(new string(message), new string(caption), default(DialogButtons), default(NWMessageBox.Icon), default(DialogButtonID), "", new string(details), "", new string(helpTopic));
	}

	internal static unsafe IFramework.IDialogResult ShowMessage(IFrameworkImpl* framework, char* message, IFramework.IDialogButtons buttons, char* details, char* helpTopic)
	{
		return (IFramework.IDialogResult)NWMessageBox.Show(new string(message), "", (DialogButtons)buttons, default(NWMessageBox.Icon), default(DialogButtonID), "", new string(details), "", new string(helpTopic));
	}

	internal static unsafe IFramework.IDialogResult ShowMessage(IFrameworkImpl* framework, char* message, IFramework.IMessageBoxIcon icon, char* details, char* helpTopic)
	{
		return (IFramework.IDialogResult)NWMessageBox.Show(new string(message), "", default(DialogButtons), (NWMessageBox.Icon)icon, default(DialogButtonID), "", new string(details), "", new string(helpTopic));
	}

	internal static unsafe IFramework.IDialogResult ShowMessage(IFrameworkImpl* framework, char* message, IFramework.IDialogButtons buttons, IFramework.IMessageBoxIcon icon, char* details, char* helpTopic)
	{
		return (IFramework.IDialogResult)NWMessageBox.Show(new string(message), "", (DialogButtons)buttons, (NWMessageBox.Icon)icon, default(DialogButtonID), "", new string(details), "", new string(helpTopic));
	}

	internal static unsafe IFramework.IDialogResult ShowMessage(IFrameworkImpl* framework, char* message, char* caption, IFramework.IDialogButtons buttons, char* details, char* helpTopic)
	{
		return (IFramework.IDialogResult)NWMessageBox.Show(new string(message), new string(caption), (DialogButtons)buttons, default(NWMessageBox.Icon), default(DialogButtonID), "", new string(details), "", new string(helpTopic));
	}

	internal static unsafe IFramework.IDialogResult ShowMessage(IFrameworkImpl* framework, char* message, char* caption, IFramework.IMessageBoxIcon icon, char* details, char* helpTopic)
	{
		return (IFramework.IDialogResult)NWMessageBox.Show(new string(message), new string(caption), default(DialogButtons), (NWMessageBox.Icon)icon, default(DialogButtonID), "", new string(details), "", new string(helpTopic));
	}

	internal static unsafe IFramework.IDialogResult ShowMessage(IFrameworkImpl* framework, char* message, char* caption, IFramework.IDialogButtons buttons, IFramework.IMessageBoxIcon icon, char* details, char* helpTopic)
	{
		return (IFramework.IDialogResult)NWMessageBox.Show(new string(message), new string(caption), (DialogButtons)buttons, (NWMessageBox.Icon)icon, default(DialogButtonID), "", new string(details), "", new string(helpTopic));
	}

	/// <summary>
	/// These three overloads pass button texts but no details. They call a different Show overload,
	/// where an empty string and the help topic come before the three button texts and no default
	/// button id is given.
	/// </summary>
	internal static unsafe IFramework.IDialogResult ShowMessage(IFrameworkImpl* framework, char* message, char* caption, IFramework.IDialogButtons buttons, char* button1Text, char* button2Text, char* button3Text, char* helpTopic)
	{
		return (IFramework.IDialogResult)NWMessageBox.Show(new string(message), new string(caption), (DialogButtons)buttons, default(NWMessageBox.Icon), "", new string(helpTopic), new string(button1Text), new string(button2Text), new string(button3Text));
	}

	internal static unsafe IFramework.IDialogResult ShowMessage(IFrameworkImpl* framework, char* message, char* caption, IFramework.IMessageBoxIcon icon, char* button1Text, char* button2Text, char* button3Text, char* helpTopic)
	{
		return (IFramework.IDialogResult)NWMessageBox.Show(new string(message), new string(caption), default(DialogButtons), (NWMessageBox.Icon)icon, "", new string(helpTopic), new string(button1Text), new string(button2Text), new string(button3Text));
	}

	internal static unsafe IFramework.IDialogResult ShowMessage(IFrameworkImpl* framework, char* message, char* caption, IFramework.IDialogButtons buttons, IFramework.IMessageBoxIcon icon, char* button1Text, char* button2Text, char* button3Text, char* helpTopic)
	{
		return (IFramework.IDialogResult)NWMessageBox.Show(new string(message), new string(caption), (DialogButtons)buttons, (NWMessageBox.Icon)icon, "", new string(helpTopic), new string(button1Text), new string(button2Text), new string(button3Text));
	}

	/// <summary>
	/// These overloads pass details and help topic as above, then append the three custom button
	/// texts.
	/// </summary>
	internal static unsafe IFramework.IDialogResult ShowMessage(IFrameworkImpl* framework, char* message, char* caption, IFramework.IDialogButtons buttons, char* button1Text, char* button2Text, char* button3Text, char* details, char* helpTopic)
	{
		return (IFramework.IDialogResult)NWMessageBox.Show(new string(message), new string(caption), (DialogButtons)buttons, default(NWMessageBox.Icon), default(DialogButtonID), "", new string(details), "", new string(helpTopic), new string(button1Text), new string(button2Text), new string(button3Text));
	}

	internal static unsafe IFramework.IDialogResult ShowMessage(IFrameworkImpl* framework, char* message, char* caption, IFramework.IMessageBoxIcon icon, char* button1Text, char* button2Text, char* button3Text, char* details, char* helpTopic)
	{
		return (IFramework.IDialogResult)NWMessageBox.Show(new string(message), new string(caption), default(DialogButtons), (NWMessageBox.Icon)icon, default(DialogButtonID), "", new string(details), "", new string(helpTopic), new string(button1Text), new string(button2Text), new string(button3Text));
	}

	internal static unsafe IFramework.IDialogResult ShowMessage(IFrameworkImpl* framework, char* message, char* caption, IFramework.IDialogButtons buttons, IFramework.IMessageBoxIcon icon, char* button1Text, char* button2Text, char* button3Text, char* details, char* helpTopic)
	{
		return (IFramework.IDialogResult)NWMessageBox.Show(new string(message), new string(caption), (DialogButtons)buttons, (NWMessageBox.Icon)icon, default(DialogButtonID), "", new string(details), "", new string(helpTopic), new string(button1Text), new string(button2Text), new string(button3Text));
	}

	internal static unsafe void DisableAppFrame(IFrameworkImpl* framework)
	{
		// The ribbon and the menu are always switched together, and only when an app frame exists.
		if (AppFrameBridgeGlobals.appFrame != null)
		{
			EnableRibbon(AppFrameBridgeGlobals.appFrame, false);
			EnableMenu(AppFrameBridgeGlobals.appFrame, false);
		}
	}

	/// <summary>
	/// Mirrors DisableAppFrame, switching the ribbon and the menu back on together.
	/// </summary>
	internal static unsafe void EnableAppFrame(IFrameworkImpl* framework)
	{
		if (AppFrameBridgeGlobals.appFrame != null)
		{
			EnableRibbon(AppFrameBridgeGlobals.appFrame, true);
			EnableMenu(AppFrameBridgeGlobals.appFrame, true);
		}
	}

	internal static unsafe void RaiseIdle(DocState* docState)
	{
		// Raises the WinForms Idle event on demand, so Application.Idle handlers run when native
		// code asks.
		System.Windows.Forms.Application.RaiseIdle(new EventArgs());
	}

	internal static unsafe void SetStatusBarText(IFrameworkImpl* framework, char* text)
	{
		StatusBar.SetStatusBarText(new string(text));
	}

	internal static unsafe void CreateOptionalBar(IFrameworkImpl* framework, int pane)
	{
		StatusBar.CreateOptionalBar(pane);
	}

	internal static unsafe void SetProgress(IFrameworkImpl* framework, int pane, double progress, int state_offset, int redraw_now)
	{
		// A pane with no bar returns null, and the call is then ignored.
		ProgressCustom bar = StatusBar.GetBar(pane);
		if (bar != null)
		{
			int maximum = bar.Maximum;
			int previous = bar.Value;
			int value;
			// Progress is clamped to the zero-to-one range and scaled by the bar's maximum, then
			// truncated. With maximum 200, an input of 0.25 gives 50, 0.999 gives 199, -0.1 gives
			// 0 and 1.5 gives 200.
			if (progress < 0d)
			{
				value = 0;
			}
			else if (progress > 1d)
			{
				value = maximum;
			}
			else
			{
				value = (int)(maximum * progress);
			}
			bar.Value = value;
			bar.IconOffset = state_offset;
			HWND__* handle = (HWND__*)bar.Handle.ToPointer();
			// An immediate paint is forced only when requested and the bar did not move backwards.
			// With previous 50, new value 40 and redraw_now 1, the bar is just invalidated.
			if (redraw_now != 0 && value >= previous)
			{
				bar.ForcePaint();
			}
			else
			{
				// A null rectangle invalidates the whole client area, and the zero flag keeps the
				// background from being erased; the repaint waits for the message loop.
				InvalidateRect(handle, null, 0);
			}
		}
	}

	internal static unsafe void InvalidateProgress(IFrameworkImpl* framework, int pane)
	{
		ProgressCustom bar = StatusBar.GetBar(pane);
		if (bar != null)
		{
			bar.Invalidate();
		}
	}

	internal static unsafe void SetProgressImageIndex(IFrameworkImpl* framework, int pane, int index)
	{
		ProgressCustom bar = StatusBar.GetBar(pane);
		if (bar != null)
		{
			bar.BaseImageIndex = index;
		}
	}

	internal static unsafe long ParseDateTime(IFrameworkImpl* framework, char* pasted)
	{
		DateTime parsed;
		// The text is parsed with the current culture, allowing leading and trailing whitespace.
		if (DateTime.TryParse(new string(pasted), System.Globalization.DateTimeFormatInfo.CurrentInfo, System.Globalization.DateTimeStyles.AllowLeadingWhite | System.Globalization.DateTimeStyles.AllowTrailingWhite, out parsed))
		{
			// The result is whole seconds since the reference instant built here, truncated toward
			// zero, and negative for earlier times. No time-zone conversion is done. A time one
			// day and 30 seconds after the reference returns 86430, and a parse failure returns 0,
			// the same as the reference itself.
			TimeSpan sinceEpoch = parsed.Subtract(new DateTime(1970, 1, 1));
			return (long)sinceEpoch.TotalSeconds;
		}
		return 0L;
	}

	internal static unsafe long ParseDateTimeExact(IFrameworkImpl* framework, char* pasted, char* format)
	{
		DateTime parsed;
		// Same conversion as ParseDateTime, but the text must match the given format exactly apart
		// from surrounding whitespace.
		if (DateTime.TryParseExact(new string(pasted), new string(format), System.Globalization.DateTimeFormatInfo.CurrentInfo, System.Globalization.DateTimeStyles.AllowLeadingWhite | System.Globalization.DateTimeStyles.AllowTrailingWhite, out parsed))
		{
			TimeSpan sinceEpoch = parsed.Subtract(new DateTime(1970, 1, 1));
			return (long)sinceEpoch.TotalSeconds;
		}
		return 0L;
	}

	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe System.ValueType RAWgsoGet()
	{
		// Returns the stored GCHandle boxed as a ValueType, not the object it refers to, or null
		// when no handle pointer is stored.
		if (gsoHandle != null)
		{
			IntPtr ptr = new IntPtr(gsoHandle);
			return (System.ValueType)System.Runtime.InteropServices.GCHandle.FromIntPtr(ptr);
		}
		return null;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static unsafe void RAWgsoReset(object value)
	{
		// Clearing first means a null value leaves nothing stored, while a non-null value gets a
		// fresh handle.
		gsoHandle = null;
		RAWsaveToGSO(value);
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static unsafe void RAWsaveToGSO(object value)
	{
		// A null value is ignored and any earlier pointer stays. Otherwise a normal, unpinned
		// handle keeps the object alive, and the stored pointer is the handle's own value rather
		// than the object's address.
		if (value != null)
		{
			gsoHandle = System.Runtime.InteropServices.GCHandle.ToIntPtr(System.Runtime.InteropServices.GCHandle.Alloc(value)).ToPointer();
		}
	}
}
