/*
 * Links elements to IFC spatial containers and levels, and writes saved selection sets.
 * ResolveConnections marks an element resolved before doing any work, so a repeat call returns at
 * once. It first asks each referenced element whether it supplies a container, then finds the
 * container named by GUID or by name and checks it for a level. GetSavedSet caches sets by their
 * slash-joined path and creates parent folders recursively. WriteSets walks the built groups and
 * adds each one to its container, layer and system sets under the IFC folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

namespace PelvoTor
{
    partial class IfcProperties
    {
        /// <summary>
        /// Once per element: an element it refers to (its host, its level) can give it a spatial
        /// container, and its container can give it a level.
        /// </summary>
        public void ResolveConnections(ElementProps element)
        {
            if (element == null || element.IsResolved())
                return;
            element.SetResolved();
            NwProperties props = ExporterStates.GetStates().GetNwProperties(element.GetElement());
            // ToList walks a copy of the referenced ids rather than the props' own collection.
            foreach (ElementItem item in props.GetElemIds().ToList())
            {
                Element host = element.GetElement().Document.GetElement(item.m_id);
                // Ids that no longer resolve to an element, and references back to the element
                // itself, are skipped.
                if (host == null || host.Id == element.GetId())
                    continue;
                // A host with no props from BuildElementProps is wrapped in a new ElementProps.
                // The loop stops at the first host for which CheckContainer returns true.
                if (CheckContainer(element, BuildElementProps(host) ?? new ElementProps(host, null)))
                    break;
            }
            ElementProps container = null;
            NamedData containerGuid = element.GetValue("IfcSpatialContainer GUID");
            // The GUID is tried first; the name is used only when there is no GUID or the GUID
            // found no container.
            if (containerGuid != null)
                container = BuildElementPropsFromGuid(containerGuid);
            NamedData containerName = element.GetValue("IfcSpatialContainer");
            if (container == null && containerName != null)
                container = BuildElementPropsFromName(containerName);
            // The level check is skipped when the container is the element itself.
            if (container != null && container.GetElement().Id != element.GetId())
                CheckLevel(element, container);
        }

        /// <summary>
        /// The selection set at path (folders, then the set), made on first use; the top folder is
        /// added to the scene.
        /// </summary>
        unsafe SavedSetHolder GetSelectionSet(string[] path)
        {
            return GetSavedSet(path, false);
        }

        unsafe SavedSetHolder GetSavedSet(string[] path, bool folder)
        {
            // For example, the path {"A","B","C"} gives the key "A/B/C". A cached key returns the
            // same holder, so each set or folder is made only once.
            string key = String.Join("/", path);
            SavedSetHolder holder;
            if (m_saved_sets.TryGetValue(key, out holder))
                return holder;
            LcNwcSavedSet__Handle* set;
            // The last path entry names the set. It becomes a folder when this is called
            // recursively for a parent, otherwise a selection set.
            fixed (char* name = path[path.Length - 1])
                set = folder ? Module1.LiNwcSavedSetFolderCreate(name) : Module1.LiNwcSelectionSetCreate(name);
            // For {"A","B","C"}, C goes into folder A/B, which is made if needed along with A
            // above it. Only a one-entry path is added to the scene directly.
            if (path.Length > 1)
                Module1.LiNwcSavedSetFolderAddSet(GetSavedSet(path.Take(path.Length - 1).ToArray(), true).GetHandle(), set);
            else
                Module1.LiNwcSceneAddSavedSet(m_scene->data_object, set);
            holder = new SavedSetHolder(set, key);
            m_saved_sets.Add(key, holder);
            return holder;
        }

        /// <summary>
        /// Puts each built group into the "IFC" sets of its spatial container, presentation layer
        /// and system.
        /// </summary>
        public unsafe void WriteSets(IEnumerable<GroupTree> groups)
        {
            StateDictionary states = ExporterStates.GetStates();
            foreach (GroupTree group in groups)
            {
                LcNwcNode* node = group.NodeCell();
                Element element = m_document.GetElement(new ElementId(group.GetElementInfo().GetId()));
                // Groups not built yet, whose node is null, and ids that no longer resolve to an
                // element are skipped.
                if (node == null || element == null)
                    continue;
                NwProperties props = states.GetNwProperties(element);
                // Each of the three values that is present adds the group to one set under IFC, so
                // a group can end up in zero to three sets.
                string value = props.GetStringValue("IfcSpatialContainer");
                if (value != null)
                    AddToSelectionSet(group, node, ItemSet.SetType.Container, value, "IFC", "Container");
                value = props.GetStringValue("IfcPresentationLayer");
                if (value != null)
                    AddToSelectionSet(group, node, ItemSet.SetType.Layer, value, "IFC", "Layer");
                value = props.GetStringValue("IfcSystem");
                if (value != null)
                    AddToSelectionSet(group, node, ItemSet.SetType.System, value, "IFC", "System");
            }
        }
    }
}
