/*
 * Lets the user pick one viewport on the current sheet, switches to model space to take two
 * points, then returns to the sheet and recentres that viewport on the midpoint of the two points.
 * The new view height is the vertical distance between the points. All changes to the viewport
 * happen in one transaction under a document lock, and they are kept only if it commits after the
 * second point.
 */
using System;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

using LanvoRo.Lib;

using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.Support
{
	public class MoveViewport
	{
		public MoveViewport()
		{
			Document doc = Application.DocumentManager.MdiActiveDocument;
			// The filter restricts the single-object pick to VIEWPORT entities that carry value 1
			// under the viewport-visibility group code.
			TypedValue[] filList = new TypedValue[2];
			filList.SetValue(new TypedValue((int)DxfCode.ViewportVisibility, 1), 0);
			filList.SetValue(new TypedValue((int)DxfCode.Start, "VIEWPORT"), 1);
			PromptSelectionOptions pso = new PromptSelectionOptions();
			pso.MessageForAdding = "Pick a viewport!";
			pso.SingleOnly = true;
			PromptSelectionResult selRes = doc.Editor.GetSelection(pso, new SelectionFilter(filList));
			if (selRes.Status != PromptStatus.OK)
			{
				return;
			}

			Editor ed = doc.Editor;
			ObjectId selVp = selRes.Value.GetObjectIds().FirstOrDefault();
			using (doc.LockDocument())
			{
				using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
				{
					Viewport vp = selVp.GetObjectAs<Viewport>();
					vp.Locked = false;

					// The sheet name is saved before TILEMODE 1 switches to model space, so each
					// exit path can make the same layout current again.
					string layoutName = LayoutManager.Current.CurrentLayout;
					Application.SetSystemVariable("TILEMODE", 1);

					PromptPointOptions ppo = new PromptPointOptions("");
					ppo.Message = "\nEnter the start point of the line: ";
					PromptPointResult ppr = ed.GetPoint(ppo);
					if (ppr.Status == PromptStatus.Cancel)
					{
						// Back on the sheet, as after a finished pick.
						LayoutManager.Current.CurrentLayout = layoutName;
						return;
					}

					Point3d point3d1 = ppr.Value;
					Point2d point1 = new Point2d(point3d1.X, point3d1.Y);
					ppo.Message = "\nEnter the end point of the line: ";
					ppo.UseBasePoint = true;
					ppo.BasePoint = point3d1;
					ppr = ed.GetPoint(ppo);
					if (ppr.Status == PromptStatus.Cancel)
					{
						LayoutManager.Current.CurrentLayout = layoutName;
						return;
					}

					Point3d point3d2 = ppr.Value;
					Point2d point2 = new Point2d(point3d2.X, point3d2.Y);
					// Example: points (2,1) and (10,5) give center (6,3) and, below, a view height
					// of 4; the horizontal spread does not affect the view size.
					Point2d viewCenter = new Point2d((point1.X + point2.X) / 2, (point1.Y + point2.Y) / 2);
					LayoutManager.Current.CurrentLayout = layoutName;
					vp.ViewTarget = Point3d.Origin;
					vp.ViewCenter = viewCenter;
					double viewH = Math.Abs(point1.Y - point2.Y);
					vp.ViewHeight = viewH;
					tr.Commit();
				}
			}
		}
	}
}
