namespace LanvoRo.Support
{

	using Autodesk.AutoCAD.ApplicationServices;


	/// <summary>
	/// Audits the document's database with the host's AUDIT command and lets it fix what it finds;
	/// AUDIT reports each error and the totals on the command line. The work runs in the constructor.
	/// </summary>
	public class Audit
	{
		public Audit(Document doc)
		{
			doc.Editor.Command("_.AUDIT", "_Y");
		}
	}
}
