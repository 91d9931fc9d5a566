/*
 * Holds the file name, Revit document and native scene handle passed to its private constructor,
 * keeping them in private fields.
 */
namespace PelvoTor
{
    class CommonProcessor
    {
        private unsafe CommonProcessor(string filename, Autodesk.Revit.DB.Document doc, LcNwcScene__Handle* scene_handle)
        {
            m_filename = filename;
            m_document = doc;
            m_scene = scene_handle;
        }

        private string m_filename;
        private Autodesk.Revit.DB.Document m_document;
        private unsafe LcNwcScene__Handle* m_scene;
    }
}
