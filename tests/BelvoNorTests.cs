using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Threading;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using BelvoNor;
using BelvoNor.Model;
using BelvoNor.Oom;
using BelvoNor.Views;
using Bratatra.Core.Analytics;
using Vallenex.Business.Mail;
using Vallenex.Core;
using Vallenex.Core.Common.Model;
using Stubs.LicenseService;
using BigramService;
using QuadaNia.Summarizer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The add-in (011) on the NetOffice stand-in, with the refusing licence server stand-in. The
    /// add-in is process-wide (Globals), so these tests share one class and run one after another.
    /// </summary>
    [Collection("Lower parts")]
    public class BelvoNorTests : IDisposable
    {
        /// <summary>
        /// The add-in thread: posted work is run by Pump, which also runs the WPF dispatcher the
        /// add-in's foreground work ticks on.
        /// </summary>
        class AddinThread : SynchronizationContext
        {
            readonly Queue<KeyValuePair<SendOrPostCallback, object>> _posted = new Queue<KeyValuePair<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (_posted) _posted.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                d(state);
            }

            public bool PumpUntil(Func<bool> done, int timeoutMs)
            {
                var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                while (!done() && DateTime.UtcNow < end)
                {
                    KeyValuePair<SendOrPostCallback, object>? next = null;
                    lock (_posted) if (_posted.Count > 0) next = _posted.Dequeue();
                    if (next != null)
                    {
                        next.Value.Key(next.Value.Value);
                        continue;
                    }
                    var frame = new DispatcherFrame();
                    var slice = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(20) };
                    slice.Tick += (s, e) => { slice.Stop(); frame.Continue = false; };
                    slice.Start();
                    Dispatcher.PushFrame(frame);
                }
                return done();
            }
        }

        readonly AddinThread _thread = new AddinThread();
        readonly Application _outlook = new Application();
        readonly LicenseServiceHost _licenceServer;
        readonly string _analyticsUrl = GoogleAnalyticsEngine.EndPointURL;
        ThisAddIn _addin;

        public BelvoNorTests()
        {
            SynchronizationContext.SetSynchronizationContext(_thread);
            GoogleAnalyticsEngine.EndPointURL = "http://127.0.0.1:" + FreePort() + "/collect";
            _licenceServer = new LicenseServiceHost(FreePort(), "LicenseServer/LicenseService.svc");
            ZoominSettings.RootKey.SetValue("LicenseServer", _licenceServer.Url);
            ZoominSettings.RootKey.DeleteValue("ZoominAccountID", false);
            ZoominSettings.SetCredentials("bob@acme.test", "secret");
        }

        public void Dispose()
        {
            if (_addin != null)
            {
                Array custom = new object[0];
                ((NetOffice.Tools.IDTExtensibility2)_addin).OnDisconnection(NetOffice.Tools.ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            }
            _licenceServer.Dispose();
            GoogleAnalyticsEngine.EndPointURL = _analyticsUrl;
            SynchronizationContext.SetSynchronizationContext(null);
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        Account AddAccount(string smtp, OlExchangeConnectionMode mode)
        {
            var store = new Store(smtp);
            _outlook.Session.Stores.Add(store);
            var account = new Account
            {
                AccountType = OlAccountType.olExchange, DisplayName = smtp, UserName = smtp, SmtpAddress = smtp, DeliveryStore = store,
                ExchangeConnectionMode = mode, ExchangeMailboxServerName = "ex1", ExchangeMailboxServerVersion = "14.3.123.4"
            };
            _outlook.Session.Accounts.Add(account);
            return account;
        }

        MailItem AddMail(MAPIFolder folder, string subject, string body, string from, params string[] to)
        {
            var mail = (MailItem)folder.Items.Add(OlItemType.olMailItem);
            mail.Subject = subject;
            mail.Body = body;
            foreach (var address in to)
                mail.Recipients.Add(address);
            if (from != null)
            {
                string id = _outlook.Session.CreateRecipient(from).AddressEntry.ID;
                var entryid = Enumerable.Range(0, id.Length / 2).Select(i => Convert.ToByte(id.Substring(i * 2, 2), 16)).ToArray();
                mail.PropertyAccessor.SetProperty(MAPIProperties.PR_SENDER_ENTRYID.GetPropertySpec<MAPIProptagPropertySpec>().PropertySpec, entryid);
            }
            mail.Save();
            return mail;
        }

        static IEnumerable<MailItem> Mails(MAPIFolder folder)
        {
            for (int i = 1; i <= folder.Items.Count; i++)
            {
                var mail = folder.Items[i] as MailItem;
                if (mail != null)
                    yield return mail;
            }
        }

        /// <summary>
        /// Outlook's start (OnConnection) also builds the WPF application, which Mono lacks, so the
        /// add-in is put where ThisAddIn_Startup leaves it (Outlook, add-in thread) and then starts
        /// as ZoominStartup does, with OomApplication.StartUsing.
        /// </summary>
        ZoominModel StartAddin()
        {
            _addin = new ThisAddIn();
            typeof(ThisAddIn).GetField("_outlookApplication", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, _outlook);
            typeof(ThisAddIn).GetField("_scntx", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_addin, _thread);
            typeof(ThisAddIn).GetField("_threadid", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_addin, Thread.CurrentThread.ManagedThreadId);
            Globals.ThisAddIn = _addin;
            Globals.AddinEnabled = true;
            _addin.FormsManager = FenveRa.FenveRaManager.CurrentInstance;
            _addin.OomApplication.StartUsing();
            return _addin.ZoominModel;
        }

        /// <summary>
        /// What a valid licence starts (OnLicenseCheckValidChanged): the account's stacks, mail
        /// search and folder loading.
        /// </summary>
        ZoominAccount StartBehindLicence(ZoominModel model)
        {
            _addin.GetOomAccount(model.ActiveAccount).StartUsing();
            return model.ActiveAccount;
        }

        [Theory]
        [InlineData(OlExchangeConnectionMode.olCachedConnectedFull)]
        [InlineData(OlExchangeConnectionMode.olCachedOffline)]
        public void AccountsLoadAndTheCachedExchangeAccountIsChosen(OlExchangeConnectionMode mode)
        {
            AddAccount("ann@acme.test", mode);

            var model = StartAddin();

            Assert.Equal("ann@acme.test", model.ActiveAccount.SmtpAddress);
            Assert.Equal("ann@acme.test", ZoominSettings.ZoominAccountID);
        }

        [Fact]
        public void AnAccountNotInCachedModeIsRefusedWithItsNotice()
        {
            AddAccount("ann@acme.test", OlExchangeConnectionMode.olNoExchange);

            var model = StartAddin();

            Assert.Single(model.Accounts);
            Assert.Null(model.ActiveAccount);
            Assert.Equal(BelvoNor.Properties.Resources.CachedBaseMessage, model.NotificationManager.Current.Text);
        }

        [Fact]
        public void ShutdownWithoutAChosenAccountRunsToItsLastStep()
        {
            AddAccount("ann@acme.test", OlExchangeConnectionMode.olNoExchange);
            StartAddin();
            // The log listener that ThisAddIn_Startup starts first and shutdown stops last.
            var outputlog = typeof(ThisAddIn).GetField("_outputlog", BindingFlags.NonPublic | BindingFlags.Instance);
            var listener = new Bratatra.Core.Log.OutputVLogListener(false, false);
            listener.StartListening();
            outputlog.SetValue(_addin, listener);
            var addin = _addin;
            _addin = null;

            Array custom = new object[0];
            ((NetOffice.Tools.IDTExtensibility2)addin).OnDisconnection(NetOffice.Tools.ext_DisconnectMode.ext_dm_HostShutdown, ref custom);

            Assert.Null(outputlog.GetValue(addin));
        }

        [Fact]
        public void TheLicenceCheckAgainstTheRefusingServerLeavesTheLicenceInvalidAndTheUIBlocked()
        {
            AddAccount("ann@acme.test", OlExchangeConnectionMode.olCachedConnectedFull);

            var model = StartAddin();

            Assert.True(_thread.PumpUntil(() => model.IsUIBlocked, 10000));
            Assert.Contains("Check bob@acme.test", _licenceServer.Requests);
            Assert.False(model.License.IsValid);
        }

        [Fact]
        public void BehindTheLicenceMailIsLoadedSummarizedEvaluatedAndSavedAndNewMailIsPickedUp()
        {
            var account = AddAccount("ann@acme.test", OlExchangeConnectionMode.olCachedConnectedFull);
            AddMail(account.DeliveryStore.GetDefaultFolder(OlDefaultFolders.olFolderSentMail), "Budget", "See the budget.", null, "carl@globex.test");
            var inbox = account.DeliveryStore.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            AddMail(inbox, "Quarterly budget review", "Hello Ann, the quarterly budget review moves to Friday. Please bring the revised budget figures.", "carl@globex.test", "ann@acme.test");

            var bigramService = new BigramServiceHost(FreePort(), "SecureBigramSvc/NltkWebService.svc");
            BigramExtractor.ServiceUrl = bigramService.Url;

            var zaccount = StartBehindLicence(StartAddin());
            Assert.True(_thread.PumpUntil(() => zaccount.EMails.Any(m => m.StackMembership.Any()), 15000));

            var carl = zaccount.Stacks.Single(s => s.FromText == "carl@globex.test");
            var email = zaccount.EMails.Single();
            Assert.Contains(carl.StackID, email.StackMembership);
            Assert.Contains(email, carl.PriorityEMails);
            Assert.True(_thread.PumpUntil(() =>
            {
                var saved = new ZoominGuidSet();
                return OomPropertyHelper.TryGetValue(Mails(inbox).Single().PropertyAccessor, MetadataProperty.WellKnownId.StackMembership.MAPIProperty, saved)
                    && saved.ContentEquals(email.StackMembership);
            }, 10000));
            // The bigrams of the mail's own text, saved once its summary is.
            var bigrams = new ZoominStringSet();
            Assert.True(_thread.PumpUntil(() => OomPropertyHelper.TryGetValue(Mails(inbox).Single().PropertyAccessor, MetadataProperty.WellKnownId.Bigrams.MAPIProperty, bigrams), 10000));
            Assert.Contains("budget review", bigrams.Strings);
            Assert.All(bigrams.Strings, b => Assert.Contains(b, Mails(inbox).Single().Body.ToLowerInvariant()));

            // With the bigram service down, the next batch still saves its summaries.
            bigramService.Dispose();
            AddMail(inbox, "Dinner", "Hi Ann, are we still on for dinner on Saturday evening?", "carl@globex.test", "ann@acme.test");
            Assert.True(_thread.PumpUntil(() => zaccount.EMails.Any(m => m.Subject == "Dinner" && m.StackMembership.Contains(carl.StackID)), 15000));
            var dinner = Mails(inbox).Single(m => m.Subject == "Dinner");
            Assert.True(_thread.PumpUntil(() => OomMailItem.LoadSummarizationResult(dinner) != null, 10000));
            Assert.False(OomPropertyHelper.TryGetValue(dinner.PropertyAccessor, MetadataProperty.WellKnownId.Bigrams.MAPIProperty, new ZoominStringSet()));
        }

        [Fact]
        public void FirstRunGeneratesStacksFromSentMailAndStacksFolderChangesReachTheModel()
        {
            var account = AddAccount("ann@acme.test", OlExchangeConnectionMode.olCachedConnectedFull);
            var sent = account.DeliveryStore.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
            AddMail(sent, "Budget", "See the budget.", null, "carl@globex.test");
            AddMail(sent, "Plan", "See the plan.", null, "carl@globex.test", "dora@initech.test");

            var zaccount = StartBehindLicence(StartAddin());
            Assert.True(_thread.PumpUntil(() => zaccount.Stacks.Count == 4, 10000));
            Assert.Equal(new[] { "carl@globex.test", "dora@initech.test", "globex.test", "initech.test" }, zaccount.Stacks.Select(s => s.FromText).OrderBy(t => t));

            var stacksFolder = _addin.GetOomAccount(zaccount).StacksFolder;
            var stack = new ZoominStack(Guid.NewGuid(), MessageFilterHelper.GenerateCompanyFilter(new SmtpAddress("eve@umbrella.test"))) { FromText = "Umbrella" };
            stacksFolder.CreateStack(stack);
            Assert.Equal("Umbrella", zaccount.Stacks[stack.StackID].FromText);

            ContactItem contact = null;
            for (int i = 1; i <= stacksFolder.Items.Count && contact == null; i++)
            {
                var item = stacksFolder.Items[i] as ContactItem;
                if (item != null && OomLegacyStackItem.LoadStackFromContact(item).StackID == stack.StackID)
                    contact = item;
            }
            var changed = OomLegacyStackItem.LoadStackFromContact(contact);
            changed.FromText = "Umbrella Corp";
            OomLegacyStackItem.SaveStackToContact(contact, changed);
            Assert.Equal("Umbrella Corp", zaccount.Stacks[stack.StackID].FromText);

            contact.Delete();
            Assert.False(zaccount.Stacks.Contains(stack.StackID));
        }

        [Fact]
        public void ASelectionMovedToThinkDoneAndBackToPriorityChangesEachMailsBox()
        {
            var account = AddAccount("ann@acme.test", OlExchangeConnectionMode.olCachedConnectedFull);
            var inbox = account.DeliveryStore.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            AddMail(inbox, "One", "First mail.", "carl@globex.test", "ann@acme.test");
            AddMail(inbox, "Two", "Second mail.", "carl@globex.test", "ann@acme.test");
            var zaccount = StartBehindLicence(StartAddin());
            Assert.True(_thread.PumpUntil(() => zaccount.EMails.Count == 2 && zaccount.IsLoaded, 15000));

            foreach (var box in new[] { ZoominBox.Think, ZoominBox.Done, ZoominBox.Priority })
            {
                var selection = new OomExplorerSelections();
                foreach (var mail in Mails(inbox))
                    selection.Add(mail);

                OomMailItem.ChangeMessageBox(selection, box);

                Assert.True(_thread.PumpUntil(() => zaccount.EMails.All(m => m.Box == box), 10000), "mails did not reach " + box);
            }
        }

        [Fact]
        public void FormsAreAllowedOnTheAddinsExplorersAndTheDashboardOnlyOnTheFirst()
        {
            var inbox = AddAccount("ann@acme.test", OlExchangeConnectionMode.olCachedConnectedFull).DeliveryStore.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            var first = _outlook.Explorers.Add(inbox, 0);
            StartAddin();
            var second = _outlook.Explorers.Add(inbox, 0);
            // 010 raises OnInitialize, which subscribes this handler, after its Win32 setup, which can't run here.
            var manager = _addin.FormsManager;
            manager.OBDELIXBeforeFormInstanceCreate += (FenveRa.FenveRaManager.BeforeFormInstanceCreate_EventHandler)Delegate.CreateDelegate(
                typeof(FenveRa.FenveRaManager.BeforeFormInstanceCreate_EventHandler), _addin, "FormsManager_OBDELIXBeforeFormInstanceCreate");
            var dashboard = DashboardViewHost.GetFormsCollectionItem();
            // AddStackForm.GetFormsCollectionItem's item (its class holds a WPF view, which Mono can't load).
            var addStack = new FenveRa.OBDELIXOlFormsCollectionItem { FormClassName = "BelvoNor.Views.AddStackForm", ExplorerLayout = FenveRa.OBDELIXOlExplorerLayout.BottomReadingPane };

            // As 010 asks before it creates a form on an explorer window.
            bool Allowed(Explorer explorer, FenveRa.OBDELIXOlFormsCollectionItem item)
            {
                var args = (FenveRa.OBDELIXOlExplorerArguments)FormatterServices.GetUninitializedObject(typeof(FenveRa.OBDELIXOlExplorerArguments));
                typeof(FenveRa.OBDELIXOlExplorerArguments).GetField("explorerObj", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(args, explorer.UnderlyingObject);
                using (var e = new FenveRa.BeforeFormInstanceCreateEventArgs(item, args))
                {
                    typeof(FenveRa.FenveRaManager).GetMethod("RaiseOBDELIXBeforeFormInstanceCreate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(manager, new object[] { e });
                    return !e.Cancel;
                }
            }

            Assert.True(Allowed(first, dashboard));
            Assert.True(Allowed(first, addStack));
            Assert.False(Allowed(second, dashboard));
            Assert.True(Allowed(second, addStack));
        }

        [Fact]
        public void SettingsStoreAndReadBackEncryptedCredentials()
        {
            ZoominSettings.SetCredentials("ann@acme.test", "s3cret!");

            Assert.Equal("ann@acme.test", ZoominSettings.AuthenticationEmail);
            Assert.Equal("s3cret!", ZoominSettings.AuthenticationPassword);
            var stored = ZoominSettings.CredentialKey.GetValueNames().Select(n => ZoominSettings.CredentialKey.GetValue(n) as string).ToList();
            Assert.DoesNotContain("ann@acme.test", stored);
            Assert.DoesNotContain("s3cret!", stored);
        }
    }
}
