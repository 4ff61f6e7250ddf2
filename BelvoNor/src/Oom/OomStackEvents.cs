/*
 * Four stack event types (deleted, updated, created and loaded) that add nothing beyond their
 * type. Their distinct types matter because OomEventDispatcher selects a handler by an event's
 * exact runtime type.
 */
using BelvoNor.Model;

namespace BelvoNor.Oom
{
    #region Types

    public class OomStackDeletedEvent : OomStackEvent
    {
        #region Constructors

        public OomStackDeletedEvent(OomObject source) : base(source)
        { }

        #endregion
    }

    public class OomStackUpdatedEvent : OomStackEvent
    {
        #region Constructors

        public OomStackUpdatedEvent(OomObject source) : base(source)
        { }

        #endregion
    }

    public class OomStackCreatedEvent : OomStackEvent
    {
        #region Constructors

        public OomStackCreatedEvent(OomObject source) : base(source)
        { }

        #endregion
    }

    public class OomStackLoadedEvent : OomStackEvent
    {
        #region Constructors
        public OomStackLoadedEvent(OomObject source) : base(source)
        { }

        #endregion
    }

    #endregion
}
