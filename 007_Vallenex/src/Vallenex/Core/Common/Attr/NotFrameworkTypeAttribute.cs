using System;

namespace Vallenex.Core.Common.Attr
{
    /// <summary>
    /// Marks a type as plumbing of the add-in rather than part of its model.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, Inherited = false)]
    public sealed class NotFrameworkTypeAttribute : Attribute
    {
    }
}
