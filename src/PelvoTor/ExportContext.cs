/*
 * Receives Revit's model-export callbacks and turns the walked geometry into a tree of GroupTree
 * nodes appended to the caller's list. A stack of GroupTreeInstance holds the open element and
 * instance nodes. Each Begin pushes; each End pops and either attaches a node that received
 * geometry to its parent (or, at the bottom of the stack, to the output list) or cleans it up.
 * Instances of one symbol reuse the first walked content through a cache keyed by symbol id. The
 * current material is set by OnMaterial and reset at each element and instance start, and
 * CreateGeomStream stamps it onto new geometry.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using ZalneRex;

namespace PelvoTor
{
    unsafe partial class ExportContext : IModelExportContext, IDisposable
    {
        Document m_document;
        List<GroupTree> m_pGroups;
        bool m_exportBoundingBox;
        bool m_exportAxes;
        /// <summary>
        /// Id of the material last applied, used to skip repeated material nodes; invalid means the
        /// default material.
        /// </summary>
        ElementId m_currentMaterialId;
        MaterialData m_currentMaterial;
        /// <summary>
        /// Open element and instance nodes; the top receives geometry and the bottom is a top-level
        /// element.
        /// </summary>
        Stack<GroupTreeInstance> m_nodeStack;
        /// <summary>
        /// Walked content per symbol id, reused for later instances of the same symbol.
        /// </summary>
        Dictionary<ElementId, GroupTreeInstance> m_instanceData;
        /// <summary>
        /// Per graphics style id, whether its geometry is skipped; filled lazily by
        /// TestGraphicsStyle.
        /// </summary>
        Dictionary<ElementId, bool> m_stylesToSkip;
        /// <summary>
        /// True while the instance on top of the stack is reusing cached content, so OnInstanceEnd
        /// does not cache it again.
        /// </summary>
        bool m_usingExisting;

        public ExportContext(Document document, List<GroupTree> groups)
        {
            m_document = document;
            m_pGroups = groups;
            m_nodeStack = new Stack<GroupTreeInstance>();
            m_instanceData = new Dictionary<ElementId, GroupTreeInstance>();
            m_stylesToSkip = new Dictionary<ElementId, bool>();
            LcIFCRCEParameters* parameters = ExporterStates.GetParameters();
            // Both flags are read once here, so parameter changes during an export have no effect.
            m_exportBoundingBox = Module1.ExportBoundingBox(parameters);
            m_exportAxes = Module1.ExportAxes(parameters);
            ClearMaterials();
            GC.KeepAlive(this);
        }

		void DisposeManaged() { }

		#region IDisposable
#pragma warning disable CS3002, CS3005

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
            	//dispose managed state(managed objects).
            	DisposeManaged();
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put clean-up code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

#pragma warning restore CS3002, CS3005
		#endregion IDisposable

		public virtual bool Start()
        {
            // Returning false from Start makes Revit abandon the export, which happens when the
            // document or the output list is null.
            if (m_document != null && m_pGroups != null)
            {
                return true;
            }
            return false;
        }

        public virtual void Finish()
        {
            // Cached instances are disposed at the end of the export, after they have been
            // attached to their parents.
            foreach (var node in m_instanceData)
            {
                if (node.Value is IDisposable)
                    ((IDisposable)node.Value).Dispose();
            }
        }

        public virtual bool IsCanceled()
        {
            // The export stops as soon as the shared progress object says not to keep going.
            return !ExporterStates.GetProgress().GetKeepGoing();
        }

        /// <summary>
        /// Maps export scale to a detail level of 8 plus one step per halving: scale 8 gives 10,
        /// scale 0.25 gives 7, scale 1 stays 8; result is clamped to 0..15, a scale of 0 or less
        /// giving 0.
        /// </summary>
        public virtual RenderNodeAction OnViewBegin(ViewNode node)
        {
            int index = 8;
            double scale = Module1.ExportScale(ExporterStates.GetParameters());

            if (scale > 2.0)
            {
                do
                {
                    scale *= 0.5;
                    ++index;
                } while (scale > 2.0);
            }

            if (scale < 0.5)
            {
                do
                {
                    scale *= 2.0;
                    --index;
                } while (scale < 0.5 && index >= 0);
            }

            if (index < 0)
            {
                index = 0;
            }
            else
            {
                index = (index <= 15 ? index : 15);
            }
            // Revit uses this level when tessellating. With the default scale of 1 no loop runs
            // and 8 is kept.
            node.LevelOfDetail = index;
            GC.KeepAlive(this);
            return RenderNodeAction.Proceed;
        }

        public virtual void OnViewEnd(ElementId elementId)
        {
        }

        public virtual RenderNodeAction OnElementBegin(ElementId elementId)
        {
            Element el = m_document.GetElement(elementId);

            // A node is pushed even for a null element so the pop in OnElementEnd stays paired
            // with it.
            GroupTreeInstance new_group = new GroupTreeInstance(el, null);
            m_nodeStack.Push(new_group);

            // Each element starts with the default material, so none carries over from the
            // previous element.
            ClearMaterials();

            return el == null ? RenderNodeAction.Skip : RenderNodeAction.Proceed;
        }

        public virtual void OnElementEnd(ElementId elementId)
        {
            GroupTreeInstance ginstance = m_nodeStack.Pop();

            if (ginstance.HasItems())
            {
                // An empty stack means this was a top-level element, so its group joins the output
                // list. Nested elements go to the node below.
                if (m_nodeStack.Count == 0)
                {
                    m_pGroups.Add(ginstance.Group());
                }
                else
                {
                    m_nodeStack.Peek().AddChild(ginstance);
                }

                ginstance.Close();
            }
            else
            {
                // Nodes that received no geometry are cleaned up instead of being added anywhere.
                ginstance.CleanUp();
            }
        }

        public virtual RenderNodeAction OnFaceBegin(FaceNode node)
        {
            if (node != null)
            {
                if (!m_exportBoundingBox || !m_exportAxes)
                {
                    var face = node.GetFace();
                    if (face != null)
                    {
                        ElementId graphicsStyleId = face.GraphicsStyleId;
                        return TestGraphicsStyle(graphicsStyleId);
                    }
                }
            }
            return RenderNodeAction.Proceed;
        }

        public virtual void OnFaceEnd(FaceNode node)
        {
        }

        public virtual RenderNodeAction OnInstanceBegin(InstanceNode node)
        {
            ElementId symbolId = node.GetSymbolGeometryId().SymbolId;
            Element el = m_document.GetElement(symbolId);
            if (el == null)
            {
                // An instance whose symbol element cannot be found clears the enclosing node's
                // children.
                m_nodeStack.Peek().ClearChildren();
            }

            var instanceXform = node.GetTransform();
            GroupTreeInstance ginstance = new GroupTreeInstance(el, instanceXform);
            m_nodeStack.Push(ginstance);

            GroupTreeInstance cached;
            // On a cache hit the new node takes the cached content under its own transform. Skip
            // stops Revit from walking the symbol's geometry again.
            if (m_instanceData.TryGetValue(symbolId, out cached))
            {
                ginstance.SetContent(cached);
                m_usingExisting = true;
                return RenderNodeAction.Skip;
            }

            ClearMaterials();

            m_usingExisting = false;
            return RenderNodeAction.Proceed;
        }

        public virtual void OnInstanceEnd(InstanceNode node)
        {
            ElementId symbolId = node.GetSymbolGeometryId().SymbolId;
            Element el = m_document.GetElement(symbolId);
            var ginstance = m_nodeStack.Pop();
            // Only instances that received geometry are attached. Among those, only freshly walked
            // ones with a real symbol element are cached. A reused one is already in the cache.
            if (ginstance.HasItems())
            {
                m_nodeStack.Peek().AddChild(ginstance);
                ginstance.Close();
                if (!m_usingExisting)
                {
                    if (el != null)
                    {
                        m_instanceData.Add(symbolId, ginstance);
                    }
                }
            }
            else
            {
                ginstance.CleanUp();
            }
            // The enclosing instance, if any, is being walked, not reused.
            m_usingExisting = false;
        }

        public virtual RenderNodeAction OnLinkBegin(LinkNode node)
        {
            return RenderNodeAction.Skip;
        }

        public virtual void OnLinkEnd(LinkNode node)
        {
        }

        public virtual void OnLight(LightNode node)
        {
        }

        public virtual void OnRPC(RPCNode node)
        {
        }

        public virtual void OnMaterial(MaterialNode node)
        {
            ElementId materialId = node.MaterialId;

            // Repeated material nodes with the same id change nothing.
            if (materialId != m_currentMaterialId)
            {
                Material material = null;

                if (materialId != ElementId.InvalidElementId)
                {
                    material = GetMaterial(materialId);

                    // An id that does not resolve to a Material is treated as no material, so the
                    // default material is used and recorded as the invalid id.
                    if (material == null)
                    {
                        materialId = ElementId.InvalidElementId;
                    }
                }

                m_currentMaterialId = materialId;

                var state_set = ExporterStates.GetStates();
                var state = state_set.GetLcMaterial(material);
                m_currentMaterial = state;

                // The first use of a material creates its shared export material; later uses find
                // it through GetLcMaterial.
                if (state == null)
                {
                    m_currentMaterial = state_set.CreateLcMaterial(material);
                }
            }
        }

        public virtual RenderNodeAction OnCurve(CurveNode node)
        {
            if (node != null)
            {
                // Curves are filtered only when axes are off; TestGraphicsStyle then also drops
                // Box curves if bounding boxes are off.
                if (!m_exportAxes)
                {
                    var curve = node.GetCurve();
                    if (curve != null)
                    {
                        ElementId graphicsStyleId = curve.GraphicsStyleId;
                        return TestGraphicsStyle(graphicsStyleId);
                    }
                }
            }
            return RenderNodeAction.Proceed;
        }

        public virtual RenderNodeAction OnPolyline(PolylineNode node)
        {
            if (node != null)
            {
                if (!m_exportAxes)
                {
                    var polyline = node.GetPolyline();
                    if (polyline != null)
                    {
                        ElementId graphicsStyleId = polyline.GraphicsStyleId;
                        return TestGraphicsStyle(graphicsStyleId);
                    }
                }
            }
            return RenderNodeAction.Proceed;
        }

        public virtual RenderNodeAction OnPoint(PointNode node)
        {
            return RenderNodeAction.Skip;
        }

        public virtual void OnText(TextNode node)
        {
        }

        void ClearMaterials()
        {
            m_currentMaterialId = ElementId.InvalidElementId;
            var state_set = ExporterStates.GetStates();
            // The material state for null serves as the default material.
            m_currentMaterial = state_set.GetLcMaterial(null);
        }

        Material GetMaterial(ElementId id)
        {
            if (ElementId.InvalidElementId == id)
            {
                return null;
            }

            return m_document.GetElement(id) as Material;
        }

        RenderNodeAction TestGraphicsStyle(ElementId graphicsStyleId)
        {
            bool skip = false;

            // Each style is looked up once; the result, including a null style counted as not
            // skipped, is cached.
            if (!m_stylesToSkip.TryGetValue(graphicsStyleId, out skip))
            {
                Autodesk.Revit.DB.GraphicsStyle graphicsStyle = (Autodesk.Revit.DB.GraphicsStyle)m_document.GetElement(graphicsStyleId);
                if (graphicsStyle != null)
                {
                    string subCategoryName = graphicsStyle.GraphicsStyleCategory.Name;
                    // Matching is on the exact subcategory names "Box" and "Axis". Box geometry is
                    // dropped when bounding boxes are off, and Axis geometry when axes are off.
                    if (subCategoryName == "Box" && !m_exportBoundingBox)
                    {
                        skip = true;
                    }
                    else if (subCategoryName == "Axis")
                    {
                        if (!m_exportAxes)
                        {
                            skip = true;
                        }
                    }
                }
                m_stylesToSkip.Add(graphicsStyleId, skip);
            }
            return skip ? RenderNodeAction.Skip : RenderNodeAction.Proceed;
        }

        Element GetElement(ElementId id)
        {
            return m_document.GetElement(id);
        }

        LcNwcGeometryStream* CreateGeomStream(LcNwcGeometryStream* stream)
        {
            // New geometry goes to the node on top of the stack and carries the current material.
            // The handle returned by AddGeometry is written into the stream's first eight bytes.
            var instance = m_nodeStack.Peek();
            var material = m_currentMaterial;
            *(Int64*)(stream) = (Int64)instance.AddGeometry(material);
            return stream;
        }
    }
}
