/*
 * Small records that pair a property name with a Revit element id and two flags, and a property
 * name with a URL.
 */
using Autodesk.Revit.DB;

namespace PelvoTor
{
   internal class ElementItem
   {
      public string m_property_name;
      public bool m_force = false;
      public ElementId m_id;
      public bool m_adjustTabNames = false;

      public ElementItem(string propName, ElementId eleId)
      {
         m_property_name = propName;
         m_id = eleId;
      }
   }

   internal class URLParameter
   {
     public string m_property_name;
     public string m_url;
     public URLParameter(string property_name, string url)
     {
       m_property_name = property_name;
       m_url = url;
     }
   }
}
