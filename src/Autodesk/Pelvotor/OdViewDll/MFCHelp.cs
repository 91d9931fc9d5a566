/*
 * A help implementation that holds a help id and a help file. ShowHelp first offers the request to
 * any override handlers through one OverrideHelpArgs and falls back to NWHelp.ShowHelp when none
 * marks it handled. The event accessors and the add and remove methods all change the same
 * delegate field. IgnoreHelpRequest is a static pass-through to NWHelp.
 */
using System;
using System.Drawing;

using Autodesk.Pelvotor.Gui;
using Autodesk.Pelvotor.Gui.Interface;
using Autodesk.Pelvotor.Gui.ToolkitWrappers;
using System.Runtime.InteropServices;

namespace Autodesk.Pelvotor.OdViewDll
{
    public class MFCHelp : IHelp
    {
        /// <summary>
        /// Handlers attached here or through add and remove are the ones ShowHelp calls.
        /// </summary>
        public virtual event OverrideHelpHandler OverrideHelpEvent
        {
            add { m_overrideHelpHandler += value; }
            remove { m_overrideHelpHandler -= value; }
        }

        /// <summary>
        /// Changes the same delegate as the event accessors, so a handler attached one way can be
        /// removed the other way.
        /// </summary>
        public void add(OverrideHelpHandler handler)
        {
            m_overrideHelpHandler += handler;
        }

        public void remove(OverrideHelpHandler handler)
        {
            m_overrideHelpHandler -= handler;
        }

        public virtual String HelpID
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public virtual void ShowHelp()
        {
            // Copying to a local makes the null test and the call use one delegate even if the
            // field changes in between.
            var tocheck = m_overrideHelpHandler;
            var override_args = new OverrideHelpArgs();
            // Every attached handler gets the same args object, so the default help shows only if
            // Handled is still false after the last handler runs.
            if (tocheck != null)
                tocheck(this, override_args);

            if (!override_args.Handled)
                NWHelp.ShowHelp(this);
        }

        /// <summary>
        /// These base versions report false, meaning nothing was shown; subclasses can override
        /// them.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool TryShowHelpForHighlight() { return false; }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool TryShowHelpAtScreenPoint(Point screenPos) { return false; }

        public static bool IgnoreHelpRequest
        {
            // Stored in NWHelp, so it is shared by every MFCHelp instead of being kept per
            // instance.
            [return: MarshalAs(UnmanagedType.U1)] get { return NWHelp.IgnoreHelpRequest; }
            [param: MarshalAs(UnmanagedType.U1)] set { NWHelp.IgnoreHelpRequest = value; }
        }

        // Attributes
        public virtual String HelpFile
        {
            get
            {
                return m_helpfile;
            }
            set
            {
                m_helpfile = value;
            }
        }

        // Constructors
        public MFCHelp()
        {
            m_overrideHelpHandler = null;
            // An empty id rather than null; the other constructor stores help_id as given, null
            // included.
            m_id = string.Empty;
            // Both constructors start from one static default; the HelpFile setter changes only
            // this instance.
            m_helpfile = ms_default_helpfile;
        }

        public MFCHelp(String help_id)
        {
            m_overrideHelpHandler = null;
            m_id = help_id;
            m_helpfile = ms_default_helpfile;
        }

        // Attributes
        private OverrideHelpHandler m_overrideHelpHandler;
        private String m_id;
        private String m_helpfile;
        private static String ms_default_helpfile = "placeholder.hlp";
    }
}
