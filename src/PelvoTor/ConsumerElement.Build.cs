using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace PelvoTor
{
   internal partial class ConsumerElement
   {
      unsafe void AddInternalParameter(string name, BuiltInParameter param, string value)
      {
         _props.AddProperty(NamedData.Create(name, param, BuiltInParameterGroup.INVALID, value));
      }

      public virtual void AddParameter(int parameterSetId, string parameterName, string parameterValue)
      {
         _props.AddProperty(NamedData.Create(parameterName, BuiltInParameter.INVALID, BuiltInParameterGroup.INVALID, parameterValue));
      }

      unsafe public virtual void AddParameter(int parameterSetId, string parameterName, int parameterValue)
      {
         NamedData data = NamedData.Create(parameterName, BuiltInParameter.INVALID, BuiltInParameterGroup.INVALID);
         Module1.LiNwcDataSetInt32(data.Handle(), parameterValue);
         _props.AddProperty(data);
      }

      unsafe public virtual void AddParameter(int parameterSetId, string parameterName, bool parameterValue)
      {
         NamedData data = NamedData.Create(parameterName, BuiltInParameter.INVALID, BuiltInParameterGroup.INVALID);
         Module1.LiNwcDataSetBoolean(data.Handle(), parameterValue);
         _props.AddProperty(data);
      }

      /// <summary>
      /// Lengths, areas and volumes are converted into the scene units; lengths stay linear data,
      /// areas and volumes become text with their unit symbol.
      /// </summary>
      unsafe public virtual void AddParameter(int parameterSetId, string parameterName, double parameterValue, ForgeTypeId specTypeId, ForgeTypeId unitsTypeId)
      {
         NamedData data = NamedData.Create(parameterName, BuiltInParameter.INVALID, BuiltInParameterGroup.INVALID);
         Consumer consumer = Consumer.GetConsumer();
         if (specTypeId == SpecTypeId.Length)
            Module1.LiNwcDataSetLinearFloat(data.Handle(), consumer.ConvertLength(parameterValue, unitsTypeId));
         else if (specTypeId == SpecTypeId.Area || specTypeId == SpecTypeId.Volume)
         {
            fixed (char* text = consumer.FormatInSceneUnits(parameterValue, specTypeId, unitsTypeId))
               Module1.LiNwcDataSetWideString(data.Handle(), text);
         }
         else
            Module1.LiNwcDataSetFloat(data.Handle(), parameterValue);
         _props.AddProperty(data);
      }

      unsafe public LcNwcGroup__Handle* GetNode()
      {
         return _node;
      }

      /// <summary>
      /// Builds the element's group once: name, class, GUID, its properties and its type's, then
      /// its geometry. Later calls return the same group.
      /// </summary>
      unsafe public virtual LcNwcGroup__Handle* Build()
      {
         if (_node != null)
            return _node;
         LcNwcNode__Handle* node = Module1.LiNwcGroupCreate();
         _node = (LcNwcGroup__Handle*)node;
         fixed (char* name = GetName())
            Module1.LiNwcNodeSetName(node, name);
         fixed (char* user = Module1.BuildPublicClassname(_entityType, GetTypeName()) ?? _entityType, priv = _entityType)
            Module1.LiNwcNodeSetClassName(node, user, priv);
         if (!String.IsNullOrEmpty(_ifcGuid))
         {
            fixed (char* guid = _ifcGuid)
               SetNwcGuid(Module1.LiNwcGuidCreate(guid));
            Module1.LiNwcNodeSetGuid(node, _guid);
         }
         foreach (long attribute in _props.BuildAttributes("Element"))
         {
            Module1.LiNwcNodeAddAttribute(node, (LcNwcAttribute__Handle*)attribute);
            Module1.LiNwcAttributeDestroy(attribute);
         }
         if (_typeObj != null)
         {
            foreach (long attribute in _typeObj._props.BuildAttributes("Type"))
            {
               Module1.LiNwcNodeAddAttribute(node, (LcNwcAttribute__Handle*)attribute);
               Module1.LiNwcAttributeDestroy(attribute);
            }
         }
         if (_visuals != null)
            BuildVisuals();
         return _node;
      }
   }

   internal partial class CollectionElement
   {
      public CollectionElement(Int32 ifcId, string ifcGuid, string ifcEntityType, Int64 categoryId, string classNamePub, string classNamePriv, bool sortChildren)
         : base(ifcId, ifcGuid, ifcEntityType, categoryId, false, eHiddenObjectOption.Empty)
      {
         m_classNamePub = classNamePub;
         m_classNamePriv = classNamePriv;
         m_sortChildren = sortChildren;
      }

      unsafe public override LcNwcGroup__Handle* Build()
      {
         if (m_sortChildren)
            SortChildren(CompareByName);
         LcNwcGroup__Handle* node = base.Build();
         fixed (char* user = m_classNamePub, priv = m_classNamePriv)
            Module1.LiNwcNodeSetClassName((LcNwcNode__Handle*)node, user, priv);
         return node;
      }
   }

   partial class Representation
   {
      /// <summary>
      /// The geometry group goes straight under the element's group, which takes the transform.
      /// </summary>
      unsafe public void AttachDirect(LcNwcGroup__Handle* node, Transform transform)
      {
         LcNwcNode__Handle* geometry = _geometry?.Build();
         if (geometry == null)
            return;
         NwTransforms.Add((LcNwcNode__Handle*)node, Scaled(Combined(transform)));
         Module1.LiNwcGroupAddNode(node, geometry);
      }

      /// <summary>
      /// The geometry group goes under a new child group that takes the transform.
      /// </summary>
      unsafe public void AttachTo(LcNwcGroup__Handle* node, Transform transform)
      {
         LcNwcNode__Handle* geometry = _geometry?.Build();
         if (geometry == null)
            return;
         LcNwcNode__Handle* child = Module1.LiNwcGroupCreate();
         NwTransforms.Add(child, Scaled(Combined(transform)));
         Module1.LiNwcGroupAddNode((LcNwcGroup__Handle*)child, geometry);
         Module1.LiNwcGroupAddNode(node, child);
         Module1.LiNwcNodeDestroy(child);
      }

      Transform Combined(Transform element)
      {
         if (element == null)
            return _transform;
         return _transform == null ? element : element.Multiply(_transform);
      }

      /// <summary>
      /// The CAD geometry is in feet; its placement moves by as much in the scene's units.
      /// </summary>
      static Transform Scaled(Transform transform)
      {
         if (transform == null)
            return null;
         Transform scaled = new Transform(transform);
         scaled.Origin = transform.Origin.Multiply(Consumer.GetConsumer().ScaleLengthFromFeet(1.0));
         return scaled;
      }
   }

   partial class GeometryGroup
   {
      /// <summary>
      /// Runs once, so geometry shared by a type and its instances is made once; the geometry
      /// nodes are gathered under one group.
      /// </summary>
      unsafe public void Process(GeometryProcessor proc)
      {
         if (m_geomGroup != null)
            return;
         m_geomSet = new GeometrySet();
         foreach (GeometryObject geom in m_geoms)
            proc.Process(geom, m_geomSet);
         m_geomGroup = Module1.LiNwcGroupCreate();
         foreach (NwGeom geom in m_geomSet.Geometries())
            Module1.LiNwcGroupAddNode((LcNwcGroup__Handle*)m_geomGroup, geom.Node());
         ReleaseGeometrySet();
      }
   }

   partial class ElementSet
   {
      /// <summary>
      /// A set with sub-sets becomes a folder of them (plus a selection of its own items, if any);
      /// otherwise a selection set of its items' nodes. Named by the last part of its path.
      /// </summary>
      unsafe public LcNwcSavedSet__Handle* Build()
      {
         string name = m_saved_set_path == null || m_saved_set_path.Count == 0 ? "IFC" : m_saved_set_path[m_saved_set_path.Count - 1];
         LcNwcSavedSet__Handle* selection = null;
         if (m_items.Count > 0 || m_subSets.Count == 0)
         {
            fixed (char* text = name)
               selection = Module1.LiNwcSelectionSetCreate(text);
            foreach (ConsumerElement item in m_items)
               if (item.GetNode() != null)
                  Module1.LiNwcSelectionSetAddNode(selection, (LcNwcNode__Handle*)item.GetNode());
            if (m_subSets.Count == 0)
               return selection;
         }
         LcNwcSavedSet__Handle* folder;
         fixed (char* text = name)
            folder = Module1.LiNwcSavedSetFolderCreate(text);
         if (selection != null)
         {
            Module1.LiNwcSavedSetFolderAddSet(folder, selection);
            Module1.LiNwcSavedSetDestroy(selection);
         }
         foreach (ElementSet sub in m_subSets)
         {
            LcNwcSavedSet__Handle* set = sub.Build();
            Module1.LiNwcSavedSetFolderAddSet(folder, set);
            Module1.LiNwcSavedSetDestroy(set);
         }
         return folder;
      }
   }

   partial class IfcFile
   {
      /// <summary>
      /// Refills the buffer once it is read out; false at the end of the file.
      /// </summary>
      bool CheckBuffer()
      {
         if (m_buffReadPos < m_buffFillPos)
            return true;
         m_buffFillPos = m_reader.Read(m_buff, 0, m_buff.Length);
         m_buffReadPos = 0;
         return m_buffFillPos > 0;
      }
   }
}
