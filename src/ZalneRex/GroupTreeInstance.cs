/*
 * Joins one element's GroupTree of type Instance with native geometry holders kept per material.
 * AddGeometry gives a geometry stream for a material and creates and stores the holder on first
 * use, so each material maps to one holder. m_composite is the tree that takes the element's own
 * geometry: the instance tree itself when no transform is given, otherwise whatever SetTransform
 * or SetContent assigns. Close closes and disposes every holder; CleanUp then also disposes the
 * composite and instance trees.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace ZalneRex
{
    internal partial class GroupTreeInstance : IDisposable
    {
        private Element m_element;
        private Dictionary<MaterialData, GeometryHolder> m_geoms;
        private GroupTree m_instance;
        private GroupTree m_composite;

        /// <summary>
        /// With a null transform the composite is the instance tree itself; otherwise SetTransform
        /// is left to set m_composite.
        /// </summary>
        public GroupTreeInstance(Element element, Transform transform)
        {
            m_element = element;
            m_geoms = new Dictionary<MaterialData, GeometryHolder>();
            GroupTree instance = new GroupTree(element, GroupTreeType.Instance);
            m_instance = instance;
            if (transform != null)
            {
                SetTransform(transform);
            }
            else
            {
                m_composite = instance;
            }
        }

        /// <summary>
        /// When the composite is a separate child it is left out of the count: if the instance's
        /// only child is the composite, this returns false unless the composite holds geometry.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean HasItems()
        {
            if (this.m_composite.m_geoms.Count > 0)
            {
                return true;
            }
            GroupTree mInstance = this.m_instance;
            if (this.m_composite != mInstance)
            {
                return mInstance.m_groups.Count > 1;
            }
            return mInstance.m_groups.Count > 0;
        }

        public String ElementName()
        {
            return this.m_instance.GetElementInfo().GetName();
        }

        public GroupTree Group()
        {
            return this.m_instance;
        }

        /// <summary>
        /// The other node's tree is added by reference, so both instances point at the same object.
        /// </summary>
        public void AddChild(GroupTreeInstance node)
        {
            this.m_instance.m_groups.Add(node.m_instance);
        }

        /// <summary>
        /// A later call with the same material key returns the stream of the holder created the
        /// first time.
        /// </summary>
        public unsafe LcNwcGeometryStream* AddGeometry(MaterialData material)
        {
            GeometryHolder holder = null;
            if (!this.m_geoms.TryGetValue(material, out holder))
            {
                holder = new GeometryHolder(this.AddGeometryInternal(material));
                this.m_geoms.Add(material, holder);
            }
            return holder.Stream();
        }

        /// <summary>
        /// Only the composite child, if it is one, survives. Children [composite, A, B] lead to
        /// DestroyShallow on A and B and a list of just [composite]. If the composite is the
        /// instance itself, every child is shallow-destroyed and the list ends empty.
        /// </summary>
        public void ClearChildren()
        {
            GroupTree kept = null;
            GroupTree mComposite = this.m_composite;
            GroupTree mInstance = this.m_instance;
            if (mInstance != mComposite)
            {
                foreach (GroupTree current in mInstance.m_groups)
                {
                    if (current == mComposite)
                    {
                        kept = current;
                        break;
                    }
                }
            }
            foreach (GroupTree current in mInstance.m_groups)
            {
                if (current != kept)
                {
                    current.DestroyShallow();
                }
            }
            mInstance.m_groups.Clear();
            if (kept != null)
            {
                mInstance.m_groups.Add(kept);
            }
        }

        /// <summary>
        /// The other instance's child trees are put in by reference, not copied, and the first one
        /// becomes the composite. The source must have at least one child, or indexing [0] throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void SetContent(GroupTreeInstance inst)
        {
            List<GroupTree> shared = inst.m_instance.m_groups;
            this.m_instance.m_groups.Clear();
            this.m_instance.m_groups.InsertRange(0, shared);
            this.m_composite = this.m_instance.m_groups[0];
        }

        /// <summary>
        /// Each holder is closed before it is disposed; the dictionary is then emptied, so a later
        /// AddGeometry builds new holders.
        /// </summary>
        public void Close()
        {
            foreach (var val in this.m_geoms)
            {
                val.Value.Close();
                GeometryHolder holder = val.Value;
                if (holder != null)
                {
                    holder.Dispose();
                }
            }
            this.m_geoms.Clear();
        }

        /// <summary>
        /// Holders are closed first. The composite is disposed on its own only when it is not the
        /// instance tree, so the same tree is not disposed twice here.
        /// </summary>
        public void CleanUp()
        {
            this.Close();
            GroupTree mComposite = this.m_composite;
            if (mComposite != null)
            {
                GroupTree mInstance = this.m_instance;
                if (mComposite != mInstance)
                {
                    mComposite.Dispose();
                    this.m_composite = null;
                }
            }
            GroupTree instance = this.m_instance;
            if (instance != null)
            {
                instance.Dispose();
                this.m_instance = null;
            }
        }

        /// <summary>
        /// Does nothing; the trees and holders are released only through Close and CleanUp.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
