/*
 * Shows AutoCAD's file dialog for picking one or more DWG files and returns their full names.
 */
using Autodesk.AutoCAD.Windows;
using System;

namespace LanvoRo.Lib
{
    public class BrownFiles
    {
        public string[] BrownOpenDwg()
        {
            OpenFileDialog ofd = new("Select DWG files",
                string.Empty,
                "dwg",
                string.Empty,
                OpenFileDialog.OpenFileDialogFlags.AllowMultiple);
            bool? dialogOK = ofd.ShowModal();
            // ShowModal returns a nullable bool; only true counts, so false and null both end in
            // OperationCanceledException.
            if (dialogOK == true)
            {
                return ofd.GetFilenames();
            }
            else
                throw new OperationCanceledException();
        }
    }

}
