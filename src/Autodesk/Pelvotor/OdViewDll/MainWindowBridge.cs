/*
 * Forwards tooltip and full-screen requests to the single IMainWindow registered by
 * InitMainWindow. Until one is registered, every call does nothing and FullScreen reads false.
 */
namespace Autodesk.Pelvotor.OdViewDll
{
    public class MainWindowBridge
    {
        private static IMainWindow m_mainWnd = null;

        public MainWindowBridge()
        {
        }

        public static void InitMainWindow(
            IMainWindow wnd)
        {
            // A later call replaces the earlier window, and passing null returns the bridge to its
            // do-nothing state.
            m_mainWnd = wnd;
        }

        public static void ShowAppButtonTooltip()
        {
            if (m_mainWnd != null)
            {
                m_mainWnd.ShowAppButtonTooltip();
            }
        }

        public static void CloseAppButtonTooltip()
        {
            if (m_mainWnd != null)
            {
                m_mainWnd.CloseAppButtonTooltip();
            }
        }

        public static bool FullScreen
        {
            get
            {
                return m_mainWnd != null && m_mainWnd.FullScreen;
            }

            set
            {
                if (m_mainWnd != null) m_mainWnd.FullScreen = value;
            }
        }
    }
}
