/*
 * Events that carry a list of ZoominStack objects. The list starts empty so handlers can add to
 * it, and OomStackNeededEvent is the same event under its own type.
 */
using System.Collections.Generic;
using BelvoNor.Model;

namespace BelvoNor.Oom
{
    public class OomStackEvent : OomEvent
    {
        public OomStackEvent(OomObject source)
            : base(source)
        {
            Stacks = new List<ZoominStack>();
        }
        public List<ZoominStack> Stacks { get; set; }
    }
    public class OomStackNeededEvent : OomStackEvent
    {
        public OomStackNeededEvent(OomObject source) 
            : base(source)
        {
        }
    }
}
