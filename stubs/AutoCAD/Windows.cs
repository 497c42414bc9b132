// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Windows), written for this project's build and
// tests; it is not Autodesk's library. See stubs/README.md.
using System;

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>The host's main window; no window is drawn here, so its handle is zero.</summary>
    public class Window
    {
        public IntPtr Handle => IntPtr.Zero;
    }
}
