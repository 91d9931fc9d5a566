using Autodesk.Revit.DB;

namespace PelvoTor
{
    partial class ElementInfo
    {
        /// <summary>
        /// An element whose category is hidden in the view being read is kept, but hidden.
        /// </summary>
        void HideIfCategoryHidden()
        {
            View view = ExporterStates.GetStates()?.ActiveView();
            if (view != null && m_category_id != ElementId.InvalidElementId.IntegerValue
                && view.GetCategoryHidden(new ElementId(m_category_id)))
            {
                m_visibility = eHiddenObjectOption.eOptionOff;
            }
        }
    }
}
