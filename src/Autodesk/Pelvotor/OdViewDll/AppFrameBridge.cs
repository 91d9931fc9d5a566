/*
 * Bridges managed code to a native application frame. AppFrameInitialize creates the frame for the
 * main window and stores it, with the window handle, in AppFrameBridgeGlobals. Most later calls
 * read those statics and do nothing, or return a default, while the frame is null. A theme change
 * updates both the managed ComponentManager theme and the native application, then notifies
 * listeners and repaints. Sign-in, server type and entitlement queries go through the native web
 * services manager singleton, and static events relay sign-in and server changes with
 * Application.Gui as sender.
 */
using System;
using System.Runtime.InteropServices;

namespace Autodesk.Pelvotor.OdViewDll
{
    public class AppFrameBridge
    {
        private const uint RDW_INVALIDATE = 0x0001;
        private const uint RDW_UPDATENOW = 0x0100;

        private static bool m_is_show_small_application_button = true;

        public enum ColorTheme
        {
            eDark = 0,
            eLight = 1,
        }

        public enum HttpMethod
        {
            Get = 0,
            Post = 1,
        }

        /// <summary>
        /// Raised by OnAIRLookThemeChanged with a null sender, unlike the sign-in and server events
        /// below.
        /// </summary>
        public static event EventHandler AIRLookThemeChanged;

        public static event EventHandler ServerTypeChanged;

        /// <summary>
        /// SignedIn, SignedOut and SigningOut are raised only through their Raise methods, each
        /// passing Application.Gui as sender and EventArgs.Empty.
        /// </summary>
        public static event EventHandler SignedIn;

        public static event EventHandler SignedOut;

        public static event EventHandler SigningOut;

        public AppFrameBridge()
        {
        }

        /// <summary>
        /// Attaches the native app frame to the main window and keeps both for the bridge.
        /// </summary>
        internal static unsafe void AppFrameInitialize(HWND__* hWndMainFrame)
        {
            AppFrameBridgeGlobals.hWndMainFrame = hWndMainFrame;
            // Until this assignment, appFrame is null, and every method that tests it returns
            // false, IntPtr.Zero or does nothing.
            AppFrameBridgeGlobals.appFrame = NativeMethods.AdApplicationFrameCreate(hWndMainFrame);
        }

        public static unsafe void AppFrameTerminate()
        {
            // Login shutdown runs before the web services version teardown, in the order written.
            NativeMethods.PxLoginTerminate(NativeMethods.pxLoginObserver);
            NativeMethods.WsRVersionTerminate();
        }

        public static unsafe void AppFrameSessionInitialized()
        {
            // appFrame is passed here without a null check, so this must follow
            // AppFrameInitialize. The session flag is set only after progressive document handling
            // is enabled and before login learns of the session.
            NativeMethods.OnProgressiveDocHandlingEnabledChanged(AppFrameBridgeGlobals.appFrame, true);

            NativeMethods.appFrameSessionInitialized = true;

            NativeMethods.PxLoginSessionInitialized(AppFrameBridgeGlobals.appFrame);
        }

        public static unsafe bool ProcessMainFrameMessage(int uMsg, void* wParam, void* lParam)
        {
            if (AppFrameBridgeGlobals.appFrame != null)
            {
                // The message number is cast to uint, and the native result is turned into a bool
                // by comparing it with zero.
                return NativeMethods.ProcessMainFrameMessage(AppFrameBridgeGlobals.appFrame,
                    AppFrameBridgeGlobals.hWndMainFrame, (uint)uMsg, wParam, lParam) != 0;
            }

            return false;
        }

        public static unsafe IntPtr GetAppFrameHwnd()
        {
            if (AppFrameBridgeGlobals.appFrame != null)
            {
                return new IntPtr(NativeMethods.GetMainHwnd(AppFrameBridgeGlobals.appFrame));
            }

            return IntPtr.Zero;
        }

        public static IntPtr GetClicUIHwnd(int height, int width)
        {
            return IntPtr.Zero;
        }

        public static unsafe void ShowMenuBar(bool visible)
        {
            if (AppFrameBridgeGlobals.appFrame != null)
            {
                NativeMethods.ShowMenu(AppFrameBridgeGlobals.appFrame, visible);
            }
        }

        public static unsafe void ApplyAIRLookTheme(ColorTheme colorScheme)
        {
            //Apply the look chosen
            if (NativeMethods.GetAdApplication() != null)
            {
                // Any other value cast to ColorTheme changes neither theme but still raises the
                // event and repaints below. If GetAdApplication returns null, nothing at all
                // happens, including no event.
                if (colorScheme == ColorTheme.eDark)
                {
                    Autodesk.Windows.ComponentManager.CurrentTheme = Autodesk.Internal.Windows.Themes.Dark;
                    NativeMethods.ApplyAIRDarkTheme(NativeMethods.GetAdApplication());

                }
                else if (colorScheme == ColorTheme.eLight)
                {
                    Autodesk.Windows.ComponentManager.CurrentTheme = Autodesk.Internal.Windows.Themes.Light;
                    NativeMethods.ApplyAIRLightTheme(NativeMethods.GetAdApplication());
                }

                // Let the application know the color scheme has changed
                OnAIRLookThemeChanged();

                //Force a repaint
                ForceRepaint();
            }
        }

