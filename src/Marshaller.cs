/// <summary>
/// Builds an exception description from tagged elements. Each non-empty part is wrapped as an
/// opening tag, the value and a closing tag, then appended in a fixed order: type, message, base
/// message, string, parameter name. An empty verbose element follows when requested. No value is
/// escaped, so markup characters pass into the result unchanged.
/// </summary>
internal class Marshaller
{
    private Marshaller()
    {
    }

    //! form an XML identifier string from a tag and argument
    private static string MakeElement(string tag, string arg)
    {
        // For example, tag nwAPI.ExceptionType with arg Foo yields
        // <nwAPI.ExceptionType>Foo</nwAPI.ExceptionType>.
        string tag_open = "<" + tag + ">";
        string tag_close = "</" + tag + ">";
        return tag_open + arg + tag_close;
    }

    // exception XML tags.
    //
    // The nwAPI. prefix indicates that this is private - i.e. not for
    // public consumption.
    private static string EXCEPTION_TYPE = "nwAPI.ExceptionType";
    private static string EXCEPTION_MESSAGE = "nwAPI.ExceptionMessage";
    private static string EXCEPTION_BASE_MESSAGE = "nwAPI.ExceptionBaseMessage";
    private static string EXCEPTION_PARAM_NAME = "nwAPI.ExceptionParamName";
    private static string EXCEPTION_STRING = "nwAPI.ExceptionString";

    private static string VERBOSE_TAG = "<nwAPI.Verbose/>";

    public static string ExceptionToString(
        string exception_type,
        string exception_message,
        string exception_base_message,
        string exception_string,
        string exception_param_name,
        bool verbose)
    {
        // Without a type the other parts are dropped and an empty string is returned, even when
        // verbose is set.
        if (string.IsNullOrEmpty(exception_type))
            return "";

        string exception = MakeElement(EXCEPTION_TYPE, exception_type);

        if (!string.IsNullOrEmpty(exception_message))
            exception += MakeElement(EXCEPTION_MESSAGE, exception_message);

        if (!string.IsNullOrEmpty(exception_base_message))
            exception += MakeElement(EXCEPTION_BASE_MESSAGE, exception_base_message);

        // The string element is appended before the parameter name, which reverses their order in
        // the parameter list.
        if (!string.IsNullOrEmpty(exception_string))
            exception += MakeElement(EXCEPTION_STRING, exception_string);

        if (!string.IsNullOrEmpty(exception_param_name))
            exception += MakeElement(EXCEPTION_PARAM_NAME, exception_param_name);

        // add the verbose flag if needed
        if (verbose)
            exception += VERBOSE_TAG;

        return exception;
    }
}
