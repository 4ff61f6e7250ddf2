using System;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using FenveRa;
using BelvoNor.Oom;

namespace BelvoNor.Views
{
	/// <summary>
	/// The add-stack pane, embedded by part 010 below the reading pane of mail folders; it hosts the
	/// WPF AddStackView and hands it the selected message whenever the selection changes.
	/// </summary>
	public class AddStackForm : OBDELIXOlForm
	{
		private readonly AddStackView _view = new AddStackView();

		public AddStackForm()
		{
			Text = "Add stack";
			Height = 110;
			Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = _view });
			OBDELIXSelectionChange += HandleSelectionChange;
		}

		public static OBDELIXOlFormsCollectionItem GetFormsCollectionItem()
		{
			return new OBDELIXOlFormsCollectionItem
			{
				FormClassName = typeof(AddStackForm).FullName,
				ExplorerLayout = OBDELIXOlExplorerLayout.BottomReadingPane,
				ExplorerItemTypes = OBDELIXOlExplorerItemTypes.olMailItem
			};
		}

		private void HandleSelectionChange(object sender, EventArgs e)
		{
			using (var explorer = ThisAddIn.Application.ActiveExplorer())
			using (var selection = explorer.Selection)
			using (var selections = OomExplorerSelections.FromOutlookSelection(selection))
				_view.ShowMail(selections.Count == 1 ? selections.First().EntryID : null);
		}
	}
}
