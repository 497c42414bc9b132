using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace LanvoRo.Others
{
    public static class OpenDocs
    {
        /// <summary>
        /// Opens another project file. Unless activate is set it opens in the background, so the
        /// active model stays in front and the caller can close the file again when done.
        /// </summary>
        public static Document OpenDocumentFile(UIApplication uiApp, string path, bool activate) =>
            activate ? uiApp.OpenAndActivateDocument(path).Document : uiApp.Application.OpenDocumentFile(path);
    }
}
