/*
 * Builds a tree node for exported geometry: child groups, geometry handles, the element's
 * ElementInfo, and native attributes such as transform, properties, material, hyperlink and GUID.
 * DestroyShallow frees a node's own native attributes without disposing its children.
 * ClearChildren drops content once, and Dispose frees the whole subtree depth-first.
 * ChildrenHaveMaterials caches a recursive answer in a public field.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

namespace PelvoTor
{
	unsafe partial class GroupTree : IDisposable
	{
		public List<GroupTree> m_groups;
		public List<NodeHandle> m_geoms;
		/// <summary>
		/// Cached answer of ChildrenHaveMaterials; null until first computed.
		/// </summary>
		public bool? m_childrenHaveMaterials;

		ElementInfo m_info;
		NativeTransform m_transform;
		NativePropertyAttribute m_properties;
		NativePropertyAttribute m_ele_properties;
		public NativePropertyAttribute m_material_prop;
		public NativeMaterial m_material;
		NativeUrlAttribute m_hyperlink;
		NativeGuid m_guid;
		protected NativeGroup m_node;
		/// <summary>
		/// Defaults to true; read and set through the AddToLevel overloads.
		/// </summary>
		bool m_add_to_level;
		/// <summary>
		/// Set once ClearChildren has run, so later calls do nothing.
		/// </summary>
		bool m_content_cleared;
		bool m_single_item;
		GroupTreeType m_type;
		List<NativePropertyAttribute> m_sub_properties;
		List<NativePropertyAttribute> m_sub_ele_properties;
		int m_num_primitives;

		public GroupTree(Element element, GroupTreeType type)
		{
			m_material_prop = null;
			m_material = null;
			m_node = null;
			m_transform = null;
			m_hyperlink = null;
			m_guid = null;
			m_add_to_level = true;
			m_content_cleared = false;
			m_single_item = false;
			m_type = type;
			m_num_primitives = 0;

			m_info = new ElementInfo(element);
			m_groups = new List<GroupTree>();
			m_geoms = new List<NodeHandle>();
		}

		public void SetTransform(LcNwcTransform* from)
		{
			m_transform = new NativeTransform(from);
		}

		public void SetType(GroupTreeType type)
		{
			m_type = type;
		}

		public ElementInfo GetElementInfo()
		{
			return m_info;
		}

		/// <summary>
		/// Child groups are only removed from the list, not disposed, and geometry handles stay in
		/// place; each owned native attribute is disposed and set to null, so calling this twice is
		/// harmless.
		/// </summary>
		public void DestroyShallow()
		{
			if (m_groups != null)
			{
				m_groups.Clear();
			}
			if (m_node != null)
			{
				m_node.Dispose();
				m_node = null;
			}
			if (m_properties != null)
			{
				m_properties.Dispose();
				m_properties = null;
			}
			if (m_ele_properties != null)
			{
				m_ele_properties.Dispose();
				m_ele_properties = null;
			}
			if (m_hyperlink != null)
			{
				m_hyperlink.Dispose();
				m_hyperlink = null;
			}
			if (m_guid != null)
			{
				m_guid.Dispose();
				m_guid = null;
			}

			if (m_transform != null)
			{
				m_transform.Dispose();
				m_transform = null;
			}
			if (m_material != null)
			{
				m_material.Dispose();
				m_material = null;
			}
			if (m_material_prop != null)
			{
				m_material_prop.Dispose();
				m_material_prop = null;
			}

			if (m_sub_properties != null)
			{
				foreach (var r in m_sub_properties)
				{
					if (r != null)
					{
						r.Dispose();
					}
				}
				if (m_sub_properties is IDisposable) ((IDisposable)m_sub_properties).Dispose();
				m_sub_properties = null;
			}
			if (m_sub_ele_properties != null)
			{
				foreach (var r in m_sub_ele_properties)
				{
					if (r != null)
					{
						r.Dispose();
					}
				}
				if (m_sub_ele_properties is IDisposable) ((IDisposable)m_sub_ele_properties).Dispose();
				m_sub_ele_properties = null;
			}
		}

		public void ClearChildren(bool andGeometry)
		{
			// After the first call, even one with andGeometry false, later calls do nothing, so
			// geometry kept then cannot be cleared this way.
			if (!m_content_cleared)
			{
				m_content_cleared = true;

				if (m_groups != null)
				{
					foreach (var g in m_groups)
						g.DestroyShallow();
					m_groups.Clear();
				}
				if (andGeometry)
				{
					if (m_geoms != null)
					{
						foreach (var g in m_geoms)
						{
							if (g != null)
								g.Dispose();
						}
						m_geoms.Clear();
					}
				}
				// A node that lost its content is no longer treated as an instance.
				if (m_type == GroupTreeType.TreeInstance)
				{
					m_type = GroupTreeType.TreeNormal;
				}
			}
		}

		public bool AddToLevel()
		{
			return m_add_to_level;
		}

		public void AddToLevel(bool val)
		{
			m_add_to_level = val;
		}

		protected string BuildPublicClassname()
		{
			String ifcClass = m_info.GetIfcClass();
			String revitType = m_info.GetTypeName();

			String fullClassName = Module1.BuildPublicClassname(ifcClass, revitType);

			GC.KeepAlive(this);
			return fullClassName;
		}

		bool ChildrenHaveMaterials()
		{
			if (!m_childrenHaveMaterials.HasValue)
			{
				// This is a group -- see what it has as children
				foreach (var child in m_groups)
				{
					// One child answering false makes this node false at once, and the remaining
					// children are not visited.
					if (!child.ChildrenHaveMaterials())
					{
						m_childrenHaveMaterials = false;
						return false;
					}
				}
				if (m_groups.Count > 0)
					m_childrenHaveMaterials = true;

				// If we haven't figured this out yet, it means we have no groups underneath
				// Just look at geometry then
				if (!m_childrenHaveMaterials.HasValue)
					m_childrenHaveMaterials = m_geoms.Count == 0;
			}
			return m_childrenHaveMaterials.Value;
		}

		#region IDisposable

#pragma warning disable CS3002, CS3005
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
				DisposeManaged();
			else
				ReleaseResources();
		}

		void DisposeManaged() { ReleaseResources(); }
		/// <summary>
		/// Both Dispose paths end here. Children are disposed through a copy of the list, then
		/// geometry handles, then this node's own attributes. m_groups and m_geoms are null
		/// afterwards.
		/// </summary>
		void ReleaseResources()
		{
				//dispose managed state(managed objects).
				if (m_groups != null)
				{
					m_groups.ToList().ForEach(p => { if (p != null) p.Dispose(); });
					if (m_groups is IDisposable) ((IDisposable)m_groups).Dispose();
					m_groups = null;
				}
				if (m_geoms != null) {
					m_geoms.ForEach(p => { if (p != null) p.Dispose(); }); 
					if (m_geoms is IDisposable) ((IDisposable)m_geoms).Dispose();
					m_geoms = null; }
				DestroyShallow();
		}

		public void Dispose()
		{
			// Do not change this code. Put clean-up code in Dispose(bool disposing) above.
			Dispose(true);
			GC.SuppressFinalize(this);
		}
#pragma warning restore CS3002, CS3005
		#endregion IDisposable
	}
}
