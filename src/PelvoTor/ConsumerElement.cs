/*
 * Models imported IFC entities as a tree of elements that carry properties, geometry and a
 * transform, and turns that tree into native scene groups. A caller creates the elements, links
 * them with SetParent and SetType, and feeds in geometry and transforms. AddToScene then builds
 * each group depth-first, attaching the children before it decides whether to keep the group.
 * TypeElement holds shared geometry that instances copy with their own transform, and the
 * subclasses change naming, child order, the layer flag, and whether childless groups are kept.
 * Each element owns its property set, its representations and its native node until Dispose
 * releases them.
 */
using System;
using System.Collections.Generic;

using Revit.IFC.Import.Core;

using Autodesk.Revit.DB;

namespace PelvoTor
{
   internal partial class ConsumerElement : IElement, IDisposable
   {
      unsafe public ConsumerElement(
              Int32 ifcId,
              string ifcGuid,
              string ifcEntityType,
              Int64 categoryId,
              bool isType,
              eHiddenObjectOption vis)
      {
         _visibility = vis;
         _ifcId = ifcId;
         _ifcGuid = ifcGuid;
         _entityType = ifcEntityType;
         _categoryId = categoryId;
         _isType = isType;
         _parent = null;
         _children = new List<ConsumerElement>();
         _props = new NwProperties(isType);
         _guid = null;
         _node = null;

         // Type objects are tagged only with a type GUID parameter, while instances get both their
         // IFC class and their GUID.
         if (_isType)
         {
            AddInternalParameter("Type IfcGUID", BuiltInParameter.IFC_TYPE_GUID, _ifcGuid);
         }
         else
         {
            AddInternalParameter("IfcClass", BuiltInParameter.INVALID, ifcEntityType);
            AddInternalParameter("IfcGUID", BuiltInParameter.IFC_GUID, _ifcGuid);
         }
      }

      /// <summary>
      /// Only the root goes straight into the scene; its descendants are added recursively through
      /// AddToNode into the group built for their parent. When Build returns null, this element and
      /// its whole subtree are skipped. A group that ends up with no children is kept only if
      /// CreateIfNoChildren allows it.
      /// </summary>
      unsafe public void AddToScene(LcNwcScene__Handle* scene)
      {
         LcNwcGroup__Handle* builtNode;
         if ((builtNode = Build()) != null)
         {
            foreach (ConsumerElement child in _children)
            {
               child.AddToNode(builtNode);
            }
            if (CreateIfNoChildren() || NativeMethods.LiNwcGroupGetNumChildren(builtNode) > 0)
            {
               NativeMethods.LiNwcSceneAddNode(scene, (LcNwcNode__Handle*)builtNode);
            }
         }
         // Keeps this object reachable until the native calls that use its handles have returned.
         GC.KeepAlive(this);
      }

      /// <summary>
      /// Frees the representations, the property set and the native node, setting each field to
      /// null so a second call does nothing. Children and the type object are not touched here.
      /// </summary>
      unsafe private void ReleaseResources()
      {
         if (_visuals != null)
         {
            foreach (Representation visual in _visuals)
            {
               visual?.Dispose();
            }
            _visuals.Clear();
            (_visuals as IDisposable)?.Dispose();
            _visuals = null;
         }
         if (_props != null)
         {
            _props.Dispose();
            _props = null;
         }
         if (_node != null)
         {
            NativeMethods.LiNwcNodeDestroy((LcNwcNode__Handle*)_node);
            _node = null;
         }
         GC.KeepAlive(this);
      }

      /// <summary>
      /// The name is cached after the first lookup, but a missing IfcName leaves the cache null, so
      /// the lookup runs again next time. SetName can preset the value.
      /// </summary>
      public virtual string GetName()
      {
         if (_name == null)
         {
            _name = _props.GetStringValue("IfcName");
         }
         return _name;
      }

      unsafe public LcNwcGuid__Handle* GetNwcGuid()
      {
         return _guid;
      }

