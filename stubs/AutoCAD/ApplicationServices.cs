// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.ApplicationServices), written for this
// project's build and tests; it is not Autodesk's library. See stubs/README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    /// <summary>
    /// A drawing open in the host; SendStringToExecute queues command lines for the host to run. A
    /// new drawing has a title ("Drawing1.dwg") until it is named; an opened one is named by its file.
    /// </summary>
    public class Document
    {
        private readonly string _title;

        internal Document(Database database, string title = null)
        {
            Database = database;
            Editor = new Editor(this);
            _title = title;
        }

        public event CommandEventHandler CommandCancelled;

        public event CommandEventHandler CommandFailed;

        public Database Database { get; }

        public Editor Editor { get; }

        public string Name => _title ?? Database.Filename;

        public bool IsNamedDrawing => _title == null;

        public DatabaseServices.TransactionManager TransactionManager => Database.TransactionManager;

        internal Queue<string> Queued { get; } = new Queue<string>();

        public DocumentLock LockDocument() => new DocumentLock();

        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand) =>
            Queued.Enqueue(command);

        /// <summary>The host tells that a command ended by cancel or by failure.</summary>
        internal void OnCommandEnded(bool cancelled) =>
            (cancelled ? CommandCancelled : CommandFailed)?.Invoke(this, new CommandEventArgs());
    }

    /// <summary>Nothing else edits the drawing here, so the lock only has to be disposable (and nestable).</summary>
    public sealed class DocumentLock : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class DocumentCollection
    {
        private Document _active;

        internal List<Document> Documents { get; } = new List<Document>();

        /// <summary>How many new drawings were titled so far.</summary>
        internal int Untitled { get; set; }

        /// <summary>Setting it also makes its database the working database.</summary>
        public Document MdiActiveDocument
        {
            get => _active;
            set
            {
                _active = value;
                HostApplicationServices.WorkingDatabase = value?.Database;
            }
        }

        public Document Open(string fileName, bool forReadOnly)
        {
            var database = new Database(false, false);
            database.ReadDwgFile(fileName, FileShare.Read, true, "");
            var document = new Document(database);
            Documents.Add(document);
            return document;
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        private static readonly Dictionary<string, object> SystemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>The host program's main window; its handle owns the add-in's modeless windows.</summary>
        public static Windows.Window MainWindow { get; } = new Windows.Window();

        /// <summary>Shows the window as a dialog of the host and returns its result.</summary>
        public static bool? ShowModalWindow(System.Windows.Window formToShow) => formToShow.ShowDialog();

        /// <summary>Shows the window beside the host's, which stays usable.</summary>
        public static void ShowModelessWindow(IntPtr owner, System.Windows.Window formToShow)
        {
            new System.Windows.Interop.WindowInteropHelper(formToShow).Owner = owner;
            formToShow.Show();
        }

        public static void ShowModelessWindow(System.Windows.Window formToShow) => formToShow.Show();

        /// <summary>
        /// TILEMODE follows the active drawing's layout tab; any other variable that was never set
        /// reads null. No Autodesk account is signed in to this host, so ONLINEUSERID and
        /// ONLINEUSERNAME read null, as they do in the real host when nobody is signed in.
        /// </summary>
        public static object GetSystemVariable(string name)
        {
            if (string.Equals(name, "TILEMODE", StringComparison.OrdinalIgnoreCase))
            {
                return HostApplicationServices.WorkingDatabase.TileMode ? (short)1 : (short)0;
            }

            return SystemVariables.TryGetValue(name, out object value) ? value : null;
        }

        /// <summary>TILEMODE 1 makes the Model tab current, 0 the first sheet layout.</summary>
        public static void SetSystemVariable(string name, object value)
        {
            if (string.Equals(name, "TILEMODE", StringComparison.OrdinalIgnoreCase))
            {
                HostApplicationServices.WorkingDatabase.TileMode = Convert.ToInt32(value) == 1;
                return;
            }

            SystemVariables[name] = value;
        }
    }
}
