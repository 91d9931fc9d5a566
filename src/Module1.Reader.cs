using System;

/// <summary>
/// The reader parameters as the readers read them, and the class name shown for an element.
/// </summary>
internal unsafe partial class Module1
{
    public static bool ExportBoundingBox(LcIFCRCEParameters* parameters)
    {
        return parameters != null && parameters->BoundingBox;
    }

    public static bool ExportAxes(LcIFCRCEParameters* parameters)
    {
        return parameters != null && parameters->Axes;
    }

    /// <summary>
    /// Without parameters the scale is 1, the middle level of detail.
    /// </summary>
    public static double ExportScale(LcIFCRCEParameters* parameters)
    {
        return parameters != null ? parameters->ExportScale : 1.0;
    }

    /// <summary>
    /// Joins the IFC class and the type name with ": ", dropping an empty part; e.g. "IfcWall" and
    /// "Generic - 200" give "IfcWall: Generic - 200". Null when both are empty.
    /// </summary>
    public static string BuildPublicClassname(string ifcClass, string typeName)
    {
        if (String.IsNullOrEmpty(ifcClass))
            return String.IsNullOrEmpty(typeName) ? null : typeName;
        if (String.IsNullOrEmpty(typeName))
            return ifcClass;
        return ifcClass + ": " + typeName;
    }
}