      public Int32 GetId()
      {
         return _ifcId;
      }

      public string GetIfcGUID()
      {
         return _ifcGuid;
      }

      public string GetEntityTypeName()
      {
         return _entityType;
      }

      /// <summary>
      /// Priority is an assembly's predefined type, unless it is NotDefined, or it is UserDefined
      /// while an override exists. Next comes ObjectTypeOverride, then the linked type object's
      /// name, else null. Example: an IfcElementAssembly with UserDefined and override "Truss"
      /// yields "Truss", while predefined "Rafter" yields "Rafter" whatever the override.
      /// </summary>
      public string GetTypeName()
      {
         string predefinedType = null;
         if (_entityType == "IfcElementAssembly")
         {
            predefinedType = _props.GetStringValue("IfcPredefinedType");
         }
         String overrideObjTypeName = _props.GetStringValue("ObjectTypeOverride");
         if (predefinedType != null && predefinedType != "NotDefined")
         {
            if (predefinedType != "UserDefined" || overrideObjTypeName == null)
            {
               return predefinedType;
            }
         }
         if (overrideObjTypeName != null)
         {
            return overrideObjTypeName;
         }
         if (_typeObj != null)
         {
            return _typeObj.GetName();
         }
         return null;
      }

      public ConsumerElement GetTypeObj()
      {
         return _typeObj;
      }

      public ConsumerElement GetParent()
      {
         return _parent;
      }

      /// <summary>
      /// Removes the element from its old parent's list first, so it is never listed under two
      /// parents. The new parent must not be null.
      /// </summary>
      public void SetParent(ConsumerElement parent)
      {
         _parent?._children.Remove(this);
         _parent = parent;
         parent._children.Add(this);
      }

      public IEnumerable<ConsumerElement> GetChildren()
      {
         return _children;
      }

      /// <summary>
      /// Only the spatial-container GUID key falls back to its spelling without a space, so either
      /// spelling finds the value.
      /// </summary>
      public string GetPropertyString(string propertyName)
      {
         String val = _props.GetStringValue(propertyName);
         if (val == null && propertyName == "IfcSpatialContainer GUID")
         {
            return _props.GetStringValue("IfcSpatialContainerGUID");
         }
         return val;
      }

      public bool IsEntityType(string typeName)
      {
         return typeName == _entityType;
      }

      public bool IsTypeObj()
      {
         return _isType;
      }

      /// <summary>
      /// Regroups the common IFC properties first, then hands the processor to each representation.
      /// Elements without geometry do only the first step.
      /// </summary>
      public void Process(GeometryProcessor proc)
      {
         _props.CheckForCommonIFCProperties();

         if (_visuals != null)
         {
            foreach (Representation visual in _visuals)
            {
               visual.Process(proc);
            }
         }
      }

      /// <summary>
      /// Passing anything that is not a ConsumerElement stores null, which clears the type link.
      /// </summary>
      public virtual void SetType(IElement eleType)
      {
         _typeObj = eleType as ConsumerElement;
      }

      /// <summary>
      /// Keeps at most one direct representation. The first call creates it with no transform, and
      /// a later call replaces its geometry. When two or more representations already exist, the
      /// geometry is dropped.
      /// </summary>
      protected void SetGeometry(GeometryGroup geometry)
      {
         if (_visuals == null)
         {
            _visuals = new List<Representation>();
         }
         if (_visuals.Count == 0)
         {
            _visuals.Add(new Representation(geometry, null));
         }
         else if (_visuals.Count == 1)
         {
            _visuals[0].SetGeometry(geometry);
         }
      }

