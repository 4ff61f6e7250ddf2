using System;

namespace FenveRa.Extensions
{
    public delegate void ShowChildWindow_EventHandler(IntPtr HostHandle, int ItemType);

    public delegate void NeedRefreshFolders_EventHandler(IntPtr ExplorerHandle);

    public delegate bool CustomCheckHandle(IntPtr Handle);
}
