/*
 * Files built element groups into a layer, grouped by category and then by type. Add builds an
 * element's tree and files the result under a category group and, for a typed element, under a
 * type group, creating each group on first use. BuildLayer then builds the layer's own node, marks
 * it as a layer and links the categories and their types under it. All Add calls must come before
 * BuildLayer, which only links groups that already exist.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace PelvoTor
{
    unsafe partial class LayerGroupTree
    {
        /// <summary>
        /// Builds the element's group under its category group and, when it has a type, under
        /// that type's group.
        /// </summary>
        public void Add(GroupTree tree)
        {
            NativeGroup built = tree.Build(m_doc);
            if (built == null)
                return;
            ElementInfo info = tree.GetElementInfo();
            // A null category is filed under the empty-string key.
            string category = info.GetCategory() ?? "";
            NativeGroup categoryGroup;
            if (!m_categories.TryGetValue(category, out categoryGroup))
            {
                categoryGroup = NewGroup(category, "Category");
                m_categories.Add(category, categoryGroup);
            }
            NativeGroup parent = categoryGroup;
            string type = info.GetTypeName();
            if (!String.IsNullOrEmpty(type))
            {
                // The key joins category and type with a NUL character, so the same type name gets
                // a separate group in each category. For example, Walls and Basic give
                // "Walls\0Basic".
                string key = category + "\0" + type;
                if (!m_types.TryGetValue(key, out parent))
                {
                    parent = NewGroup(type, "Type");
                    m_types.Add(key, parent);
                }
            }
            // The element goes under its type group when it has one, otherwise straight under the
            // category group. Type groups are linked to their categories only in BuildLayer.
            Module1.LiNwcGroupAddNode((LcNwcGroup__Handle*)Handle(parent), Handle(built));
        }

        static NativeGroup NewGroup(string name, string className)
        {
            NativeGroup group = new NativeGroup();
            fixed (char* text = name, cls = className)
            {
                Module1.LiNwcNodeSetName(Handle(group), text);
                // The same text is used as both the user and the internal class name.
                Module1.LiNwcNodeSetClassName(Handle(group), cls, cls);
            }
            return group;
        }

        /// <summary>
        /// The level's layer with its categories, and their types, in name order.
        /// </summary>
        public NativeGroup BuildLayer()
        {
            NativeGroup layer = Build(m_doc);
            Module1.LiNwcGroupSetLayer((LcNwcGroup__Handle*)Handle(layer), true);
            foreach (KeyValuePair<string, NativeGroup> category in m_categories)
            {
                Module1.LiNwcGroupAddNode((LcNwcGroup__Handle*)Handle(layer), Handle(category.Value));
                foreach (KeyValuePair<string, NativeGroup> type in m_types)
                    if (type.Key.StartsWith(category.Key + "\0"))
                        Module1.LiNwcGroupAddNode((LcNwcGroup__Handle*)Handle(category.Value), Handle(type.Value));
            }
            return layer;
        }
    }
}
