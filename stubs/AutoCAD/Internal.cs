// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Internal and the GraphicsInterface namespace),
// written for this project's build and tests; it is not Autodesk's library. See stubs/README.md.
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Internal
{
    public static class Utils
    {
        /// <summary>The last entity put in model space or on a sheet of the working database; Null when there is none.</summary>
        public static ObjectId EntLast()
        {
            Database db = HostApplicationServices.WorkingDatabase;
            return db.Live<Entity>()
                .LastOrDefault(e => db.Find(e.Owner.HandleValue) is BlockTableRecord owner && owner.IsLayout && !e.ObjectId.IsEffectivelyErased)
                ?.ObjectId ?? ObjectId.Null;
        }
    }
}

namespace Autodesk.AutoCAD.GraphicsInterface
{
    /// <summary>The add-in imports this namespace but uses nothing of it.</summary>
    internal static class NamespaceMarker
    {
    }
}
