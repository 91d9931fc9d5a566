using System;
using System.Linq;

namespace Autodesk.Pelvotor.OdViewDll
{
    // A hook for launching the global options
    // from the menu file (rather than toolbar file)
    //
    public abstract class GlobalOptionsHook
    {
        // Enumerations
        public enum eOptionsMode { eNORMAL, eADVANCED, eADVANCED_IF_SHIFT };

        // Methods
        public abstract void Launch(String path, eOptionsMode advanced);
    }
}
