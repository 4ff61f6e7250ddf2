/*
 * Supplies Outlook's ribbon XML and answers its callbacks. GetCustomUI fills an embedded template
 * with three fragments generated from one shared command collection: tab buttons, single-item
 * context menu and multi-item context menu. Each fragment tags its control ids with a different
 * suffix, and every callback strips that suffix to find the command again. The mail selection a
 * command acts on is resolved from the control's context and cached per context object. When the
 * model's UI-blocked state changes, that cache is cleared and the tab controls are invalidated,
 * which only works once Ribbon_Load has stored the ribbon.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Reflection.Emit;
using System.Text;
using BelvoNor.Controls.Ribbon.Debug;
using BelvoNor.Helpers;
using BelvoNor.Oom;
using BelvoNor.Properties;
using Bratatra.Framework.Core.Log.Interface;
using System.Windows.Controls;


#endregion Namespaces

namespace BelvoNor.Controls.Ribbon {
	[ComVisible(true)]
	public class OutlookRibbon : NetOffice.OfficeApi.IRibbonExtensibility {
		#region Constants

		/// <summary>
		/// These suffixes let one command key produce a distinct control id in each place, for
		/// example "MoveToDone" becomes "MoveToDoneRibbon" on the tab.
		/// </summary>
		private const string RibbonCmdSuffix = "Ribbon";
		private const string ContextMenuSuffix = "ContextMenu";
		private const string ContextMenuMultiSuffix = "ContextMenuMulti";

		#endregion Constants

		#region Fields

		private readonly ThisAddIn _addin;
		private NetOffice.OfficeApi.IRibbonUI _ribbon;
		private RibbonCommandCollection _commands;
		/// <summary>
		/// Filled by GenerateRibbonXml so that RibbonGetImage can find icons for menu ids, which
		/// carry category keys rather than command keys.
		/// </summary>
		private Dictionary<string, RibbonCommand.Category> _commandCategories = new Dictionary<string, RibbonCommand.Category>() ;



		#endregion Fields

		#region Constructors

		public OutlookRibbon(ThisAddIn addin) {
			_addin = addin;
			// Every change of the UI-blocked state re-queries all tab buttons and drops the cached
			// selection.
			_addin.ZoominModel.UIBlockedChanged += HandleUIBlockedChanged;
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Created and populated on first use; the XML generation and every callback share this one
		/// instance.
		/// </summary>
		private RibbonCommandCollection Commands {
			get {
				if (_commands == null) {
					_commands = new RibbonCommandCollection();
					_commands.CreateDefaultCommands();
				}

				return _commands;
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Clearing LastContext makes the next GetSelectedMails read the selection again, even if
		/// Outlook passes the same context object. Only the ids with the Ribbon suffix are
		/// invalidated.
		/// </summary>
		internal void InvalidateAllControls() {
			if (_ribbon == null)
				return;

			LastContext = null;
			foreach (var item in Commands) {
				_ribbon.InvalidateControl(item.GetCmdKey() + RibbonCmdSuffix);
			}
		}

		/// <summary>
		/// Only the explorer and the mail-read window get custom UI; for any other ribbon ID the
		/// method returns an empty string.
		/// </summary>
		public string GetCustomUI(string ribbonID) {
			string tabName = String.Empty;
			if (ribbonID.Equals("Microsoft.Outlook.Explorer")) {
				tabName = "TabMail";
			}
			else if (ribbonID.Equals("Microsoft.Outlook.Mail.Read")) {
				tabName = "TabReadMessage";
			}
			else {
				return String.Empty;
			}

			string toReturn = GetResourceText("BelvoNor.UI.Controls.Ribbon.OutlookRibbon.xml").Replace("%TABNAME%", tabName);
			toReturn = toReturn.Replace("%RIBBON_CONTENT%", GenerateRibbonXml());
			toReturn = toReturn.Replace("%CONTEXT_MENU_MAIL_ITEM_CONTENT%", GenerateContextMenuSingleXml());
			toReturn = toReturn.Replace("%CONTEXT_MENU_MULTIPLE_ITEM_CONTENT%", GenerateContextMenuMultiXml());
			return toReturn;
		}

		private string GenerateRibbonXml() {
			var tabCommands = new RibbonXmlGenerator() {
				InsertBeforeStr = String.Empty,
				SupportsLargeSize = true,
				CommandNameSuffix = RibbonCmdSuffix
			};
			// The three generator runs walk the same commands, so they produce the same
			// categories. Keeping the map from this run is therefore enough for image lookups on
			// menu ids with any suffix.
			var toReturn = tabCommands.GenerateXml(Commands);
			_commandCategories = tabCommands.CommandCategories;
			return toReturn;
		}

		private string GenerateContextMenuSingleXml() {
			// Context-menu controls are placed before Outlook's built-in MarkAsRead item and are
			// never large.
			var tabCommands = new RibbonXmlGenerator() {
				InsertBeforeStr = "insertBeforeMso=\"MarkAsRead\"",
				SupportsLargeSize = false,
				CommandNameSuffix = ContextMenuSuffix
			};
			return tabCommands.GenerateXml(Commands);
		}

		private string GenerateContextMenuMultiXml() {
			var tabCommands = new RibbonXmlGenerator() {
				InsertBeforeStr = "insertBeforeMso=\"MarkAsRead\"",
				SupportsLargeSize = false,
				CommandNameSuffix = ContextMenuMultiSuffix
			};
			return tabCommands.GenerateXml(Commands);
		}

		/// <summary>
		/// Turns the ordered command list into button and menu XML. The callback names it writes
		/// must match the public methods of OutlookRibbon.
		/// </summary>
		private class RibbonXmlGenerator {
			public string InsertBeforeStr { get; set; }

			public bool SupportsLargeSize { get; set; }

			public string CommandNameSuffix { get; set; }

			public Dictionary<string, RibbonCommand.Category> CommandCategories { get; private set; }

			/// <summary>
			/// Commands next to each other that share a category go into one menu. An uncategorized
			/// command, or a change of category, closes the open menu. For example, A (no
			/// category), B and C (Settings), D (no category) yield button A, a Settings menu
			/// holding B and C, and then button D.
			/// </summary>
			public string GenerateXml(RibbonCommandCollection Commands) {
				var tabXml = new StringBuilder();

				RibbonCommand.Category currCategory = null;
				CommandCategories = new Dictionary<string, RibbonCommand.Category>() ;
				foreach (var item in Commands) {
					var nextCategory = item.GetCategory();

					if (nextCategory != null) {
						if (currCategory != null) { //a category was open
							if (!currCategory.Key.Equals(nextCategory.Key)) { //but it's a new one
								// The key was already seen, so this category appeared earlier and
								// was closed. A second menu with the same id will be opened, and
								// only a warning is logged.
								if (CommandCategories.ContainsKey(nextCategory.Key)) {
									LogManager.Log("Warning: wrong order of command creation, please group commands in categories");
								}
								tabXml.Append("</menu>\n");
								currCategory = null; //a new category open must be done
							}
						}

						if (currCategory == null) { //open the next category
							currCategory = nextCategory;
							// The guard is needed because a category that shows up again would
							// otherwise make Add throw on a duplicate key.
							if (!CommandCategories.ContainsKey(nextCategory.Key))
								CommandCategories.Add(nextCategory.Key, nextCategory);

							tabXml.Append(GetMenuXml(currCategory.Key, currCategory.Label));
						}

						tabXml.Append(GetCommandButtonXml(item));
					}
					else {
						//close currently opened category
						if (currCategory != null) {
							tabXml.Append("</menu>\n");
							currCategory = null; //a new category open must be done
						}

						tabXml.Append(GetCommandButtonXml(item));
					}
				}

				// A trailing separator is only considered when the list ends inside a menu.
				if (currCategory != null) {
					tabXml.Append("</menu>\n");
					tabXml.Append(GetSeparatorXml());
					currCategory = null;
				}
				return tabXml.ToString();
			}

			public string GetCommandButtonXml(RibbonCommand cmd) {
				// Placeholder order: {0} is the id, {2} is the insert-before attribute and {1} is
				// the size. Only uncategorized buttons on the tab are large; buttons inside a menu
				// keep normal size.
				return String.Format("<button id=\"{0}\" {2} {1} getEnabled=\"RibbonIsEnabled\" getVisible=\"RibbonIsVisible\" getImage=\"RibbonGetImage\" getLabel=\"RibbonGetLabel\" getScreentip=\"RibbonScreenTip\" onAction=\"RibbonExecute\"/>\n",
								cmd.GetCmdKey() + CommandNameSuffix,
								SupportsLargeSize && cmd.GetCategory() == null ? "size=\"large\"" : String.Empty,
								InsertBeforeStr);
			}

			/// <summary>
			/// The menu id is the category key plus the suffix, so GetCmdKey recovers the category
			/// key. The label is fixed here, while the image comes through the RibbonGetImage
			/// callback.
			/// </summary>
			public string GetMenuXml(string MenuId, string Label) {
				var sb = new StringBuilder();
				sb.Append("<menu id=\"");
				sb.Append(MenuId + CommandNameSuffix);
				sb.Append("\" ");

				sb.Append(InsertBeforeStr);
				sb.Append(" label=\"");
				sb.Append(Label);
				sb.Append("\" ");

				if (SupportsLargeSize) {
					sb.Append(" size=\"large\" ");
				}
				sb.Append(" getImage=\"RibbonGetImage\"");
				sb.Append(">\n");

				return sb.ToString();
			}

			public string GetSeparatorXml() {
				// Separators are designed to be used at the end and between controls.
				// In this case, they are not supported at the end, so we don't add any.
				if (SupportsLargeSize)
					return String.Empty;
				var sb = new StringBuilder();
				sb.Append("<menuSeparator id=\"");
				sb.Append("SeparatorEnd" + CommandNameSuffix);
				sb.Append("\" ");

				sb.Append(InsertBeforeStr);
				sb.Append(" />\n");
				return sb.ToString();
			}
		}

		/// <summary>
		/// Cache key for the selection cache, compared by reference identity with the control's
		/// Context.
		/// </summary>
		private object LastContext;
		private OomExplorerSelections _lastSelections;

		/// <summary>
		/// Holds the selection this class created and must dispose. EmptySelection is shared and is
		/// never stored here, so it is never disposed.
		/// </summary>
		private OomExplorerSelections AllocatedSelection;
		OomExplorerSelections EmptySelection = new OomExplorerSelections();

		/// <summary>
		/// On a cache hit the method returns the cached selection. Otherwise it disposes the
		/// previous selection and treats the context first as an Explorer and reads its Selection,
		/// then as an Inspector and reads its CurrentItem, then as a Selection itself. Each
		/// COMException moves on to the next attempt, and the last fallback is the shared empty
		/// selection.
		/// </summary>
		private OomExplorerSelections GetSelectedMails(NetOffice.OfficeApi.IRibbonControl pRibbonControl) {
			if (ReferenceEquals(LastContext, pRibbonControl.Context))
				return _lastSelections;

			if (AllocatedSelection != null) {
				AllocatedSelection.Dispose();
				AllocatedSelection = null;
			}

			// The context is recorded before the attempts, so even the empty fallback is cached
			// for this context.
			LastContext = pRibbonControl.Context;
			using (var explorer = new NetOffice.OutlookApi.Explorer(null, pRibbonControl.Context)) {
				try {
					_lastSelections = OomExplorerSelections.FromOutlookSelection(explorer.Selection);
					AllocatedSelection = _lastSelections;
					return _lastSelections;
				} catch (COMException e) {
					Bratatra.Core.Helper.ObjectHelper.NOOP(e);
					// maybe this is an inspector
					using (var inspector = new NetOffice.OutlookApi.Inspector(null, pRibbonControl.Context)) {
						try {
							_lastSelections = new OomExplorerSelections();
							_lastSelections.Add(inspector.CurrentItem);
							AllocatedSelection = _lastSelections;
							return _lastSelections;
						} catch (COMException e2) {
							Bratatra.Core.Helper.ObjectHelper.NOOP(e2);
							// or last chance, a selection
							using (var selection = new NetOffice.OutlookApi.Selection(null, pRibbonControl.Context)) {
								try {
									_lastSelections = OomExplorerSelections.FromOutlookSelection(selection);
									AllocatedSelection = _lastSelections;
									return _lastSelections;
								} catch (COMException e3) {
									Bratatra.Core.Helper.ObjectHelper.NOOP(e3);
									_lastSelections = EmptySelection;
									return _lastSelections;
								}
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// Removes whichever known suffix the id ends with, for example
		/// "MoveToDoneContextMenuMulti" becomes "MoveToDone". An id with no known suffix is
		/// returned unchanged.
		/// </summary>
		private string GetCmdKey(NetOffice.OfficeApi.IRibbonControl pRibbonControl) {
			var cmdKey = pRibbonControl.Id;
			if (cmdKey.EndsWith(RibbonCmdSuffix))
				return cmdKey.Substring(0, cmdKey.Length - RibbonCmdSuffix.Length);

			if (cmdKey.EndsWith(ContextMenuMultiSuffix))
				return cmdKey.Substring(0, cmdKey.Length - ContextMenuMultiSuffix.Length);

			if (cmdKey.EndsWith(ContextMenuSuffix))
				return cmdKey.Substring(0, cmdKey.Length - ContextMenuSuffix.Length);

			return cmdKey;
		}

		/// <summary>
		/// Tab buttons are classified by the Outlook object class of their context: explorer or
		/// inspector. Both context-menu suffixes map to ContextMenu, and everything else is
		/// Unknown.
		/// </summary>
		public OutlookCommandCntx GetCommandContext(NetOffice.OfficeApi.IRibbonControl pRibbonControl) {
			var cmdKey = pRibbonControl.Id;

			if (cmdKey.EndsWith(RibbonCmdSuffix)) {
				NetOffice.OutlookApi.Enums.OlObjectClass cntx;
				if (OomObjectHelper.GetObjectClass(pRibbonControl.Context, out cntx)) {
					if (cntx == NetOffice.OutlookApi.Enums.OlObjectClass.olExplorer)
						return OutlookCommandCntx.ExplorerRibbon;
					else if (cntx == NetOffice.OutlookApi.Enums.OlObjectClass.olInspector)
						return OutlookCommandCntx.InspectorRibbon;
				}
				return OutlookCommandCntx.Unknown;
			} else if (cmdKey.EndsWith(ContextMenuMultiSuffix)) {
				return OutlookCommandCntx.ContextMenu;
			} else if (cmdKey.EndsWith(ContextMenuSuffix)) {
				return OutlookCommandCntx.ContextMenu;
			}
			return OutlookCommandCntx.Unknown;
		}

		#endregion Methods

		#region Event Handlers

		/// <summary>
		/// Until this runs, _ribbon is null and InvalidateAllControls does nothing.
		/// </summary>
		public void Ribbon_Load(NetOffice.OfficeApi.IRibbonUI ribbonUI) {
			_ribbon = ribbonUI;
		}

		/// <summary>
		/// Ids that match no command, such as menu ids built from category keys, stay visible and
		/// enabled by default.
		/// </summary>
		public bool RibbonIsVisible(NetOffice.OfficeApi.IRibbonControl pRibbonControl) {
			var cmd = Commands.TryGetCommand(GetCmdKey(pRibbonControl));
			if (cmd == null)
				return true;

			return cmd.GetCmdVisible(GetSelectedMails(pRibbonControl));
		}

		public bool RibbonIsEnabled(NetOffice.OfficeApi.IRibbonControl pRibbonControl) {
			var cmd = Commands.TryGetCommand(GetCmdKey(pRibbonControl));
			if (cmd == null)
				return true;

			return cmd.GetCmdEnabled(GetSelectedMails(pRibbonControl));
		}

		public string RibbonGetLabel(NetOffice.OfficeApi.IRibbonControl pRibbonControl) {
			var cmd = Commands.TryGetCommand(GetCmdKey(pRibbonControl));
			if (cmd == null)
				return String.Empty;

			return cmd.GetCmdLabel();
		}

		public string RibbonScreenTip(NetOffice.OfficeApi.IRibbonControl pRibbonControl) {
			var cmd = Commands.TryGetCommand(GetCmdKey(pRibbonControl));
			if (cmd == null)
				return String.Empty;

			return cmd.GetCmdTooltip();
		}

		/// <summary>
		/// A menu id resolves to a category rather than a command, so the lookup falls back to
		/// _commandCategories. The large icon is returned for the tab and for context menus alike.
		/// </summary>
		public stdole.IPictureDisp RibbonGetImage(NetOffice.OfficeApi.IRibbonControl pRibbonControl) {
			var cmdKey = GetCmdKey(pRibbonControl);
			var cmd = Commands.TryGetCommand(cmdKey);
			if (cmd == null) {
				RibbonCommand.Category pCategory;
				if (_commandCategories.TryGetValue(cmdKey, out pCategory))
					return pCategory.LargeIcon.Icon;
				return null;
			}
			return cmd.LargeIcon.Icon;
		}

		/// <summary>
		/// The context comes from the id suffix, and the selection comes from the per-context
		/// cache.
		/// </summary>
		public void RibbonExecute(NetOffice.OfficeApi.IRibbonControl pRibbonControl) {
			var cmd = Commands.TryGetCommand(GetCmdKey(pRibbonControl));
			if (cmd == null)
				return;

			var cmdContext = GetCommandContext(pRibbonControl);

			cmd.ExecuteCmd(GetSelectedMails(pRibbonControl), cmdContext);
		}

		public bool RibbonIsMsoVisible(NetOffice.OfficeApi.IRibbonControl pRibbonControl) {
			return true;
		}

		public bool RibbonIsMsoEnabled(NetOffice.OfficeApi.IRibbonControl pRibbonControl) {
			return true;
		}

		/// <summary>
		/// Both checks return true, so pCancelDefault ends up false and Outlook's built-in action
		/// goes ahead.
		/// </summary>
		public void RibbonOnMsoAction(NetOffice.OfficeApi.IRibbonControl pRibbonControl, ref bool pCancelDefault) {
			pCancelDefault = !RibbonIsMsoEnabled(pRibbonControl) || !RibbonIsMsoVisible(pRibbonControl);
		}


		#endregion Event Handlers

		private void HandleUIBlockedChanged(object sender, EventArgs e) {
			InvalidateAllControls();
		}

		/// <summary>
		/// Manifest resource names are compared case-insensitively. The method returns null when no
		/// name matches.
		/// </summary>
		private static string GetResourceText(string resourceName) {
			Assembly asm = Assembly.GetExecutingAssembly();
			string[] resourceNames = asm.GetManifestResourceNames();
			for (int i = 0; i < resourceNames.Length; ++i) {
				if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0) {
					using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i]))) {
						if (resourceReader != null) {
							return resourceReader.ReadToEnd();
						}
					}
				}
			}
			return null;
		}
	}
}
