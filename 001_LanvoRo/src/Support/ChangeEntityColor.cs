namespace LanvoRo.Support
{

	using Autodesk.AutoCAD.ApplicationServices;
	using Autodesk.AutoCAD.DatabaseServices;

	using LanvoRo.Lib;

	using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;


	/// <summary>
	/// Makes every entity of the active drawing (model space, the layouts and the block
	/// definitions) take its colour from its layer.
	/// </summary>
	public class ChangeEntityColor
	{
		public void ChangeEntityColorToLayerColor()
		{
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Database db = doc.Database;
			using (doc.LockDocument())
			{
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					foreach (ObjectId id in db.AllEntityIds(tr))
					{
						// Entities on locked layers change too.
						var entity = (Entity)tr.GetObject(id, OpenMode.ForWrite, false, true);
						entity.ColorIndex = 256; // ByLayer
					}

					tr.Commit();
				}
			}
		}
	}
}
