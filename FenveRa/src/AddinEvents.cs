/*
 * Passes add-in lifecycle callbacks (initialize, startup complete, begin shutdown, finalize,
 * task-pane factory available) on to the matching Do methods of a single FenveRaManager held in a
 * field. Once Dispose clears that field, every handler quietly does nothing.
 */
using System;

namespace FenveRa
{
    /// <summary>Forwards add-in events to a <see cref="FenveRaManager"/>.</summary>
    internal class AddinEvents: IDisposable
    {
        #region Fields

        /// <summary>Object that handles the events.</summary>
        private FenveRaManager eventsHandler;

        #endregion

        #region Methods

        /// <summary>Initializes a new instance of the <see cref="AddinEvents"/> class.</summary>
        /// <param name="eventsHandler"><see cref="FenveRaManager"/> object that handles events</param>
        public AddinEvents(FenveRaManager eventsHandler)
        {
            this.eventsHandler = eventsHandler;
        }

        private void AddinInitialize(Object sender, EventArgs e)
        {
            // The null check covers both a manager passed in as null and any callback arriving
            // after Dispose. In those cases the event is dropped instead of throwing.
            if (eventsHandler != null)
                eventsHandler.DoAddinInitialize(sender, e);
        }

        private void AddinStartupComplete(Object sender, EventArgs e)
        {
            if (eventsHandler != null)
                eventsHandler.DoAddinStartupComplete(sender, e);
        }

        private void AddinFinalize(Object sender, EventArgs e)
        {
            if (eventsHandler != null)
                eventsHandler.DoAddinFinalize(sender, e);
        }

        private void AddinBeginShutdown(Object sender, EventArgs e)
        {
            if (eventsHandler != null)
                eventsHandler.DoAddinBeginShutdown(sender, e);
        }

        private void CTPFactoryAvailable(object ctpFactory)
        {
            if (this.eventsHandler != null)
                this.eventsHandler.DoCTPFactoryAvailable();
        }

        public void Dispose()
        {
            // Only the reference is released. The manager itself is not disposed here, so its
            // owner stays responsible for it.
            this.eventsHandler = null;
        }
        #endregion
    }
}
