/*
 * Holds one process-wide Windows Forms main form that any code in the assembly can set or read.
 */
using System.Windows.Forms;

namespace Autodesk.Pelvotor.OdViewDll
{
    internal class OdViewFrame
    {
        public static Form MainForm
        {
            get
            {
                return mainForm;
            }

            set
            {
                mainForm = value;
            }
        }

        private static Form mainForm;
    }
}
