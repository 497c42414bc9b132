using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace LanvoRo.Lib
{
    /// <summary>
    /// Short forms for opening drawing objects as a given type. GetObjectAs and TryGetObjectAs go
    /// through the top transaction of the object's database; OpenAs and TryOpenAs open without one,
    /// so their result is disposed by the caller. The Try forms return null when the object is not a T.
    /// GetObjectAs opens for write unless told otherwise: its callers change what it returns.
    /// </summary>
    public static class DbExtension
    {
        public static T GetObjectAs<T>(this ObjectId id, bool forWrite = true, bool openErased = false, bool forceOpenOnLockedLayer = false) where T : DBObject
        {
            return (T)id.GetObject(Mode(forWrite), openErased, forceOpenOnLockedLayer);
        }

        public static T TryGetObjectAs<T>(this ObjectId id, bool forWrite = false, bool openErased = false) where T : DBObject
        {
            return id.GetObject(Mode(forWrite), openErased, false) as T;
        }

        public static T OpenAs<T>(this ObjectId id, bool forWrite = false, bool openErased = false, bool forceOpenOnLockedLayer = false) where T : DBObject
        {
            return (T)id.Open(Mode(forWrite), openErased, forceOpenOnLockedLayer);
        }

        public static T TryOpenAs<T>(this ObjectId id, bool forWrite = false, bool openErased = false) where T : DBObject
        {
            DBObject obj = id.Open(Mode(forWrite), openErased, false);
            if (obj is T typed) return typed;
            // Not the wanted type: it is closed again at once.
            obj.Dispose();
            return null;
        }

        /// <summary>
        /// True only for an id that points to an object which is neither erased nor owned by an
        /// erased object.
        /// </summary>
        public static bool IsFullyValid(this ObjectId id)
        {
            return id.IsValid && !id.IsEffectivelyErased;
        }

        /// <summary>The entities of every block: model space, the layouts and the block definitions.</summary>
        public static IEnumerable<ObjectId> AllEntityIds(this Database db, Transaction tr)
        {
            var blockTable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            return blockTable.Cast<ObjectId>().SelectMany(blockId => ((BlockTableRecord)tr.GetObject(blockId, OpenMode.ForRead)).Cast<ObjectId>());
        }

        /// <summary>Model space, opened without a transaction.</summary>
        public static BlockTableRecord Ms(this Database db, bool forWrite = false)
        {
            return db.MsId().OpenAs<BlockTableRecord>(forWrite);
        }

        public static ObjectId MsId(this Database db)
        {
            return SymbolUtilityServices.GetBlockModelSpaceId(db);
        }

        private static OpenMode Mode(bool forWrite)
        {
            return forWrite ? OpenMode.ForWrite : OpenMode.ForRead;
        }
    }
}
