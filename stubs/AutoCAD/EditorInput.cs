// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.EditorInput), written for this project's build
// and tests; it is not Autodesk's library. See stubs/README.md.
// The command line is the console: each prompt writes its message and reads one line of standard
// input (end of input = Cancel); messages go to standard output.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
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
            Point3d value = Point3d.Origin;
            PromptStatus status = Read(options.Message, line =>
            {
                double[] xyz = line.Split(',').Select(p => double.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : double.NaN).ToArray();
                if (!(xyz.Length is 2 or 3) || xyz.Any(double.IsNaN)) return "\nInvalid point.";

                value = new Point3d(xyz[0], xyz[1], xyz.Length == 3 ? xyz[2] : 0);
                return null;
            });
            return new PromptPointResult(status, value);
        }

        /// <summary>Reads a whole number within the options' limits; anything else is asked again.</summary>
        public PromptIntegerResult GetInteger(PromptIntegerOptions options)
        {
            int value = 0;
            PromptStatus status = Read(options.Message, line =>
                int.TryParse(line, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) && value >= options.LowerLimit && value <= options.UpperLimit
                    ? null
                    : $"\nRequires an integer between {options.LowerLimit} and {options.UpperLimit}.");
            return new PromptIntegerResult(status, value);
        }

        /// <summary>Reads a number; anything else is asked again.</summary>
        public PromptDoubleResult GetDouble(PromptDoubleOptions options)
        {
            double value = 0;
            PromptStatus status = Read(options.Message, line =>
                double.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? null : "\nRequires a number.");
            return new PromptDoubleResult(status, value);
        }

        /// <summary>Reads the handle of one entity; one of a class the options do not allow is refused with their message.</summary>
        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            ObjectId picked = ObjectId.Null;
            PromptStatus status = Read(options.Message, line =>
            {
                if (!(Pick(line).FirstOrDefault() is Entity entity)) return "\nNothing selected.";
                if (!options.Allows(entity)) return options.RejectMessage;

                picked = entity.ObjectId;
                return null;
            });
            return new PromptEntityResult(status, picked);
        }

        /// <summary>
        /// Reads the handles of the picked objects, separated by spaces or commas; only live entities
        /// that pass the filter are taken. Nothing taken is an Error, as an empty pick is in the host.
        /// </summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            string line = Ask(options.MessageForAdding ?? "\nSelect objects: ");
            if (line == null) return new PromptSelectionResult(PromptStatus.Cancel, null);

            return Selected(Pick(line).Where(filter.Accepts).Take(options.SingleOnly ? 1 : int.MaxValue));
        }

        /// <summary>Every live entity of model space and of the sheets that passes the filter; none is an Error.</summary>
        public PromptSelectionResult SelectAll(SelectionFilter filter)
        {
            Database db = _document.Database;
            return Selected(db.Live<BlockTableRecord>().Where(b => b.IsLayout)
                .SelectMany(b => db.Owned(b.Handle))
                .OfType<Entity>()
                .Where(filter.Accepts));
        }

        /// <summary>There is no screen: nothing to redraw.</summary>
        public void UpdateScreen()
        {
        }

        /// <summary>There is no screen: nothing to regenerate.</summary>
        public void Regen()
        {
        }

        /// <summary>There is no screen, so no view to set.</summary>
        public void SetCurrentView(ViewTableRecord value)
        {
        }

        /// <summary>Runs the host command at once (see Command); the task is done when it returns.</summary>
        public Task CommandAsync(params object[] parameter)
        {
            Command(parameter);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs a host command at once. The host's AUDIT is here: "_Y" (or "Y") fixes what it finds.
        /// ZOOM only changes what the screen shows, and no screen is kept here, so it changes nothing.
        /// FILEDIA, DYNMODE, CTAB, EXPORTLAYOUT, PASTECLIP, PAGESETUP and -OPENSHEETSET are in HostCommands.
        /// </summary>
        public void Command(params object[] parameter)
        {
            string name = parameter[0].ToString().TrimStart('_', '.', '-').ToUpperInvariant();
            if (name == "ZOOM" || HostCommands.Run(_document, name, parameter)) return;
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

        /// <summary>Asks until parse accepts a line (returns no error message); end of input is Cancel.</summary>
        private PromptStatus Read(string message, Func<string, string> parse)
        {
            while (true)
            {
                string line = Ask(message);
                if (line == null) return PromptStatus.Cancel;

                string error = parse(line);
                if (error == null) return PromptStatus.OK;

                WriteMessage(error);
            }
        }

        /// <summary>The live entities whose handles the line names, separated by spaces or commas.</summary>
        private IEnumerable<Entity> Pick(string line)
        {
            Database db = _document.Database;
            return line.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(h => long.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long handle) ? db.Find(handle) : null)
                .OfType<Entity>()
                .Where(e => !e.ObjectId.IsEffectivelyErased);
        }

        /// <summary>Nothing taken is an Error, as an empty pick is in the host.</summary>
        private static PromptSelectionResult Selected(IEnumerable<Entity> entities)
        {
            ObjectId[] ids = entities.Select(e => e.ObjectId).ToArray();
            return ids.Length == 0
                ? new PromptSelectionResult(PromptStatus.Error, null)
                : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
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

    public class PromptIntegerOptions
    {
        public PromptIntegerOptions(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public int LowerLimit { get; set; } = int.MinValue;

        public int UpperLimit { get; set; } = int.MaxValue;
    }

    public class PromptIntegerResult : PromptResult
    {
        internal PromptIntegerResult(PromptStatus status, int value) : base(status)
        {
            Value = value;
        }

        public int Value { get; }
    }

    public class PromptDoubleOptions
    {
        public PromptDoubleOptions(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }

    public class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, double value) : base(status)
        {
            Value = value;
        }

        public double Value { get; }
    }

    public class PromptEntityOptions
    {
        private readonly List<(Type Type, bool ExactMatch)> _allowed = new List<(Type, bool)>();

        public PromptEntityOptions(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        internal string RejectMessage { get; private set; } = "\nSelected entity is not allowed.";

        public void SetRejectMessage(string message) => RejectMessage = message;

        /// <summary>Once a class is allowed, only entities of the allowed classes (or, without exactMatch, derived ones) are taken.</summary>
        public void AddAllowedClass(Type type, bool exactMatch) => _allowed.Add((type, exactMatch));

        internal bool Allows(Entity entity) =>
            _allowed.Count == 0 || _allowed.Any(a => a.ExactMatch ? entity.GetType() == a.Type : a.Type.IsInstanceOfType(entity));
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId objectId) : base(status)
        {
            ObjectId = objectId;
        }

        public ObjectId ObjectId { get; }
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

    public class SelectionSet : IEnumerable<SelectedObject>
    {
        private readonly ObjectId[] _ids;

        internal SelectionSet(ObjectId[] ids)
        {
            _ids = ids;
        }

        public ObjectId[] GetObjectIds() => (ObjectId[])_ids.Clone();

        public IEnumerator<SelectedObject> GetEnumerator() => _ids.Select(id => new SelectedObject(id)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SelectedObject
    {
        internal SelectedObject(ObjectId id)
        {
            ObjectId = id;
        }

        public ObjectId ObjectId { get; }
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
            0 => v.Value.ToString().Split(',').Any(n => string.Equals(n.Trim(), entity.ObjectId.ObjectClass.DxfName, StringComparison.OrdinalIgnoreCase)),
            67 => Convert.ToInt32(v.Value) == (entity.IsInPaperSpace ? 1 : 0),
            _ => true
        });
    }
}
