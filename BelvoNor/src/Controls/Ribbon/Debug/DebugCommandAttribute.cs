/*
 * Argument-free marker attribute that can be applied only to methods.
 */
using System;

namespace BelvoNor.Controls.Ribbon.Debug
{
    [AttributeUsage(AttributeTargets.Method)]
    public class DebugCommandAttribute : Attribute
    {
        public DebugCommandAttribute() { }
    }
}
