/*
 * Finds the inspector window of an appointment item under a host window, with one override for
 * each Outlook release from 2000 to 2013. Each override walks a fixed chain of child window class
 * names (AfxWnd, AfxWndA or AfxWndW). The constructors only pass the host version and the social
 * connector flag to the base class, and only the 2007 override reads that flag. Every override
 * splits on the search condition. OnlyName goes to FindChildWindowV with both trailing flags
 * false, and any other condition goes to InternalFindChildWindow with that condition. In a
 * two-level search, the handle found first becomes the parent of the second search.
 */
using System;

using FenveRa.Extensions;


namespace FenveRa
{
    /// <summary>
    /// 予定表アイテムの Inspector ウィンドウを検索するクラスです。
    /// </summary>
    /// <remarks>
    /// このクラスは CommandBarEx のプロパティ用の補助クラスで、
    /// CommandBarEx 内からのみ使用できます。
    /// </remarks>

    internal class AppointmentInspectorFinder : FindOutlookWindowObject
    {
        /// <summary>
        /// ある Outlook のボタンウィンドウの親インスペクタウィンドウを検索するクラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="hostVersion">親ウィンドウの Outlook のバージョンを指定します。</param>
        /// <param name="socialConnectorAddinConnected">
        /// ソーシャルコネクタアドインが有効かどうかを指定します。
        /// </param>

        public AppointmentInspectorFinder(OBDELIXHostVersion hostVersion, bool socialConnectorAddinConnected)
            : base(hostVersion, socialConnectorAddinConnected)
        {
        }


        /// <summary>
        /// ある Outlook のボタンウィンドウの親インスペクタウィンドウを検索するクラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="hostVersion">親ウィンドウの Outlook のバージョンを指定します。</param>

        public AppointmentInspectorFinder(OBDELIXHostVersion hostVersion)
            : base(hostVersion)
        {
        }

        // Standard Outlook 2000 Inspector
        //  AfxWnd
        // Standard Outlook 2002 Inspector
        //  AfxWndA
        // Standard Outlook 2003 Inspector IR_MEETING
        //  AfxWndW
        //  AfxWndW  (SocialConnectorAddinが有効ならこちらも走査)
        //  AfxWndW
        // Standard Outlook 2007 Inspector IR_MEETING
        //  AfxWndW (SocialConnectorAddinが有効ならこちらも走査)
        //  AfxWndW
        //  AfxWndW
        //  AfxWndW
        // Standard Outlook 2010 Inspector IR_MEETING
        //  AfxWndW
        //  AfxWndW
        //  AfxWndW

