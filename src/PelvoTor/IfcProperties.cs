/*
 * Indexes the exported element groups by IFC name and by IFC GUID, then uses those indexes to link
 * elements to their level, spatial container and selection sets. The constructor fills both maps
 * once from property values read through ExporterStates. Later lookups turn a name or GUID, often
 * read as a wide string from native property data, back into a Revit element paired with its
 * group. CheckContainer and CheckLevel call ResolveConnections on the host or container first, so
 * that its own properties are filled before they are copied down. Selection-set membership is
 * recorded in m_sets alongside the native set, and Dispose releases the saved-set holders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace PelvoTor
{
    /// <summary>
    /// Create collections of NwProperties to be shared between elements
    /// </summary>
    partial class IfcProperties : IDisposable
    {
        private unsafe LcNwcScene* m_scene;
        private Autodesk.Revit.DB.Document m_document;
        /// <summary>
        /// Maps a name to a group. When names collide, a storey or space replaces any other class;
        /// otherwise the first group seen keeps the entry.
        /// </summary>
        private Dictionary<string /* name */, GroupTree> m_nameMap;
        /// <summary>
        /// Maps a GUID to a group. A repeated GUID keeps the last group seen.
        /// </summary>
        private Dictionary<string /* guid */, GroupTree> m_guidMap;
        /// <summary>
        /// Keyed by the trimmed prefix passed to RecordSetItem; each entry collects the groups
        /// placed under that prefix.
        /// </summary>
        private IDictionary<string, ItemSet> m_sets;
        /// <summary>
        /// Holders owned by this object and disposed by ReleaseSavedSets.
        /// </summary>
        private IDictionary<string, SavedSetHolder> m_saved_sets = new Dictionary<string, SavedSetHolder>();

        public unsafe IfcProperties(LcNwcScene* scene, Autodesk.Revit.DB.Document document, IEnumerable<GroupTree> groups)
        {
            this.m_scene = scene;
            m_document = document;
            m_nameMap = new Dictionary<string, GroupTree>();
            m_guidMap = new Dictionary<string, GroupTree>();
            m_sets = new Dictionary<string, ItemSet>();  
            StateDictionary propertyNodeDictionary = ExporterStates.GetStates();

            foreach (GroupTree group in groups)
            {
                GroupTree match = null;
                // The group's element id is used to fetch its property set from the shared states
                // for this document.
                ElementId id = new ElementId(group.GetElementInfo().GetId());
                NwProperties element = propertyNodeDictionary.GetNwProperties(id, document);
                string name = element.GetStringValue("IfcName");
                string guid = element.GetStringValue(BuiltInParameter.IFC_GUID);
                if (name != null)
                {
                    match = null;
                    if (m_nameMap.TryGetValue(name, out match))
                    {
                        // Storeys and spaces take precedence over other elements with the same name
                        string existingClass = match.GetElementInfo().GetIfcClass();
                        string newClass = group.GetElementInfo().GetIfcClass();
                        // Example: a wall named "Level 2" is seen first and a storey named "Level
                        // 2" comes later, so the storey replaces the wall and GetLevelId then
                        // resolves "Level 2" to the storey. If the storey came first, the later
                        // wall is ignored. If both are storeys or spaces, the first one stays.
                        if (existingClass != "IfcBuildingStorey" && existingClass != "IfcSpace" &&
                            (newClass == "IfcBuildingStorey" || newClass == "IfcSpace"))
                        {
                            m_nameMap[name] = group;
                        }
                    }
                    else
                        m_nameMap.Add(name, group);
                }
                if (guid != null)
                {
                    // Uses indexer assignment rather than Add, so a duplicate GUID overwrites the
                    // entry instead of throwing.
                    m_guidMap[guid] = group;
                }
            }
        }

        #region IDisposable Members

        private void ReleaseSavedSets()
        {
            foreach (SavedSetHolder item in m_saved_sets.Values)
            {
                if (item != null)
                    item.Dispose();
            }
            // Clearing after disposal means a second call finds nothing to dispose again.
            m_saved_sets.Clear();
        }

        private void ReleaseFromFinalizer()
        {
            // Goes through the public Dispose, so this path also ends in ReleaseSavedSets and
            // suppresses finalization.
            Dispose();
        }

        public void ResolveConnections(Autodesk.Revit.DB.Element element)
        {
            // BuildElementProps returns null when the element has no IFC GUID or the GUID was not
            // indexed, and that null is passed on unchanged.
            ElementProps eleProps = BuildElementProps(element);
            ResolveConnections(eleProps);
        }

        public unsafe Autodesk.Revit.DB.ElementId GetLevelId(Autodesk.Revit.DB.Element element)
        {
            try
            {
                StateDictionary states = ExporterStates.GetStates();
                NwProperties nwProps = states.GetNwProperties(element);

                NamedData levelName = nwProps.GetValue("Level");

                if (levelName != null)
                {
                    // The property value holds a native data handle in its first eight bytes. The
                    // wide string read from it is matched exactly against the name map, where
                    // storeys win name collisions.
                    string level = new string(LcNwc.LiNwcDataGetWideString(*(long*)levelName.m_data));

                    GroupTree group = null;
                    if (m_nameMap.TryGetValue(level, out group))
                    {
                        return new ElementId(group.GetElementInfo().GetId());
                    }
                }

                // Also returned when the element has no Level property or when the level name maps
                // to no group.
                return ElementId.InvalidElementId;
            }
            finally
            {
                // Keeps this object reachable until the native reads are done, on every return
                // path.
                GC.KeepAlive(this);
            }
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool explicitDispose)
        {
            // Both branches end by releasing the saved sets; the other branch reaches them through
            // ReleaseFromFinalizer and Dispose.
            if (explicitDispose)
            {
                ReleaseSavedSets();
            }
            else
            {
                ReleaseFromFinalizer();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion


        unsafe private bool CheckContainer(ElementProps element, ElementProps host)
        {
            // Acts only when the element has no container yet. An element that already has one
            // returns false without touching the host.
            if (element.GetValue("IfcSpatialContainer") == null)
            {
                // The host is resolved first, so a container it inherits from its own host is
                // present before it is read below.
                ResolveConnections(host);

                // A host can have a container
                {
                    NamedData container = host.GetValue("IfcSpatialContainer");
                    if (container != null)
                    {
                        // Clones are added so the element holds its own copies of the host's
                        // values. The GUID is copied only when present, but true is returned
                        // either way.
                        element.AddProperty(container.Clone());
                        NamedData containerGuid = host.GetValue("IfcSpatialContainer GUID");
                        if (containerGuid != null)
                            element.AddProperty(containerGuid.Clone());
                        return true;
                    }
                }
                // A host can be a level 
                if (host.GetElement() is Autodesk.Revit.DB.Level)
                {
                    // A Level host becomes the container itself: its IfcName and IFC GUID are
                    // written as the container properties, and true is returned even when neither
                    // is found.
                    NamedData containerName = host.GetValue("IfcName");
                    if (containerName != null)
                    {
                        string s = new string(LcNwc.LiNwcDataGetWideString(*(long*)containerName.m_data));
                        element.AddProperty("IfcSpatialContainer", s, BuiltInParameterGroup.PG_ANALYSIS_RESULTS);
                    }
                    string guid = host.GetStringValue(BuiltInParameter.IFC_GUID);
                    if (guid != null)
                        element.AddProperty("IfcSpatialContainer GUID", guid, BuiltInParameterGroup.PG_ANALYSIS_RESULTS);
                    GC.KeepAlive(this);
                    return true;
                }
            }
            GC.KeepAlive(this);
            return false;
        }

        private bool CheckLevel(ElementProps element, ElementProps container)
        {
            // An existing Level is never overwritten, and false then means nothing was added.
            if (element.GetValue("Level") != null)
                return false;

            // A host can be a level 
            if (container.GetIfcClass() == "IfcBuildingStorey")
            {
                // Use the IfcName for the baseline name for level
                string level = container.GetName();
                // A storey container supplies its own name directly, without resolving the
                // container's connections.
                element.AddProperty("Level", level, BuiltInParameterGroup.PG_ANALYSIS_RESULTS);
                return true;
            }

            // Any other container is resolved first so that it can pass on a Level it inherited.
            // The result is false when the container still has none.
            ResolveConnections(container);
            NamedData containerLevel = container.GetValue("Level");
            if (containerLevel != null)
            {
                element.AddProperty(containerLevel.Clone());
                return true;
            }

            return false;
        }

        unsafe private void AddToSelectionSet(GroupTree nodeGroup, LcNwcNode* node, ItemSet.SetType containerType, 
            string propValue,
            params string[] setHier)
        {
            // Example: propValue "Zone A; ;Zone B" splits into "Zone A", " " and "Zone B". The
            // blank piece trims to empty and is skipped, and with setHier {"Zones"} the paths
            // {"Zones","Zone A"} and {"Zones","Zone B"} are looked up.
            string[] prefixList = propValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < prefixList.Length; i++)
            {
                string prefix = prefixList[i].Trim();
                if (prefix.Length == 0)
                    continue;
                // A fresh list is built for each prefix, so setHier stays unchanged between
                // iterations.
                List<string> prop = new List<string>(setHier);
                prop.Add(prefix);

                SavedSetHolder setHolder = GetSelectionSet(prop.ToArray());
                // A null holder skips the prefix, so it is neither recorded in m_sets nor added to
                // a native set.
                if (setHolder != null)
                {
                    // The trimmed prefix is the key, so the same prefix under different
                    // hierarchies shares one ItemSet.
                    RecordSetItem(prefix, setHolder.Name(), containerType, nodeGroup);

                    // The node pointer is dereferenced to its native handle before it is added to
                    // the set.
                    LcNwc.LiNwcSelectionSetAddNode(setHolder.GetHandle(), *((long*)node));
                }
            }
            GC.KeepAlive(this);
        }

        private void RecordSetItem(string container, string containerSetName, ItemSet.SetType containerType, GroupTree node)
        {
            ItemSet set = null;
            // The type and set name are fixed by the first call for a key. Later calls with a
            // different type or name only add the node.
            if (m_sets.TryGetValue(container, out set) == false)
            {
                set = new ItemSet(containerType, containerSetName);
                m_sets.Add(container, set);
            }

            set.Add(node);
        }

        private ElementProps BuildElementProps(Autodesk.Revit.DB.Element element)
        {
            // A temporary props object with no group, used only to read the element's IFC GUID.
            ElementProps bimHost = new ElementProps(element, null);
            string id = bimHost.GetStringValue(Autodesk.Revit.DB.BuiltInParameter.IFC_GUID);
            if (id != null)
            {
                GroupTree group = null;
                if (m_guidMap.TryGetValue(id, out group))
                    return new ElementProps(element, group);
            }
            // Null when the element has no IFC GUID or the GUID was not indexed by the
            // constructor.
            return null;

        }

        private ElementProps BuildElementPropsFromName(string eleName)
        {
            GroupTree group = null;
            if (m_nameMap.TryGetValue(eleName, out group))
            {
                ElementId id = new ElementId(group.GetElementInfo().GetId());

                // The result is also null when the indexed id no longer resolves to an element in
                // m_document.
                Autodesk.Revit.DB.Element element = m_document.GetElement(id);
                if (element != null)
                    return new ElementProps(element, group);
            }
            return null;
        }

        unsafe private ElementProps BuildElementPropsFromName(NamedData eleName)
        {
            // Reads the native wide string held by the property and delegates to the string
            // overload.
            string eleNameStr = new string(LcNwc.LiNwcDataGetWideString(*(long*)eleName.m_data));
            GC.KeepAlive(this);
            return BuildElementPropsFromName(eleNameStr);
        }

        unsafe private ElementProps BuildElementPropsFromGuid(NamedData eleGuid)
        {
            GroupTree group = null;
            // Follows the same lookup as by name, but goes through the GUID map with a GUID read
            // from native property data.
            string guidString = new string(LcNwc.LiNwcDataGetWideString(*(long*)eleGuid.m_data));
            if (m_guidMap.TryGetValue(guidString, out group))
            {
                ElementId id = new ElementId(group.GetElementInfo().GetId());

                Autodesk.Revit.DB.Element element = m_document.GetElement(id);
                if (element != null)
                {
                    GC.KeepAlive(this);
                    return new ElementProps(element, group);
                }
            }
            GC.KeepAlive(this);
            return null;
        }
    }
}
