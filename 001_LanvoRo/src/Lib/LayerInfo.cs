using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Linq;

namespace LanvoRo.Lib
{
    public class LayerInfo
    {
        public LayerInfo(LayerTableRecord layer)
        {
            Layer = layer;
            FullName = layer.Name;
            UniqLayerName = GetUniqName(layer.Name);
            ColorIndex = layer.Color.ColorIndex;
        }

        public LayerTableRecord Layer { get; }

        public short ColorIndex { get; }

        public string FullName { get; }

        public string UniqLayerName { get; }

        // 去掉以 $ 分隔的前两段文字
        private string GetUniqName(string fullName)
        {
            string[] stringList = fullName.Split('$');
            // A name with fewer than three segments is its own unique name; the rest is joined
            // with '$' again, so "a$b$c$d" gives "c$d".
            if (stringList.Length < 3) return fullName;

            return string.Join("$", stringList.Skip(2));
        }
    }
}
