using System.Drawing;
using System.Runtime.InteropServices;

namespace FenveRa.Extensions
{
    /// <summary>
    /// The Word editor of a Word mail inspector, whose hide means Word replaced the window.
    /// </summary>
    internal enum OBDELIXWindowItem
    {
        OlWordEditor = (int)ObdelixItemType.OlWordMailInspector
    }

    /// <summary>
    /// Replies a window gives to a query message; a service form that exists answers 77.
    /// </summary>
    internal enum AvailableMessages
    {
        GetServiceFormVisibleState = 77
    }

    /// <summary>
    /// The caption a form writes into the caller's buffer for msgGetCaption.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct ObdelixCaption
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Text;
    }

    /// <summary>
    /// Header sent with msgSetDragItems: whether dragging is allowed and a packed array of Count
    /// ObdelixDragItemParams at ListItems.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ObdelixDragItemListHeader
    {
        public bool Allowed;
        public System.IntPtr ListItems;
        public int Count;
    }

    /// <summary>
    /// Office 2007 button highlight colours.
    /// </summary>
    internal static class OfficeColor
    {
        public static readonly Color cl2007StyleBtnSelectedBegin = Color.FromArgb(255, 213, 140);
        public static readonly Color cl2007StyleBtnFocusedBegin = Color.FromArgb(255, 244, 204);
    }
}
