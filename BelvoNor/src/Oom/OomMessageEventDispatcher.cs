/*
 * Routes events to one typed handler per exact event type. SetEventHandler wraps a handler in
 * OomEventInvoker and replaces any earlier handler for that type. DispatchEvent looks up the
 * event's runtime type and casts the event back before calling the handler. A handler registered
 * for a base type is not found for derived events, and an event with no handler counts as handled
 * and returns true.
 */
using System;
using System.Collections.Generic;
using Vallenex.Core.Common.Attr;

namespace BelvoNor.Oom
{
    #region Types

    [NotFrameworkType]
    public abstract class OomEventInvokerBase
    {
        public abstract bool Invoke(OomEvent evt);
    }

    [NotFrameworkType]
    public class OomEventInvoker<TOomEvent> : OomEventInvokerBase
        where TOomEvent : OomEvent
    {
        private OomEventHandler<TOomEvent> _handler = null;

        public OomEventInvoker(OomEventHandler<TOomEvent> handler)
        {
            _handler = handler;
        }

        public override bool Invoke(OomEvent evt)
        {
            // The cast cannot fail when called from DispatchEvent, because the lookup key is the
            // event's exact runtime type.
            return _handler((TOomEvent)evt);
        }
    }

    [NotFrameworkType]
    public class OomEventDispatcher
    {
        private Dictionary<Type, OomEventInvokerBase> _handlers = null;
        private Dictionary<Type, OomEventInvokerBase> Handlers
        {
            get { return _handlers ?? (_handlers = new Dictionary<Type, OomEventInvokerBase>()); }
        }

        public void SetEventHandler<TOomEvent>(OomEventHandler<TOomEvent> handler) where TOomEvent : OomEvent
        {
            Handlers[typeof(TOomEvent)] = new OomEventInvoker<TOomEvent>(handler);
        }

        public bool DispatchEvent(OomEvent evt)
        {
            OomEventInvokerBase handler;
            // The lookup matches GetType exactly, so registering for OomMailEvent does not catch
            // OomMailDeletedEvent.
            if (!Handlers.TryGetValue(evt.GetType(), out handler))
                return true;

            return handler.Invoke(evt);
        }
    }

    #endregion
}
