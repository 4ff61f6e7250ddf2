using System;
using System.Collections.Generic;

namespace Vallenex.Core.Common.Model
{
    /// <summary>
    /// This enum defines stack visibility in priority flow mode.
    /// </summary>
    [Flags]
    public enum StackVisibility 
    {
        /// <summary>
        /// Stack is not visible
        /// </summary>
        None = 0,
        /// <summary>
        /// Stack is concerned by Priority Box
        /// </summary>
        PriorityBox = 1 << 0,
        /// <summary>
        /// Stack is concerned by Done Box
        /// </summary>
        DoneBox = 1 << 1,
        /// <summary>
        /// Stack is concerned by Think Box
        /// </summary>
        ThinkBox = 1 << 2,
        /// <summary>
        /// Stack is concerned by Other Box
        /// </summary>
        OtherBox = 1 << 3,

        Invisible = None,
        Normal = PriorityBox,
        Coming = ThinkBox,
        Classic = PriorityBox | ThinkBox | DoneBox,
        DefaultFlags = Classic
    }
}
