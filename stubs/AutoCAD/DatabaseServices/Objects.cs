// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.DatabaseServices: ids and drawing objects),
// written for this project's build and tests; it is not Autodesk's library. See stubs/README.md.
// Objects live in their Database for good; opening one hands out the same instance, and the
// [JsonProperty] members are what the drawing file and a transaction's undo keep.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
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

        public void Add(ObjectId id) => Items.Add(id);

        public IEnumerator<ObjectId> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [JsonObject(MemberSerialization.OptIn)]
    public abstract class DBObject : IDisposable
    {
        internal Database Db;
        internal long Handle;

        [JsonProperty("Owner")]
        internal ObjectId Owner;

        [JsonProperty]
        internal bool Erased;

        public ObjectId ObjectId => new ObjectId(Db, Handle);

        public ObjectId Id => ObjectId;

        public ObjectId OwnerId => Owner;

        public bool IsErased => Erased;

        public void Erase() => Erased = true;

        /// <summary>Closing: objects stay in their database, so nothing is released.</summary>
        public void Dispose()
        {
        }

        /// <summary>The DXF name that selection filters (group 0) compare with.</summary>
        internal virtual string DxfName => GetType().Name.ToUpperInvariant();
    }

    public class Entity : DBObject
    {
        [JsonProperty]
        public ObjectId LayerId { get; set; }

        /// <summary>Owned by a sheet layout's block rather than model space.</summary>
        internal bool IsInPaperSpace =>
            Db.Find(Owner.HandleValue) is BlockTableRecord owner && !owner.LayoutId.IsNull && owner.Name != BlockTableRecord.ModelSpaceName;
    }

    public class Viewport : Entity
    {
        [JsonProperty]
        public bool Locked { get; set; }

        [JsonProperty]
        public Point3d ViewTarget { get; set; }

        [JsonProperty]
        public Point2d ViewCenter { get; set; }

        [JsonProperty]
        public double ViewHeight { get; set; }
    }

    /// <summary>Holds named objects; the layouts are kept in one.</summary>
    public class DBDictionary : DBObject
    {
    }

    public class Layout : DBObject
    {
        [JsonProperty]
        public string LayoutName { get; internal set; }

        [JsonProperty]
        public int TabOrder { get; internal set; }

        [JsonProperty]
        public ObjectId BlockTableRecordId { get; internal set; }
    }

    /// <summary>Switches the layout tab of the working database (the active document's).</summary>
    public class LayoutManager
    {
        public static LayoutManager Current { get; } = new LayoutManager();

        public string CurrentLayout
        {
            get => HostApplicationServices.WorkingDatabase.CurrentLayoutName;
            set
            {
                Database db = HostApplicationServices.WorkingDatabase;
                Layout layout = db.Live<Layout>().FirstOrDefault(l => string.Equals(l.LayoutName, value, StringComparison.OrdinalIgnoreCase))
                    ?? throw new Runtime.Exception("eKeyNotFound");
                db.CurrentLayoutName = layout.LayoutName;
            }
        }
    }

    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        /// <summary>The records this table owns, erased ones left out.</summary>
        public IEnumerator<ObjectId> GetEnumerator() => Db.Owned(Handle).Select(o => o.ObjectId).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class SymbolTableRecord : DBObject
    {
        [JsonProperty]
        public string Name { get; set; }
    }

    public class LayerTable : SymbolTable
    {
    }

    public class LayerTableRecord : SymbolTableRecord
    {
    }

    public class BlockTable : SymbolTable
    {
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        internal const string ModelSpaceName = "*Model_Space";

        [JsonProperty]
        public ObjectId LayoutId { get; set; }

        /// <summary>The entities this block owns, erased ones left out.</summary>
        public IEnumerator<ObjectId> GetEnumerator() => Db.Owned(Handle).Select(o => o.ObjectId).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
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

    public abstract class HostApplicationServices
    {
        /// <summary>The database that LayoutManager acts on; the active document's.</summary>
        public static Database WorkingDatabase { get; set; }
    }
}
