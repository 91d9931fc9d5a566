using Autodesk.Revit.DB;
using System;

namespace PelvoTor
{
   /// <summary>
   /// Represents a property in the consumer element.
   /// </summary>
   internal partial class NamedData : IDisposable
   {
      unsafe public NamedData()
      {
         // we want the default constructor to initialize the data pointer to null.  
         // This allows us to create a NamedData object where the data pointer gets set
         // lazily when the data accessor is called.
         m_data = null;
      }

      /// <summary>
      /// The public name of the property.
      /// </summary>
      public string m_public_name;

      /// <summary>
      /// The name of the property used in NWC.
      /// </summary>
      public string m_private_name;

      /// <summary>
      /// The data type.
      /// </summary>
      unsafe public LcNwcData* m_data;

      /// <summary>
      /// The order of the property used to determine the display order.
      /// </summary>
      public Int32 m_prop_order;

      /// <summary>
      /// If present, the built-in parameter corresponding to the property.
      /// </summary>
      public BuiltInParameter m_param;

      /// <summary>
      /// If present, the parameter group corresponding to the property.
      /// </summary>
      public BuiltInParameterGroup m_paramGroup;

      /// <summary>
      /// Tracking variable to aid in correct classification of IFC properties
      /// </summary>
      public bool m_assigned;

      /// <summary>
      /// Create a copy of an object.
      /// </summary>
      /// <returns>The new object.</returns>
      unsafe public NamedData Clone()
      {
         // Only the data pointer is passed to the copy; m_prop_order and m_assigned are left at
         // their defaults, so the owner re-assigns order when the clone is added.
         NamedData result = new NamedData(m_data);

         result.m_public_name = m_public_name;
         result.m_private_name = m_private_name;
         result.m_param = m_param;
         result.m_paramGroup = m_paramGroup;

         return result;
      }

      /// <summary>
      /// Built-in parameters are keyed by their numeric id alone, so two names for the same
      /// built-in parameter share one private name; otherwise the group suffix separates equal
      /// names in different groups, and a name in no group stays bare, as for a Definition.
      /// </summary>
      public void SetName(string publicName, BuiltInParameter param, BuiltInParameterGroup group)
      {
        m_public_name = publicName;
        if (param != BuiltInParameter.INVALID)
        {
            m_private_name = BuildInternalName(param);
        }
        else if (group != BuiltInParameterGroup.INVALID)
        {
            m_private_name = BuildInternalName(publicName, group);
        }
        else
        {
            m_private_name = BuildInternalName(publicName);
        }
        m_param = param;
        m_paramGroup = group;
      }

      /// <summary>
      /// m_param is reset first so a plain Definition never keeps a built-in id from an earlier
      /// SetName call.
      /// </summary>
      public void SetName(Definition def)
      {
        m_param = BuiltInParameter.INVALID;
        BuiltInParameterGroup group = def.ParameterGroup;
        if (def is InternalDefinition)
        {
            m_param = (def as InternalDefinition).BuiltInParameter;
        }             
        m_public_name = def.Name;
        m_private_name = BuildInternalName(def);
        m_paramGroup = group;
      }

      public static string BuildInternalName(string publicName)
      {
        return "lcldrevit_parameter_" + publicName;
      }

      public static string BuildInternalName(string publicName, BuiltInParameterGroup group)
      {
         string gs = group.ToString();
         return "lcldrevit_parameter_" + publicName + "_" + gs;
      }

      public static string BuildInternalName(BuiltInParameter param)
      {
         // The enum's integer value is used, so the name changes if the numeric id of the
         // parameter changes.
         string s = ((int)param).ToString();
         return "lcldrevit_parameter_" + s;
      }

      /// <summary>
      /// Precedence is built-in id, then name plus group, then bare name; e.g. "Mark" in an INVALID
      /// group gives "lcldrevit_parameter_Mark".
      /// </summary>
      public static string BuildInternalName(Definition def)
      {
         InternalDefinition internalDef = def as InternalDefinition;
         if (internalDef != null)
         {
            if (internalDef.BuiltInParameter != BuiltInParameter.INVALID)
            {
               return BuildInternalName(internalDef.BuiltInParameter);
            }
         }
         if (def.ParameterGroup != BuiltInParameterGroup.INVALID)
         {
            // Note: this name is built this way in order to find and remove the tab name at the end, if there is one
            BuiltInParameterGroup group = def.ParameterGroup;
            return BuildInternalName(def.Name, group);
         }
         else
         {
            string s = def.Name;
            return "lcldrevit_parameter_" + s;
         }
      }

      /// <summary>
      /// Returns the insertion order assigned by NwProperties, used to sort properties for display.
      /// </summary>
      public static Int32 GetOrder(NamedData d)
      {
         return d.m_prop_order;
      }

      #region IDisposable Members

      protected virtual void Dispose(bool disposing)
      {
         ReleaseData();
      }

      /// <summary>
      /// Releases the native data through ReleaseData; there is no finalizer shown, so the native
      /// data is released only when Dispose is called.
      /// </summary>
      public void Dispose()
      {
         Dispose(true);

         GC.SuppressFinalize(this);
      }

      #endregion
   }
}