      /// <summary>
      /// Instances a type's geometry: each of the type's representations is copied with this
      /// transform and shares its geometry object. If a representation owned by the same type
      /// already has an almost equal transform, the method returns, so the same placement is never
      /// added twice. Arguments that are not a TypeElement are ignored.
      /// </summary>
      public virtual void SetGeometry(IElement geomInstEle, Transform transform)
      {
         TypeElement typeElement = geomInstEle as TypeElement;
         if (typeElement != null)
         {
            if (_visuals == null)
            {
               _visuals = new List<Representation>();
            }
            foreach (Representation visual in _visuals)
            {
               if (visual.GetGeometry().GetOwner() == geomInstEle && visual.GetTransform().AlmostEqual(transform))
               {
                  return;
               }
            }
            foreach (Representation visual in typeElement._visuals)
            {
               _visuals.Add(new Representation(visual.GetGeometry(), transform));
            }
         }
      }

      public virtual void SetGeometry(IList<GeometryObject> geoms)
      {
         if (geoms != null && geoms.Count != 0 && _visibility != eHiddenObjectOption.DontExport)
         {
            // Own geometry is rejected once the element is instanced, meaning it has one instance
            // representation or more than one representation. This keeps type geometry and own
            // geometry from doubling; DontExport elements and empty lists are also skipped.
            if (!(_visuals != null && _visuals.Count != 0 &&
               (_visuals.Count == 1 && _visuals[0].IsInstance() || _visuals.Count > 1)))        // instancing rule
            {
               GeometryGroup geometry = new GeometryGroup(this, geoms);

               SetGeometry(geometry);
            }
         }
      }

      /// <summary>
      /// Multiplies the new transform in front of an existing non-identity one, so repeated calls
      /// stack placements. For example, a site offset applied after a local placement yields site ×
      /// local. An unset or identity transform is simply replaced.
      /// </summary>
      public virtual void SetTransform(Transform transform)
      {
         if (_transform != null && !_transform.IsIdentity)
         {
            _transform = transform.Multiply(_transform);
         }
         else
         {
            _transform = transform;
         }
      }

      public virtual void AddParameter(int parameterSetId, string parameterName, ElementId parameterValue)
      {
         //nop
      }

      /// <summary>
      /// The default keeps empty groups; CollectionElement overrides it so that childless
      /// collections are dropped.
      /// </summary>
      protected virtual bool CreateIfNoChildren()
      {
         return true;
      }

      protected void SetName(string name)
      {
         _name = name;
      }

      unsafe protected void SetNwcGuid(LcNwcGuid__Handle* guid)
      {
         _guid = guid;
      }

      protected NwProperties GetProperties()
      {
         return _props;
      }

      /// <summary>
      /// Sorts in place, which sets the order in which AddToNode later visits the children and so
      /// the order of the native tree.
      /// </summary>
      protected void SortChildren(Comparison<ConsumerElement> comparison)
      {
         _children.Sort(comparison);
      }

      /// <summary>
      /// Performs the same build-and-attach step as AddToScene, but adds the result into the
      /// parent's group, so the native tree mirrors _children.
      /// </summary>
      unsafe private void AddToNode(LcNwcGroup__Handle* node)
      {
         LcNwcGroup__Handle* builtNode;
         if ((builtNode = Build()) != null)
         {
            foreach (ConsumerElement child in _children)
            {
               child.AddToNode(builtNode);
            }
            if (CreateIfNoChildren() || NativeMethods.LiNwcGroupGetNumChildren(builtNode) > 0)
            {
               NativeMethods.LiNwcGroupAddNode(node, (LcNwcNode__Handle*)builtNode);
            }
         }
         GC.KeepAlive(this);
      }

      /// <summary>
      /// A lone representation on a childless element attaches directly to the node; otherwise each
      /// representation attaches as its own item beside any children. The method expects _visuals
      /// to be non-null.
      /// </summary>
      unsafe private void BuildVisuals()
      {
         Int32 size = _visuals.Count;
         foreach (Representation visual in _visuals)
         {
            if (_children.Count <= 0 && size <= 1)
            {
               visual.AttachDirect(_node, _transform);
            }
            else
            {
               visual.AttachTo(_node, _transform);
            }
         }
      }

