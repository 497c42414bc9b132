using Autodesk.AutoCAD.DatabaseServices;
using System;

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
            string tempString = String.Empty;
            string[] stringList = fullName.Split('$');
            // The remaining segments are joined without '$'. For example, "a$b$c$d" gives "cd",
            // and a name with fewer than three segments gives an empty string.
            for (int i = 2; i < stringList.Length; i++)
            {
                tempString += stringList[i];
            }

            return tempString;
        }
    }
}
