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
using Autodesk.AutoCAD.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum DwgVersion
    {
        Current,
        AC1032
    }

    public enum FileOpenMode
    {
        OpenForReadAndAllShare
    }

    public enum DuplicateRecordCloning
    {
        Replace
    }

    public sealed class SecurityParameters
    {
    }

    public sealed class Database : IDisposable
    {
        private readonly List<DBObject> _objects = new List<DBObject>();
        private readonly Dictionary<long, DBObject> _byHandle = new Dictionary<long, DBObject>();
        private long _lastHandle;

        /// <summary>A new database is empty; ReadDwgFile fills it.</summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager();
            Serializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                Converters = { new HandleConverter(this), new StringEnumConverter() }
            });
        }

        public TransactionManager TransactionManager { get; }

        public string Filename { get; private set; } = "";

        public ObjectId LayerTableId => Table<LayerTable>().ObjectId;

        public ObjectId BlockTableId => Table<BlockTable>().ObjectId;

        public ObjectId TextStyleTableId => Table<TextStyleTable>().ObjectId;

        public ObjectId DimStyleTableId => Table<DimStyleTable>().ObjectId;

        public ObjectId LayoutDictionaryId => Dictionary("ACAD_LAYOUT");

        public ObjectId PlotSettingsDictionaryId => Dictionary("ACAD_PLOTSETTINGS");

        /// <summary>The current layer (CLAYER).</summary>
        public ObjectId Clayer { get; internal set; }

        /// <summary>Model space is current (TILEMODE 1); turning it off makes the first sheet current.</summary>
        public bool TileMode
        {
            get => CurrentLayoutName == "Model";
            set
            {
                if (value == TileMode) return;
                CurrentLayoutName = value ? "Model" : Live<Layout>().Where(l => !l.ModelType).OrderBy(l => l.TabOrder).First().LayoutName;
            }
        }

        /// <summary>The corners of what the current space (model space or the current sheet) holds; reversed when it holds nothing.</summary>
        public Point3d Extmin => SpaceExtents()?.MinPoint ?? new Point3d(1e20, 1e20, 1e20);

        public Point3d Extmax => SpaceExtents()?.MaxPoint ?? new Point3d(-1e20, -1e20, -1e20);

        /// <summary>The current layout tab (CTAB); "Model" means TILEMODE 1.</summary>
        internal string CurrentLayoutName { get; set; } = "Model";

        internal JsonSerializer Serializer { get; }

        public void Dispose()
        {
        }

        /// <summary>Everything is read at once, so there is no file to let go of.</summary>
        public void CloseInput(bool closeFile)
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

        internal T Table<T>() where T : SymbolTable => Live<T>().Single();

        private ObjectId Dictionary(string name) => Live<DBDictionary>().Single(d => d.Name == name).ObjectId;

        private Extents3d? SpaceExtents()
        {
            ObjectId space = TileMode
                ? SymbolUtilityServices.GetBlockModelSpaceId(this)
                : Live<Layout>().First(l => l.LayoutName == CurrentLayoutName).BlockTableRecordId;
            return Extents3d.Union(Owned(space.HandleValue));
        }

        private void Register(DBObject obj)
        {
            _objects.Add(obj);
            _byHandle.Add(obj.Handle, obj);
            _lastHandle = Math.Max(_lastHandle, obj.Handle);
        }

        /// <summary>Puts a new object in the database under its owner; an open transaction undoes it on abort.</summary>
        internal ObjectId Add(DBObject obj, ObjectId owner)
        {
            if (obj.Db != null) throw new Runtime.Exception("eAlreadyInDb");
            obj.Db = this;
            obj.Handle = _lastHandle + 1;
            obj.Owner = owner;
            Register(obj);
            TransactionManager.TopTransaction?.Created(obj);
            return obj.ObjectId;
        }

        /// <summary>Lets the top transaction remember an object the database itself is about to change.</summary>
        internal void Changing(DBObject obj) => TransactionManager.TopTransaction?.Save(obj);

        /// <summary>
        /// Leaves in the collection only what nothing refers to: an id stays purgeable unless a live
        /// object holds it in one of its id properties, it is the current layer, layer 0 or a '*' block.
        /// </summary>
        public void Purge(ObjectIdCollection ids)
        {
            var used = new HashSet<ObjectId> { Clayer };
            foreach (DBObject obj in _objects.Where(o => !o.Erased))
            {
                used.UnionWith(DBObject.IdMembers(obj.GetType()).Select(member => (ObjectId)member.Get(obj)));
            }

            ids.Items.RemoveAll(id => used.Contains(id)
                || (Find(id.HandleValue) is SymbolTableRecord record && (record.Name == "0" || record.Name.StartsWith("*"))));
        }

        /// <summary>Copies the objects into this database under the owner (see Clone); the mapping tells each source id its copy.</summary>
        public void WblockCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, DuplicateRecordCloning cloning, bool deferTranslation)
        {
            foreach (ObjectId source in identifiers)
            {
                Clone(source, id, mapping);
            }
        }

        /// <summary>Makes the named block out of the source drawing's model space; a block of that name is redefined.</summary>
        public ObjectId Insert(string blockName, Database dataBase, bool preserveSourceDatabase)
        {
            BlockTable blocks = Table<BlockTable>();
            if (!(blocks.Find(blockName) is BlockTableRecord block))
            {
                block = new BlockTableRecord { RecordName = blockName };
                blocks.Add(block);
            }

            foreach (DBObject old in Owned(block.Handle).ToList())
            {
                Changing(old);
                old.Erased = true;
            }

            var mapping = new IdMapping();
            foreach (DBObject entity in dataBase.Owned(SymbolUtilityServices.GetBlockModelSpaceId(dataBase).HandleValue).ToList())
            {
                Clone(entity.ObjectId, block.ObjectId, mapping);
            }

            return block.ObjectId;
        }

        /// <summary>
        /// Copies one object of another database under the owner. What the copy refers to comes
        /// along: a symbol table record (layer, style, block) by its name, the record of that name
        /// here taking over the source's properties (DuplicateRecordCloning.Replace) or else being
        /// copied into its table; anything else (an image definition) is copied too, into the
        /// dictionary of the same name. A copied block brings its entities.
        /// </summary>
        private ObjectId Clone(ObjectId source, ObjectId owner, IdMapping mapping)
        {
            if (mapping.Contains(source)) return mapping[source].Value;

            DBObject original = source.Database.Open(source, false);
            JObject state = JObject.FromObject(original, source.Database.Serializer);
            state.Remove("Owner");
            SymbolTable table = original is SymbolTableRecord ? Live<SymbolTable>().First(t => t.GetType() == source.Database.Find(original.Owner.HandleValue).GetType()) : null;
            DBObject existing = original is SymbolTableRecord record && !record.Name.StartsWith("*") ? table.Find(record.Name) : null;
            DBObject copy = existing ?? (DBObject)Activator.CreateInstance(original.GetType(), true);
            if (existing != null)
            {
                state.Remove("Name");
                Changing(existing);
            }

            Serializer.Populate(state.CreateReader(), copy);
            if (existing == null && copy is SymbolTableRecord newRecord)
            {
                if (newRecord is BlockTableRecord && newRecord.Name.StartsWith("*")) newRecord.RecordName = "*U";
                table.Add(newRecord);
            }
            else if (existing == null)
            {
                Add(copy, owner);
            }

            mapping.Add(source, copy.ObjectId);
            foreach ((Func<object, object> get, Action<object, object> set) in DBObject.IdMembers(copy.GetType()))
            {
                set(copy, Translate((ObjectId)get(original), mapping));
            }

            if (existing == null && original is BlockTableRecord)
            {
                foreach (DBObject entity in source.Database.Owned(original.Handle).ToList())
                {
                    Clone(entity.ObjectId, copy.ObjectId, mapping);
                }
            }

            return copy.ObjectId;
        }

        /// <summary>What an id of a copied object names here: itself within this database, else its copy.</summary>
        private ObjectId Translate(ObjectId referred, IdMapping mapping)
        {
            if (!referred.IsValid || referred.IsErased) return ObjectId.Null;
            if (referred.Database == this) return referred;

            DBObject owner = referred.Database.Find(referred.Database.Find(referred.HandleValue).Owner.HandleValue);
            ObjectId ownerHere = owner is DBDictionary dictionary
                ? Live<DBDictionary>().FirstOrDefault(d => d.Name == dictionary.Name)?.ObjectId ?? Add(new DBDictionary { Name = dictionary.Name }, ObjectId.Null)
                : ObjectId.Null;
            return Clone(referred, ownerHere, mapping);
        }

        /// <summary>Checks every live object and, when fix is set, mends what it finds; each finding is reported.</summary>
        internal void Audit(bool fix, Action<string> report)
        {
            int found = 0;
            ObjectId layer0 = Live<LayerTableRecord>().First(l => l.Name == "0").ObjectId;
            bool IsLayer(ObjectId id) => id.IsValid && !id.IsErased && Find(id.HandleValue) is LayerTableRecord;

            report("Auditing Header\n");
            if (!IsLayer(Clayer))
            {
                found++;
                report($"CLAYER {Clayer} Invalid{(fix ? ", set to 0" : "")}\n");
                if (fix) Clayer = layer0;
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
            Clayer = new ObjectId(this, ParseHandle((string)header["CLAYER"]));
            CurrentLayoutName = (string)header["CTAB"] ?? "Model";
            Filename = Path.GetFullPath(fileName);
        }

        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password) =>
            ReadDwgFile(fileName, FileShare.Read, allowCPConversion, password);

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
                ["Header"] = new JObject { ["CLAYER"] = Clayer.HandleValue.ToString("X"), ["CTAB"] = CurrentLayoutName },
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

    /// <summary>Tells, for each source id of a clone, the id of its copy.</summary>
    public class IdMapping
    {
        private readonly Dictionary<ObjectId, IdPair> _pairs = new Dictionary<ObjectId, IdPair>();

        public IdPair this[ObjectId key] => _pairs[key];

        public bool Contains(ObjectId key) => _pairs.ContainsKey(key);

        internal void Add(ObjectId key, ObjectId value) => _pairs[key] = new IdPair(value);
    }

    public struct IdPair
    {
        internal IdPair(ObjectId value)
        {
            Value = value;
        }

        /// <summary>The copy's id.</summary>
        public ObjectId Value { get; }

        /// <summary>Every pair the clone makes has a copy (a new object or a record that took the source's place).</summary>
        public bool IsCloned => true;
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
    /// Remembers the state of each object it opens and the objects added while it is the top one.
    /// Commit keeps the changes (an outer transaction takes over the memory); Abort, or Dispose
    /// without Commit, puts the objects back as they were and erases the added ones.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly TransactionManager _manager;
        private readonly Dictionary<DBObject, JObject> _saved = new Dictionary<DBObject, JObject>();
        private readonly List<DBObject> _created = new List<DBObject>();
        private bool _ended;

        internal Transaction(TransactionManager manager)
        {
            _manager = manager;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            DBObject obj = (id.Database ?? throw new Runtime.Exception("eNullObjectId")).Open(id, openErased);
            Save(obj);
            obj.WriteEnabled = mode == OpenMode.ForWrite;
            return obj;
        }

        /// <summary>The object was put in the database when it was added to its owner, and this transaction already undoes that.</summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (obj.Db == null) throw new Runtime.Exception("eNoDatabase: append the object to its owner first");
        }

        internal void Save(DBObject obj)
        {
            if (!_saved.ContainsKey(obj))
            {
                _saved[obj] = JObject.FromObject(obj, obj.Db.Serializer);
            }
        }

        internal void Created(DBObject obj) => _created.Add(obj);

        public void Commit()
        {
            End();
            Transaction outer = _manager.TopTransaction;
            if (outer == null) return;
            foreach (KeyValuePair<DBObject, JObject> saved in _saved.Where(s => !outer._saved.ContainsKey(s.Key)))
            {
                outer._saved[saved.Key] = saved.Value;
            }

            outer._created.AddRange(_created);
        }

        public void Abort()
        {
            End();
            foreach (KeyValuePair<DBObject, JObject> saved in _saved)
            {
                saved.Key.Db.Serializer.Populate(saved.Value.CreateReader(), saved.Key);
            }

            _created.ForEach(obj => obj.Erased = true);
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