      /// <summary>
      /// Uses an ordinal comparison, so names sort by character code and a null name sorts before
      /// any non-null name.
      /// </summary>
      protected static int CompareByName(ConsumerElement a, ConsumerElement b)
      {
         return String.CompareOrdinal(a.GetName(), b.GetName());
      }

      #region IDisposable Members

      /// <summary>
      /// The disposing flag is not consulted; every call releases the same resources.
      /// </summary>
      protected virtual void Dispose(bool disposing)
      {
         ReleaseResources();
      }

      public void Dispose()
      {
         Dispose(true);

         GC.SuppressFinalize(this);
      }

      #endregion

      protected string _name;
      protected NwProperties _props;
      protected List<Representation> _visuals;

      // Data
      private eHiddenObjectOption _visibility;
      private bool _isType;
      private Int32 _ifcId;
      private string _ifcGuid;
      private string _entityType;
      private Int64 _categoryId;
      private ConsumerElement _parent;
      private List<ConsumerElement> _children;
      private Transform _transform;
      private ConsumerElement _typeObj; // if I am a type, what are my instances; if I am an instance, what type am I?

      /// <summary>
      /// The guid handle is only stored and returned here, while the node handle is destroyed in
      /// ReleaseResources.
      /// </summary>
      unsafe private LcNwcGuid__Handle* _guid;
      unsafe private LcNwcGroup__Handle* _node;
   }

   /// <summary>
   /// A type object whose geometry is marked as instance geometry, so instances can share it
   /// through SetGeometry(IElement, Transform). It also owns a native list of built properties.
   /// </summary>
   internal class TypeElement : ConsumerElement
   {
      unsafe public TypeElement(
              Int32 ifcId,
              string ifcGuid,
              string ifcEntityType,
              Int64 categoryId)
         : base(ifcId, ifcGuid, ifcEntityType, categoryId, true, eHiddenObjectOption.Empty)
      {
         _builtProperties = null;
      }

