/*
 * Builds the ribbon's commands and indexes them by each command's GetCmdKey. CreateDefaultCommands
 * adds commands in the order the ribbon shows them. Because the XML generator groups only adjacent
 * commands of the same category, the Settings-category commands (feedback, help and optional debug
 * commands) are added one after another. Debug commands are found by reflection over static
 * methods marked with DebugCommandAttribute.
 */
using System;
using System.Reflection;
using Vallenex.Core.Reflection;
using BelvoNor.Controls.Ribbon.Debug;
using BelvoNor.Model;
using BelvoNor.Properties;
using Vallenex.Model;

namespace BelvoNor.Controls.Ribbon {
	public class RibbonCommandCollection : ZoominKeyedCollection<string, RibbonCommand> {
		public const string QuickReplyMenuName = "MenuQuickReplies";

		/// <summary>
		/// Static, so it is shared by every collection; it is built only once, on the first
		/// CreateDefaultCommands call.
		/// </summary>
		public static RibbonCommand.Category SettingsCategory;
		public QuickReplyCollection QuickReplies {
			get;
			private set;
		}

		/// <summary>
		/// Each debug command joins the Settings menu with the settings icon and uses the method
		/// name as its label.
		/// </summary>
		private void AddDebugCommand(Action action, string label) {
			var ribbonCmd = new DelegatedCommand();
			ribbonCmd.CommandCategory = SettingsCategory;
			ribbonCmd.Icon = Properties.Resources.Settings_16;
			ribbonCmd.Command = action;
			ribbonCmd.Label = label;
			Add(ribbonCmd);
		}

		public void CreateDefaultCommands() {
			QuickReplies = new QuickReplyCollection();

			if(SettingsCategory == null) {
				SettingsCategory = new RibbonCommand.Category();
				SettingsCategory.Label = "Settings";
				SettingsCategory.SmallIcon = new IconImage(Properties.Resources.Settings_16);
				SettingsCategory.LargeIcon = new IconImage(Properties.Resources.Settings_32);
			}

			Add(new MoveToThinkCommand());
			Add(new MoveToDoneCommand());
			Add(new MoveToPriorityCommand());
			GenerateQuickReplyCommands();

			var linkCmd = new OpenUrlLinkCommand("http://feedback.example/ ");
			linkCmd.CommandCategory = SettingsCategory;
			linkCmd.Icon = Properties.Resources.SendFeedback;
			linkCmd.Label = "Send Feedback";
			Add(linkCmd);

			linkCmd = new OpenUrlLinkCommand("http://www.mailhelp.example/help/faq/");
			linkCmd.CommandCategory = SettingsCategory;
			linkCmd.Icon = Properties.Resources.GetHelp;
			linkCmd.Label = "Help";
			Add(linkCmd);

			// The debug commands join the Settings menu, before the command that closes it.
			if(ZoominSettings.AllowDebugConsole)
				RegisterDebugCommands();

			Add(new ClientIdConverterSupportCommand());
			Add(new AutomatedTestSupportCommand());
		}

		private void RegisterDebugCommands() {
			var assemblies = AssemblyCollector.AllReferences(Assembly.GetExecutingAssembly());
			var bindingFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
			var requiresInstance = false;
			var methods = MethodCollector.AllWithAttribute<DebugCommandAttribute>(assemblies, bindingFlags, requiresInstance);
			// Each method is invoked with no target and no arguments, so only static methods
			// without parameters can run.
			methods.ForEach(mi => AddDebugCommand(() => { mi.Invoke(null, null); }, mi.Name));
		}

		protected void GenerateQuickReplyCommands() {
			int i = 0;
			foreach(var quickReply in QuickReplies) {
				// Keys come out as MenuQuickReplies_0, MenuQuickReplies_1 and so on, in
				// enumeration order.
				var cmdKey = string.Format("{0}_{1}", QuickReplyMenuName, i++);
				Add(new QuickReplyCommand(cmdKey, quickReply));
			}
		}

		/// <summary>
		/// Returns null instead of throwing for a missing key; the ribbon callbacks treat null as
		/// an unknown control.
		/// </summary>
		public RibbonCommand TryGetCommand(string key) {
			RibbonCommand cmd;
			if(!TryGetValue(key, out cmd))
				return null;
			return cmd;
		}

		protected override string GetKeyForItem(RibbonCommand item) {
			return item.GetCmdKey();
		}

	}
}
