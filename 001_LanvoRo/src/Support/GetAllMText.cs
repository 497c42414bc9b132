namespace LanvoRo.Support
{

	using System.Collections.Generic;

	using Autodesk.AutoCAD.ApplicationServices;
	using Autodesk.AutoCAD.DatabaseServices;

	using LanvoRo.Lib;

	using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;


	/// <summary>
	/// Repairs the MText of the active drawing: widths everywhere, backgrounds on the layouts.
	/// </summary>
	public static class GetAllMText
	{
		/// <summary>
		/// Every MText (model space, layouts and block definitions) gets width 0, so it no longer
		/// wraps: each line keeps the words it was written with.
		/// </summary>
		public static void ChangeTxtWidth()
		{
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Database db = doc.Database;
			using (doc.LockDocument())
			{
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					foreach (ObjectId id in db.AllEntityIds(tr))
					{
						// DxfName is checked on the id so that other entities are never opened.
						if (id.ObjectClass.DxfName == "MTEXT")
						{
							// MText on locked layers changes too.
							var mText = (MText)tr.GetObject(id, OpenMode.ForWrite, false, true);
							mText.Width = 0;
						}
					}

					tr.Commit();
				}
			}
		}

		/// <summary>
		/// The MText on the sheet layouts loses its background, by the rule the merge applies to
		/// title blocks (ChangeMTextInBlock).
		/// </summary>
		public static void RemoveMtextBackgroundLayout()
		{
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Database db = doc.Database;
			using (doc.LockDocument())
			{
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					var layouts = (DBDictionary)tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead);
					var sheets = new List<ObjectId>();
					foreach (DBDictionaryEntry entry in layouts)
					{
						var layout = (Layout)tr.GetObject(entry.Value, OpenMode.ForRead);
						if (!layout.ModelType) sheets.Add(layout.BlockTableRecordId);
					}

					ChangeMTextInBlock.ChangeMtextBg(tr, sheets);
					tr.Commit();
				}
			}
		}
	}
}
