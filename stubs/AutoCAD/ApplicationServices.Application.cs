// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.ApplicationServices: the application object,
// new and closed documents, command events), written for this project's build and tests; it is not
// Autodesk's library. See stubs/README.md.
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.ApplicationServices
{
    /// <summary>The application as the add-in reaches it outside the Core namespace; it shares Core's documents and variables.</summary>
    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;

        /// <summary>The COM automation object; there is no COM here, so there is none.</summary>
        public static object AcadApplication => null;

        public static object GetSystemVariable(string name) => Core.Application.GetSystemVariable(name);

        public static void SetSystemVariable(string name, object value) => Core.Application.SetSystemVariable(name, value);

        /// <summary>The alert goes to the command line (standard output).</summary>
        public static void ShowAlertDialog(string message) => Console.WriteLine(message);

        public static bool? ShowModalWindow(System.Windows.Window formToShow) => formToShow.ShowDialog();
    }

    public static class DocumentCollectionExtension
    {
        /// <summary>A new drawing from the template (found as FindFile finds files), titled Drawing1.dwg, Drawing2.dwg...</summary>
        public static Document Add(this DocumentCollection docCol, string templateFileName)
        {
            var database = new Database(false, true);
            database.ReadDwgFile(HostApplicationServices.Current.FindFile(templateFileName, null, FindFileHint.Default), FileShare.Read, true, "");
            var document = new Document(database, $"Drawing{++docCol.Untitled}.dwg");
            docCol.Documents.Add(document);
            return document;
        }
    }

    public static class DocumentExtension
    {
        /// <summary>Closes the drawing unsaved; when it was active, the last other open drawing becomes active.</summary>
        public static void CloseAndDiscard(this Document doc)
        {
            DocumentCollection documents = Core.Application.DocumentManager;
            documents.Documents.Remove(doc);
            if (documents.MdiActiveDocument == doc)
            {
                documents.MdiActiveDocument = documents.Documents.LastOrDefault();
            }
        }
    }

    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public class CommandEventArgs : EventArgs
    {
        internal CommandEventArgs()
        {
        }
    }
}
