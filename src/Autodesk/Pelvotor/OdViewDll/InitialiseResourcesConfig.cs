/*
 * A plain set of public start-up switches with no behaviour; every field is false until a caller
 * sets it.
 */
namespace Autodesk.Pelvotor.OdViewDll
{
    public class InitialiseResourcesConfig
    {
        // Attributes
        public bool RegServer;
        public bool UnregServer;
        public bool RegPerUser;
        public bool COMAutomationStartup;
        public bool NoReg;
        public bool PureReg;
        public bool HiddenGui;
        public bool EarlyExit;
        public bool SuppressCERDialog;
        public bool ForceAdLMLicensing;
        public bool ForceBIM360Licensing;
    }
}
