/*
 * Keeps one control per LcOmFrame.Pane in an array indexed by pane value, built by Create for a
 * given form. CreateOptionalBar records optional panes as bits in ms_optionalbar_bits.
 * RefreshActiveStatusBarControls then adds the message, info and mode panes, followed by each
 * optional pane whose bit is set, to the form as right-aligned controls. Create must have run with
 * a form before panes are added or text is set.
 */
using System;
using System.Windows.Forms;

using Autodesk.Pelvotor.Gui.ToolkitWrappers;
using Autodesk.Pelvotor.Gui.Interface;

namespace Autodesk.Pelvotor.OdViewDll
{
    public class StatusBar
    {
        // Methods
        static public Control GetControl(int pos)
        {
            // Null before Create or after Create(null); otherwise an out-of-range pos throws.
            if (ms_controls != null)
                return ms_controls[pos];
            return null;
        }

        public static ProgressCustom GetBar(int pos)
        {
            // The as cast also gives null for panes that hold a Label.
            return (ms_controls==null) ? null : (ms_controls[pos] as ProgressCustom);
        }

        public static void RefreshActiveStatusBarControls()
        {
            int flags = ms_optionalbar_bits;

            AddBar(LcOmFrame.Pane.msgpane);
            AddBar(LcOmFrame.Pane.infopane);
            AddBar(LcOmFrame.Pane.modepane);

            // If scenestatspane had value 3, CreateOptionalBar(3) would have set bit 8, and this
            // test would add it.
            if ((flags & (1 << ((int)LcOmFrame.Pane.scenestatspane)))!=0)
                AddBar(LcOmFrame.Pane.scenestatspane);
            if ((flags & (1 << ((int)LcOmFrame.Pane.glstatspane)))!=0)
                AddBar(LcOmFrame.Pane.glstatspane);
            if ((flags & (1 << ((int)LcOmFrame.Pane.memstatspane)))!=0)
                AddBar(LcOmFrame.Pane.memstatspane);
            if ((flags & (1 << ((int)LcOmFrame.Pane.modelsourcepane)))!=0)
                AddBar(LcOmFrame.Pane.modelsourcepane);
            if ((flags & (1 << ((int)LcOmFrame.Pane.rightbutton1pane)))!=0)
                AddBar(LcOmFrame.Pane.rightbutton1pane);
        }

        static public void SetStatusBarText(String text)
        {
            ms_form.StatusBarText = text;
        }

        static public void CreateOptionalBar(int pane)
        {
            // C# masks an int shift count to five bits, so pane 32 would set the same bit as pane
            // 0.
            ms_optionalbar_bits |= 1 << pane;
        }

        /// <summary>
        /// Binds the status bar to the main form and makes one control per pane: a ProgressCustom
        /// for the statistics panes, a label for the others. A null form unbinds it.
        /// </summary>
        internal static void Create(NWForm form)
        {
            ms_form = form;
            // Cleared before the null test, so Create(null) drops the old controls too.
            ms_controls = null;
            if (form == null)
                return;

            LcOmFrame.Pane[] panes = (LcOmFrame.Pane[])Enum.GetValues(typeof(LcOmFrame.Pane));
            ms_controls = new Control[panes.Length];
            foreach (LcOmFrame.Pane pane in panes)
            {
                bool progress = pane == LcOmFrame.Pane.scenestatspane || pane == LcOmFrame.Pane.glstatspane || pane == LcOmFrame.Pane.memstatspane;
                Control control = progress ? (Control)new ProgressCustom() : new Label { Width = 100 };
                control.Name = pane.ToString();
                // Indexing by pane value needs the values to run from 0 to panes.Length-1.
                ms_controls[(int)pane] = control;
            }
        }

        // Implementation
        static private void AddBar(LcOmFrame.Pane pane)
        {
            // ms_form is null until Create runs with a form.
            ms_form.AddStatusControl(ms_controls[(int)pane], AlignH.Right);
        }

        static private void AddBarIfPaneSet(LcOmFrame.Pane pane)
        {
            int mask = 1 << (int)pane;

            if ((ms_optionalbar_bits & mask) != 0)
                AddBar(pane);
        }

        // Attributes
        private static Control[] ms_controls = null;
        private static NWForm ms_form = null;
        private static int ms_optionalbar_bits = 0;
    }
}
