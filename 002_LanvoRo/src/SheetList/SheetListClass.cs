using System.Collections.Generic;

namespace LanvoRo.SheetList
{
    /// <summary>The sheet list memory (SheetListMem.json): the checked sheet numbers of a document and the arrangement.</summary>
    public class SheetListClass
    {
        public bool AlignHorizontal;
        public bool AlignVertical;
        public string DocTitle;
        public List<string> SelectedSheets = new List<string>();
    }
}
