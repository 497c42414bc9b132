/*
 * Locks or unlocks the display of every floating viewport on all paper-space layouts of the active
 * drawing, in one transaction under a document lock. It then reports how many were set in a
 * message box before committing. Run is a static entry point that only constructs the class, since
 * the constructor does all the work.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;

namespace LanvoRo.Support
{
	using System;

	using LanvoRo.Lib;

	using static LanvoRoMessageBox.MyMsgBox;

	public class QuickLockVp
	{
		public QuickLockVp(bool isLock)
		{
			Autodesk.AutoCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;
			Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
			var ed = doc.Editor;
			try
			{
				using (doc.LockDocument())
				{
					using (Transaction trans = doc.TransactionManager.StartTransaction())
					{
						var lytDict = trans.GetObject(db.LayoutDictionaryId, OpenMode.ForWrite) as DBDictionary;
						int viewportCount = 0;
						foreach (var item in lytDict)
						{
							var obj = trans.GetObject(item.Value, OpenMode.ForWrite);
							var layout = obj as Layout;
							if (layout != null)
							{
								if (!layout.ModelType)
								{
									// The first viewport is the layout's own paper-space one, which is left as it is
									// and not counted.
									foreach (ObjectId viewportId in layout.GetViewports().Cast<ObjectId>().Skip(1))
									{
										var vp = viewportId.GetObjectAs<Viewport>();
										if (isLock)
										{
											vp.Locked = true;
										}
										else
										{
											vp.Locked = false;
										}

										// The count covers each viewport touched, whether or not
										// its lock state actually changed.
										viewportCount++;
									}
								}
							}
						}

						Show($"{viewportCount} viewports set display lock: {isLock}.", "LanvoRo Notification!");
						trans.Commit();
					}
				}
			}
			catch (Exception ex)
			{
				// On failure the transaction is disposed without a commit, so no lock change is
				// kept.
				ed.WriteMessage(ex.ToString());
			}
		}

		public static void Run(bool isLock)
		{
			QuickLockVp qlk = new QuickLockVp(isLock);
		}
	}
}
