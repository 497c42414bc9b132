using System.Collections.Generic;

namespace LanvoRo.SheetList.SortSheetWd
{
    /// <summary>The saved sort rules (sort_settings.json), one per dropdown in order.</summary>
    public class SortConfiguration
    {
        public List<SortConfigItem> Rules = new List<SortConfigItem>();
    }

    /// <summary>A built-in parameter is matched by BipId, any other by ParamName.</summary>
    public class SortConfigItem
    {
        public long BipId;
        public bool IsBuiltIn;
        public string ParamName;
    }
}
