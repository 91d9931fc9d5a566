using System.Collections.Generic;
using Autodesk.Revit.DB;

using ZalneRex;

namespace PelvoTor
{
    // GroupTreeInstance contains a set of GroupTree objects. A GroupTree can be shared so transform and id cannot be stored in the group
    // Transform and extra name don't need to be stored in the node becuase no other attributes are expected
    // The guid is however and because that is shared between GroupTrees it can be stored at this level
    partial class GroupTreeInstance
    {
        private Autodesk.Revit.DB.Element m_element;
        private GroupTree m_instance;
        private GeometrySet m_geoms;
        /// <summary>
        /// Without a transform it is the instance itself; SetTransform sets it to a new first
        /// child group.
        /// </summary>
        private GroupTree m_composite; // always 1st node in m_instance

        public GroupTreeInstance(Autodesk.Revit.DB.Element element, Autodesk.Revit.DB.Transform transform)
        {
            m_element = element;
            m_geoms = new GeometrySet();
            GroupTree instance = new GroupTree(element, GroupTreeType.ELEMENT_INSTANCE);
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
        /// When the composite is a child it counts as one group, so more than one group is needed.
        /// </summary>
        public bool HasItems()
        {
            if (m_composite.m_geoms.Count > 0)
                return true;
            if (m_composite != m_instance)
            {
                return m_instance.m_groups.Count > 1;
            }
            return m_instance.m_groups.Count > 0;
        }

        public string ElementName()
        {
            return m_instance.GetElementInfo().GetName();
        }

        public GroupTree Group()
        {
            return m_instance;
        }

        public void AddChild(GroupTreeInstance node)
        {
            m_instance.m_groups.Add(node.m_instance);
        }

        unsafe public LcNwcGeomStream__Handle* AddGeometry(MaterialData material)
        {
            NwGeom nw = null;
            // One geometry stream per material; repeated calls with the same material reuse the
            // stream.
            if (m_geoms.TryGetValue(material, ref nw) == false)
            {
                nw = AddGeometryInternal(material);
                m_geoms.Add(material, nw);
            }
            return nw.Stream();
        }

        /// <summary>
        /// Shallow-destroys every child except the composite, which is put back.
        /// </summary>
        public void ClearChildren()
        {
            GroupTree compositeKeep = null;
            if (m_composite != m_instance)
            {
                foreach (GroupTree item in m_instance.m_groups)
                {
                    if (item != m_composite)
                        continue;
                    compositeKeep = item;
                    break;
                }
            }

            foreach (GroupTree item in m_instance.m_groups)
            {
                if (item != compositeKeep)
                    item.DestroyShallow();
            }

            m_instance.m_groups.Clear();

            if (compositeKeep != null)
                m_instance.m_groups.Add(compositeKeep);
        }

        /// <summary>
        /// Shares the child list of inst without copying it. inst must have at least one child,
        /// because the first child becomes the composite.
        /// </summary>
        public void SetContent(GroupTreeInstance inst)
        {
            List<GroupTree> items = inst.m_instance.m_groups;
            m_instance.m_groups.Clear();
            m_instance.m_groups.InsertRange(0, items);
            m_composite = m_instance.m_groups[0];
        }

        public void Close()
        {
            if (m_geoms != null)
            {
                m_geoms.Dispose();
                m_geoms = null;
            }
        }

        public void CleanUp()
        {
            Close();
            // The composite is disposed on its own only when it is a child and not the instance.
            if (m_composite != null && m_composite != m_instance)
            {
                m_composite.Dispose();
                m_composite = null;
            }

            if (m_instance != null)
            {
                m_instance.Dispose();
                m_instance = null;
            }
        }
    }
}
