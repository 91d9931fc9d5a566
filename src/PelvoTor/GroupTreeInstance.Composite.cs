using Autodesk.Revit.DB;
using ZalneRex;

namespace PelvoTor
{
    partial class GroupTreeInstance
    {
        /// <summary>
        /// The transform goes on the instance itself, which is not shared; the geometry goes into a
        /// composite child, which later instances of the same symbol share.
        /// </summary>
        unsafe void SetTransform(Transform transform)
        {
            LcNwcTransform cell;
            cell.data_object = NwTransforms.Create(transform);
            m_instance.SetTransform(&cell);
            Module1.LiNwcAttributeDestroy(cell.data_object);
            m_composite = new GroupTree(m_element, GroupTreeType.TreeNormal);
            m_instance.m_groups.Insert(0, m_composite);
        }

        /// <summary>
        /// A geometry node of the material under the composite, with its stream open.
        /// </summary>
        unsafe NwGeom AddGeometryInternal(MaterialData material)
        {
            NwGeom geom = new NwGeom(material);
            LcNwcNode cell;
            cell.data_object = geom.Node();
            m_composite.m_geoms.Add(new NodeHandle(&cell));
            return geom;
        }
    }
}
