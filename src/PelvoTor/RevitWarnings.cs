using System.Collections.Generic;

namespace PelvoTor
{
    /// <summary>
    /// This is a list of unique warnings. A warning is considered a duplicate if it is triggered
    /// for the same type and cosmetically looks the same (same number of digits after the decimal)
    /// </summary>
    class RevitWarnings
    {
        List<RevitWarning> m_warnings;
        public RevitWarnings()
        {
            m_warnings=new List<RevitWarning>();
        }
        /// <summary>
        /// A warning with the same message for an element of the same type as an earlier one is
        /// not added again.
        /// </summary>
        public void AddWarning(string warning, Autodesk.Revit.DB.Element element)
        {
            foreach (RevitWarning w in m_warnings)
            {
                Autodesk.Revit.DB.Element other = w.GetElement();
                if (element == null ? other == null && w.GetMessage() == warning
                    : other != null && element.GetType() == other.GetType() && w.GetMessage().StartsWith(warning + " #"))
                    return;
            }
            m_warnings.Add(new RevitWarning(warning, element));
        }

        public IEnumerable<RevitWarning> Warnings()
        {
            return m_warnings.AsReadOnly();
        }
        public void ClearWarnings()
        {
            m_warnings.Clear();
        }
    }
}
