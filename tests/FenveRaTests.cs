using System;
using System.Reflection;
using System.Runtime.Serialization;
using FenveRa;
using FenveRa.Extensions;
using Xunit;

namespace Tests
{
    public class FenveRaTests
    {
        public class TestForm : OBDELIXOlForm
        {
        }

        private static OBDELIXOlExplorerArguments ExplorerArgs(string fullFolderName, int defaultItemType)
        {
            // The constructor asks Outlook and Win32 for the window; the tests set only the folder.
            var args = (OBDELIXOlExplorerArguments)FormatterServices.GetUninitializedObject(typeof(OBDELIXOlExplorerArguments));
            typeof(OBDELIXOlExplorerArguments).GetField("fullFolderName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(args, fullFolderName);
            typeof(OBDELIXOlExplorerArguments).GetField("folderDefaultItemType", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(args, defaultItemType);
            return args;
        }

        [Fact]
        public void ManagerErrorsReachOnErrorSubscribersWhileRegionStateIsLocked()
        {
            using (var manager = new FenveRaManager())
            {
                Exception seen = null;
                bool lockedInHandler = false;
                manager.OnError += (sender, args) =>
                {
                    seen = args.Exception;
                    lockedInHandler = RegionStateGuard.Instance.IsLock;
                    args.Handled = true;
                };
                var error = new InvalidOperationException("boom");

                manager.ProcessError(error, this, "test");

                Assert.Same(error, seen);
                Assert.True(lockedInHandler);
                Assert.False(RegionStateGuard.Instance.IsLock);
            }
        }

        [Fact]
        public void FolderSwitchRaisesBothEventsAndHandlerErrorsGoToOnError()
        {
            FenveRaManager.State.Restore();
            // Errors go to the manager that was created first in the process; this test's manager must be that one.
            ExceptionManager.Instance = null;
            using (var manager = new FenveRaManager())
            {
                var order = new System.Collections.Generic.List<string>();
                Exception reported = null;
                manager.OBDELIXFolderSwitch += (s, a) => { order.Add("switch"); throw new InvalidOperationException("handler"); };
                manager.OBDELIXFolderSwitchEx += (s, a) => order.Add("switchEx");
                manager.OnError += (s, a) => { reported = a.Exception; a.Handled = true; };
                FenveRaManager.State.OutlookNewExplorerJustNowOccured = true;

                manager.DoExplorerFolderSwitch(ExplorerArgs("Inbox", 0));

                Assert.Equal(new[] { "switch", "switchEx" }, order);
                Assert.Equal("handler", reported.Message);
                Assert.False(FenveRaManager.State.OutlookNewExplorerJustNowOccured);
            }
        }

        [Fact]
        public void FolderAndViewSwitchesAreSkippedWhileShuttingDownOrSwitching()
        {
            FenveRaManager.State.Restore();
            using (var manager = new FenveRaManager())
            {
                int raised = 0;
                manager.OBDELIXFolderSwitchEx += (s, a) => raised++;
                FenveRaManager.State.isShutdown = true;
                manager.DoExplorerFolderSwitch(ExplorerArgs("Inbox", 0));
                Assert.Equal(0, raised);

                FenveRaManager.State.isShutdown = false;
                FenveRaManager.State.BeforeFolderSwitchJustNowOccuredAndNeedSkipViewSwitch = true;
                FenveRaManager.State.BeforeViewSwitchJustNowOccured = true;
                manager.DoExplorerViewSwitch(ExplorerArgs("Inbox", 0));
                Assert.True(FenveRaManager.State.BeforeViewSwitchJustNowOccured);
            }
            FenveRaManager.State.Restore();
        }

        [Fact]
        public void ItemMatchesFolderByWildcardNameListOrItemType()
        {
            var item = new OBDELIXOlFormsCollectionItem { FormClassName = "Tests.Form", ExplorerLayout = OBDELIXOlExplorerLayout.BottomNavigationPane };

            Assert.False(item.CorrespondExplorerContext(ExplorerArgs(@"\\Mailbox\Inbox", 0)));
            item.FolderName = @"\\mailbox\inbox\";
            Assert.True(item.CorrespondExplorerContext(ExplorerArgs(@"Mailbox\Inbox", 0)));
            item.FolderName = string.Empty;
            item.FolderNames.Add(@"\Mailbox\Tasks");
            Assert.True(item.CorrespondExplorerContext(ExplorerArgs(@"Mailbox\Tasks", 3)));
            item.ExplorerItemTypes = OBDELIXOlExplorerItemTypes.olContactItem;
            Assert.True(item.CorrespondExplorerContext(ExplorerArgs(@"Mailbox\Contacts", 2)));
            item.FolderName = "*";
            Assert.True(item.CorrespondExplorerContext(ExplorerArgs(@"Mailbox\Anything", 5)));

            item.Enabled = false;
            Assert.False(item.CorrespondExplorerContext(ExplorerArgs(@"Mailbox\Anything", 5)));
            item.Enabled = true;
            item.FormClassName = " ";
            Assert.False(item.CorrespondExplorerContext(ExplorerArgs(@"Mailbox\Anything", 5)));
        }

        [Fact]
        public void ItemCreatesFormsOnlyWhenNotCancelled()
        {
            using (var item = new OBDELIXOlFormsCollectionItem { FormClassName = "Tests.Form" })
            {
                Assert.Null(item.GetForm(true, typeof(TestForm)));
                Assert.Equal(0, item.FormInstanceCount);

                OBDELIXOlForm form = item.GetForm(false, typeof(TestForm));

                Assert.IsType<TestForm>(form);
                Assert.Same(item, form.Item);
                Assert.Same(form, item.FormInstances(0));
            }
        }

        [Fact]
        public void FormClassChosenByHandlerMustDeriveFromOBDELIXOlForm()
        {
            using (var inspectorArgs = (OBDELIXOlInspectorArguments)FormatterServices.GetUninitializedObject(typeof(OBDELIXOlInspectorArguments)))
            using (var e = new BeforeFormInstanceCreateEventArgs(new OBDELIXOlFormsCollectionItem(), inspectorArgs))
            {
                e.FormClassType = typeof(TestForm);
                Assert.Equal(typeof(TestForm), e.FormClassType);
                Assert.Throws<Exception>(() => e.FormClassType = typeof(OBDELIXOlForm));
                Assert.Throws<Exception>(() => e.FormClassType = typeof(string));
                Assert.Equal(typeof(TestForm), e.FormClassType);
            }
        }

        [Fact]
        public void LayoutConversionsMapRegionsAndRejectNonDockLayouts()
        {
            Assert.Equal(OBDELIXOlInspectorAllowedDropRegions.InspectorRegion, FenveRaManager.ConvertLayoutToAllowedDropRegion(OBDELIXOlInspectorLayout.InspectorRegion));
            Assert.Equal(OBDELIXOlInspectorAllowedDropRegions.Unknown, FenveRaManager.ConvertLayoutToAllowedDropRegion(OBDELIXOlInspectorLayout.CompleteReplacement));
            Assert.Equal(ObdelixDockPosition.dockTop, FenveRaManager.ConvertOBDELIXOlExplorerLayoutToObdelixDockPosition(OBDELIXOlExplorerLayout.DockTop));
            Assert.Equal(OBDELIXOlExplorerLayout.DockTop, FenveRaManager.ConvertObdelixDockPositionToOBDELIXOlExplorerLayout(ObdelixDockPosition.dockTop));
            Assert.Throws<Exception>(() => FenveRaManager.ConvertOBDELIXOlExplorerLayoutToObdelixDockPosition(OBDELIXOlExplorerLayout.ReadingPane));
        }

        class HostWatch : HostHandleWatchObject
        {
            public Action Run;
            public int Runs;

            public HostWatch(int host) { hostHandle = (IntPtr)host; }

            protected override void DoExecute(int Message) { Runs++; if (Run != null) Run(); }
        }

        [Fact]
        public void AWatchObjectDeletedDuringATickGoesAfterItAndTheOthersStillRun()
        {
            var engine = new WatchEngine(IntPtr.Zero);
            var first = new HostWatch(1);
            var second = new HostWatch(2);
            // The explorer closes on another thread while the first object runs.
            var closing = new System.Threading.Thread(() => engine.DeleteByHostHandle((IntPtr)1));
            first.Run = () => { closing.Start(); closing.Join(500); };
            engine.Add(first);
            engine.Add(second);

            typeof(WatchEngine).GetMethod("Execute", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(engine, new object[] { null });
            closing.Join();

            Assert.Equal(1, second.Runs);
            Assert.Equal(1, engine.Count);
        }
    }
}
