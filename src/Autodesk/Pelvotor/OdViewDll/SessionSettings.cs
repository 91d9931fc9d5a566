/*
 * An empty class; it has only the default constructor.
 */
namespace Autodesk.Pelvotor.OdViewDll
{
    public class SessionSettings
    {
    }
}
