/*
 * Assigns parent elements to consumer elements from their IFC relationship properties. The
 * constructor indexes all elements by name. ResolveParents then visits each non-type element, and
 * when no parent is set, FindParent tries the properties in a fixed order using either the
 * consumer's GUID lookup or the name index. Container lookups accept storeys, buildings and sites
 * as they are, while spaces are either accepted or swapped for their own parent. Every parent
 * found along the way is stored with SetParent, so later lookups reuse it instead of searching
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace PelvoTor
{
    class HierarchyBuilder
    {
        /// <summary>
        /// Allowed Types for building collections from IFC Spatial structures
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string>
            s_typesToBuildCollections = BuildCollectionsConfig();

        static IReadOnlyDictionary<string, string> BuildCollectionsConfig()
        {
            //hierarchy of building entities
            Dictionary<string, string> typesToBuildCollections = new Dictionary<string, string>();  
            typesToBuildCollections.Add("IfcSite", "IfcBuilding");
            typesToBuildCollections.Add("IfcBuilding", "IfcBuildingStorey");
            typesToBuildCollections.Add("IfcBuildingStorey", "");
            return typesToBuildCollections;
        }

        Consumer m_consumer;
        IEnumerable<ConsumerElement> m_items;
        /// <summary>
        /// Maps an element name to every element carrying that name, in enumeration order. Keys are
        /// exact and case-sensitive, so "Level 1" and "level 1" are separate entries.
        /// </summary>
        Dictionary<string, List<ConsumerElement>> m_nameMap;

        public HierarchyBuilder(Consumer consumer, IEnumerable<ConsumerElement> elements)
        {
            m_consumer = consumer;
            m_items = elements;
            m_nameMap = new Dictionary<string, List<ConsumerElement>>();
            // m_items is kept as given and enumerated here and again in ResolveParents, so a lazy
            // sequence runs twice.
            BuildNameMap();
        }

        /// <summary>
        /// Walks the same-named candidates in order, and the first space or spatial element
        /// decides. Example: [IfcWall, IfcBuildingStorey] returns the storey; [IfcSpace,
        /// IfcBuildingStorey] with allowSpaces false returns the space's parent, possibly null, and
        /// the storey is never reached. If no candidate is either kind, the first one is returned
        /// whatever its type.
        /// </summary>
        public ConsumerElement GetContainer(string containerName, [MarshalAs(UnmanagedType.U1)] bool allowSpaces)
        {
            List<ConsumerElement> candidates = null;
            m_nameMap.TryGetValue(containerName, out candidates);
            if (candidates != null && candidates.Count > 0)
            {
                foreach (ConsumerElement item in candidates)
                {
                    string typeName = item.GetEntityTypeName();
                    if (typeName == "IfcSpace")
                    {
                        if (allowSpaces)
                            return item;
                        ConsumerElement parent = item.GetParent();
                        if (parent == null)
                        {
                            parent = FindParent(item);
                            if (parent != null)
                                item.SetParent(parent);
                        }
                        return parent;
                    }
                    else if (typeName == "IfcBuildingStorey" || typeName == "IfcBuilding" || typeName == "IfcSite")
                    {
                        return item;
                    }
                }
                return candidates[0];
            }
            return null;
        }

        /// <summary>
        /// Follows the same rules as GetContainer, but an element of any other type, or an unknown
        /// GUID, yields null instead of a fallback.
        /// </summary>
        public ConsumerElement GetContainerByGuid(string containerGuid, [MarshalAs(UnmanagedType.U1)] bool allowSpaces)
        {
            ConsumerElement element = m_consumer.GetElementByGUID(containerGuid);
            if (element != null)
            {
                string typeName = element.GetEntityTypeName();
                if (typeName == "IfcSpace")
                {
                    if (allowSpaces)
                        return element;
                    ConsumerElement parent = element.GetParent();
                    if (parent == null)
                    {
                        parent = FindParent(element);
                        if (parent != null)
                            element.SetParent(parent);
                    }
                    return parent;
                }
                else if (typeName == "IfcBuildingStorey" || typeName == "IfcBuilding" || typeName == "IfcSite")
                {
                    return element;
                }
            }
            return null;
        }

        void BuildNameMap()
        {
            foreach (ConsumerElement item in m_items)
            {
                string name = item.GetName();
                if (!String.IsNullOrEmpty(name))
                {
                    if (!String.IsNullOrWhiteSpace(name))
                    {
                        List<ConsumerElement> list = null;
                        if (!m_nameMap.TryGetValue(name, out list))
                        {
                            list = new List<ConsumerElement>();
                            m_nameMap.Add(name, list);
                        }
                        list.Add(item);
                    }
                }
            }
        }
        public void ResolveParents()
        {
            foreach (ConsumerElement item in m_items)
                if (!item.IsTypeObj())
                    ResolveParent(item);
        }

        ConsumerElement ResolveParent(ConsumerElement element)
        {
            ConsumerElement parent = element.GetParent();
            if (parent == null)
            {
                parent = FindParent(element);
                if (parent != null)
                    element.SetParent(parent);
            }
            return parent;
        }

        /// <summary>
        /// The first non-empty property decides, even when its lookup fails. For example, an
        /// IfcDecomposesGUID that matches no element returns null without trying the spatial
        /// container properties.
        /// </summary>
        ConsumerElement FindParent(ConsumerElement element)
        {
            string value = element.GetPropertyString("IfcDecomposesGUID");
            if (!String.IsNullOrEmpty(value))
                return m_consumer.GetElementByGUID(value);
            value = element.GetPropertyString("IfcSpatialContainer GUID");
            if (!String.IsNullOrEmpty(value))
                return GetContainerByGuid(value, false);
            value = element.GetPropertyString("IfcSpatialContainer");
            if (!String.IsNullOrEmpty(value))
                return GetContainer(value, false);
            value = element.GetPropertyString("IfcElementAssemblyGUID");
            if (!String.IsNullOrEmpty(value))
                return m_consumer.GetElementByGUID(value);
            // For an element contained in another, the result is the container's own parent,
            // resolved recursively and cached on the container, not the container itself.
            value = element.GetPropertyString("IfcElement ContainedIn IfcGUID");
            if (!String.IsNullOrEmpty(value))
            {
                ConsumerElement container = m_consumer.GetElementByGUID(value);
                if (container != null)
                {
                    ConsumerElement parent = container.GetParent();
                    if (parent == null)
                    {
                        parent = FindParent(container);
                        if (parent != null)
                            container.SetParent(parent);
                    }
                    return parent;
                }
            }
            return null;
        }   
    }
}
