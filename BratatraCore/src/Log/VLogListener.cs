/*
 * Base for log listeners: it subscribes to the static VLog.LogEntryLogged event, passes each entry
 * through FilterEntry, and hands the entries that pass to LogEntry. StartListening and
 * StopListening add and remove the handler.
 */
using Bratatra.Core.Collection;
using Bratatra.Core.Helper;

namespace Bratatra.Core.Log
{
    public abstract class VLogListener
    {
        #region Abstracts
        protected abstract void LogEntry(VLogEntry entry);
        #endregion

        #region Accessor
        public VLogUserFilter UserFilters
        {
            get; set;
        }
        #endregion

        #region VLog Handling
        protected void HandleLogEntry(object sender, VLogEntry entry)
        {
            if (!FilterEntry(entry))
                return;

            LogEntry(entry);
        }
        #endregion

        #region Listen
        public virtual void StartListening()
        {
            // Each call adds another subscription, so calling it twice delivers each entry twice
            // until StopListening is called as often.
            VLog.LogEntryLogged += HandleLogEntry;
        }

        public virtual void StopListening()
        {
            VLog.LogEntryLogged -= HandleLogEntry;
        }
        #endregion

        #region Entry Handling
        /// <summary>
        /// With no user filters every entry passes; otherwise an entry passes only when UserFilters
        /// accepts it.
        /// </summary>
        protected virtual bool FilterEntry(VLogEntry entry)
        {
            if (UserFilters != null && !UserFilters.FilterEntry(entry))
                return false;

            return true;
        }
        #endregion
    }
}
