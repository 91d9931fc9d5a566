using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

namespace PelvoTor
{
   internal partial class NwProperties
   {
      /// <summary>
      /// One property per parameter with a value, typed by its storage. An element-id parameter
      /// shows the referenced element's name and is kept as a link to that element; a URL
      /// parameter is also kept as a hyperlink.
      /// </summary>
      unsafe void ProcessParameters(IEnumerable<Parameter> @params, Document doc)
      {
         foreach (Parameter param in @params)
         {
            if (param == null || !param.HasValue || param.Definition == null)
               continue;
            LcNwcData data;
            data.data_object = Module1.LiNwcDataCreate();
            switch (param.StorageType)
            {
               case StorageType.String:
                  fixed (char* text = param.AsString())
                     Module1.LiNwcDataSetWideString(data.data_object, text);
                  if ((param.Definition as InternalDefinition)?.BuiltInParameter == BuiltInParameter.ALL_MODEL_URL)
                     (m_urls ?? (m_urls = new List<URLParameter>())).Add(new URLParameter(param.Definition.Name, param.AsString()));
                  break;
               case StorageType.Double:
                  Module1.LiNwcDataSetFloat(data.data_object, param.AsDouble());
                  break;
               case StorageType.Integer:
                  Module1.LiNwcDataSetInt32(data.data_object, param.AsInteger());
                  break;
               case StorageType.ElementId:
                  fixed (char* text = param.AsValueString() ?? param.AsElementId().ToString())
                     Module1.LiNwcDataSetWideString(data.data_object, text);
                  AddElemId(new ElementItem(param.Definition.Name, param.AsElementId()));
                  break;
               default:
                  Module1.LiNwcDataDestroy(data.data_object);
                  continue;
            }
            AddData(&data, param.Definition);
            Module1.LiNwcDataDestroy(data.data_object);
         }
      }

      /// <summary>
      /// Properties named after an IFC property set, such as "IsExternal(Pset_WallCommon)", are
      /// put on a tab of that set, as "IsExternal".
      /// </summary>
      public void CheckForCommonIFCProperties()
      {
         List<string> sets = new List<string>();
         foreach (string name in m_all_props.Keys)
         {
            int open = name.LastIndexOf('(');
            if (open > 0 && name.EndsWith(")") && open < name.Length - 2)
            {
               string setName = name.Substring(open);
               if (!sets.Contains(setName))
                  sets.Add(setName);
            }
         }
         foreach (string setName in sets)
            BuildPropertySet(setName, setName.Substring(1, setName.Length - 2));
      }

      /// <summary>
      /// A classification reference ("ClassificationCode", "ClassificationCode(2)", ...) goes to the
      /// Classification tab instead of the element's own list; the caller then drops the original.
      /// </summary>
      bool IsClassificationPropertyAndProcess(NamedData propData)
      {
         if (propData.m_public_name == null || !propData.m_public_name.StartsWith("ClassificationCode"))
            return false;
         List<NamedData> tab;
         if (!m_common_data.TryGetValue("Classification", out tab))
         {
            tab = new List<NamedData>();
            m_common_data.Add("Classification", tab);
         }
         NamedData copy = propData.Clone();
         copy.m_assigned = true;
         copy.m_prop_order = tab.Count;
         tab.Add(copy);
         return true;
      }

      /// <summary>
      /// The native property tabs: mainTab with the properties on no other tab in their order,
      /// then one tab per property set. The caller owns one reference to each.
      /// </summary>
      unsafe public List<long> BuildAttributes(string mainTab)
      {
         List<long> tabs = new List<long>();
         List<NamedData> main = m_all_props.Values.Where(d => !d.m_assigned).OrderBy(NamedData.GetOrder).ToList();
         if (main.Count > 0)
            tabs.Add(BuildTab(mainTab, main));
         foreach (KeyValuePair<string, List<NamedData>> tab in m_common_data)
            tabs.Add(BuildTab(tab.Key, tab.Value));
         return tabs;
      }

      unsafe static long BuildTab(string tabName, IEnumerable<NamedData> props)
      {
         LcNwcAttribute__Handle* attribute = (LcNwcAttribute__Handle*)Module1.LiNwcPropertyAttributeCreate();
         fixed (char* name = tabName)
         {
            Module1.LiNwcAttributeSetName(attribute, name);
            Module1.LiNwcAttributeSetClassName(attribute, name, name);
         }
         foreach (NamedData data in props)
         {
            fixed (char* user = data.m_public_name, priv = data.m_private_name)
               Module1.LiNwcPropertyAttributeAddProperty(attribute, user, priv, data.Handle());
         }
         return (long)attribute;
      }

      public IEnumerable<NamedData> GetAllTabs()
      {
         return m_common_data.Values.SelectMany(l => l);
      }
   }
}
