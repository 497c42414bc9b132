/*
 * Removes stacked viewports in two passes. The first pass works per paper-space layout and keeps
 * one viewport of each set sharing an exact center point. The second pass groups the viewports
 * left over from all layouts by center and erases repeats that span many sheets. The first pass
 * fills _loopVps, which the second pass reads, so RemoveDupVp must run for every layout before
 * RemoveLoopVp. A progress window shows which layout is being processed.
 */
using System;

namespace LanvoRo.Support
{
	using System.Collections.Generic;
	using System.Linq;

	using Autodesk.AutoCAD.ApplicationServices;
	using Autodesk.AutoCAD.DatabaseServices;
	using Autodesk.AutoCAD.EditorInput;
	using Autodesk.AutoCAD.Geometry;

	using LanvoRo.Lib;
	using LanvoRo.Windows;

	public class RemoveDupVps
	{
		public RemoveDupVps(Document mdiActiveDocument, ProgressWindow progressWindow)
		{
			Database db = mdiActiveDocument.Database;
			var ed = mdiActiveDocument.Editor;
			progressWindow.Show();
			try
			{
				using (mdiActiveDocument.LockDocument())
				{
					using (Transaction trans = mdiActiveDocument.TransactionManager.StartTransaction())
					{
						var lytDict = trans.GetObject(db.LayoutDictionaryId, OpenMode.ForWrite) as DBDictionary;
						int layoutCount = 0;
						foreach (var item in lytDict)
						{
							var obj = trans.GetObject(item.Value, OpenMode.ForWrite);
							var layout = obj as Layout;
							if (layout != null)
							{
								if (!layout.ModelType)
								{
									progressWindow.Dispatcher.Invoke(new Action(() =>
									{
										progressWindow.TbProgress.Text = "Regenerating layout... -> " + layout.LayoutName;
									}), System.Windows.Threading.DispatcherPriority.Background);
									LayoutManager.Current.CurrentLayout = layout.LayoutName;
									this.RemoveDupVp(layout);
									layoutCount++;
								}
							}
						}

						this.RemoveLoopVp(layoutCount);
						trans.Commit();
					}
				}
			}
			catch (Exception ex)
			{
				progressWindow.Close();
				ed.WriteMessage(ex.ToString());
			}
		}

		private void RemoveLoopVp(int layoutCount)
		{
			// Only viewports that the first pass kept, with scale exactly 1 or a long scale string
			// in which no single character repeats 15 times or more, are grouped by center.
			var listGrVps = (from vp in this._loopVps.Where(vp => !vp.IsErased).Where(vp => vp.CustomScale.ToString().Length > 15 && CountMostChar(vp.CustomScale) < 15 || vp.CustomScale == 1)
							 group vp by vp.CenterPoint
				into gr
							 select gr.ToList()
				into grp
							 orderby grp.Count() descending
							 select grp).ToList();

			// Groups are handled largest first: a pair loses one member, a group with at least
			// layoutCount minus 2 members is erased entirely, and any size in between stays.
			// Example: with 10 layouts, a group of 8 or more is erased and a group of 5 is kept.
			foreach (var groupedVp in listGrVps)
			{
				if (groupedVp.Count == 1)
				{
					continue;
				}
				else if (groupedVp.Count == 2)
				{
					groupedVp.FirstOrDefault()?.Erase();
				}
				else if (groupedVp.Count >= layoutCount - 2)
				{
					foreach (Viewport vp in groupedVp)
					{
						vp.Erase();
					}
				}
			}
		}

		/// <summary>
		/// Returns how many times the most frequent character occurs in the number's text; for a
		/// value printing as 0.25, each character appears once, so the result is 1.
		/// </summary>
		private int CountMostChar(double number)
		{
			var charCount = new Dictionary<char, int>();

			foreach (char c in number.ToString())
			{
				if (charCount.ContainsKey(c))
				{
					charCount[c]++;
				}
				else
				{
					charCount[c] = 1;
				}
			}

			char mostRepetitiveChar = charCount.Aggregate((x, y) => x.Value > y.Value ? x : y).Key;
			return charCount[mostRepetitiveChar];
		}


		/// <summary>
		/// Holds every viewport seen in the first pass, including ones it erased, which the second
		/// pass filters out via IsErased.
		/// </summary>
		private readonly List<Viewport> _loopVps = new List<Viewport>();

		private void RemoveDupVp(Layout layout)
		{
			var ls = new List<Viewport>();
			foreach (var viewportId in layout.GetViewports())
			{
				var vp = viewportId.GetObjectAs<Viewport>();
				ls.Add(vp);
				this._loopVps.Add(vp);
			}

			var list = (from vp in ls
						group vp by vp.CenterPoint
				into gr
						select gr.ToList()).Where(grp => grp.Count > 1).ToList();

			foreach (var groupedVp in list)
			{
				// All but one viewport of each stack are erased.
				foreach (var vp in groupedVp.Skip(1))
				{
					vp.Erase();
				}
			}
		}
	}
}
