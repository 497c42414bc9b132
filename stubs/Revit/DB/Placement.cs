// Stand-in for the Revit API (Autodesk.Revit.DB: points, moves and copying elements between
// sheets), written for this project's build and tests; it is not Autodesk's library. See
// stubs/README.md.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A point or a vector, in feet.</summary>
    public class XYZ
    {
        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    }

    /// <summary>A move only: what is transformed is shifted by Origin.</summary>
    public class Transform
    {
        private Transform(XYZ origin)
        {
            Origin = origin;
        }

        internal XYZ Origin { get; }

        public static Transform CreateTranslation(XYZ vector) => new Transform(vector);
    }

    public class CopyPasteOptions
    {
    }

    public static class ElementTransformUtils
    {
        /// <summary>
        /// Copies elements that sourceView owns onto destinationView, moved by the transform, and
        /// returns the copies' ids.
        /// </summary>
        public static ICollection<ElementId> CopyElements(View sourceView, ICollection<ElementId> elementsToCopy, View destinationView,
            Transform additionalTransform, CopyPasteOptions options)
        {
            var copies = new List<ElementId>();
            foreach (ElementId id in elementsToCopy)
            {
                Element element = sourceView.Document.GetElement(id);
                if (element == null || element.OwnerViewIdValue != sourceView.IdValue)
                {
                    throw new Exceptions.ArgumentException($"Element {id} is not in view '{sourceView.Name}'.");
                }

                Element copy = element.Copy();
                copy.OwnerViewIdValue = destinationView.IdValue;
                copy.Position = element.Position + additionalTransform.Origin;
                destinationView.Document.Add(copy);
                copies.Add(copy.Id);
            }

            return copies;
        }
    }
}
