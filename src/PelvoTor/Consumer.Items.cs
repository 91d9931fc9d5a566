using System;
using System.Collections.Generic;
using System.Linq;

using Revit.IFC.Import.Core;

namespace PelvoTor
{
    partial class Consumer
    {
        /// <summary>
        /// Elements with a step id are found by it; others are kept aside. Any element with a
        /// GUID is also listed under it.
        /// </summary>
        void AddElement(ConsumerElement item)
        {
            if (item.GetId() > 0)
                _itemsByIFCId[item.GetId()] = item;
            else
                _otherItems.Add(item);
            string guid = item.GetIfcGUID();
            if (!String.IsNullOrWhiteSpace(guid))
            {
                if (!_itemsByGuid.TryGetValue(guid, out var items))
                {
                    items = new List<ConsumerElement>();
                    _itemsByGuid.Add(guid, items);
                }
                items.Add(item);
            }
        }

        /// <summary>
        /// Sites, buildings and storeys get their own classes; openings are kept without
        /// geometry. A step id already registered keeps its first element.
        /// </summary>
        public override void CreateElement(int ifcId, string ifcGuid, string ifcEntityType, long categoryId)
        {
            if (GetElementFromStepId(ifcId) != null)
                return;
            ConsumerElement item;
            if (ifcEntityType == "IfcSite")
                item = new SiteElement(ifcId, ifcGuid, ifcEntityType, categoryId);
            else if (ifcEntityType == "IfcBuilding")
                item = new BuildingElement(ifcId, ifcGuid, ifcEntityType, categoryId);
            else if (ifcEntityType == "IfcBuildingStorey")
                item = new LevelElement(ifcId, ifcGuid, ifcEntityType, categoryId);
            else
                item = new ConsumerElement(ifcId, ifcGuid, ifcEntityType, categoryId, false,
                    ifcEntityType == "IfcOpeningElement" ? eHiddenObjectOption.DontExport : eHiddenObjectOption.eOptionOn);
            AddElement(item);
        }

        /// <summary>
        /// Gives the scene its units, links each element to its parent, makes the geometry with
        /// progress, and adds the elements without a parent to the scene.
        /// </summary>
        unsafe public void ProcessItems(Autodesk.Revit.DB.Document doc, LcNwcScene__Handle* scene)
        {
            List<ConsumerElement> items = _itemsByIFCId.Values.Concat(_otherItems).ToList();
            Module1.LiNwcSceneSetLinearUnits(scene, _sceneUnits);
            HierarchyBuilder hierarchy = new HierarchyBuilder(this, items);
            hierarchy.ResolveParents();
            using (GeometryProcessor proc = new GeometryProcessor(doc))
            {
                foreach (ConsumerElement item in items)
                {
                    item.Process(proc);
                    OnProcessedItem();
                }
            }
            foreach (ConsumerElement item in items)
                if (!item.IsTypeObj() && item.GetParent() == null)
                    item.AddToScene(scene);
            SelectionSetBuilder sets = new SelectionSetBuilder(this, hierarchy, items);
            if (sets.AddItems())
                sets.WriteSets(scene);
        }

        /// <summary>
        /// A length, area or volume given in unitsTypeId, converted to the scene's units and shown
        /// with their symbol, e.g. "12.5 m²".
        /// </summary>
        public string FormatInSceneUnits(double value, Autodesk.Revit.DB.ForgeTypeId specTypeId, Autodesk.Revit.DB.ForgeTypeId unitsTypeId)
        {
            Autodesk.Revit.DB.ForgeTypeId target = specTypeId == Autodesk.Revit.DB.SpecTypeId.Area ? _forgeAreaUnits :
                specTypeId == Autodesk.Revit.DB.SpecTypeId.Volume ? _forgeVolumeUnits : _forgeLengthUnits;
            return FormatValue(ConvertValue(value, unitsTypeId, target), specTypeId, target);
        }
    }

    partial class SelectionSetBuilder
    {
        /// <summary>
        /// Puts each element into the "IFC" sets of its spatial container (by name, or found by
        /// its GUID), presentation layer and system. False when no element is in any set.
        /// </summary>
        public bool AddItems()
        {
            foreach (ConsumerElement item in m_items)
            {
                if (item.IsTypeObj())
                    continue;
                string value = item.GetPropertyString("IfcSpatialContainer");
                string guid = item.GetPropertyString("IfcSpatialContainer GUID");
                if (value == null && guid != null)
                    value = m_hierarchy.GetContainerByGuid(guid, true)?.GetName();
                if (value != null)
                    AddToSelectionSet(item, ElementSet.SetType.Container, value, "Container");
                value = item.GetPropertyString("IfcPresentationLayer");
                if (value != null)
                    AddToSelectionSet(item, ElementSet.SetType.Layer, value, "Layer");
                value = item.GetPropertyString("IfcSystem");
                if (value != null)
                    AddToSelectionSet(item, ElementSet.SetType.System, value, "System");
            }
            return m_sets.Count > 0;
        }
    }
}
