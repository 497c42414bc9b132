namespace LanvoRo.Support
{

	using Autodesk.AutoCAD.ApplicationServices;

	using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;


	/// <summary>
	/// Checks every layout of the active drawing as a merge does at its end
	/// (ZoomAllLayouts.ZoomLayoutsCheck): plot to extents, viewports rebuilt, zoomed to all. The work
	/// runs in the constructor.
	/// </summary>
	public class CheckLayouts
	{
		public CheckLayouts()
		{
			Document doc = Application.DocumentManager.MdiActiveDocument;
			var zoom = new ZoomAllLayouts();
			zoom.ZoomLayoutsCheck(zoom.GetSortedLayoutNames(doc));
		}
	}
}
