/*
 * Wraps Outlook's inspectors, search results and stores. OomInspectors keeps an observable
 * collection of OomInspector wrappers keyed by InspectorID. Its StartUsing wraps every inspector
 * already open and then enables monitoring of OomInspectorCreateEvent, whose handler wraps each
 * inspector opened afterwards. Every new wrapper is added, started and announced by raising that
 * event. Incoming events pass through a local dispatcher before the base handling, and OomStores
 * keys stores by StoreID and wraps each as an OomStore.
 */
using System;
using System.Collections.Generic;
using NetOffice.OutlookApi;

using Bratatra.Core;
using Vallenex.Core.Common.Helper;
using Vallenex.Core.Common.Model;
using BelvoNor.Model;

namespace BelvoNor.Oom
{
    public class OomInspectorCollection : ObservableKeyedCollection<Guid, OomInspector>
    {
        protected override Guid GetKeyForItem(OomInspector item)
        {
            return item.InspectorID;
        }
    }

    public class OomInspectors : OomObjectWrapper<Inspectors>
    {
        private OomInspectorCollection _collection;
        private OomEventDispatcher _evtdisp;

        public OomInspectors(OomObject parent, Inspectors inspectors)
            : base(parent, inspectors)
        {
            // EnableMonitor removes this handler before adding it again, so enabling the monitor
            // does not stack a second subscription on top of this one.
            inspectors.NewInspectorEvent += new Inspectors_NewInspectorEventHandler(HandleNewInspector);
        }

        public Inspectors Inspectors
        {
            get { return WrappedObject; }
        }

        public OomInspectorCollection Collection
        {
            get { return _collection ?? (_collection = new OomInspectorCollection()); }
        }

        public OomEventDispatcher EventDispatcher
        {
            get
            {
                if (_evtdisp == null)
                    _evtdisp = new OomEventDispatcher();
                return _evtdisp;
            }
        }

        /// <summary>
        /// Searches linearly with InspectorEquals, since only the COM inspector is available and
        /// not its key. Returns null for a null inspector or when nothing matches.
        /// </summary>
        public OomInspector GetOomInspector(Inspector inspector)
        {
            if (inspector == null)
                return null;
            foreach (OomInspector oomInspector in Collection)
            {
                if (oomInspector.InspectorEquals(inspector))
                    return oomInspector;
            }
            return null;
        }

        protected override bool HandleOomEvent(OomEvent evt)
        {
            // Returns false as soon as the dispatcher refuses the event; otherwise the base
            // handling decides.
            if (!EventDispatcher.DispatchEvent(evt))
                return false;
            return base.HandleOomEvent(evt);
        }

        public override void StartUsing()
        {
            // Wraps the inspectors that are already open before monitoring starts. Inspectors
            // opened afterwards arrive through HandleNewInspector.
            foreach (Inspector inspector in Inspectors)
            {
                CreateOomInspector(inspector);
            }
            StartMonitor(typeof(OomInspectorCreateEvent));
            base.StartUsing();
        }

        /// <summary>
        /// The wrapper is added to Collection and started before the create event is raised, so
        /// handlers of that event can already find it through GetOomInspector.
        /// </summary>
        private OomInspector CreateOomInspector(Inspector inspector)
        {
            OomInspector oom = new OomInspector(this, inspector);
            Collection.Add(oom);
            oom.StartUsing();
            OomInspectorCreateEvent ev = new OomInspectorCreateEvent(oom);
            RaiseOomEvent(ev);
            return oom;
        }

        public override IEnumerable<Type> EnumEventMonitors()
        {
            // Puts the create event ahead of the event types the base reports.
            yield return typeof(OomInspectorCreateEvent);
            foreach (Type evttype in base.EnumEventMonitors())
            {
                yield return evttype;
            }
        }

        /// <summary>
        /// Handles only OomInspectorCreateEvent and returns true for it; every other type goes to
        /// the base.
        /// </summary>
        protected override bool EnableMonitor(Type evttype, bool enable)
        {
            Inspectors inspectors = Inspectors;
            if (evttype == typeof(OomInspectorCreateEvent))
            {
                if (enable)
                {
                    inspectors.NewInspectorEvent -= new Inspectors_NewInspectorEventHandler(HandleNewInspector);
                    inspectors.NewInspectorEvent += new Inspectors_NewInspectorEventHandler(HandleNewInspector);
                }
                else
                    inspectors.NewInspectorEvent -= new Inspectors_NewInspectorEventHandler(HandleNewInspector);
                return true;
            }
            return base.EnableMonitor(evttype, enable);
        }

        private void HandleNewInspector(_Inspector inspector)
        {
            // Outlook passes the raw _Inspector interface, which is wrapped in a NetOffice
            // Inspector before it becomes an OomInspector.
            CreateOomInspector(new Inspector(inspector));
        }
    }

    public class OomSearchResults : OomObjectWrapper<Results>
    {
        public OomSearchResults(OomObject parent, Results result)
            : base(parent, result)
        {
        }

        public Results Results
        {
            get { return WrappedObject; }
        }
    }

    public class OomStores : OomKeyedCollectionWrapper<Stores, string, Store>
    {
        public OomStores(OomObject parent, Stores stores)
            : base(parent, stores)
        {
        }

        public Stores Stores
        {
            get { return WrappedObject; }
        }

        private void HandleStoreAdd(Store store)
        {
        }

        private void HandleBeforeStoreRemove(Store store, ref bool cancel)
        {                       
        }

        public override string GetKeyForItem(Store item)
        {
            return item.StoreID;
        }

        public override OomObjectWrapper<Store> CreateObjectWrapper(Store oom)
        {
            return new OomStore(this, oom);
        }

        /// <summary>
        /// Yields every store Outlook currently lists, as the starting content of the keyed
        /// wrapper.
        /// </summary>
        protected override IEnumerable<Store> EnumInitialContent()
        {
            foreach (Store store in Stores)
                yield return store;
        }
    }
}
