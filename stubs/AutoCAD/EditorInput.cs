// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.EditorInput), written for this project's build
// and tests; it is not Autodesk's library. See stubs/README.md.
// The command line is the console: each prompt writes its message and reads one line of standard
// input (end of input = Cancel); messages go to standard output.
using System;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        None = 5000,
        Error = -5001,
        Cancel = -5002,
        OK = 5100
    }

    public class Editor
    {
        private readonly Document _document;

        internal Editor(Document document)
        {
            _document = document;
        }

        public void WriteMessage(string message, params object[] parameter) =>
            Console.Write(parameter.Length == 0 ? message : string.Format(message, parameter));

        /// <summary>Reads "x,y" or "x,y,z"; anything else is asked again.</summary>
        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            while (true)
            {
                string line = Ask(options.Message);
                if (line == null) return new PromptPointResult(PromptStatus.Cancel, Point3d.Origin);

                double[] xyz = line.Split(',').Select(p => double.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : double.NaN).ToArray();
                if (xyz.Length is 2 or 3 && !xyz.Any(double.IsNaN))
                {
                    return new PromptPointResult(PromptStatus.OK, new Point3d(xyz[0], xyz[1], xyz.Length == 3 ? xyz[2] : 0));
                }

                WriteMessage("\nInvalid point.");
            }
        }

        /// <summary>
        /// Reads the handles of the picked objects, separated by spaces or commas; only live entities
        /// that pass the filter are taken. Nothing taken is an Error, as an empty pick is in the host.
        /// </summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            string line = Ask(options.MessageForAdding ?? "\nSelect objects: ");
            if (line == null) return new PromptSelectionResult(PromptStatus.Cancel, null);

            Database db = _document.Database;
            ObjectId[] picked = line.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(h => long.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long handle) ? db.Find(handle) : null)
                .OfType<Entity>()
                .Where(e => !e.ObjectId.IsEffectivelyErased && filter.Accepts(e))
                .Select(e => e.ObjectId)
                .Take(options.SingleOnly ? 1 : int.MaxValue)
                .ToArray();
            return picked.Length == 0
                ? new PromptSelectionResult(PromptStatus.Error, null)
                : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(picked));
        }

        /// <summary>Runs a host command at once. The host's AUDIT is here: "_Y" (or "Y") fixes what it finds.</summary>
        public void Command(params object[] parameter)
        {
            string name = parameter[0].ToString().TrimStart('_', '.', '-').ToUpperInvariant();
            if (name != "AUDIT") throw new Runtime.Exception("eInvalidInput: unknown command " + name);

            bool fix = parameter.Length > 1 && parameter[1].ToString().TrimStart('_').StartsWith("Y", StringComparison.OrdinalIgnoreCase);
            _document.Database.Audit(fix, m => WriteMessage(m));
        }

        private string Ask(string message)
        {
            WriteMessage(message);
            string line = Console.ReadLine();
            return line?.Trim();
        }
    }

    public class PromptPointOptions
    {
        public PromptPointOptions(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public bool UseBasePoint { get; set; }

        public Point3d BasePoint { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status)
        {
            Status = status;
        }

        public PromptStatus Status { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) : base(status)
        {
            Value = value;
        }

        public Point3d Value { get; }
    }

    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; }

        public bool SingleOnly { get; set; }
    }

    public class PromptSelectionResult : PromptResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) : base(status)
        {
            Value = value;
        }

        public SelectionSet Value { get; }
    }

    public class SelectionSet
    {
        private readonly ObjectId[] _ids;

        internal SelectionSet(ObjectId[] ids)
        {
            _ids = ids;
        }

        public ObjectId[] GetObjectIds() => (ObjectId[])_ids.Clone();
    }

    /// <summary>Honours DXF group 0 (object name, comma list) and 67 (1 = paper space); other groups pass.</summary>
    public class SelectionFilter
    {
        private readonly TypedValue[] _values;

        public SelectionFilter(TypedValue[] value)
        {
            _values = value;
        }

        internal bool Accepts(Entity entity) => _values.All(v => v.TypeCode switch
        {
            0 => v.Value.ToString().Split(',').Any(n => string.Equals(n.Trim(), entity.DxfName, StringComparison.OrdinalIgnoreCase)),
            67 => Convert.ToInt32(v.Value) == (entity.IsInPaperSpace ? 1 : 0),
            _ => true
        });
    }
}
