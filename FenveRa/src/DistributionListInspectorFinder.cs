/*
 * Finds the inspector window of a distribution list item under a host window, with one override
 * for each Outlook release from 2000 to 2013. The social connector flag goes to the base class and
 * is not read here. Releases 2000 through 2007 search a single child of class AfxWnd, AfxWndA or
 * AfxWndW. Releases 2010 and 2013 search an outer AfxWndW and then an inner AfxWndW beneath it.
 * OnlyName takes FindChildWindowV with both trailing flags false, and other conditions take
 * InternalFindChildWindow. In the two-level searches, only the inner window is matched with the
 * caller's condition.
 */
using System;

using FenveRa.Extensions;

namespace FenveRa
{
    /// <summary>
    /// 配布リストアイテムの Inspector ウィンドウを検索するクラスです。
    /// </summary>
    /// <remarks>
    /// このクラスは CommandBarEx のプロパティ用の補助クラスで、
    /// CommandBarEx 内からのみ使用できます。
    /// </remarks>

    internal class DistributionListInspectorFinder : FindOutlookWindowObject
    {
        /// <summary>
        /// ある Outlook のボタンウィンドウの親インスペクタウィンドウを検索するクラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="hostVersion">親ウィンドウの Outlook のバージョンを指定します。</param>
        /// <param name="socialConnectorAddinConnected">
        /// ソーシャルコネクタアドインが有効かどうかを指定します。
        /// </param>

        public DistributionListInspectorFinder(OBDELIXHostVersion hostVersion, bool socialConnectorAddinConnected)
            : base(hostVersion, socialConnectorAddinConnected)
        {
        }

        /// <summary>
        /// ある Outlook のボタンウィンドウの親インスペクタウィンドウを検索するクラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="hostVersion">親ウィンドウの Outlook のバージョンを指定します。</param>

        public DistributionListInspectorFinder(OBDELIXHostVersion hostVersion)
            : base(hostVersion)
        {
        }

        // Outlook 2000 classes    : AfxWnd > AfxWnd
        // Outlook 2002 classes    : AfxWndA > AfxWndA
        // Outlook 2003 classes    : AfxWndW > AfxWndW
        // Outlook 2007 classes    : AfxWndW > AfxWndW > AfxWndW > AfxWndW
        // Outlook 2010 classes    : AfxWndW > AfxWndW
        // Outlook 2013 classes    : AfxWndW > AfxWndW

        /// <summary>
        /// Outlook 2000 の配布リストアイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2000(IntPtr HostHandle, FindWindowCondition condition)
        {
            // Outlook 2000 looks for one AfxWnd child under the host in both branches.
            if (condition == FindWindowCondition.OnlyName)
            {
                // Only the class name is given. The other two strings are empty and both flags are
                // false.
                IntPtr hWnd = FindChildWindowV(HostHandle, String.Empty, "AfxWnd",
                    String.Empty, false, false);

                return hWnd;
            }
            else
            {
                // The caller's condition applies to that single AfxWnd child.
                IntPtr hWnd = InternalFindChildWindow(HostHandle, String.Empty, "AfxWnd",
                    String.Empty, false, condition);

                return hWnd;
            }
        }

        /// <summary>
        /// Outlook 2002 の配布リストアイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2002(IntPtr HostHandle, FindWindowCondition condition)
        {
            // Outlook 2002 uses AfxWndA and is otherwise the same as 2000.
            if (condition == FindWindowCondition.OnlyName)
            {
                IntPtr hWnd = FindChildWindowV(HostHandle, String.Empty, "AfxWndA",
                    String.Empty, false, false);

                return hWnd;
            }
            else
            {
                // The caller's condition is applied to the single AfxWndA child.
                IntPtr hWnd = InternalFindChildWindow(HostHandle, String.Empty, "AfxWndA",
                    String.Empty, false, condition);

                return hWnd;
            }
        }

        /// <summary>
        /// Outlook 2003 の配布リストアイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2003(IntPtr HostHandle, FindWindowCondition condition)
        {
            // Outlook 2003 uses one AfxWndW level directly under the host.
            if (condition == FindWindowCondition.OnlyName)
            {
                IntPtr hWnd = FindChildWindowV(HostHandle, String.Empty, "AfxWndW",
                    String.Empty, false, false);

                return hWnd;
            }
            else
            {
                // The caller's condition is applied to that AfxWndW child.
                IntPtr hWnd = InternalFindChildWindow(HostHandle, String.Empty, "AfxWndW",
                    String.Empty, false, condition);

                return hWnd;
            }
        }

        /// <summary>
        /// Outlook 2007 の配布リストアイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2007(IntPtr HostHandle, FindWindowCondition condition)
        {
            // Outlook 2007 stops at the first AfxWndW under the host, exactly like 2003.
            if (condition == FindWindowCondition.OnlyName)
            {
                IntPtr hWnd = FindChildWindowV(HostHandle, String.Empty, "AfxWndW",
                    String.Empty, false, false);

                return hWnd;
            }
            else
            {
                // This is a single-level search with the caller's condition.
                IntPtr hWnd = InternalFindChildWindow(HostHandle, String.Empty, "AfxWndW",
                    String.Empty, false, condition);

                return hWnd;
            }
        }

        /// <summary>
        /// Outlook 2010 の配布リストアイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2010(IntPtr HostHandle, FindWindowCondition condition)
        {
            // From 2010 on, the search goes two AfxWndW levels deep.
            if (condition == FindWindowCondition.OnlyName)
            {
                // Outlook 2010 の場合、FindWindowCondition.OnlyName は使用できない
                IntPtr hObject = FindChildWindowV(HostHandle, "", "AfxWndW",
                    "", false, false);

                // The inner AfxWndW under the outer result is returned directly.
                return FindChildWindowV(hObject, "", "AfxWndW",
                    "", false, false);
            }
            else
            {
                // The outer AfxWndW is matched with AnyVisibleState, not the caller's condition.
                IntPtr hObject = InternalFindChildWindow(HostHandle, "", "AfxWndW",
                    "", false, FindWindowCondition.AnyVisibleState);

                // Only this inner lookup uses the caller's condition. Its parent is whatever the
                // outer lookup returned.
                return InternalFindChildWindow(hObject, "", "AfxWndW",
                    "", false, condition);
            }
        }

        /// <summary>
        /// Outlook 2013 の配布リストアイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2013(IntPtr HostHandle, FindWindowCondition condition)
        {
            // Outlook 2013 repeats the 2010 search.
            if (condition == FindWindowCondition.OnlyName)
            {
                // The outer AfxWndW under the host becomes the parent of the inner lookup.
                IntPtr hObject = FindChildWindowV(HostHandle, "", "AfxWndW",
                    "", false, false);

                return FindChildWindowV(hObject, "", "AfxWndW",
                    "", false, false);
            }
            else
            {
                // The outer level uses AnyVisibleState again, so the caller's condition filters
                // only the inner AfxWndW.
                IntPtr hObject = InternalFindChildWindow(HostHandle, "", "AfxWndW",
                    "", false, FindWindowCondition.AnyVisibleState);

                return InternalFindChildWindow(hObject, "", "AfxWndW",
                    "", false, condition);
            }
        }
    }
}
