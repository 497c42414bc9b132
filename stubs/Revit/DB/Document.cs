// Stand-in for the Revit API (Autodesk.Revit.DB: the document, collectors and transactions), written
// for this project's build and tests; it is not Autodesk's library. A project is kept in memory and
// read from the stand-in's own JSON project file (not RVT):
// {"Title", "DisplayUnitSystem", "PrinterName", "LayerTable": [...], "Elements": [{"Class", "Id", ...}]}.
// See stubs/README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public enum DisplayUnit
    {
        METRIC,
        IMPERIAL
    }

    public class PrintManager
    {
        internal PrintManager(string printerName)
        {
            PrinterName = printerName;
        }

        public string PrinterName { get; }
    }

    public class Document : IDisposable
    {
        /// <summary>Reads and copies what the project file holds; enum values are written by name.</summary>
        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Converters = { new StringEnumConverter() }
        });

        private readonly List<Element> _elements = new List<Element>();

        private Document()
        {
        }

        public string Title { get; private set; }

        /// <summary>The full path of the project file.</summary>
        public string PathName { get; private set; }

        /// <summary>Documents are opened on their own here, never as a link.</summary>
        public bool IsLinked => false;

        public DisplayUnit DisplayUnitSystem { get; private set; }

        public PrintManager PrintManager { get; private set; }

        /// <summary>The export layer table that a new DWG export setup starts with.</summary>
        internal List<ExportLayerInfo> LayerTable { get; private set; }

        /// <summary>The transaction that is started and not yet ended; changes need one.</summary>
        internal Transaction OpenTransaction { get; set; }

        internal IEnumerable<Element> Elements => _elements;

        internal static Document Open(string fileName)
        {
            JObject file = JObject.Parse(File.ReadAllText(fileName));
            var document = new Document
            {
                PathName = Path.GetFullPath(fileName),
                Title = (string)file["Title"] ?? Path.GetFileNameWithoutExtension(fileName),
                DisplayUnitSystem = file["DisplayUnitSystem"]?.ToObject<DisplayUnit>(Serializer) ?? DisplayUnit.METRIC,
                PrintManager = new PrintManager((string)file["PrinterName"] ?? ""),
                LayerTable = file["LayerTable"]?.ToObject<List<ExportLayerInfo>>(Serializer) ?? new List<ExportLayerInfo>()
            };

            foreach (JObject item in file["Elements"] ?? new JArray())
            {
                Type type = typeof(Element).Assembly.GetType("Autodesk.Revit.DB." + (string)item["Class"]);
                if (type == null || !typeof(Element).IsAssignableFrom(type))
                {
                    throw new Exceptions.ArgumentException($"Unknown element class '{item["Class"]}' in {fileName}.");
                }

                var element = (Element)Activator.CreateInstance(type, true);
                Serializer.Populate(item.CreateReader(), element);
                element.Document = document;
                document._elements.Add(element);
            }

            // Elements without an id get the next free one; parameters that are not built in get one
            // id per name, far above the elements'.
            foreach (Element element in document._elements.Where(e => e.IdValue == 0))
            {
                element.IdValue = document.NextId();
            }

            var parameterIds = new Dictionary<string, long>();
            foreach (Element element in document._elements)
            {
                foreach (Parameter parameter in element.OwnParameters)
                {
                    parameter.Owner = element;
                    if (parameter.Bip != BuiltInParameter.INVALID)
                    {
                        parameter.IdValue = (long)parameter.Bip;
                    }
                    else if (!parameterIds.TryGetValue(parameter.Name, out parameter.IdValue))
                    {
                        parameter.IdValue = parameterIds[parameter.Name] = 1_000_000_000 + parameterIds.Count;
                    }
                }
            }

            return document;
        }

        public Element GetElement(ElementId id) => _elements.FirstOrDefault(e => e.Id == id);

        /// <summary>
        /// Writes each view to its own drawing file, &lt;folder&gt;/&lt;name&gt;.dwg (with several views,
        /// &lt;name&gt;-&lt;view name&gt;.dwg), in the AutoCAD stand-in's JSON drawing format. Exporting
        /// does not change the document, so no transaction is needed and none undoes it.
        /// </summary>
        public bool Export(string folder, string name, ICollection<ElementId> views, DWGExportOptions options)
        {
            var exported = views.Select(id => GetElement(id) as View
                ?? throw new Exceptions.ArgumentException($"Element {id} is not a view of this document.")).ToList();
            foreach (View view in exported)
            {
                if (!view.CanBePrinted)
                {
                    throw new Exceptions.ArgumentException($"View '{view.Name}' cannot be exported.");
                }

                string file = exported.Count == 1 ? name : $"{name}-{view.Name}";
                DrawingFile.Write(Path.Combine(folder, file + ".dwg"), view);
            }

            return true;
        }

        /// <summary>Nothing is kept open behind a document here, so closing only has to succeed.</summary>
        public bool Close() => Close(true);

        public bool Close(bool saveModified) => true;

        public void Dispose()
        {
        }

        internal long NextId() => _elements.Select(e => e.IdValue).DefaultIfEmpty(0).Max() + 1;

        internal void Add(Element element)
        {
            CheckModifiable();
            element.Document = this;
            element.IdValue = NextId();
            _elements.Add(element);
        }

        internal void CheckModifiable()
        {
            if (OpenTransaction == null)
            {
                throw new InvalidOperationException("The document cannot be changed outside a started transaction.");
            }
        }

        /// <summary>
        /// Remembers the document as it is and returns what puts it back: the elements in their
        /// order and each export setup's options (setups are the only elements that change, and
        /// their options are replaced, never edited in place).
        /// </summary>
        internal Action Save()
        {
            List<Element> elements = _elements.ToList();
            Dictionary<ExportDWGSettings, DWGExportOptions> options = _elements.OfType<ExportDWGSettings>().ToDictionary(s => s, s => s.Options);
            return () =>
            {
                _elements.Clear();
                _elements.AddRange(elements);
                foreach (KeyValuePair<ExportDWGSettings, DWGExportOptions> saved in options)
                {
                    saved.Key.Options = saved.Value;
                }
            };
        }
    }

    /// <summary>Lists the document's elements, or those a view owns, narrowed by each filter in turn.</summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> _elements;

        public FilteredElementCollector(Document document)
        {
            _elements = document.Elements;
        }

        public FilteredElementCollector(Document document, ElementId viewId)
        {
            _elements = document.Elements.Where(e => e.OwnerViewIdValue == viewId.Value);
        }

        public FilteredElementCollector OfClass(Type type)
        {
            _elements = _elements.Where(type.IsInstanceOfType);
            return this;
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            _elements = _elements.Where(e => e.Category == category);
            return this;
        }

        /// <summary>The project file holds no element types, so every element stays.</summary>
        public FilteredElementCollector WhereElementIsNotElementType() => this;

        public IList<Element> ToElements() => _elements.ToList();

        public IEnumerator<Element> GetEnumerator() => ToElements().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// One change to the document: Start, then Commit keeps what was changed; disposing it unended
    /// puts the document back as it was at Start. Only one runs at a time.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly Document _document;
        private Action _undo;

        public Transaction(Document document)
        {
            _document = document;
        }

        public void Start(string name)
        {
            if (_document.OpenTransaction != null)
            {
                throw new InvalidOperationException($"Cannot start '{name}': another transaction is open.");
            }

            _undo = _document.Save();
            _document.OpenTransaction = this;
        }

        public void Commit()
        {
            if (_document.OpenTransaction != this)
            {
                throw new InvalidOperationException("The transaction has not been started.");
            }

            _document.OpenTransaction = null;
        }

        public void Dispose()
        {
            if (_document.OpenTransaction != this) return;
            _document.OpenTransaction = null;
            _undo();
        }
    }

    /// <summary>
    /// Gathers the transactions committed after Start; RollBack (or disposing it unended) undoes
    /// them all at once.
    /// </summary>
    public class TransactionGroup : IDisposable
    {
        private readonly Document _document;
        private Action _undo;

        public TransactionGroup(Document document)
        {
            _document = document;
        }

        public void Start(string name)
        {
            _undo = _document.Save();
        }

        public void RollBack()
        {
            (_undo ?? throw new InvalidOperationException("The transaction group has not been started."))();
            _undo = null;
        }

        public void Dispose()
        {
            if (_undo != null) RollBack();
        }
    }
}
