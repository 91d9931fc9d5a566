/*
 * Reads one Revit element into the display data an export needs: name, type name, category name
 * and id, element id, an IFC class and a visibility option. The constructor does all the work. It
 * reads the element's own name, then prefers the type's name and category over the element's, then
 * buildIFCNames lets IFC parameters on the element override the name, IFC class and type.
 * Afterwards the getters hand these values out. Two static helpers read a string parameter by name
 * or by built-in id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace PelvoTor
{
    partial class ElementInfo
    {
        string m_name;
        string m_type;
        string m_category;
        int m_category_id;
        int m_id;
        /// <summary>
        /// Starts as eOptionOn; isHidden and isWanted read it.
        /// </summary>
        eHiddenObjectOption m_visibility;
        string m_ifc_class;
        string m_ifc_symbol;
        ElementType m_type_obj;

        public ElementInfo(Element element)
        {
            // These defaults hold even for a null element, which leaves name, type, category and
            // IFC class null.
            m_id = ElementId.InvalidElementId.IntegerValue;
            m_visibility = eHiddenObjectOption.eOptionOn;

            if(element != null)
            {
                m_name = element.Name;
                m_id = element.Id.IntegerValue;
                // The category id stays invalid unless a type category or element category is
                // found below.
                m_category_id = ElementId.InvalidElementId.IntegerValue;

                // A name with no letter or digit, such as "---" or "  ", is replaced by an empty
                // string.
                bool hasLetterOrDigit = false;
                foreach (char ch in m_name)
                {
                    if (char.IsLetterOrDigit(ch))
                    {
                        hasLetterOrDigit = true;
                        break;
                    }
                }
                if (!hasLetterOrDigit)
                {
                    m_name = String.Empty;
                }

                // When the element has a type, the type's name is used and its category is the
                // category. If that type has no category, m_category stays null; there is no
                // fallback to the element's category.
                ElementType type_obj = element.Document.GetElement(element.GetTypeId()) as ElementType;
                if (type_obj != null)
                {
                    m_type = type_obj.Name;
                    m_type_obj = type_obj;
                    Category type_category = type_obj.Category;
                    if (type_category != null)
                    {
                        m_category = type_category.Name;
                        m_category_id = type_category.Id.IntegerValue;
                    }
                }
                else
                {
                    Category category = element.Category;
                    if (category != null)
                    {
                        m_category = category.Name;
                        m_category_id = category.Id.IntegerValue;
                    }
                    else
                    {
                        // With neither a type nor a category, the cleaned name doubles as the
                        // category, so it may be empty.
                        m_category = m_name;
                    }
                }

                // This runs after the category is set, so an IfcName override changes m_name but
                // not a category copied from the old name.
                buildIFCNames(element);
                HideIfCategoryHidden();
            }
        }

        public string GetName()
        {
            return m_name;
        }

        public string GetTypeName()
        {
            return m_type;
        }

        public ElementType GetTypeObj()
        {
            return m_type_obj;
        }

        public string GetCategory()
        {
            return m_category;
        }

        public int GetCategoryId()
        {
            return m_category_id;
        }

        public int GetId()
        {
            return m_id;
        }

        /// <summary>
        /// eOptionOff marks the element hidden but still wanted. eOptionIgnore makes it unwanted.
        /// eOptionOn makes it both visible and wanted.
        /// </summary>
        public bool isHidden()
        {
            return m_visibility == eHiddenObjectOption.eOptionOff;
        }

        public bool isWanted()
        {
            return m_visibility != eHiddenObjectOption.eOptionIgnore;
        }

        public string GetIfcClass()
        {
            return m_ifc_class;
        }

        /// <summary>
        /// Looks a parameter up by its display name and returns the first match's string, or null
        /// when none exists. Other parameters with the same name are ignored.
        /// </summary>
        public static string GetStringParameter(Element element, string paramName)
        {
            IList<Parameter> param_list = element.GetParameters(paramName);
            if (param_list.Count > 0)
            {
                return param_list[0].AsString();
            }
            return null;
        }

        /// <summary>
        /// Any exception from the lookup is swallowed, so a missing or unreadable built-in
        /// parameter both yield null.
        /// </summary>
        public static string GetParameter(Element element, BuiltInParameter param)
        {
            try
            {
                Parameter param_ifc_type = element.get_Parameter(param);
                if (param_ifc_type != null)
                {
                    return param_ifc_type.AsString();
                }

            }
            catch (System.Exception)
            {
            }
            return null;
        }

        void buildIFCNames(Element element)
        {
            String paramValue;
            String ifcClass;

            // A non-empty IfcName parameter replaces the element name, even one cleared above.
            paramValue = GetStringParameter(element, "IfcName");
            if (!String.IsNullOrEmpty(paramValue))
            {
                m_name = paramValue;
            }

            paramValue = GetParameter(element, BuiltInParameter.ELEM_IFC_TYPE_NAME);

            if (!String.IsNullOrEmpty(paramValue))
            {
                ifcClass = paramValue;

                // if the IFC class matches ifc[class_name]type, strip type from IFC class; 
                // it is a type and will be assigned as such
                int dot_location = paramValue.IndexOf('.');
                if (dot_location >= 0)
                {
                    ifcClass = paramValue.Remove(dot_location);
                }

                // For non-type elements one suffix is removed, "Type" checked before "Style":
                // "IfcWallType" becomes "IfcWall" and "IfcDoorStyle" becomes "IfcDoor". Type
                // elements keep the suffix.
                if (element is ElementType == false)
                {
                    if (ifcClass.EndsWith("Type"))
                    {
                        ifcClass = ifcClass.Substring(0, ifcClass.Length - "Type".Length);
                    }
                    else
                    {
                        if (ifcClass.EndsWith("Style"))
                        {
                            ifcClass = ifcClass.Substring(0, ifcClass.Length - "Style".Length);
                        }
                    }
                }
                m_ifc_class = ifcClass;
            }
            else
            {
                // Without an IFC type parameter, only levels and grids get a class; anything else
                // leaves m_ifc_class null.
                if (element is Level)
                {
                    m_ifc_class = "IfcBuildingStorey";
                }
                else
                {
                    if (element is Grid)
                        m_ifc_class = "IfcGrid";
                }
            }

            // ObjectTypeOverride always wins over the type name, while IfcPredefinedType only
            // fills a type name that is still null or empty.
            paramValue = GetStringParameter(element, "ObjectTypeOverride");
            if (!String.IsNullOrEmpty(paramValue))
                m_type = paramValue;
            else
            {
                if (String.IsNullOrEmpty(m_type))
                {
                    paramValue = GetStringParameter(element, "IfcPredefinedType");
                    if (!String.IsNullOrEmpty(paramValue))
                        m_type = paramValue;
                }
            }
        }
    }
}