        /// <summary>
        /// Outlook 2000 の Appointment アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2000(IntPtr HostHandle, FindWindowCondition condition)
        {
            // Only the name-based search is supported for Outlook 2000. Every other condition
            // falls to the else branch and yields IntPtr.Zero without looking at any window.
            if (condition == FindWindowCondition.OnlyName)
            {
                // Only the class name AfxWnd is given for the match. The two other strings are
                // empty.
                IntPtr hWnd = FindChildWindowV(HostHandle, String.Empty, "AfxWnd",
                    String.Empty, false, false);

                return hWnd;
            }
            else
            {
                // IntPtr.Zero is the result here for every condition other than OnlyName, so a
                // condition-based search finds no inspector on this release.
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Outlook 2002 の Appointment アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2002(IntPtr HostHandle, FindWindowCondition condition)
        {
            // This has the same shape as the 2000 override, but the inspector class is AfxWndA,
            // matching the hierarchy listed above.
            if (condition == FindWindowCondition.OnlyName)
            {
                // This is one AfxWndA child directly under the host, with both trailing flags
                // false.
                IntPtr hWnd = FindChildWindowV(HostHandle, String.Empty, "AfxWndA",
                    String.Empty, false, false);

                return hWnd;
            }
            else
            {
                // Any condition other than OnlyName also yields IntPtr.Zero on this release.
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Outlook 2003 の Appointment アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2003(IntPtr HostHandle, FindWindowCondition condition)
        {
            // From 2003 on, non-name conditions are served too. Both branches look for a single
            // AfxWndW child directly under the host.
            if (condition == FindWindowCondition.OnlyName)
            {
                IntPtr hWnd = FindChildWindowV(HostHandle, String.Empty, "AfxWndW",
                    String.Empty, false, false);

                return hWnd;
            }
            else
            {
                // The caller's condition is handed to InternalFindChildWindow unchanged, so it is
                // checked against this one AfxWndW child.
                IntPtr hWnd = InternalFindChildWindow(HostHandle, String.Empty, "AfxWndW",
                    String.Empty, false, condition);

                return hWnd;
            }
        }

        /// <summary>
        /// Outlook 2007 の Appointment アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2007(IntPtr HostHandle, FindWindowCondition condition)
        {
            // The social connector flag set at construction decides the depth of the search: two
            // AfxWndW levels when it is true, one level when it is false.
            if (SocialConnectorAddinConnected)
            {
                if (condition == FindWindowCondition.OnlyName)
                {
                    // The first level is the AfxWndW directly under the host. It is used only as
                    // the parent of the next search.
                    IntPtr hObject = FindChildWindowV(HostHandle, String.Empty, "AfxWndW",
                        String.Empty, false, false);

                    // The second level is the AfxWndW under the first result. This inner handle,
                    // not the outer one, is returned.
                    IntPtr hWnd = FindChildWindowV(hObject, "", "AfxWndW",
                        "", false, false);

                    return hWnd;
                }
                else
                {
                    // The outer AfxWndW is matched with AnyVisibleState rather than the caller's
                    // condition, so the caller's condition is not applied to this container.
                    IntPtr hObject = InternalFindChildWindow(HostHandle, String.Empty, "AfxWndW",
                        String.Empty, false, FindWindowCondition.AnyVisibleState);

                    // Only this inner lookup receives the caller's condition. Its parent is
                    // whatever the outer lookup returned.
                    IntPtr hWnd = InternalFindChildWindow(hObject, "", "AfxWndW",
                        "", false, condition);

                    return hWnd;
                }
            }
            else
            {
                // Without the add-in, the 2007 inspector is searched as a single AfxWndW under the
                // host, as in the 2003 override.
                if (condition == FindWindowCondition.OnlyName)
                {
                    IntPtr hWnd = FindChildWindowV(HostHandle, String.Empty, "AfxWndW",
                        String.Empty, false, false);

                    return hWnd;
                }
                else
                {
                    // This is the same single-level search with the caller's condition.
                    IntPtr hWnd = InternalFindChildWindow(HostHandle, String.Empty, "AfxWndW",
                        String.Empty, false, condition);

                    return hWnd;
                }
            }
        }

        /// <summary>
        /// Outlook 2010 の Appointment アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2010(IntPtr HostHandle, FindWindowCondition condition)
        {
            // Outlook 2010 always searches two AfxWndW levels, whatever the add-in flag holds.
            if (condition == FindWindowCondition.OnlyName)
            {
                // Outlook 2010 の場合、FindWindowCondition.OnlyName は使用できない
                IntPtr hObject = FindChildWindowV(HostHandle, String.Empty, "AfxWndW",
                    String.Empty, false, false);

                // The first AfxWndW found becomes the parent here, and its AfxWndW child is the
                // result.
                IntPtr hWnd = FindChildWindowV(hObject, String.Empty, "AfxWndW",
                    String.Empty, false, false);

                return hWnd;
            }
            else
            {
                // As in the 2007 add-in case, the outer AfxWndW is matched with AnyVisibleState.
                IntPtr hObject = InternalFindChildWindow(HostHandle, String.Empty, "AfxWndW",
                    String.Empty, false, FindWindowCondition.AnyVisibleState);

                // The caller's condition is checked only against the inner AfxWndW.
                IntPtr hWnd = InternalFindChildWindow(hObject, String.Empty, "AfxWndW",
                    String.Empty, false, condition);

                return hWnd;
            }
        }

        /// <summary>
        /// Outlook 2013 の Appointment アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2013(IntPtr HostHandle, FindWindowCondition condition)
        {
            // Outlook 2013 goes back to a single AfxWndW level under the host and returns the
            // helper's result directly.
            if (condition == FindWindowCondition.OnlyName)
            {
                // Outlook 2013 の場合、FindWindowCondition.OnlyName は使用できない
                return FindChildWindowV(HostHandle, String.Empty, "AfxWndW",
                    String.Empty, false, false);
            }
            else
            {
                // The caller's condition applies to that single AfxWndW child.
                return InternalFindChildWindow(HostHandle, String.Empty, "AfxWndW",
                    String.Empty, false, condition);
            }
        }
    }
}
