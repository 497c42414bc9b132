namespace LanvoRo.Support
{

	using System.IO;
	using System.Text;

	using Autodesk.AutoCAD.DatabaseServices;

	using LanvoRo.Lib;
	using LanvoRo.ThisApp;

	using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;


	/// <summary>
	/// Writes the active drawing's layers to a text file the user picks; the work runs in the
	/// constructor.
	/// </summary>
	public class ExportLayers
	{
		public ExportLayers()
		{
			// False when the user cancels; otherwise the chosen path is in ExportFileTxt.
			if (!new BrownSavePath().BrownSaveLayerFile()) return;
			Write(Application.DocumentManager.MdiActiveDocument.Database, BrownSavePath.ExportFileTxt);
		}

		/// <summary>
		/// One tab-separated row a layer (name, colour number) under '#' header lines; the file is
		/// replaced.
		/// </summary>
		internal static void Write(Database db, string path)
		{
			var sb = new StringBuilder();
			sb.AppendLine("# LanvoRo - AutoCAD Layers");
			sb.AppendLine("# Layer name <> Color number");
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				var layerTable = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
				foreach (ObjectId id in layerTable)
				{
					var layer = new LayerInfo((LayerTableRecord)tr.GetObject(id, OpenMode.ForRead));
					sb.AppendLine($"{layer.FullName}\t{layer.ColorIndex}");
				}

				tr.Commit();
			}

			File.WriteAllText(path, sb.ToString());
		}
	}
}
