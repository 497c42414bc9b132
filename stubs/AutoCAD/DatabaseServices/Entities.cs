// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.DatabaseServices: entities and their extents),
// written for this project's build and tests; it is not Autodesk's library. See stubs/README.md.
// An entity's geometry is what its extents need: a plain entity (a line, a polyline, a text...) keeps
// its box as "Extents" in the drawing file; viewports, images and OLE frames keep their corner or
// center and size; a block reference takes its block's entities, scaled and moved.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Windows.Data;
using Newtonsoft.Json;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public struct Extents3d
    {
        /// <summary>The box spanned by the two corners, whichever way round they come.</summary>
        [JsonConstructor]
        public Extents3d(Point3d minPoint, Point3d maxPoint)
        {
            MinPoint = new Point3d(Math.Min(minPoint.X, maxPoint.X), Math.Min(minPoint.Y, maxPoint.Y), Math.Min(minPoint.Z, maxPoint.Z));
            MaxPoint = new Point3d(Math.Max(minPoint.X, maxPoint.X), Math.Max(minPoint.Y, maxPoint.Y), Math.Max(minPoint.Z, maxPoint.Z));
        }

        public Point3d MinPoint { get; private set; }

        public Point3d MaxPoint { get; private set; }

        public void AddExtents(Extents3d src) => this = new Extents3d(
            new Point3d(Math.Min(MinPoint.X, src.MinPoint.X), Math.Min(MinPoint.Y, src.MinPoint.Y), Math.Min(MinPoint.Z, src.MinPoint.Z)),
            new Point3d(Math.Max(MaxPoint.X, src.MaxPoint.X), Math.Max(MaxPoint.Y, src.MaxPoint.Y), Math.Max(MaxPoint.Z, src.MaxPoint.Z)));

        internal Extents3d TransformBy(Matrix3d transform) => new Extents3d(transform.Apply(MinPoint), transform.Apply(MaxPoint));

        /// <summary>The box of a width x height rectangle from its lower-left corner.</summary>
        internal static Extents3d FromCorner(Point3d corner, double width, double height) =>
            new Extents3d(corner, new Point3d(corner.X + width, corner.Y + height, corner.Z));

        /// <summary>The union of the extents of the entities that have any; null when none has.</summary>
        internal static Extents3d? Union(IEnumerable<DBObject> objects)
        {
            Extents3d? union = null;
            foreach (Extents3d extents in objects.OfType<Entity>().Select(e => e.Extents).OfType<Extents3d>())
            {
                Extents3d next = union ?? extents;
                next.AddExtents(extents);
                union = next;
            }

            return union;
        }
    }

    public class Entity : DBObject
    {
        [JsonProperty]
        public ObjectId LayerId { get; set; }

        /// <summary>1-255, or 256 = by layer (the default) and 0 = by block.</summary>
        [JsonProperty]
        public short ColorIndex { get; set; } = 256;

        /// <summary>The box of an entity the stand-in keeps no other geometry for.</summary>
        [JsonProperty("Extents", NullValueHandling = NullValueHandling.Ignore)]
        internal Extents3d? Box;

        /// <summary>The layer's name; setting it looks the name up in the entity's database (the working one before it has one).</summary>
        public string Layer
        {
            get => NameOf(LayerId);
            set => LayerId = (Db ?? HostApplicationServices.WorkingDatabase).Table<LayerTable>()[value];
        }

        public Extents3d GeometricExtents => Extents ?? throw new Runtime.Exception("eNullExtents");

        public Extents3d? Bounds => Extents;

        internal virtual Extents3d? Extents => Box;

        /// <summary>Owned by a sheet layout's block rather than model space.</summary>
        internal bool IsInPaperSpace =>
            Db.Find(Owner.HandleValue) is BlockTableRecord owner && owner.IsLayout && owner.Name != BlockTableRecord.ModelSpaceName;

        public void SetLayerId(ObjectId newValue, bool allowHidden) => LayerId = newValue;

        public virtual void TransformBy(Matrix3d transform) => Box = Box?.TransformBy(transform);
    }

    public class Viewport : Entity
    {
        [JsonProperty]
        public Point3d CenterPoint { get; set; }

        [JsonProperty]
        public double Width { get; set; }

        [JsonProperty]
        public double Height { get; set; }

        [JsonProperty]
        public bool On { get; set; }

        [JsonProperty]
        public bool GridOn { get; set; }

        [JsonProperty]
        public bool Locked { get; set; }

        [JsonProperty]
        public Point3d ViewTarget { get; set; }

        [JsonProperty]
        public Point2d ViewCenter { get; set; }

        [JsonProperty]
        public double ViewHeight { get; set; }

        [JsonProperty]
        public double TwistAngle { get; set; }

        /// <summary>Paper height over the model height it shows; setting it changes the view height.</summary>
        public double CustomScale
        {
            get => Height / ViewHeight;
            set => ViewHeight = Height / value;
        }

        /// <summary>1 for the sheet's own paper-space viewport (the first in its block), then 2, 3... in block order.</summary>
        public int Number =>
            Db?.Find(Owner.HandleValue) is BlockTableRecord owner ? Db.Owned(owner.Handle).OfType<Viewport>().ToList().IndexOf(this) + 1 : 0;

        internal override Extents3d? Extents => new Extents3d(
            new Point3d(CenterPoint.X - Width / 2, CenterPoint.Y - Height / 2, CenterPoint.Z),
            new Point3d(CenterPoint.X + Width / 2, CenterPoint.Y + Height / 2, CenterPoint.Z));

        public override void TransformBy(Matrix3d transform)
        {
            CenterPoint = transform.Apply(CenterPoint);
            Width *= Math.Abs(transform.Scale);
            Height *= Math.Abs(transform.Scale);
        }
    }

    public class MText : Entity
    {
        [JsonProperty]
        public ObjectId TextStyleId { get; set; }

        [JsonProperty]
        public bool BackgroundFill { get; set; }

        /// <summary>The width the text wraps at; 0 = no wrapping.</summary>
        [JsonProperty]
        public double Width { get; set; }

        public string TextStyleName => NameOf(TextStyleId);
    }

    public class DBText : Entity
    {
        [JsonProperty]
        public ObjectId TextStyleId { get; set; }

        public string TextStyleName => NameOf(TextStyleId);
    }

    /// <summary>Any kind of dimension; its DXF name is DIMENSION.</summary>
    public class Dimension : Entity
    {
        [JsonProperty]
        public ObjectId DimensionStyle { get; set; }

        public string DimensionStyleName => NameOf(DimensionStyle);
    }

    public enum HatchPatternType
    {
        PreDefined
    }

    public class Hatch : Entity
    {
        [JsonProperty]
        public string PatternName { get; private set; }

        [JsonProperty]
        public HatchPatternType PatternType { get; private set; }

        [JsonProperty]
        public double PatternScale { get; set; } = 1;

        /// <summary>A predefined pattern must be one the host knows (Windows.Data.HatchPatterns).</summary>
        public void SetHatchPattern(HatchPatternType patternType, string patternName)
        {
            if (!HatchPatterns.Names.Contains(patternName, StringComparer.OrdinalIgnoreCase))
            {
                throw new Runtime.Exception("eInvalidInput: unknown hatch pattern " + patternName);
            }

            PatternType = patternType;
            PatternName = patternName;
        }
    }

    /// <summary>Inserts a block: its entities scaled by Scale about the block's origin, then moved to Position.</summary>
    public class BlockReference : Entity
    {
        internal BlockReference()
        {
        }

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position;
            BlockTableRecord = blockTableRecord;
        }

        [JsonProperty]
        internal Point3d Position;

        [JsonProperty]
        internal double Scale = 1;

        [JsonProperty]
        public ObjectId BlockTableRecord { get; set; }

        /// <summary>The dynamic block this reference is an anonymous variant of; null when it is none.</summary>
        [JsonProperty("DynamicBlockTableRecord")]
        internal ObjectId DynamicBlock;

        public string Name => NameOf(BlockTableRecord);

        /// <summary>The attribute references of this insert: the objects it owns.</summary>
        public ObjectIdCollection AttributeCollection => new ObjectIdCollection(Db.Owned(Handle).Select(o => o.ObjectId).ToArray());

        public bool IsDynamicBlock => !DynamicBlock.IsNull;

        /// <summary>Copies the block's entities into the space that holds this insert, where the insert shows them.</summary>
        public void ExplodeToOwnerSpace()
        {
            ObjectId[] ids = Db.Owned(BlockTableRecord.HandleValue).Select(o => o.ObjectId).ToArray();
            var mapping = new IdMapping();
            Db.WblockCloneObjects(new ObjectIdCollection(ids), Owner, mapping, DuplicateRecordCloning.Replace, false);
            Matrix3d transform = Matrix3d.Displacement(Point3d.Origin.GetVectorTo(Position)) * Matrix3d.Scaling(Scale, Point3d.Origin);
            foreach (ObjectId id in ids) ((Entity)Db.Open(mapping[id].Value, false)).TransformBy(transform);
        }

        public ObjectId DynamicBlockTableRecord => IsDynamicBlock ? DynamicBlock : BlockTableRecord;

        internal override Extents3d? Extents =>
            Extents3d.Union(Db.Owned(BlockTableRecord.HandleValue))?.TransformBy(
                Matrix3d.Displacement(Point3d.Origin.GetVectorTo(Position)) * Matrix3d.Scaling(Scale, Point3d.Origin));

        public override void TransformBy(Matrix3d transform)
        {
            Position = transform.Apply(Position);
            Scale *= transform.Scale;
        }
    }

    /// <summary>An image: its lower-left corner and its size in drawing units.</summary>
    public class RasterImage : Entity
    {
        [JsonProperty]
        public ObjectId ImageDefId { get; internal set; }

        [JsonProperty]
        public Point3d Position { get; internal set; }

        [JsonProperty]
        public double Width { get; internal set; }

        [JsonProperty]
        public double Height { get; internal set; }

        /// <summary>The image file: the definition's active path, else its source path.</summary>
        public string Path =>
            ImageDefId.Database?.Find(ImageDefId.HandleValue) is RasterImageDef def
                ? (string.IsNullOrEmpty(def.ActiveFileName) ? def.SourceFileName : def.ActiveFileName)
                : null;

        internal override Extents3d? Extents => Extents3d.FromCorner(Position, Width, Height);

        public override void TransformBy(Matrix3d transform)
        {
            Position = transform.Apply(Position);
            Width *= Math.Abs(transform.Scale);
            Height *= Math.Abs(transform.Scale);
        }
    }

    public class RasterImageDef : DBObject
    {
        /// <summary>The path the image was attached with.</summary>
        [JsonProperty]
        public string SourceFileName { get; internal set; }

        /// <summary>The path the image was found at.</summary>
        [JsonProperty]
        public string ActiveFileName { get; set; }
    }

    /// <summary>An embedded OLE object: its upper-left corner (Location) and its size in drawing units.</summary>
    public class Ole2Frame : Entity
    {
        [JsonProperty]
        public Point3d Location { get; internal set; }

        [JsonProperty]
        public double WcsWidth { get; set; }

        [JsonProperty]
        public double WcsHeight { get; set; }

        internal override Extents3d? Extents => Extents3d.FromCorner(new Point3d(Location.X, Location.Y - WcsHeight, Location.Z), WcsWidth, WcsHeight);

        public override void TransformBy(Matrix3d transform)
        {
            Location = transform.Apply(Location);
            WcsWidth *= Math.Abs(transform.Scale);
            WcsHeight *= Math.Abs(transform.Scale);
        }
    }

    /// <summary>An entity of an application that is not loaded.</summary>
    public class ProxyEntity : Entity
    {
    }
}
