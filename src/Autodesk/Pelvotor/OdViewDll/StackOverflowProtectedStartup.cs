/*
 * An abstract start-up routine held in a public static slot that stays null until assigned.
 */
namespace Autodesk.Pelvotor.OdViewDll
{
    public abstract class StackOverflowProtectedStartup
    {
        // Static
        public static StackOverflowProtectedStartup m_startup = null;

        // Methods
        public abstract void Run();
    }
}
