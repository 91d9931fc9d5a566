/*
 * Collects an element's properties as named data, indexed both by public name and by built-in
 * parameter. Properties come from Revit parameters or from AddProperty. Duplicates by name or by
 * built-in id are disposed rather than stored, and classification properties are handled, then
 * disposed, by IsClassificationPropertyAndProcess. The store owns every NamedData it keeps and
 * disposes them together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Autodesk.Revit.DB;

namespace PelvoTor
{

   internal partial class NwProperties : IDisposable
   {
      unsafe public NwProperties(IEnumerable<Parameter> @params, Document doc)
      {
         ProcessParameters(@params, doc);
         CheckForCommonIFCProperties();
      }

      unsafe public NwProperties(Element element)
      {
         m_type_id = element.GetTypeId();
         m_isTypeObj = element is ElementType;
         ProcessParameters(element.GetOrderedParameters(), element.Document);
         CheckForCommonIFCProperties();
      }

      unsafe public NwProperties(bool isTypeObj)
      {
         m_isTypeObj = isTypeObj;
      }

      unsafe private void AddData(LcNwcData* data, Definition def)
      {
         NamedData propData = new NamedData(data);
         propData.SetName(def);
         AddPropertyInt(propData);
      }

      /// <summary>
      /// A duplicate is disposed inside this call, so the caller must not use propData afterwards.
      /// The first value stored for a name or built-in id wins.
      /// </summary>
      public void AddProperty(NamedData propData)
      {
         // Note that although multiple valid built-in property Ids map to URL, we set the URL on a single NamedData object 
         // and manage order by hand in the NWConsumerElement code.
         BuiltInParameter param = propData.m_param;
         if ((param != BuiltInParameter.INVALID && m_builtin_props.ContainsKey(param)) ||
            m_all_props.ContainsKey(propData.m_public_name))
         {
            propData?.Dispose();
         }
         else
         {
            AddPropertyInt(propData);
         }
      }

      /// <summary>
      /// Order is the count before insertion, so it records arrival order: the first stored
      /// property gets 0 and the next gets 1. AddData comes through here without the duplicate
      /// check, so an equal name replaces the earlier entry in both maps.
      /// </summary>
      private void AddPropertyInt(NamedData propData)
      {
         if (IsClassificationPropertyAndProcess(propData))
         {
            propData?.Dispose();
         }
         else
         {
            propData.m_prop_order = m_all_props.Count;
            m_all_props[propData.m_public_name] = propData;
            BuiltInParameter param = propData.m_param;
            if (param != BuiltInParameter.INVALID)
            {
               m_builtin_props[param] = propData;
            }
         }
      }

      public bool IsEmpty()
      {
         return !m_all_props.Any();
      }

      public void AddElemId(ElementItem propElement)
      {
         m_element_ids.Add(propElement);
      }

      public List<ElementItem> GetElemIds()
      {
        return m_element_ids;
      }

      /// <summary>
      /// Returns the native wide string behind the property, or null when the built-in id was never
      /// stored.
      /// </summary>
      unsafe public string GetStringValue(BuiltInParameter param)
      {
         NamedData data = null;
         if (m_builtin_props.TryGetValue(param, out data))
         {
            string result = new string(NativeMethods.LiNwcDataGetWideString(*(LcNwcData__Handle**)data.m_data));
            GC.KeepAlive(this);
            return result;
         }

         GC.KeepAlive(this);
         return null;
      }

      public IEnumerable<URLParameter> GetURLs()
      {
        return m_urls;
      }

      /// <summary>
      /// Keys remain the names used at insertion, even after BuildPropertySet shortens a property's
      /// public name.
      /// </summary>
      unsafe public string GetStringValue(string propertyName)
      {
         NamedData data = null;
         m_all_props.TryGetValue(propertyName, out data);
         if (data != null)
         {
            string result = new string(NativeMethods.LiNwcDataGetWideString(*(LcNwcData__Handle**)data.m_data));
            GC.KeepAlive(this);
            return result;
         }
         GC.KeepAlive(this);
         return null;
      }

      public NamedData GetValue(string propertyName)
      {
         NamedData result = null;
         m_all_props.TryGetValue(propertyName, out result);
         return result;
      }
      
      /// <summary>
      /// Returns a read-only view over the live map, not a copy, so later additions show through
      /// it.
      /// </summary>
      public IReadOnlyDictionary<string, NamedData> GetProperties()
      {
         return new ReadOnlyDictionary<string, NamedData>(m_all_props);
      }
      
      /// <summary>
      /// The built-in index holds the same objects as the name map, so each NamedData is disposed
      /// once, through the name map.
      /// </summary>
      protected virtual void Dispose(bool disposing)
      {
         // Dispose all members that implement IDisposable
         foreach (KeyValuePair<string, NamedData> data in m_all_props)
         {
            data.Value?.Dispose();
         }

         m_all_props.Clear();
         m_common_data.Clear();
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

   #region private helpers
      List<ElementItem> m_element_ids = new List<ElementItem>();
      public bool resolved = false;
      ElementId m_type_id = null;
      bool m_isTypeObj = false;

      /// <summary>
      /// Sorted by name, so enumeration is alphabetical; m_prop_order keeps arrival order
      /// separately.
      /// </summary>
      IDictionary<string, NamedData> m_all_props = new SortedDictionary<string, NamedData>();
      IDictionary<BuiltInParameter, NamedData> m_builtin_props = new Dictionary<BuiltInParameter, NamedData>();
      IDictionary<string, List<NamedData>> m_common_data = new SortedDictionary<string, List<NamedData>>();
      IList<URLParameter> m_urls;
      static private bool s_extract_classname;

      /// <summary>
      /// Moves every property whose key ends with setName into the tabName group, cuts that suffix
      /// off its public name, and marks it as assigned. Example: key "Width_Pset_X" with setName
      /// "_Pset_X" becomes "Width" under the tab. The tab's list is created on the first match
      /// only.
      /// </summary>
      private void BuildPropertySet(string setName, string tabName)
      {
        NamedData data;
        bool found = m_common_data.ContainsKey(tabName);
        foreach (KeyValuePair<string,NamedData> item in m_all_props)
        {
          if (item.Key.EndsWith(setName))
          {
            if (!found)
            {
              m_common_data.Add(tabName, new List<NamedData>());
              found = true;
            }
            data = item.Value;
            String tname = data.m_public_name;
              string pubName = tname.Substring(0, tname.Length - setName.Length);
            data.m_public_name = pubName;
            data.m_assigned = true;
            m_common_data[tabName].Add(data);
          }
        }
      }
   #endregion
   }
}
