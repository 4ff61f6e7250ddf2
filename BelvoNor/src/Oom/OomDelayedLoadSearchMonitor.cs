/*
 * Runs the LoadItemsContent callback when two flags are both set: the monitored search reports
 * Status Completed, and a caller has called SetReadyForLoad. Whichever flag arrives second
 * triggers the callback, so the two events may come in either order.
 */
using System;
using System.ComponentModel;
using Bratatra.Core.Helpers;

namespace BelvoNor.Oom
{
    public class OomDelayedLoadSearchMonitor : OomObject
    {
        public Action LoadItemsContent;

        protected OomDelayedLoadSearchMonitor(OomObject parent, OomSearch search)
            : base(parent)
        {
            Init();
            MonitorSearch(search);
        }

        protected OomDelayedLoadSearchMonitor(OomObject parent)
            : base(parent)
        {
            Init();
        }

        private void Init()
        {
            ReadyForLoad = false;
        }

        public string Name { get; set; }
        public bool ReadyForLoad { get; private set; }
        public bool SearchCompleted { get; private set; }

        public void MonitorSearch(OomSearch search)
        {
            search.PropertyChanged += HandleSearchPropertyChanged;
        }

        private void HandleSearchPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var search = sender as OomSearch;
            if (search != null)
            {
                // Only a Status change whose new value is Completed counts; other property
                // notifications, and senders that are not an OomSearch, are ignored.
                if ((PropertyHelper.IsProperty(args, () => search.Status))
                    && (search.Status == OomSearchStatus.Completed))
                {
                    SetSearchCompleted();
                }
            }
        }

        protected void SetSearchCompleted()
        {
            SearchCompleted = true;
            // Loads now only if SetReadyForLoad came first; otherwise SetReadyForLoad triggers the
            // load later. A null callback means nothing runs.
            if (ReadyForLoad)
            {
                if (LoadItemsContent != null)
                {
                    LoadItemsContent();
                }
            }
        }

        public void SetReadyForLoad()
        {
            ReadyForLoad = true;
            // If the search already completed, loading starts immediately; each repeated call
            // after both flags are set runs the callback again.
            if (SearchCompleted)
            {
                if (LoadItemsContent != null)
                {
                    LoadItemsContent();
                }
            }
        }
    }
}