      /// <summary>
      /// On both paths the built properties are released first, and the finally block makes the
      /// base release run even if that step throws.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            try
            {
               ReleaseBuiltProperties();
            }
            finally
            {
               base.Dispose(true);
            }
         }
         else
         {
            try
            {
               ReleaseBuiltProperties();
            }
            finally
            {
               base.Dispose(false);
            }
         }
      }

      /// <summary>
      /// Clears the list's contents before deleting the list itself, then sets the field to null so
      /// repeated disposal does nothing.
      /// </summary>
      unsafe private void ReleaseBuiltProperties()
      {
         std.ListHandle* properties;
         if ((properties = _builtProperties) != null)
         {
            NativeMethods.LcNwcClearBuildProperties(properties);
            NativeMethods.delete(properties, 24UL);
            _builtProperties = null;
         }
         GC.KeepAlive(this);
      }

      /// <summary>
      /// Prefers the type-specific name property and falls back to the plain IfcName.
      /// </summary>
      public override string GetName()
      {
         if (_name == null)
         {
            _name = _props.GetStringValue("IfcName [Type]");
         }
         if (_name == null)
         {
            _name = _props.GetStringValue("IfcName");
         }
         return _name;
      }

      /// <summary>
      /// Unlike an instance, a type accumulates geometry. The first call creates the instance
      /// geometry group, and later calls append to that same group. With more than one
      /// representation, the geoms are dropped.
      /// </summary>
      public override void SetGeometry(IList<GeometryObject> geoms)
      {
         if (geoms != null)
         {
            if (_visuals == null)
            {
               _visuals = new List<Representation>();
            }
            if (_visuals.Count == 0)
            {
               GeometryGroup geometry = new GeometryGroup(this, geoms);
               geometry.SetInstanceGeometry();
               SetGeometry(geometry);
            }
            else if (_visuals.Count == 1)
            {
               _visuals[0].GetGeometry().Add(geoms);
            }
         }
      }

      unsafe private std.ListHandle* _builtProperties;
   }

   internal partial class CollectionElement : ConsumerElement
   {
      /// <summary>
      /// A collection disappears from the scene when none of its children produced a node.
      /// </summary>
      protected override bool CreateIfNoChildren()
      {
         return false;
      }

      private string m_classNamePub;
      private string m_classNamePriv;
      private bool m_sortChildren = false;
   }

   internal class SiteElement : ConsumerElement
   {
      public SiteElement(
         Int32 ifcId,
         string ifcGuid,
         string ifcEntityType,
         Int64 categoryId
      ) : base(ifcId, ifcGuid, ifcEntityType, categoryId, false, eHiddenObjectOption.Empty)
      {
      }

      /// <summary>
      /// Only the first transform is applied, and later calls are ignored, so a site is placed at
      /// most once.
      /// </summary>
      public override void SetTransform(Transform transform)
      {
         if (m_siteTransform == null)
         {
            m_siteTransform = transform;
            base.SetTransform(transform);
         }
      }

      private Transform m_siteTransform = null;
   }

   internal class BuildingElement : ConsumerElement
   {
      public BuildingElement(
         Int32 ifcId,
         string ifcGuid,
         string ifcEntityType,
         Int64 categoryId
      ) : base(ifcId, ifcGuid, ifcEntityType, categoryId, false, eHiddenObjectOption.Empty)
      {
      }

      /// <summary>
      /// Children are sorted by elevation before the base build, so storeys go up in order.
      /// </summary>
      unsafe public override LcNwcGroup__Handle* Build()
      {
         SortChildren(CompareByElevation);
         return base.Build();
      }

      /// <summary>
      /// Levels sort before any other child and are ordered by elevation, with ties broken by IFC
      /// id; other children keep id order. Example: a level at 3.0 (id 9), a level at 0.0 (id 12)
      /// and a non-level (id 4) sort as 0.0, 3.0, then id 4.
      /// </summary>
      private static Int32 CompareByElevation(ConsumerElement a, ConsumerElement b)
      {
         LevelElement la = a as LevelElement;
         LevelElement lb = b as LevelElement;
         if (la != null)
         {
            if (lb != null)
            {
               double elevationA = la.GetElevation();
               double elevationB = lb.GetElevation();
               int compare = elevationA.CompareTo(elevationB);
               if (compare == 0)
               {
                  return a.GetId() - b.GetId();
               }
               else
               {
                  return compare;
               }
            }
            return -1;
         }
         else if (lb != null)
         {
            return 1;
         }
         return a.GetId() - b.GetId();
      }
   }

   internal class LevelElement : ConsumerElement
   {
      public LevelElement(
         Int32 ifcId,
         string ifcGuid,
         string ifcEntityType,
         Int64 categoryId
      ) : base(ifcId, ifcGuid, ifcEntityType, categoryId, false, eHiddenObjectOption.Empty)
      {
         // float.MaxValue marks the elevation as not yet read.
         m_elevation = float.MaxValue;
      }

      /// <summary>
      /// Reads IfcElevation from the property's native data on the first call and caches it. A
      /// missing property caches 0.
      /// </summary>
      unsafe public double GetElevation()
      {
         if (m_elevation == float.MaxValue)
         {
            NamedData data;
            if ((data = _props.GetValue("IfcElevation")) != null)
            {
               m_elevation = NativeMethods.LiNwcDataGetLinearFloat(*(LcNwcData__Handle**)data.m_data);
            }
            else
            {
               m_elevation = 0;
            }
         }
         GC.KeepAlive(this);
         return m_elevation;
      }

      /// <summary>
      /// Orders children by name, then flags the built group as a layer. A null result from the
      /// base build is passed through unchanged.
      /// </summary>
      unsafe public override LcNwcGroup__Handle* Build()
      {
         SortChildren(CompareByName);
         LcNwcGroup__Handle* ptr;
         if ((ptr = base.Build()) != null)
         {
            NativeMethods.LiNwcGroupSetLayer(ptr, true);
         }
         GC.KeepAlive(this);
         return ptr;
      }

      private double m_elevation;
   }
}
