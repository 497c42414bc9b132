// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.DatabaseServices: ids, dictionaries and symbol
// tables), written for this project's build and tests; it is not Autodesk's library. See stubs/README.md.
// Objects live in their Database for good; opening one hands out the same instance, and the
// [JsonProperty] members are what the drawing file and a transaction's undo keep.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Newtonsoft.Json;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1
    }

    /// <summary>Names an object by its database and handle; the handle is what the drawing file stores.</summary>
    public struct ObjectId : IEquatable<ObjectId>
    {
        internal ObjectId(Database database, long handle)
        {
            Database = handle == 0 ? null : database;
            HandleValue = handle;
        }

        public static ObjectId Null => default;

        public Database Database { get; }

        internal long HandleValue { get; }

        public bool IsNull => HandleValue == 0;

        public bool IsValid => Database?.Find(HandleValue) != null;

        public bool IsErased => IsValid && Database.Find(HandleValue).Erased;

        /// <summary>Erased itself, or owned by something that is.</summary>
        public bool IsEffectivelyErased => IsErased || (IsValid && Database.Find(HandleValue).Owner.IsEffectivelyErased);

        /// <summary>The runtime class of the object named; null for an id that names nothing.</summary>
        public RXClass ObjectClass => Database?.Find(HandleValue) is DBObject obj ? RXObject.GetClass(obj.GetType()) : null;

        /// <summary>Opens the object through the top transaction of its database.</summary>
        public DBObject GetObject(OpenMode mode) => GetObject(mode, false, false);

        public DBObject GetObject(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            Transaction top = Database?.TransactionManager.TopTransaction
                ?? throw new Runtime.Exception("eNoActiveTransactions");
            return top.GetObject(this, mode, openErased, forceOpenOnLockedLayer);
        }

        /// <summary>Opens the object outside any transaction: what is changed stays changed.</summary>
        public DBObject Open(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer) => Database.Open(this, openErased);

        public bool Equals(ObjectId other) => Database == other.Database && HandleValue == other.HandleValue;

        public override bool Equals(object obj) => obj is ObjectId other && Equals(other);

        public override int GetHashCode() => HandleValue.GetHashCode();

        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);

        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);

        public override string ToString() => $"({HandleValue:X})";
    }

    public class ObjectIdCollection : IEnumerable<ObjectId>
    {
        internal readonly List<ObjectId> Items = new List<ObjectId>();

        public ObjectIdCollection()
        {
        }

        public ObjectIdCollection(ObjectId[] value)
        {
            Items.AddRange(value);
        }

        public int Count => Items.Count;

        public void Add(ObjectId id) => Items.Add(id);

        public IEnumerator<ObjectId> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [JsonObject(MemberSerialization.OptIn)]
    public abstract class DBObject : RXObject, IDisposable
    {
        internal Database Db;
        internal long Handle;

        [JsonProperty("Owner")]
        internal ObjectId Owner;

        [JsonProperty]
        internal bool Erased;

        /// <summary>Opened for write (or upgraded) the last time it was opened.</summary>
        internal bool WriteEnabled;

        public ObjectId ObjectId => new ObjectId(Db, Handle);

        public ObjectId Id => ObjectId;

        public ObjectId OwnerId => Owner;

        public bool IsErased => Erased;

        public bool IsWriteEnabled => WriteEnabled;

        public void UpgradeOpen() => WriteEnabled = true;

        public void Erase() => Erase(true);

        /// <summary>Erases the object, or with false brings an erased one back.</summary>
        public void Erase(bool erasing) => Erased = erasing;

        /// <summary>Closing: objects stay in their database, so nothing is released.</summary>
        public void Dispose()
        {
        }

        /// <summary>The key under which the owning dictionary lists this object; null outside dictionaries.</summary>
        internal virtual string EntryName => null;

        /// <summary>The name of the symbol table record an id names (null when it names none).</summary>
        internal static string NameOf(ObjectId id) => (id.Database?.Find(id.HandleValue) as SymbolTableRecord)?.Name;

        /// <summary>The ids an object of this type holds (its owner aside): what it refers to.</summary>
        internal static IEnumerable<(Func<object, object> Get, Action<object, object> Set)> IdMembers(Type type)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (PropertyInfo p in type.GetProperties(all).Where(p => p.PropertyType == typeof(ObjectId) && p.IsDefined(typeof(JsonPropertyAttribute))))
            {
                yield return (p.GetValue, p.SetValue);
            }

            foreach (FieldInfo f in type.GetFields(all).Where(f => f.FieldType == typeof(ObjectId) && f.IsDefined(typeof(JsonPropertyAttribute)) && f.Name != nameof(Owner)))
            {
                yield return (f.GetValue, f.SetValue);
            }
        }
    }

    /// <summary>
    /// Holds named objects: each object it owns is listed under its key (a layout's name, a page
    /// setup's name), in the order of the keys. A dictionary's own Name is its key among the named
    /// objects ("ACAD_LAYOUT", "ACAD_PLOTSETTINGS").
    /// </summary>
    public class DBDictionary : DBObject, IEnumerable
    {
        [JsonProperty("Name")]
        internal string Name;

        internal override string EntryName => Name;

        public bool Contains(string searchKey) => Find(searchKey) != null;

        public ObjectId GetAt(string entryName) => Find(entryName)?.ObjectId ?? throw new Runtime.Exception("eKeyNotFound: " + entryName);

        public IEnumerator<DBDictionaryEntry> GetEnumerator() =>
            Entries().Select(o => new DBDictionaryEntry(o.EntryName, o.ObjectId)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() =>
            Entries().Select(o => (object)new DictionaryEntry(o.EntryName, o.ObjectId)).GetEnumerator();

        private IEnumerable<DBObject> Entries() =>
            Db.Owned(Handle).Where(o => o.EntryName != null).OrderBy(o => o.EntryName, StringComparer.OrdinalIgnoreCase);

        private DBObject Find(string key) => Entries().FirstOrDefault(o => string.Equals(o.EntryName, key, StringComparison.OrdinalIgnoreCase));
    }

    public struct DBDictionaryEntry
    {
        internal DBDictionaryEntry(string key, ObjectId value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }

        public ObjectId Value { get; }

        public static explicit operator DictionaryEntry(DBDictionaryEntry entry) => new DictionaryEntry(entry.Key, entry.Value);
    }

    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        public ObjectId this[string key] => Find(key)?.ObjectId ?? throw new Runtime.Exception("eKeyNotFound: " + key);

        public bool Has(string key) => Find(key) != null;

        /// <summary>Adds a record under its name; a block named "*U" gets the next free anonymous name.</summary>
        public ObjectId Add(SymbolTableRecord value)
        {
            if (value is BlockTableRecord && value.Name == "*U")
            {
                value.RecordName = FreeName("*U");
            }

            if (Has(value.Name)) throw new Runtime.Exception("eDuplicateRecordName: " + value.Name);
            return Db.Add(value, ObjectId);
        }

        /// <summary>The records this table owns, erased ones left out.</summary>
        public IEnumerator<ObjectId> GetEnumerator() => Db.Owned(Handle).Select(o => o.ObjectId).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal SymbolTableRecord Find(string name) =>
            Db.Owned(Handle).OfType<SymbolTableRecord>().FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));

        internal string FreeName(string prefix) => Enumerable.Range(1, int.MaxValue - 1).Select(n => prefix + n).First(n => !Has(n));
    }

    public abstract class SymbolTableRecord : DBObject
    {
        [JsonProperty("Name")]
        internal string RecordName;

        /// <summary>Renaming to a name another record of the table has is refused.</summary>
        public string Name
        {
            get => RecordName;
            set
            {
                if (Db?.Find(Owner.HandleValue) is SymbolTable table && table.Find(value) is SymbolTableRecord other && other != this)
                {
                    throw new Runtime.Exception("eDuplicateRecordName: " + value);
                }

                RecordName = value;
            }
        }
    }

    public class LayerTable : SymbolTable
    {
    }

    /// <summary>A line weight in hundredths of a millimetre, or the default weight.</summary>
    public enum LineWeight
    {
        ByLineWeightDefault = -3
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        [JsonProperty]
        public bool IsOff { get; set; }

        [JsonProperty]
        public bool IsFrozen { get; set; }

        [JsonProperty]
        public bool IsLocked { get; set; }

        [JsonProperty]
        public bool IsHidden { get; set; }

        [JsonProperty]
        public bool IsPlottable { get; set; } = true;

        [JsonProperty]
        public LineWeight LineWeight { get; set; } = LineWeight.ByLineWeightDefault;

        /// <summary>The layer's color index (1-255), white when the file names none.</summary>
        [JsonProperty("ColorIndex")]
        internal short ColorIndex = 7;

        public Color Color => Color.FromIndex(ColorIndex);
    }

    public class BlockTable : SymbolTable
    {
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        internal const string ModelSpaceName = "*Model_Space";

        [JsonProperty]
        public ObjectId LayoutId { get; set; }

        /// <summary>The drawing an external reference points to; null for a block of this drawing.</summary>
        [JsonProperty("PathName")]
        internal string XrefPath;

        /// <summary>Model space and the sheets' paper spaces.</summary>
        public bool IsLayout => !LayoutId.IsNull;

        public bool IsFromExternalReference => !string.IsNullOrEmpty(XrefPath);

        /// <summary>An external reference resolves when the drawing it points to is there.</summary>
        public bool IsResolved => IsFromExternalReference && File.Exists(XrefPath);

        /// <summary>Adds the entity to this block; one without a layer goes on the current layer.</summary>
        public ObjectId AppendEntity(Entity entity)
        {
            if (entity.LayerId.IsNull) entity.LayerId = Db.Clayer;
            return Db.Add(entity, ObjectId);
        }

        /// <summary>The live references that insert this block.</summary>
        public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity) =>
            new ObjectIdCollection(Db.Live<BlockReference>().Where(r => r.BlockTableRecord == ObjectId && !r.ObjectId.IsEffectivelyErased).Select(r => r.ObjectId).ToArray());

        /// <summary>The entities this block owns, erased ones left out.</summary>
        public IEnumerator<ObjectId> GetEnumerator() => Db.Owned(Handle).Select(o => o.ObjectId).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class TextStyleTable : SymbolTable
    {
    }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        [JsonProperty]
        public string FileName { get; set; }

        [JsonProperty]
        public double TextSize { get; set; }
    }

    public class DimStyleTable : SymbolTable
    {
    }

    public class DimStyleTableRecord : SymbolTableRecord
    {
        [JsonProperty]
        public double Dimscale { get; set; } = 1;
    }

    /// <summary>A named view; the add-in only builds one to make it the editor's view.</summary>
    public class ViewTableRecord : SymbolTableRecord
    {
        public Point2d CenterPoint { get; set; }

        public double Height { get; set; }

        public double Width { get; set; }

        public Vector3d ViewDirection { get; set; }

        public Point3d Target { get; set; }

        public double ViewTwist { get; set; }
    }

    public enum DxfCode
    {
        Start = 0,
        Visibility = 60,
        ViewportVisibility = 67
    }

    /// <summary>One DXF group of a selection filter.</summary>
    public struct TypedValue
    {
        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }

        public object Value { get; }
    }

    public static class SymbolUtilityServices
    {
        public static ObjectId GetBlockModelSpaceId(Database db) =>
            db.Live<BlockTableRecord>().First(b => b.Name == BlockTableRecord.ModelSpaceName).ObjectId;
    }

    public enum FindFileHint
    {
        Default
    }

    public abstract class HostApplicationServices
    {
        public static HostApplicationServices Current { get; } = new Services();

        /// <summary>The database that LayoutManager acts on; the active document's.</summary>
        public static Database WorkingDatabase { get; set; }

        /// <summary>The host's support folder: where the stand-in lies, with its drawing template.</summary>
        internal static string SupportFolder => Path.GetDirectoryName(typeof(Database).Assembly.Location);

        /// <summary>Looks for the file as given, beside the drawing, in the current folder and in the support folder.</summary>
        public string FindFile(string fileName, Database database, FindFileHint hint)
        {
            string drawingFolder = string.IsNullOrEmpty(database?.Filename) ? "" : Path.GetDirectoryName(database.Filename);
            string found = new[] { "", drawingFolder, Directory.GetCurrentDirectory(), SupportFolder }
                .Select(folder => Path.Combine(folder, fileName))
                .FirstOrDefault(File.Exists);
            return found != null ? Path.GetFullPath(found) : throw new Runtime.Exception("eFileNotFound: " + fileName);
        }

        /// <summary>The process environment; TemplatePath defaults to the support folder.</summary>
        public string GetEnvironmentVariable(string name) =>
            Environment.GetEnvironmentVariable(name) ?? (name == "TemplatePath" ? SupportFolder : null);

        private sealed class Services : HostApplicationServices
        {
        }
    }
}
