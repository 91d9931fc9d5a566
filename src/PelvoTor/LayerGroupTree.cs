/*
 * Extends GroupTree as a layer node that owns two sorted maps of native groups, one for categories
 * and one for types. Construction and disposal ensure the base tree is disposed even when the
 * derived part fails. Every NativeGroup held in either map is disposed along with the tree, on
 * both dispose paths.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace PelvoTor
{
    partial class LayerGroupTree : GroupTree
    {
        /// <summary>
        /// Keyed by string and kept in key order; each value is disposed by ReleaseGroups.
        /// </summary>
        private SortedDictionary<string, NativeGroup> m_categories;
        private SortedDictionary<string, NativeGroup> m_types;
        private Autodesk.Revit.DB.Document m_doc;

        public LayerGroupTree(Autodesk.Revit.DB.Element element, Autodesk.Revit.DB.Document doc)
            : base(element, GroupTreeType.ELEMENT_LAYER)
        {
            // If any step below throws, gotComplete stays false and the finally block disposes the
            // base part, since the caller never receives the object to dispose.
            bool gotComplete = false;
            try
            {
                m_categories = new SortedDictionary<string, NativeGroup>();
                m_types = new SortedDictionary<string, NativeGroup>();
                m_doc = doc;

                gotComplete = true;
            }
            finally
            {
                if (!gotComplete)
                    base.Dispose(true);
            }
        }

        #region Dispose

        private void Destroy()
        {
            ReleaseGroups();
        }

        private void ReleaseGroups()
        {
            if (m_types != null)
            {
                foreach (NativeGroup group in m_types.Values)
                {
                    if (group != null)
                    {
                        group.Dispose();
                    }
                }
                if (m_types is IDisposable)
                    (m_types as IDisposable).Dispose();
                // Each map is set to null after its groups are disposed, so a repeated call skips
                // it.
                m_types = null;
            }

            if (m_categories != null)
            {
                foreach (NativeGroup group in m_categories.Values)
                {
                    if (group != null)
                    {
                        group.Dispose();
                    }
                }
                if (m_categories is IDisposable)
                    (m_categories as IDisposable).Dispose();
                m_categories = null;
            }

        }
        #endregion


        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool explicitDispose)
        {
            if (explicitDispose)
            {
                try
                {
                    Destroy();
                }
                finally
                {
                    // The base is disposed in finally, so it still runs if releasing the groups
                    // throws.
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    // This path releases the same groups as the explicit one but passes false to
                    // the base.
                    ReleaseGroups();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
