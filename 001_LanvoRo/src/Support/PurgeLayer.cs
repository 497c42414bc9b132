/*
 * Erases every layer that the database reports as unused, in one transaction; any exception is
 * reported on the command line, and the transaction then ends without a commit.
 */
namespace LanvoRo.Support
{

	using Autodesk.AutoCAD.ApplicationServices;
	using Autodesk.AutoCAD.DatabaseServices;
	using Autodesk.AutoCAD.EditorInput;


	public class PurgeLayer
	{
		public PurgeLayer(Document doc)
		{
			Database db = doc.Database;
			Editor ed = doc.Editor;
			try
			{
				using (Transaction myT = db.TransactionManager.StartTransaction())
				{
					var myLayerTab = myT.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
					var myLayers = new ObjectIdCollection();
					foreach (var myID in myLayerTab)
					{
						myLayers.Add(myID);
					}

					// Purge drops referenced layers from the collection, leaving only the ones
					// that can be erased.
					db.Purge(myLayers);

					foreach (ObjectId myID in myLayers)
					{
						var myObj = myT.GetObject(myID, OpenMode.ForWrite);
						myObj.Erase();
					}

					myT.Commit();
				}
			}
			catch (System.Exception)
			{
				ed.WriteMessage("Unable to purge the drawing\n");
			}
		}
	}
}
