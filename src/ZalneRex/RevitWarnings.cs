/*
 * Collects warning messages raised during export, each tied to an optional Revit element.
 * RevitWarnings appends entries in arrival order, exposes them as a read-only view and can clear
 * them; RevitWarning formats its message with details of its element.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.PointClouds;
using Autodesk.Revit.DB.Visual;

namespace ZalneRex
{
    public class RevitWarning
    {
        private string m_message;
        private Element m_element;

        public RevitWarning(string warning, Element element)
        {
            m_message = warning;
            m_element = element;
        }
        /// <summary>
        /// With an element, the result is the message, then " (", the .NET type name, " #" and the
        /// id, then the quoted name when it is not null, then ")" and a newline. Example: "Overlap"
        /// for a Wall with id 42 named "Basic" gives: Overlap (Wall #42 "Basic"). Without an
        /// element, the message is returned as is, with no newline.
        /// </summary>
        public string GetMessage()
        {
            String ret = m_message;
            if (m_element != null)
            {
                ret += " (";
                ret += m_element.GetType().Name;
                ret += " #" + m_element.Id.IntegerValue;
                String name = m_element.Name;
                if (name != null)
                {
                    ret += " \"" + name;
                    ret += '"';
                }
                ret += ")\n";
            }
            return ret;
        }
        public Element GetElement()
        {
            return m_element;
        }
    };

    public class RevitWarnings
    {
        private System.Collections.Generic.List<RevitWarning> m_warnings;
        public RevitWarnings()
        {
            m_warnings = new System.Collections.Generic.List<RevitWarning>();
        }
        public void AddWarning(string warning, Element elem)
        {
            m_warnings.Add(new RevitWarning(warning, elem));
        }
        public IEnumerable<RevitWarning> Warnings()
        {
            // A read-only wrapper over the live list, so later additions and ClearWarnings show
            // through it.
            return m_warnings.AsReadOnly();
        }
        public void ClearWarnings()
        {
            m_warnings.Clear();
        }
    }
}
