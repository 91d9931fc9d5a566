/*
 * Turns a GroupTree into native scene nodes. Build makes the group node only once and caches it in
 * m_node, so a shared subtree returns the same node to every parent. It sets the name, class
 * names, hidden flag and transform, and adds property, GUID and hyperlink attributes for an
 * element that is not a type. It then builds the children recursively and attaches them, followed
 * by the geometry nodes. BuildProperties keeps managed wrappers of the native attributes in fields
 * while destroying the temporary handles. NodeCell and Handle give other code access to the built
 * node.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace PelvoTor
{
	unsafe partial class GroupTree
	{
		/// <summary>
		/// The native group of this tree, made once (a shared tree is built once and placed under
		/// every parent): name, class, transform, and for an element (not a type) its properties,
		/// GUID and hyperlinks; then the child groups and the geometry. Null for an element that is
		/// not wanted.
		/// </summary>
		public NativeGroup Build(Document doc)
		{
			// The cache is checked before isWanted, so a tree that is already built is returned
			// again. An unwanted tree leaves m_node null and returns null on every call.
			if (m_node != null)
				return m_node;
			if (!m_info.isWanted())
				return null;
			m_node = new NativeGroup();
			LcNwcNode__Handle* node = Handle(m_node);
			fixed (char* name = m_info.GetName())
				Module1.LiNwcNodeSetName(node, name);
			string category = m_info.GetCategory();
			// The user class name falls back to the category when BuildPublicClassname returns
			// null, and the internal name falls back to it when there is no IFC class.
			fixed (char* user = BuildPublicClassname() ?? category, priv = m_info.GetIfcClass() ?? category)
				Module1.LiNwcNodeSetClassName(node, user, priv);
			if (m_info.isHidden())
				Module1.LiNwcNodeSetHidden(node, true);
			if (m_transform != null)
				Module1.LiNwcNodeAddAttribute(node, *(LcNwcAttribute__Handle**)m_transform.Instance());

			// A null doc gives a null element, so no properties, GUID or links are built.
			Element element = doc?.GetElement(new ElementId(m_info.GetId()));
			if (element != null && !(element is ElementType))
				BuildProperties(node, element);

			foreach (GroupTree child in m_groups)
			{
				// Children that are not wanted return null and are skipped. All children are added
				// before any geometry node.
				NativeGroup built = child.Build(doc);
				if (built != null)
					Module1.LiNwcGroupAddNode((LcNwcGroup__Handle*)node, Handle(built));
			}
			foreach (NodeHandle geom in m_geoms)
				Module1.LiNwcGroupAddNode((LcNwcGroup__Handle*)node, *(LcNwcNode__Handle**)geom.Instance());
			return m_node;
		}

		void BuildProperties(LcNwcNode__Handle* node, Element element)
		{
			NwProperties props = ExporterStates.GetStates().GetNwProperties(element);
			m_sub_properties = new List<NativePropertyAttribute>();
			// The first tab returned is kept in m_properties and the rest go to m_sub_properties.
			// That first tab is the Element tab when there are unassigned properties, otherwise
			// the first property-set tab.
			foreach (long attribute in props.BuildAttributes("Element"))
			{
				LcNwcPropertyAttribute cell;
				cell.data_object = (LcNwcAttribute__Handle*)attribute;
				// The attribute is wrapped before its handle is destroyed, and the wrapper is kept
				// in a field so it stays with the tree.
				NativePropertyAttribute wrapped = new NativePropertyAttribute(&cell);
				Module1.LiNwcAttributeDestroy(attribute);
				Module1.LiNwcNodeAddAttribute(node, cell.data_object);
				if (m_properties == null)
					m_properties = wrapped;
				else
					m_sub_properties.Add(wrapped);
			}

			// Id and Category always go on the Element Info tab; Type is added only when the
			// element has a type name.
			NwProperties info = new NwProperties(false);
			info.AddProperty(NamedData.Create("Id", BuiltInParameter.INVALID, BuiltInParameterGroup.INVALID, m_info.GetId().ToString()));
			info.AddProperty(NamedData.Create("Category", BuiltInParameter.INVALID, BuiltInParameterGroup.INVALID, m_info.GetCategory()));
			if (m_info.GetTypeName() != null)
				info.AddProperty(NamedData.Create("Type", BuiltInParameter.INVALID, BuiltInParameterGroup.INVALID, m_info.GetTypeName()));
			foreach (long attribute in info.BuildAttributes("Element Info"))
			{
				LcNwcPropertyAttribute cell;
				cell.data_object = (LcNwcAttribute__Handle*)attribute;
				// Each pass replaces m_ele_properties, so only the last tab built is kept in the
				// field.
				m_ele_properties = new NativePropertyAttribute(&cell);
				Module1.LiNwcAttributeDestroy(attribute);
				Module1.LiNwcNodeAddAttribute(node, cell.data_object);
			}
			info.Dispose();

			// Only an element with an IFC GUID value gets a GUID on its node.
			string guid = props.GetStringValue(BuiltInParameter.IFC_GUID);
			if (guid != null)
			{
				LcNwcGuid cell;
				fixed (char* text = guid)
					cell.data_object = Module1.LiNwcGuidCreate(text);
				m_guid = new NativeGuid(&cell);
				Module1.LiNwcGuidDestroy(cell.data_object);
				Module1.LiNwcNodeSetGuid(node, *(LcNwcGuid__Handle**)m_guid.Instance());
			}

			IEnumerable<URLParameter> urls = props.GetURLs();
			// A null URL list adds no hyperlink attribute, while an empty but non-null list still
			// adds an empty one.
			if (urls != null)
			{
				LcNwcURLAttribute cell;
				cell.data_object = Module1.LiNwcURLAttributeCreate();
				foreach (URLParameter url in urls)
					fixed (char* name = url.m_property_name, text = url.m_url)
						Module1.LiNwcURLAttributeAddURL(cell.data_object, name, text);
				m_hyperlink = new NativeUrlAttribute(&cell);
				Module1.LiNwcAttributeDestroy(cell.data_object);
				Module1.LiNwcNodeAddAttribute(node, *(LcNwcAttribute__Handle**)m_hyperlink.Instance());
			}
		}

		public LcNwcNode* NodeCell()
		{
			// Returns null until Build has made the node, which lets WriteSets skip groups that
			// were never built.
			return m_node == null ? null : (LcNwcNode*)m_node.Instance();
		}

		protected static LcNwcNode__Handle* Handle(NativeGroup group)
		{
			return *(LcNwcNode__Handle**)group.Instance();
		}
	}
}
