/*
 * Wraps one Revit element with its GroupTree and the property set that ExporterStates returns for
 * that element at construction. Property reads and writes go to that set. Name and IFC class come
 * from the group tree's ElementInfo rather than from the element.
 */
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace PelvoTor
{
    unsafe class ElementProps
    {
        Element m_element;
        GroupTree m_groupTree;
        NwProperties m_props;

        public ElementProps(Element element, GroupTree groupTree)
        {
            m_element = element;
            m_groupTree = groupTree;
            StateDictionary state_set = ExporterStates.GetStates();
            m_props = state_set.GetNwProperties(element);
        }

        public NamedData GetValue(string valName)
        {
            // If a lookup of "IfcSpatialContainer GUID" (with a space) finds nothing, the key
            // without the space is tried, so either spelling of the property is found.
            var val = m_props.GetValue(valName);
            if (val == null && valName == "IfcSpatialContainer GUID")
                return m_props.GetValue("IfcSpatialContainerGUID");
            return val;
        }

        public string GetStringValue(BuiltInParameter param)
        {
            return m_props.GetStringValue(param);
        }

        public ElementId GetId()
        {
            return m_element.Id;
        }

        public string GetName()
        {
            return m_groupTree.GetElementInfo().GetName();
        }

        public string GetIfcClass()
        {
            return m_groupTree.GetElementInfo().GetIfcClass();
        }

        public IReadOnlyDictionary<string, NamedData> GetProperties()
        {
            return m_props.GetProperties();
        }

        public void AddProperty(NamedData propData)
        {
            m_props.AddProperty(propData);
        }

        public void AddProperty(string name, string value, BuiltInParameterGroup group)
        {
            // The property is tied to no built-in parameter.
            m_props.AddProperty(NamedData.Create(name, BuiltInParameter.INVALID, group, value));
        }

        public void AddElemId(ElementItem ele)
        {
            m_props.AddElemId(ele);
        }

        public bool TestElemId(ElementId id)
        {
            // Linear scan over the element ids held in the property set.
            foreach (var ele in m_props.GetElemIds())
            {
                if (ele.m_id == id) 
                    return true;
            }
            return false;
        }

        public bool IsResolved()
        {
            // The resolved flag is stored on the property set, not on this wrapper.
            return m_props.resolved;
        }

        public void SetResolved()
        {
            m_props.resolved = true;
        }

        public Element GetElement()
        {
            return m_element;
        }

        public GroupTree GetGroupTree()
        {
            return m_groupTree;
        }
    }
}
