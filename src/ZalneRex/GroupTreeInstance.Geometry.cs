using System;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;

namespace ZalneRex
{
    internal partial class GroupTreeInstance
    {
        /// <summary>
        /// The transform goes on the instance group. Its geometry then goes into a composite
        /// child group, the first child, which copies of the same symbol can share.
        /// </summary>
        public unsafe void SetTransform(Transform transform)
        {
            LcNwcTransform cell;
            cell.data_object = Module1.CreateTransform(transform);
            m_instance.SetTransform(&cell);
            Module1.LiNwcAttributeDestroy(cell.data_object);
            if (m_composite == null || m_composite == m_instance)
            {
                GroupTree composite = new GroupTree(null, GroupTreeType.Default);
                composite.AddToLevel(false);
                if (m_composite == m_instance)
                {
                    // Geometry already gathered stays with the instance; new geometry goes below.
                    composite.m_geoms.AddRange(m_instance.m_geoms);
                    m_instance.m_geoms.Clear();
                }
                m_instance.m_groups.Insert(0, composite);
                m_composite = composite;
            }
        }

        /// <summary>
        /// A geometry node of the material, with its stream open, added to the composite.
        /// </summary>
        private unsafe NwGeom* AddGeometryInternal(MaterialData material)
        {
            NwGeom* geom = Module1.NwGeomCreate(material);
            LcNwcNode node;
            node.data_object = geom->node;
            m_composite.m_geoms.Add(new NwcNodeHandle(&node));
            return geom;
        }
    }
}

/// <summary>
/// A geometry node and its open stream (16 bytes): the holder GeometryHolder owns.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct NwGeom
{
    public LcNwcNode__Handle* node;
    public LcNwcGeometryStream stream;
}

internal partial class Module1
{
    /// <summary>
    /// A new geometry node carrying the material's three attributes, with a stream opened on it.
    /// </summary>
    internal static unsafe NwGeom* NwGeomCreate(ZalneRex.MaterialData material)
    {
        NwGeom* geom = (NwGeom*)Module1.@new(16UL);
        geom->node = Module1.LiNwcGeometryCreate();
        if (material != null)
        {
            Module1.LiNwcNodeAddAttribute(geom->node, material.Material()->data_object);
            Module1.LiNwcNodeAddAttribute(geom->node, material.AdskMaterial()->data_object);
            Module1.LiNwcNodeAddAttribute(geom->node, material.Properties()->data_object);
        }
        geom->stream.data_object = Module1.LiNwcGeometryOpenStream(geom->node);
        return geom;
    }

    internal static unsafe LcNwcGeometryStream* NwGeomGetStream(NwGeom* geom)
    {
        return &geom->stream;
    }

    internal static unsafe void NwGeomClose(NwGeom* geom)
    {
        if (geom->stream.data_object != null)
        {
            Module1.LiNwcGeometryCloseStream(geom->node, geom->stream.data_object);
            geom->stream.data_object = null;
        }
    }

    internal static unsafe void NwGeomDestroy(NwGeom* geom)
    {
        NwGeomClose(geom);
        LiNwcNodeDestroy(geom->node);
        geom->node = null;
    }

    /// <summary>
    /// A transform attribute from the host's transform: the basis vectors as the rotation rows,
    /// then the origin.
    /// </summary>
    internal static unsafe LcNwcAttribute__Handle* CreateTransform(Autodesk.Revit.DB.Transform t)
    {
        double* m = stackalloc double[16] {
            t.BasisX.X, t.BasisX.Y, t.BasisX.Z, 0,
            t.BasisY.X, t.BasisY.Y, t.BasisY.Z, 0,
            t.BasisZ.X, t.BasisZ.Y, t.BasisZ.Z, 0,
            t.Origin.X, t.Origin.Y, t.Origin.Z, 1 };
        return Module1.LiNwcTransformCreate(m);
    }

    /// <summary>
    /// Joins class-name parts with "/", leaving out null or empty parts.
    /// </summary>
    internal static string JoinNames(string first, string second)
    {
        if (String.IsNullOrEmpty(first))
            return second ?? "";
        if (String.IsNullOrEmpty(second))
            return first;
        return first + "/" + second;
    }
}

internal static unsafe partial class NwcNative
{
    /// <summary>
    /// The view's environment as an asset named after the view, holding its display style.
    /// </summary>
    internal static LcOglProteinAsset* CreateEnvironmentAsset(Autodesk.Revit.DB.View3D view)
    {
        LcNwcAutodeskAsset__Handle* asset;
        fixed (char* name = view.Name)
            asset = Module1.LiNwcAutodeskAssetCreate(name);
        ZalneRex.NwProperties.AddString((LcNwcAttribute__Handle*)asset, "Display Style", "lcldrevit_display_style", view.DisplayStyle.ToString());
        return (LcOglProteinAsset*)asset;
    }
}
