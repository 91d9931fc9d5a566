/*
 * Exposes the base implementation under this namespace with a public parameterless constructor and
 * no added behaviour.
 */
namespace Autodesk.Pelvotor.OdViewDll
{
    public class ResolveInteractiveImpl : Autodesk.Pelvotor.Internal.ApiImplementation.ResolveInteractiveImpl
    {
        public ResolveInteractiveImpl()
        {
        }
    }
}
