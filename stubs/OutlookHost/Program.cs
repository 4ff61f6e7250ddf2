// Stand-in for Outlook as the add-in's host: it builds an in-memory Outlook (stubs/NetOffice) with a cached
// Exchange account, its store, an Inbox with a few mails and the store's Sent Items, and an explorer on the
// Inbox; then it does what Outlook does with the add-in: creates ThisAddIn, connects it, asks for its ribbon,
// loads the ribbon, hands over the task pane factory, runs the dispatcher of the add-in's thread (where
// OnConnection posts ZoominStartup), delivers a new mail there and disconnects. Like Outlook, it reports
// what an add-in call throws and goes on.
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using BelvoNor;
using NetOffice.OfficeApi;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using NetOffice.Tools;

namespace Stubs.OutlookHost
{
	static class Program
	{
		static void Main()
		{
			var outlook = new Application();
			var store = new Store("dana@example.com") { ExchangeStoreType = OlExchangeStoreType.olPrimaryExchangeMailbox };
			outlook.Session.Stores.Add(store);
			outlook.Session.Accounts.Add(new Account
			{
				AccountType = OlAccountType.olExchange, DisplayName = "dana@example.com", UserName = "Dana Reyes",
				SmtpAddress = "dana@example.com", DeliveryStore = store, ExchangeConnectionMode = OlExchangeConnectionMode.olCachedConnectedFull,
				ExchangeMailboxServerName = "mail.example.com", ExchangeMailboxServerVersion = "15.1.2507.6"
			});
			var inbox = store.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
			Deliver(inbox, "lee@example.com", "Quarterly figures");
			Deliver(inbox, "sam@example.org", "Lunch on Friday?");
			Deliver(inbox, "lee@example.com", "Build server is down");
			outlook.Explorers.Add(inbox, 0);

			var addin = new ThisAddIn();
			Array custom = new object[0];
			Call("OnConnection", () => ((IDTExtensibility2)addin).OnConnection(outlook, ext_ConnectMode.ext_cm_Startup, addin, ref custom));
			Call("GetCustomUI", () => Console.WriteLine(((IRibbonExtensibility)addin).GetCustomUI("Microsoft.Outlook.Explorer").Length + " characters of ribbon XML"));
			Call("Ribbon_Load", () => addin.Ribbon_Load(new RibbonUI()));
			Call("CTPFactoryAvailable", () => ((ICustomTaskPaneConsumer)addin).CTPFactoryAvailable(null)); // no task panes here

			var dispatcher = Dispatcher.CurrentDispatcher;
			var frame = new DispatcherFrame();
			Task.Delay(3000).ContinueWith(t => dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => Call("new mail", () => Deliver(inbox, "sam@example.org", "Contract draft")))));
			Task.Delay(6000).ContinueWith(t => dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => frame.Continue = false)));
			Dispatcher.PushFrame(frame);

			Call("OnDisconnection", () => ((IDTExtensibility2)addin).OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom));
		}

		static void Deliver(MAPIFolder inbox, string from, string subject)
		{
			var mail = (MailItem)inbox.Items.Add(OlItemType.olMailItem);
			mail.Subject = subject;
			mail.Body = subject + ".";
			mail.UnRead = true;
			mail.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x0C1F001F", from);
			mail.Save();
		}

		static void Call(string name, Action call)
		{
			try { call(); Console.WriteLine(name + ": done"); }
			catch (Exception ex) { Console.WriteLine(name + ": " + ex.GetType().Name + ": " + ex.Message); }
		}

		class RibbonUI : IRibbonUI
		{
			public void InvalidateControl(string ControlID) => Console.WriteLine("ribbon: invalidate " + ControlID);
		}
	}
}
