/*
 * Builds a tree of named selection sets and writes it to a native scene. ElementSet is a node
 * holding elements and child sets. SelectionSetBuilder keeps every set in a dictionary keyed by a
 * name derived from its path, so the same path always yields the same set, and it hangs each new
 * set under its parent below a root set. WriteSets converts the root to its native form and adds
 * it to the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelvoTor
{
    /// <summary>
    /// Encapsulate the mapping of a set of Pelvotor elements and their
    /// mapping to a given model in the context of it's parent sets
    /// </summary>
    partial class ElementSet
    {
        public enum SetType
        {
            None,
            Container,
            Layer,
            System
        }

        SetType m_type;
        /// <summary>
        /// Holds a copy of the path that names this set, so later changes to the caller's list do
        /// not alter it; it is null for the root.
        /// </summary>
        List<String> m_saved_set_path;
        List<ConsumerElement> m_items;
        List<ElementSet> m_subSets;

        public ElementSet(SetType type, IEnumerable<String> savedSetPath)
        {
            m_type = type;
            if (savedSetPath != null)
                m_saved_set_path = savedSetPath.ToList();
            else
                m_saved_set_path = null;
            m_items = new List<ConsumerElement>();
            m_subSets = new List<ElementSet>();
        }

        public void Add(ElementSet subSet)
        {
            m_subSets.Add(subSet);
        }
        public void Add(ConsumerElement n)
        {
            m_items.Add(n);
        }

        public SetType Type()
        {
            return m_type;
        }
        /// <summary>
        /// Returns the live list, so changes made by the caller show up in this set.
        /// </summary>
        public List<ConsumerElement> Items()
        {
            return m_items;
        }
    }

    partial class SelectionSetBuilder
    {
        IEnumerable<ConsumerElement> m_items;
        HierarchyBuilder m_hierarchy;
        Consumer m_consumer;
        IDictionary<string, ElementSet> m_sets;
        ElementSet m_rootSet;

        public SelectionSetBuilder(Consumer consumer, HierarchyBuilder hierarchy, IEnumerable<ConsumerElement> elements)
        {
            m_consumer = consumer;
            m_hierarchy = hierarchy;
            m_items = elements;
            // Keys look like "IFC-/-A-/-B-/-", and the key alone identifies a set, so callers
            // using the same path share it.
            m_sets = new SortedDictionary<string, ElementSet>();
            m_rootSet = new ElementSet(ElementSet.SetType.None, null);
        }

        /// <summary>
        /// The native saved set is destroyed right after it is added, so the scene must not depend
        /// on pSet staying alive.
        /// </summary>
        unsafe public void WriteSets(LcNwcScene__Handle* scene_handle)
        {
            LcNwcSavedSet__Handle* pSet = m_rootSet.Build();
            if (pSet != null)
            {
                Module1.LiNwcSceneAddSavedSet(scene_handle, pSet);
                Module1.LiNwcSavedSetDestroy(pSet);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Example: setHier ["Systems"] with propsValue "Duct A; ;Duct B" first gets or creates
        /// "IFC-/-Systems-/-" under the root, holding no item. The tokens are "Duct A", " " and
        /// "Duct B"; the blank one is skipped, and the item goes into "IFC-/-Systems-/-Duct A-/-"
        /// and "IFC-/-Systems-/-Duct B-/-". Items enter only the leaf sets, and containerType is
        /// used for every set created.
        /// </summary>
        void AddToSelectionSet(ConsumerElement item, ElementSet.SetType containerType, String propsValue, params string[] setHier)
        {
            String[] tokens = propsValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            ElementSet root = m_rootSet;
            {
                List<String> setPath = new List<String>();
                for (int i = 0; i < setHier.Length; ++i)
                {
                    setPath.Add(setHier[i]);
                    string containerSetName = GetSelectionSetName(setPath);
                    // setPath keeps growing, but ElementSet copies it, so sets already made keep
                    // their own shorter path.
                    root = RecordSetItem(containerSetName, containerType, setPath, null, root);
                }
            }
            for (int j = 0; j < tokens.Length; ++j)
            {
                // Whitespace-only tokens name no set and are skipped.
                String pr = tokens[j].Trim();
                if (pr.Length == 0)
                    continue;
                String selSetName;
                {
                    List<String> setPath = new List<String>(setHier);
                    setPath.Add(pr);
                    selSetName = GetSelectionSetName(setPath);
                    RecordSetItem(selSetName, containerType, setPath, item, root);
                }
            }
        }

        /// <summary>
        /// The parent is attached only when the set is created, so an existing set stays where it
        /// is; adding the same node twice stores it twice.
        /// </summary>
        ElementSet RecordSetItem(string containerSetName, ElementSet.SetType containerType, IEnumerable<String> setNames, ConsumerElement node, ElementSet parentSet)
        {
            ElementSet uSet = null;
            if (!m_sets.TryGetValue(containerSetName, out uSet))
            {
                uSet = new ElementSet(containerType, setNames);
                if (parentSet != null)
                    parentSet.Add(uSet);
                m_sets.Add(containerSetName, uSet);
            }
            //add the node to the container set
            if (node != null)
                uSet.Add(node);
            return uSet;
        }

        /// <summary>
        /// return the name of the selection set item give a hereachy path enumeration
        /// </summary>
        string GetSelectionSetName(IEnumerable<String> setNames)
        {
            //start with set name "IFC-/-"
            String setname = "IFC-/-";
            // Blank entries are skipped, so ["A", " ", "B"] and ["A", "B"] both give
            // "IFC-/-A-/-B-/-" and share one set. Entries are not trimmed, unlike the tokens in
            // AddToSelectionSet.
            foreach (String evaluated in setNames)
            {
                if (String.IsNullOrWhiteSpace(evaluated))
                    continue;
                setname += evaluated + "-/-";
            }
            return setname;
        }
    }
}
