namespace Autodesk.Pelvotor.OdViewDll
{
    /// <summary>
    /// What MainWindowBridge asks of the main window; the main form implements it.
    /// </summary>
    public interface IMainWindow
    {
        void ShowAppButtonTooltip();
        void CloseAppButtonTooltip();
        bool FullScreen { get; set; }
    }
}
