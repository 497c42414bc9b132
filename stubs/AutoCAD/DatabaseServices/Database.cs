// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.DatabaseServices: database, transactions and
// the drawing file), written for this project's build and tests; it is not Autodesk's library.
// A drawing is kept in memory and read from / written to the stand-in's own JSON drawing file (not
// DWG): {"Header": {"CLAYER": handle, "CTAB": layout}, "Objects": [{"Type", "Handle", "Owner", ...}]}.
// See stubs/README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum DwgVersion
    {
        Current
    }

    public sealed class SecurityParameters
    {
    }

    public sealed class Database : IDisposable
    {
        private readonly List<DBObject> _objects = new List<DBObject>();
        private readonly Dictionary<long, DBObject> _byHandle = new Dictionary<long, DBObject>();

        /// <summary>A new database is empty; ReadDwgFile fills it.</summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager();
            Serializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                Converters = { new HandleConverter(this) }
            });
        }

        public TransactionManager TransactionManager { get; }

        public string Filename { get; private set; } = "";

        public ObjectId LayerTableId => Live<LayerTable>().Single().ObjectId;

        public ObjectId BlockTableId => Live<BlockTable>().Single().ObjectId;

        /// <summary>The current layer (CLAYER).</summary>
        internal ObjectId ClayerId { get; set; }

        /// <summary>The current layout tab (CTAB); "Model" means TILEMODE 1.</summary>
        internal string CurrentLayoutName { get; set; } = "Model";

        internal JsonSerializer Serializer { get; }

        public void Dispose()
        {
        }

        internal DBObject Find(long handle) => _byHandle.TryGetValue(handle, out DBObject obj) ? obj : null;

        internal IEnumerable<T> Live<T>() where T : DBObject => _objects.OfType<T>().Where(o => !o.Erased);

        internal IEnumerable<DBObject> Owned(long owner) => _objects.Where(o => o.Owner.HandleValue == owner && !o.Erased);

        internal DBObject Open(ObjectId id, bool openErased)
        {
            DBObject obj = Find(id.HandleValue) ?? throw new Runtime.Exception("eInvalidObjectId");
            if (obj.Erased && !openErased)
            {
                throw new Runtime.Exception("eWasErased");
            }

            return obj;
        }

        private void Register(DBObject obj)
        {
            _objects.Add(obj);
            _byHandle.Add(obj.Handle, obj);
        }

        /// <summary>
        /// Leaves in the collection only what nothing refers to: an id stays purgeable unless a live
        /// object holds it in one of its id properties, it is the current layer, layer 0 or a '*' block.
        /// </summary>
        public void Purge(ObjectIdCollection ids)
        {
            var used = new HashSet<ObjectId> { ClayerId };
            foreach (DBObject obj in _objects.Where(o => !o.Erased))
            {
                foreach (PropertyInfo property in obj.GetType().GetProperties())
                {
                    if (property.PropertyType == typeof(ObjectId) && property.IsDefined(typeof(JsonPropertyAttribute)))
                    {
                        used.Add((ObjectId)property.GetValue(obj));
                    }
                }
            }

            ids.Items.RemoveAll(id => used.Contains(id)
                || (Find(id.HandleValue) is SymbolTableRecord record && (record.Name == "0" || record.Name.StartsWith("*"))));
        }

        /// <summary>Checks every live object and, when fix is set, mends what it finds; each finding is reported.</summary>
        internal void Audit(bool fix, Action<string> report)
        {
            int found = 0;
            ObjectId layer0 = Live<LayerTableRecord>().First(l => l.Name == "0").ObjectId;
            bool IsLayer(ObjectId id) => id.IsValid && !id.IsErased && Find(id.HandleValue) is LayerTableRecord;

            report("Auditing Header\n");
            if (!IsLayer(ClayerId))
            {
                found++;
                report($"CLAYER {ClayerId} Invalid{(fix ? ", set to 0" : "")}\n");
                if (fix) ClayerId = layer0;
            }

            report("Auditing Entities\n");
            foreach (DBObject obj in _objects.Where(o => !o.Erased).ToList())
            {
                if (!obj.Owner.IsNull && (!obj.Owner.IsValid || obj.Owner.IsErased))
                {
                    found++;
                    report($"{obj.GetType().Name}{obj.ObjectId} Owner {obj.Owner} Invalid{(fix ? ", erased" : "")}\n");
                    if (fix) obj.Erased = true;
                }
                else if (obj is Entity entity && !IsLayer(entity.LayerId))
                {
                    found++;
                    report($"{obj.GetType().Name}{obj.ObjectId} Layer {entity.LayerId} Invalid{(fix ? ", set to 0" : "")}\n");
                    if (fix) entity.LayerId = layer0;
                }
            }

            report($"Total errors found {found} fixed {(fix ? found : 0)}\n");
        }

        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password)
        {
            JObject file = JObject.Parse(File.ReadAllText(fileName));
            foreach (JObject item in file["Objects"].Cast<JObject>())
            {
                string typeName = "Autodesk.AutoCAD.DatabaseServices." + (string)item["Type"];
                Type type = typeof(DBObject).Assembly.GetType(typeName) ?? throw new Runtime.Exception("eUnknownType " + typeName);
                var obj = (DBObject)Activator.CreateInstance(type, true);
                obj.Db = this;
                obj.Handle = ParseHandle((string)item["Handle"]);
                Serializer.Populate(item.CreateReader(), obj);
                Register(obj);
            }

            JObject header = (JObject)file["Header"] ?? new JObject();
            ClayerId = new ObjectId(this, ParseHandle((string)header["CLAYER"]));
            CurrentLayoutName = (string)header["CTAB"] ?? "Model";
            Filename = Path.GetFullPath(fileName);
        }

        public void SaveAs(string fileName, bool bBakAndRename, DwgVersion version, SecurityParameters security)
        {
            if (bBakAndRename && File.Exists(fileName))
            {
                File.Copy(fileName, Path.ChangeExtension(fileName, ".bak"), true);
            }

            var objects = new JArray();
            foreach (DBObject obj in _objects.Where(o => !o.Erased))
            {
                JObject item = JObject.FromObject(obj, Serializer);
                item.Remove("Erased");
                item.AddFirst(new JProperty("Handle", obj.Handle.ToString("X")));
                item.AddFirst(new JProperty("Type", obj.GetType().Name));
                objects.Add(item);
            }

            var file = new JObject
            {
                ["Header"] = new JObject { ["CLAYER"] = ClayerId.HandleValue.ToString("X"), ["CTAB"] = CurrentLayoutName },
                ["Objects"] = objects
            };
            File.WriteAllText(fileName, file.ToString());
            Filename = Path.GetFullPath(fileName);
        }

        private static long ParseHandle(string text) =>
            string.IsNullOrEmpty(text) ? 0 : long.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);

        /// <summary>Writes an ObjectId as its hexadecimal handle and reads it back into this database.</summary>
        private sealed class HandleConverter : JsonConverter<ObjectId>
        {
            private readonly Database _db;

            public HandleConverter(Database db)
            {
                _db = db;
            }

            public override void WriteJson(JsonWriter writer, ObjectId value, JsonSerializer serializer) =>
                writer.WriteValue(value.HandleValue.ToString("X"));

            public override ObjectId ReadJson(JsonReader reader, Type objectType, ObjectId existingValue, bool hasExistingValue, JsonSerializer serializer) =>
                new ObjectId(_db, ParseHandle(reader.Value?.ToString()));
        }
    }

    /// <summary>Keeps the stack of open transactions; the innermost one is the top.</summary>
    public class TransactionManager
    {
        internal readonly Stack<Transaction> Open = new Stack<Transaction>();

        public Transaction TopTransaction => Open.Count > 0 ? Open.Peek() : null;

        public Transaction StartTransaction()
        {
            var transaction = new Transaction(this);
            Open.Push(transaction);
            return transaction;
        }
    }

    /// <summary>
    /// Remembers the state of each object it opens. Commit keeps the changes (an outer transaction
    /// takes over the memory); Abort, or Dispose without Commit, puts the objects back as they were.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly TransactionManager _manager;
        private readonly Dictionary<DBObject, JObject> _saved = new Dictionary<DBObject, JObject>();
        private bool _ended;

        internal Transaction(TransactionManager manager)
        {
            _manager = manager;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);

        internal DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            DBObject obj = (id.Database ?? throw new Runtime.Exception("eNullObjectId")).Open(id, openErased);
            if (!_saved.ContainsKey(obj))
            {
                _saved[obj] = JObject.FromObject(obj, obj.Db.Serializer);
            }

            return obj;
        }

        public void Commit()
        {
            End();
            Transaction outer = _manager.TopTransaction;
            if (outer == null) return;
            foreach (KeyValuePair<DBObject, JObject> saved in _saved.Where(s => !outer._saved.ContainsKey(s.Key)))
            {
                outer._saved[saved.Key] = saved.Value;
            }
        }

        public void Abort()
        {
            End();
            foreach (KeyValuePair<DBObject, JObject> saved in _saved)
            {
                saved.Key.Db.Serializer.Populate(saved.Value.CreateReader(), saved.Key);
            }
        }

        public void Dispose()
        {
            if (!_ended) Abort();
        }

        private void End()
        {
            if (_ended) throw new Runtime.Exception("eInvalidTransaction");
            _ended = true;
            _manager.Open.Pop();
        }
    }
}
