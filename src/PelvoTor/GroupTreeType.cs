/*
 * Enums for the kind of group tree and the hidden-object options; ELEMENT_INSTANCE is another name
 * for TreeInstance.
 */
namespace PelvoTor
{
    enum GroupTreeType
    {
        TreeNormal,
        TreeInstance,
        ELEMENT_INSTANCE = TreeInstance,
        ELEMENT_LAYER
    }

    enum eHiddenObjectOption
    {
        eOptionOn,
        eOptionOff,
        eOptionIgnore,
        Empty,
        DontExport
    }
}
