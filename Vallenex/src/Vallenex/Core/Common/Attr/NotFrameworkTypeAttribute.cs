using System;

namespace Vallenex.Core.Common.Attr
{
    /// <summary>
    /// Marks a type as plumbing of the add-in rather than part of its model.
    /// </summary>
    public sealed class NotFrameworkTypeAttribute : Attribute
    {
    }
}
