/*
 * Holds two small value structs: a rectangle given by its four edges and a pair of splitter depths
 * for the normal and collapsed states. The constructors only copy their arguments into the fields.
 */
namespace FenveRa.Extensions
{
    // OBDELIXRect
    // used internally by splitpane window to control layout and size
    internal struct OBDELIXRect
    {
        internal OBDELIXRect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
        internal int Left;
        internal int Top;
        internal int Right;
        internal int Bottom;
    }

    internal struct ObdelixSplitterDepth
    {
        /// <summary>
        /// Both depths are stored as given, with no check of their range or order.
        /// </summary>
        internal ObdelixSplitterDepth(int normal, int collapsed)
        {
            Normal = normal;
            Collapsed = collapsed;
        }
        internal int Normal;
        internal int Collapsed;
    }             
}
