/*
 * Holds a warning text together with the element it came from, and formats the two into one
 * message line.
 */
using Autodesk.Revit.DB;

namespace PelvoTor
{
    /// <summary>
    /// Representation of a warning message generated from importing an element
    /// </summary>
    class RevitWarning
    {
        string m_message;
        Autodesk.Revit.DB.Element m_element;

        public RevitWarning(string warning, Autodesk.Revit.DB.Element id)
        {
            m_message = warning;
            m_element = id;
        }

        public string GetMessage()
        {
            // Example: "Bad geometry" for a Wall with id 42 named "Basic" gives Bad geometry #42
            // (Wall "Basic") followed by a newline. With no element, the text is returned
            // unchanged.
            string message = m_message;
            if (m_element != null)
            {
                string name = m_element.GetType().Name;
                message += " #" + m_element.Id.IntegerValue + " (" + name;
                string ename = m_element.Name;
                if (ename != null)
                    message += " \"" + ename + '\"';
                message += ")\n";
            }
            return message;
        }

        public Autodesk.Revit.DB.Element GetElement()
        {
            return m_element;
        }
    }
}
