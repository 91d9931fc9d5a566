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
