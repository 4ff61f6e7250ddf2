using System.Windows.Forms;
using System.Windows.Forms.Integration;
using FenveRa;

namespace BelvoNor.Views
{
	/// <summary>
	/// The dashboard pane, embedded by part 010 above the mail list of the first explorer (ThisAddIn's
	/// BeforeFormInstanceCreate handler tells it by its Tag); it hosts the WPF DashboardView.
	/// </summary>
	public class DashboardViewHost : OBDELIXOlForm
	{
		public DashboardViewHost()
		{
			Text = "Zoomin";
			Height = 130;
			Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = new DashboardView() });
		}

		public static OBDELIXOlFormsCollectionItem GetFormsCollectionItem()
		{
			return new OBDELIXOlFormsCollectionItem
			{
				FormClassName = typeof(DashboardViewHost).FullName,
				ExplorerLayout = OBDELIXOlExplorerLayout.TopSubpane,
				ExplorerItemTypes = OBDELIXOlExplorerItemTypes.olMailItem,
				Cached = true,
				Tag = "DashboardPane"
			};
		}
	}
}