        public static unsafe void ForceImmediateTitleBarRepaint()
        {
            if (AppFrameBridgeGlobals.appFrame != null)
            {
                var hwnd = NativeMethods.GetMainHwnd(AppFrameBridgeGlobals.appFrame);

                // The frame may exist without a main window yet, so a null handle skips the
                // redraw.
                if (hwnd != null)
                {
                    // Null update rectangle and region mean the whole client area is invalidated.
                    NativeMethods.RedrawWindow(hwnd, null, null, RDW_INVALIDATE | RDW_UPDATENOW);
                }
            }
        }

        public static unsafe void ForceRepaint()
        {
            if (AppFrameBridgeGlobals.appFrame != null)
            {
                NativeMethods.ForceRepaint(AppFrameBridgeGlobals.appFrame, AppFrameBridgeGlobals.hWndMainFrame);
            }
        }

        public static void OnAIRLookThemeChanged()
        {
            EventArgs args = new EventArgs();
            // The delegate is copied first so that a subscriber removed between the null test and
            // the call cannot leave a null to invoke.
            EventHandler handler = AIRLookThemeChanged;
            if (handler != null)
            {
                handler(null, args);
            }
        }

        public static unsafe void EnableApplicationButton(bool enabled)
        {
            if (AppFrameBridgeGlobals.appFrame != null)
            {
                NativeMethods.EnableApplicationButton(AppFrameBridgeGlobals.appFrame, enabled);
            }
        }

        public static unsafe bool Login()
        {
            // Login, Logout and IsLoginValid each look up the manager instance on every call and
            // return the native result directly.
            return NativeMethods.LcWebServicesManagerLogin(NativeMethods.LcWebServicesManagerGetInstance());
        }

        public static unsafe bool Logout()
        {
            return NativeMethods.LcWebServicesManagerLogout(NativeMethods.LcWebServicesManagerGetInstance());
        }

        public static unsafe bool IsLoginValid()
        {
            return NativeMethods.LcWebServicesManagerIsLoginValid(NativeMethods.LcWebServicesManagerGetInstance());
        }

        public static unsafe Autodesk.Pelvotor.Api.ServerType GetServerType()
        {
            var serverType = Autodesk.Pelvotor.Api.ServerType.None;
            var server = NativeMethods.LcWebServicesManagerGetServerType(NativeMethods.LcWebServicesManagerGetInstance());

            // Native server kinds map one to one onto the API enum; any unrecognized value falls
            // to None, the same as the initial value.
            switch (server)
            {
                case Autodesk.WebServices.Server.eServer:
                    serverType = Autodesk.Pelvotor.Api.ServerType.Live;
                    break;
                case Autodesk.WebServices.Server.eStagingServer:
                    serverType = Autodesk.Pelvotor.Api.ServerType.Staging;
                    break;
                case Autodesk.WebServices.Server.eDevServer:
                    serverType = Autodesk.Pelvotor.Api.ServerType.Developer;
                    break;
                default:
                    serverType = Autodesk.Pelvotor.Api.ServerType.None;
                    break;
            }

            return serverType;
        }

        /// <summary>
        /// The service name is copied into COM task memory as UTF-16 only for the duration of the
        /// native call. An exception in that call would skip FreeCoTaskMem.
        /// </summary>
        public static unsafe bool CheckServiceEntitlement(string serviceName)
        {
            bool result;
            IntPtr nativeServiceName = Marshal.StringToCoTaskMemUni(serviceName);
            result = NativeMethods.LcWebServicesManagerCheckServiceEntitlement(NativeMethods.LcWebServicesManagerGetInstance(), (char*)nativeServiceName.ToPointer());
            Marshal.FreeCoTaskMem(nativeServiceName);
            return result;
        }

        public static void RaiseServerTypeChanged()
        {
            // The same copy-then-invoke pattern as OnAIRLookThemeChanged guards against the
            // handler list emptying mid-call.
            EventHandler handler = ServerTypeChanged;
            if (handler != null)
            {
                handler(Autodesk.Pelvotor.Api.Application.Gui, EventArgs.Empty);
            }
        }

        public static void RaiseSignedIn()
        {
            EventHandler handler = SignedIn;
            if (handler != null)
            {
                handler(Autodesk.Pelvotor.Api.Application.Gui, EventArgs.Empty);
            }
        }

        public static void RaiseSignedOut()
        {
            EventHandler handler = SignedOut;
            if (handler != null)
            {
                handler(Autodesk.Pelvotor.Api.Application.Gui, EventArgs.Empty);
            }
        }

        public static void RaiseSigningOut()
        {
            EventHandler handler = SigningOut;
            if (handler != null)
            {
                handler(Autodesk.Pelvotor.Api.Application.Gui, EventArgs.Empty);
            }
        }

        public static void InitWebServicesOptions()
        {
            // Pairs with TermWebServicesOptions, which frees what this sets.
            NativeMethods.WsRVersionInitSetOptions();
        }

        public static void TermWebServicesOptions()
        {
            NativeMethods.WsRVersionTermFreeOptions();
        }
    }

    /// <summary>
    /// Native frame and main-window handles shared by the bridge. Both stay null until
    /// AppFrameBridge.AppFrameInitialize sets them, and every caller in AppFrameBridge checks
    /// appFrame first.
    /// </summary>
    internal static class AppFrameBridgeGlobals
    {
        /// <summary>
        /// Raw native pointers set only by AppFrameInitialize; nothing here frees or resets them.
        /// </summary>
        public static unsafe AdApplicationFrame* appFrame;
        public static unsafe HWND__* hWndMainFrame;
    }
}
