/*
 * The one sheet that "Single Layout" exports: a new sheet holding the chosen sheets side by side,
 * each as a copy of its title block and copies of its views, moved right by the widths of the
 * sheets added before it. It changes the document, so it is built inside a transaction; the
 * command's transaction group is rolled back afterwards, which takes the new sheet and the view
 * copies out of the project again.
 */
using System.Linq;
using Autodesk.Revit.DB;

namespace LanvoRo.OneLayout
{
    public class SingleLayoutSheet
    {
        private readonly Document _doc;

        /// <summary>Where the next sheet's copy starts, in feet from the left.</summary>
        private double _offset;

        public SingleLayoutSheet(Document doc)
        {
            _doc = doc;
            Sheet = ViewSheet.Create(doc, ElementId.InvalidElementId);
        }

        public ViewSheet Sheet { get; }

        /// <summary>
        /// A view can be placed on one sheet only, so each view of the sheet is duplicated and the
        /// copy placed where the view sits on its own sheet.
        /// </summary>
        public void Add(ViewSheet source)
        {
            var move = new XYZ(_offset, 0, 0);
            var titleBlocks = new FilteredElementCollector(_doc, source.Id).OfCategory(BuiltInCategory.OST_TitleBlocks).ToElements();
            if (titleBlocks.Any())
            {
                ElementTransformUtils.CopyElements(source, titleBlocks.Select(t => t.Id).ToList(), Sheet,
                    Transform.CreateTranslation(move), new CopyPasteOptions());
            }

            foreach (Viewport viewport in new FilteredElementCollector(_doc, source.Id).OfClass(typeof(Viewport)).Cast<Viewport>().ToList())
            {
                ElementId copy = ((View)_doc.GetElement(viewport.ViewId)).Duplicate(ViewDuplicateOption.WithDetailing);
                Viewport.Create(_doc, Sheet.Id, copy, viewport.GetBoxCenter() + move);
            }

            _offset += titleBlocks.FirstOrDefault()?.get_Parameter(BuiltInParameter.SHEET_WIDTH)?.AsDouble() ?? 0;
        }
    }
}
