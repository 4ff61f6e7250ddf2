using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using BelvoNor;
using BelvoNor.Controls.Ribbon;
using NetOffice.OfficeApi;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using Xunit;

namespace Tests
{
	// Sets the add-in's process-wide globals, so it runs one after another with BelvoNorTests.
	[Collection("Lower parts")]
	public class BelvoNorUiTests
	{
		private static readonly XNamespace UI = "http://schemas.microsoft.com/office/2009/07/customui";

		private class RibbonControl : IRibbonControl
		{
			public object Context { get; set; }
			public string Id { get; set; }
		}

		/// <summary>Runs posted work at once, standing for the add-in thread's dispatcher.</summary>
		private class InlineContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) { d(state); }
		}

		[Fact]
		public void GetCustomUIGivesTheCommandsWithCallbacksThisAddInHas()
		{
			IRibbonExtensibility addin = new ThisAddIn();
			Assert.Equal(string.Empty, addin.GetCustomUI("Microsoft.Outlook.Contact"));
			Assert.Equal("TabReadMessage", XDocument.Parse(addin.GetCustomUI("Microsoft.Outlook.Mail.Read")).Descendants(UI + "tab").Single().Attribute("idMso").Value);

			var xml = XDocument.Parse(addin.GetCustomUI("Microsoft.Outlook.Explorer"));
			Assert.Equal("TabMail", xml.Descendants(UI + "tab").Single().Attribute("idMso").Value);
			var ids = xml.Descendants().Select(e => (string)e.Attribute("id")).Where(id => id != null).ToList();
			Assert.Equal(ids.Count, ids.Distinct().Count());

			var commands = new RibbonCommandCollection();
			commands.CreateDefaultCommands();
			foreach (var cmd in commands)
			{
				foreach (var suffix in new[] { "Ribbon", "ContextMenu", "ContextMenuMulti" })
				{
					var button = xml.Descendants(UI + "button").SingleOrDefault(b => (string)b.Attribute("id") == cmd.GetCmdKey() + suffix);
					Assert.True(button != null, cmd.GetCmdKey() + suffix);
					Assert.Equal("RibbonExecute", (string)button.Attribute("onAction"));
					Assert.Equal("RibbonIsEnabled", (string)button.Attribute("getEnabled"));
					Assert.Equal("RibbonGetLabel", (string)button.Attribute("getLabel"));
				}
			}
			Assert.Equal(new[] { "ContextMenuMailItem", "ContextMenuMultipleItems" }, xml.Descendants(UI + "contextMenu").Select(c => (string)c.Attribute("idMso")));

			// Office binds callbacks by name: each one the XML names is a public method of ThisAddIn.
			var callbacks = xml.Descendants().SelectMany(e => e.Attributes())
				.Where(a => a.Name.LocalName.StartsWith("get") || a.Name.LocalName.StartsWith("on")).Select(a => a.Value).Distinct().ToList();
			Assert.Contains("Ribbon_Load", callbacks);
			foreach (var name in callbacks)
				Assert.True(typeof(ThisAddIn).GetMethod(name, BindingFlags.Public | BindingFlags.Instance) != null, name);
		}

		[Fact]
		public void MoveCommandsFollowTheSelectionsBoxAndMoveIt()
		{
			var app = new NetOffice.OutlookApi.Application();
			var store = new Store("Mailbox");
			app.Session.Stores.Add(store);
			var inbox = store.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
			var plain = (MailItem)inbox.Items.Add(OlItemType.olMailItem);
			plain.Save();
			var flagged = (MailItem)inbox.Items.Add(OlItemType.olMailItem);
			flagged.MarkAsTask(OlMarkInterval.olMarkNoDate);
			flagged.Save();
			var explorer = app.Explorers.Add(inbox, null);

			var addin = new ThisAddIn();
			var globals = typeof(ThisAddIn).Assembly.GetType("BelvoNor.Globals");
			globals.GetProperty("ThisAddIn", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, addin);
			globals.GetProperty("AddinEnabled", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, true);
			typeof(ThisAddIn).GetField("_outlookApplication", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, app);
			typeof(ThisAddIn).GetField("_scntx", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(addin, new InlineContext());
			try
			{
				((IRibbonExtensibility)addin).GetCustomUI("Microsoft.Outlook.Explorer");
				// A fresh wrapper each time: the ribbon keeps the selection of the last context it saw.
				Func<string, RibbonControl> control = id => new RibbonControl { Id = id, Context = new Explorer(explorer) };

				explorer.AddToSelection(plain);
				Assert.Equal("Move To Think Box", addin.RibbonGetLabel(control("MoveToThinkRibbonRibbon")));
				Assert.True(addin.RibbonIsEnabled(control("MoveToThinkRibbonRibbon")));
				Assert.True(addin.RibbonIsEnabled(control("MarkAsDoneRibbonContextMenu")));
				Assert.False(addin.RibbonIsEnabled(control("MarkUndoneRibbonRibbon")));

				explorer.AddToSelection(flagged);
				Assert.False(addin.RibbonIsEnabled(control("MoveToThinkRibbonRibbon")));
				Assert.False(addin.RibbonIsEnabled(control("MarkAsDoneRibbonContextMenuMulti")));

				explorer.ClearSelection();
				explorer.AddToSelection(plain);
				addin.RibbonExecute(control("MoveToThinkRibbonRibbon"));
				Assert.Equal(OlFlagStatus.olFlagMarked, plain.FlagStatus);
				Assert.Equal("1 email moved to the Think box.", addin.ZoominModel.NotificationManager.Current.Text);
				Assert.False(addin.RibbonIsEnabled(control("MoveToThinkRibbonRibbon")));
				Assert.False(addin.RibbonIsEnabled(control("MarkUndoneRibbonRibbon")));

				addin.RibbonExecute(control("MarkAsDoneRibbonContextMenu"));
				Assert.Equal(OlFlagStatus.olFlagComplete, plain.FlagStatus);
				Assert.Equal("1 email moved to the Done box.", addin.ZoominModel.NotificationManager.Current.Text);
				Assert.True(addin.RibbonIsEnabled(control("MarkUndoneRibbonRibbon")));
				addin.RibbonExecute(control("MarkUndoneRibbonRibbon"));
				Assert.Equal(OlFlagStatus.olNoFlag, plain.FlagStatus);
			}
			finally
			{
				globals.GetProperty("AddinEnabled", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
				globals.GetProperty("ThisAddIn", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			}
		}

		[Fact]
		public void EveryResourceTheCodeAsksForResolves()
		{
			// Properties/Resources.Designer.cs: each string and bitmap; the licence texts take the count.
			foreach (var p in typeof(BelvoNor.Properties.Resources).GetProperties(BindingFlags.Public | BindingFlags.Static)
				.Where(p => p.PropertyType == typeof(string) || p.PropertyType == typeof(System.Drawing.Bitmap)))
				Assert.True(p.GetValue(null) != null, p.Name);
			Assert.Contains("3", string.Format(BelvoNor.Properties.Resources.PermanentMsg_TrialMode, 3));
			Assert.Contains("3", string.Format(BelvoNor.Properties.Resources.PermanentMsg_OfflineMode, 3));
			Assert.Contains("3", string.Format(BelvoNor.Properties.Resources.Notification_LicenseWillExpire, 3));

			// The WPF resources: the dictionary ThisAddIn merges and the images Resources/Assets.cs loads.
			var keys = new ResourceManager("BelvoNor.g", typeof(ThisAddIn).Assembly)
				.GetResourceSet(CultureInfo.InvariantCulture, true, false).Cast<DictionaryEntry>().Select(e => (string)e.Key).ToList();
			Assert.Contains("resources/resourcedictionary.baml", keys);
			var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			while (!Directory.Exists(Path.Combine(dir.FullName, "BelvoNor")))
				dir = dir.Parent;
			var assets = File.ReadAllText(Path.Combine(dir.FullName, "BelvoNor", "src", "Resources", "Assets.cs"));
			var paths = Regex.Matches(assets, "\"/(Resources/Assets/[^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value.ToLowerInvariant()).ToList();
			Assert.Equal(22, paths.Count);
			Assert.All(paths, p => Assert.Contains(p, keys));

			// The brushes looked up by key are in the compiled dictionary.
			var stream = (Stream)new ResourceManager("BelvoNor.g", typeof(ThisAddIn).Assembly).GetObject("resources/resourcedictionary.baml");
			var baml = new StreamReader(stream, System.Text.Encoding.UTF8).ReadToEnd();
			var src = Path.Combine(dir.FullName, "BelvoNor", "src");
			var brushes = Regex.Matches(File.ReadAllText(Path.Combine(src, "Resources", "ZoominBrushes.cs")) + File.ReadAllText(Path.Combine(src, "Controls", "ZoominNotificationControl.xaml.cs")),
				"(?:LoadResourceBrush|FindResource)\\(\"(\\w+)\"\\)").Cast<Match>().Select(m => m.Groups[1].Value).Distinct().ToList();
			Assert.Equal(19, brushes.Count);
			Assert.All(brushes, b => Assert.Contains(b, baml));
		}
	}
}
