/*
 * Holds grouping state for a GroupTree of the Layer kind and releases its native group handles
 * along with the base tree. The constructor sets up three name-keyed dictionaries of
 * NwcGroupHandle, for categories, families and types, and keeps the Revit document. Dispose first
 * disposes every stored handle and then always reaches the base Dispose. OwnerState pairs a
 * GroupTree with a flag saying whether something should be parented to it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace ZalneRex 
{
    public partial class LayerGroupTree : GroupTree
    {
        /// <summary>
        /// Iterates in key order under the default string comparer; a null value is allowed and is
        /// skipped on release.
        /// </summary>
        private SortedDictionary<string, NwcGroupHandle> m_categories;
        private SortedDictionary<string, NwcGroupHandle> m_families;
        private SortedDictionary<string, NwcGroupHandle> m_types;
        private Document m_doc;

        public LayerGroupTree(Element element, Document doc)
          : base(element, GroupTreeType.Layer)
        {
            // Stays false if a dictionary allocation throws, so the finally block knows
            // construction did not finish.
            bool constructed = false;
            try
            {
                m_categories = new SortedDictionary<string, NwcGroupHandle>();
                m_families = new SortedDictionary<string, NwcGroupHandle>();
                m_types = new SortedDictionary<string, NwcGroupHandle>();
                m_doc = doc;
                constructed = true;
            }
            finally
            {
                // The caller never receives a half-built object, so the base part set up by the
                // base constructor is released here.
                if (!constructed)
                    base.Dispose(true);
            }
        }

        /// <summary>
        /// Disposes types, then families, then categories; each dictionary is set to null
        /// afterwards, so a second call finds nothing to release.
        /// </summary>
        void ReleaseGroups()
        {
            if (m_types != null)
            {
                foreach (KeyValuePair<string, NwcGroupHandle> entry in m_types)
                {
                    if (entry.Value != null)
                        entry.Value.Dispose();
                }
                m_types = null;
            }
            if (m_families != null)
            {
                foreach (KeyValuePair<string, NwcGroupHandle> entry in m_families)
                {
                    if (entry.Value != null)
                        entry.Value.Dispose();
                }
                m_families = null;
            }
            if (m_categories != null)
            {
                foreach (KeyValuePair<string, NwcGroupHandle> entry in m_categories)
                {
                    if (entry.Value != null)
                        entry.Value.Dispose();
                }
                m_categories = null;
            }
        }

        /// <summary>
        /// The attribute lets the try/finally below run even for corrupted-state exceptions raised
        /// inside native handle release.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            try
            {
                ReleaseGroups();
            }
            finally
            {
                // In a finally block so the base tree is released even if disposing one of the
                // group handles throws.
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// Only stores the owner and the parenting flag; disposing it releases nothing.
    /// </summary>
    internal class OwnerState : IDisposable
    {
        private GroupTree m_owner;
        private bool m_parent_to_owner;

        public OwnerState(GroupTree owner, [MarshalAs(UnmanagedType.U1)] bool parentTo)
        {
            m_owner = owner;
            m_parent_to_owner = parentTo;
        }

        public GroupTree Owner()
        {
            return m_owner;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool ShouldBeParentedTo()
        {
            return m_parent_to_owner;
        }

        /// <summary>
        /// IDisposable interface implementation.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }
        /// <summary>
        /// IDisposable interface implementation.
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) does nothing here, but a derived class can override it.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
