// Stand-in for the Revit API (Autodesk.Revit.ApplicationServices), written for this project's build
// and tests; it is not Autodesk's library. See stubs/README.md.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>The host session. Nobody signs in to an Autodesk account here: that service is not rebuilt.</summary>
    public class Application
    {
        internal Application()
        {
        }

        public static bool IsLoggedIn => false;

        public string LoginUserId => "";

        public string Username => Environment.UserName;

        public string VersionNumber => "2024";

        /// <summary>Opens another project file (the stand-in's JSON project file).</summary>
        public Document OpenDocumentFile(string fileName) => Document.Open(fileName);
    }
}
