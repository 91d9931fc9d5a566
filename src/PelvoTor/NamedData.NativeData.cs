using Autodesk.Revit.DB;

namespace PelvoTor
{
   internal partial class NamedData
   {
      /// <summary>
      /// Keeps its own copy of the data, so the caller keeps (and releases) what it passed.
      /// </summary>
      unsafe public NamedData(LcNwcData* data)
      {
         m_data = (LcNwcData*)Module1.@new(8UL);
         m_data->data_object = Module1.LiNwcDataCreateCopy(data->data_object);
      }

      /// <summary>
      /// A property with empty data, named as SetName names it; the caller sets the value.
      /// </summary>
      unsafe public static NamedData Create(string publicName, BuiltInParameter param, BuiltInParameterGroup group)
      {
         NamedData result = new NamedData();
         result.m_data = (LcNwcData*)Module1.@new(8UL);
         result.m_data->data_object = Module1.LiNwcDataCreate();
         result.SetName(publicName, param, group);
         return result;
      }

      unsafe public static NamedData Create(string publicName, BuiltInParameter param, BuiltInParameterGroup group, string value)
      {
         NamedData result = Create(publicName, param, group);
         fixed (char* text = value ?? "")
            Module1.LiNwcDataSetWideString(result.Handle(), text);
         return result;
      }

      unsafe public LcNwcData__Handle* Handle()
      {
         return m_data->data_object;
      }

      unsafe void ReleaseData()
      {
         if (m_data != null)
         {
            Module1.LiNwcDataDestroy(m_data->data_object);
            Module1.delete(m_data, 8UL);
            m_data = null;
         }
      }
   }
}
