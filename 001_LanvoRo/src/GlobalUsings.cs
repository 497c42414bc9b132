// Usings for the files that carry none of their own. Autodesk.AutoCAD.Runtime, System.Windows and
// System.Windows.Forms stay out: their Exception and Application would clash with the files' own
// usings, so the two WPF message-box types come in as aliases.
global using System;
global using System.IO;
global using System.Linq;
global using System.Collections.Generic;
global using System.Threading.Tasks;
global using Autodesk.AutoCAD.DatabaseServices;
global using Autodesk.AutoCAD.EditorInput;
global using Autodesk.AutoCAD.Geometry;
global using MessageBoxButton = System.Windows.MessageBoxButton;
global using MessageBoxImage = System.Windows.MessageBoxImage;
// AcadInterop names the host's sheet set interop.
global using AcadInterop = AcSmComponents;
