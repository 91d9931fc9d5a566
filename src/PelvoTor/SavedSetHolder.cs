/*
 * Owns a native saved-set handle together with its path name and destroys the handle when
 * disposed. ItemSet is a plain collection of GroupTree nodes labelled with a set type and a
 * saved-set name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

using Autodesk.Revit.DB;

namespace PelvoTor {
    unsafe class SavedSetHolder : IDisposable {
        string m_set_pathname;
        /// <summary>
        /// Set to null by Dispose, after which GetHandle returns null.
        /// </summary>
        LcNwcSavedSet__Handle* m_set_handle;

        public SavedSetHolder(LcNwcSavedSet__Handle* handle, string pathName) {
            m_set_pathname = pathName;
            m_set_handle = handle;
        }

        void DestroyHandle() {
            Module1.LiNwcSavedSetDestroy(m_set_handle);
            GC.KeepAlive(this);
        }

        #region IDisposable
#pragma warning disable CS3002, CS3005

        /// <summary>
        /// Both branches destroy the handle and then clear it, so a second Dispose destroys
        /// nothing.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing) {
            if (m_set_handle == null)
                return;
            if (disposing) {
                //dispose managed state(managed objects).
                Module1.LiNwcSavedSetDestroy(m_set_handle);
                GC.KeepAlive(this);
            } else {
                //clean up unmanaged state(unmanaged objects).
                FinalizeHandle();
            }
            m_set_handle = null;
        }

        public void Dispose() {
            // Do not change this code. Put clean-up code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void FinalizeHandle() {
            Module1.LiNwcSavedSetDestroy(m_set_handle);
            GC.KeepAlive(this);
        }

#pragma warning restore CS3002, CS3005
        #endregion IDisposable

        /// <summary>
        /// The holder keeps ownership, so callers must not destroy the returned handle.
        /// </summary>
        public LcNwcSavedSet__Handle* GetHandle() {
            return m_set_handle;
        }

        public String Name() { return m_set_pathname; }
    }

    /// <summary>
    /// Items are kept in the order added; duplicates are not checked.
    /// </summary>
    class ItemSet {
        /// <summary>
        /// None, Container, Layer or System; fixed at construction.
        /// </summary>
        public enum SetType { None, Container, Layer, System };
        SetType m_type;
        String m_saved_set_name;
        List<GroupTree> m_items;

        public ItemSet(SetType type, String savedSetName) {
            m_type = type;
            m_saved_set_name = savedSetName;
            m_items = new List<GroupTree>();
        }

        public void Add(GroupTree n) {
            m_items.Add(n);
        }

        public SetType Type() { return m_type; }
        public String SetName() { return m_saved_set_name; }
        public List<GroupTree> Items() { return m_items; }
    }
}
