/*
 * Finds the inspector window used for default items under a host window, with one override for
 * each Outlook release from 2000 to 2013. The social connector flag is passed to the base class
 * but is not read here. The 2000 and 2002 overrides first look for a #32770 child of an outer
 * AfxWnd or AfxWndA window. If that lookup gives IntPtr.Zero, they fall back to a child of the
 * outer class under the same parent. The 2003 and 2007 overrides search one AfxWndW level, and
 * 2010 and 2013 search two. OnlyName goes to FindChildWindowV, and other conditions go to
 * InternalFindChildWindow with the caller's condition.
 */
using System;

using FenveRa.Extensions;


namespace FenveRa
{
    /// <summary>
    /// 既定アイテムの Inspector ウィンドウを検索するクラスです。
    /// </summary>
    /// <remarks>
    /// このクラスは CommandBarEx のプロパティ用の補助クラスで、
    /// CommandBarEx 内からのみ使用できます。
    /// </remarks>

    internal class DefaultInspectorFinder : FindOutlookWindowObject
    {
        /// <summary>
        /// ある Outlook のボタンウィンドウの親インスペクタウィンドウを検索するクラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="hostVersion">親ウィンドウの Outlook のバージョンを指定します。</param>
        /// <param name="socialConnectorAddinConnected">
        /// ソーシャルコネクタアドインが有効かどうかを指定します。
        /// </param>

        public DefaultInspectorFinder(OBDELIXHostVersion hostVersion, bool socialConnectorAddinConnected)
            : base(hostVersion, socialConnectorAddinConnected)
        {
        }

        /// <summary>
        /// ある Outlook のボタンウィンドウの親インスペクタウィンドウを検索するクラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="hostVersion">親ウィンドウの Outlook のバージョンを指定します。</param>

        public DefaultInspectorFinder(OBDELIXHostVersion hostVersion)
            : base(hostVersion)
        {
        }

        // Classic Internet Mail standard Inspector
        //
        // Outlook 2000 classes    : AfxWnd > AfxWnd > #32770 > AfxWndW
        // Outlook 2002 classes    : AfxWndA > AfxWndA > #32770-0 > AfxWndA
        // Outlook 2003 classes    : AfxWndW > AfxWndW
        // Outlook 2007/2010/2013 classes  : AfxWndW > AfxWndW

        /// <summary>
        /// Outlook 2000 の Internet Mail アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2000(IntPtr HostHandle, FindWindowCondition condition)
        {
            // Outlook 2000 tries two candidates below the outer AfxWnd: a child of the standard
            // Windows dialog class #32770 first, then an AfxWnd child.
            if (condition == FindWindowCondition.OnlyName)
            {
                // The outer AfxWnd under the host is the parent for both candidate lookups below.
                IntPtr hObject = FindChildWindowV(HostHandle, String.Empty, "AfxWnd",
                    String.Empty, false, false);

                // The first candidate is a #32770 child, searched with both trailing flags false.
                IntPtr hWnd = FindChildWindowV(hObject, String.Empty, "#32770", String.Empty, false, false);

                //対象スレッドのウィンドウハンドルが見つからなかったら
                if (hWnd == IntPtr.Zero)
                {
                    // This fallback runs only when the #32770 lookup returned IntPtr.Zero. It
                    // looks for an AfxWnd child under the same outer window, with both trailing
                    // flags true. For example, if no #32770 child is found, hWnd becomes this
                    // AfxWnd result instead.
                    hWnd = FindChildWindowV(hObject, String.Empty, "AfxWnd", String.Empty, true, true);
                }

                // Returns the #32770 handle when one was found, and otherwise the fallback result,
                // which may itself be IntPtr.Zero.
                return hWnd;
            }
            else
            {
                // The caller's condition is applied to the outer AfxWnd as well as to the
                // candidates below it.
                IntPtr hObject = InternalFindChildWindow(HostHandle, String.Empty, "AfxWnd",
                    String.Empty, false, condition);

                // The #32770 candidate is searched with the first flag false and the caller's
                // condition.
                IntPtr hWnd = InternalFindChildWindow(hObject, String.Empty, "#32770", String.Empty, false, condition);

                //対象スレッドのウィンドウハンドルが見つからなかったら
                if (hWnd == IntPtr.Zero)
                {
                    // The fallback keeps the caller's condition and sets only the first flag to
                    // true, while the name branch sets both flags.
                    hWnd = InternalFindChildWindow(hObject, String.Empty, "AfxWnd", String.Empty, true, condition);
                }

                // Either the #32770 handle or the fallback result is returned here.
                return hWnd;
            }
        }

        /// <summary>
        /// Outlook 2002 の Internet Mail アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2002(IntPtr HostHandle, FindWindowCondition condition)
        {
            // Outlook 2002 follows the same #32770-then-fallback order, with AfxWndA as both the
            // outer and the fallback class.
            if (condition == FindWindowCondition.OnlyName)
            {
                IntPtr hObject = FindChildWindowV(HostHandle, String.Empty, "AfxWndA",
                    String.Empty, false, false);

                // The #32770 child of the outer AfxWndA is tried first.
                IntPtr hWnd = FindChildWindowV(hObject, String.Empty, "#32770", String.Empty, false, false);

                //対象スレッドのウィンドウハンドルが見つからなかったら
                if (hWnd == IntPtr.Zero)
                {
                    // This runs only if the #32770 lookup gave IntPtr.Zero. It takes an AfxWndA
                    // child of the same outer window, with both flags true.
                    hWnd = FindChildWindowV(hObject, String.Empty, "AfxWndA",
                        String.Empty, true, true);
                }

                return hWnd;
            }
            else
            {
                IntPtr hObject = InternalFindChildWindow(HostHandle, String.Empty, "AfxWndA",
                    String.Empty, false, condition);

                IntPtr hWnd = InternalFindChildWindow(hObject, String.Empty, "#32770", String.Empty, false, condition);

                //対象スレッドのウィンドウハンドルが見つからなかったら
                if (hWnd == IntPtr.Zero)
                {
                    // This is the same fallback with the caller's condition and the first flag
                    // true.
                    hWnd = InternalFindChildWindow(hObject, String.Empty, "AfxWndA",
                        String.Empty, true, condition);
                }

                return hWnd;
            }
        }

        /// <summary>
        /// Outlook 2003 の Internet Mail アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2003(IntPtr HostHandle, FindWindowCondition condition)
        {
            // Outlook 2003 searches only one AfxWndW level under the host and has no fallback.
            if (condition == FindWindowCondition.OnlyName)
            {
                IntPtr hWnd = FindChildWindowV(HostHandle, String.Empty, "AfxWndW",
                    String.Empty, false, false);

                return hWnd;
            }
            else
            {
                // The caller's condition is applied to that single AfxWndW child.
                IntPtr hWnd = InternalFindChildWindow(HostHandle, String.Empty, "AfxWndW",
                    String.Empty, false, condition);

                return hWnd;
            }
        }

        /// <summary>
        /// Outlook 2007 の Internet Mail アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2007(IntPtr HostHandle, FindWindowCondition condition)
        {
            // This is identical to the 2003 override: one AfxWndW level, no fallback.
            if (condition == FindWindowCondition.OnlyName)
            {
                IntPtr hWnd = FindChildWindowV(HostHandle, String.Empty, "AfxWndW",
                    String.Empty, false, false);

                return hWnd;
            }
            else
            {
                IntPtr hWnd = InternalFindChildWindow(HostHandle, String.Empty, "AfxWndW",
                    String.Empty, false, condition);

                return hWnd;
            }
        }

        /// <summary>
        /// Outlook 2010 の Internet Mail アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2010(IntPtr HostHandle, FindWindowCondition condition)
        {
            // Outlook 2010 and 2013 search two AfxWndW levels, the inner one under the outer.
            if (condition == FindWindowCondition.OnlyName)
            {
                IntPtr hObject = FindChildWindowV(HostHandle, String.Empty, "AfxWndW",
                    String.Empty, false, false);

                // The inner AfxWndW under the first result is what this branch returns.
                IntPtr hWnd = FindChildWindowV(hObject, String.Empty, "AfxWndW",
                    String.Empty, false, false);

                return hWnd;
            }
            else
            {
                // The caller's condition is given to both levels, including the outer AfxWndW.
                IntPtr hObject = InternalFindChildWindow(HostHandle, String.Empty, "AfxWndW",
                    String.Empty, false, condition);

                IntPtr hWnd = InternalFindChildWindow(hObject, String.Empty, "AfxWndW",
                    String.Empty, false, condition);

                return hWnd;
            }
        }

        /// <summary>
        /// Outlook 2013 の Internet Mail アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2013(IntPtr HostHandle, FindWindowCondition condition)
        {
            // This is the same two-level search as 2010.
            if (condition == FindWindowCondition.OnlyName)
            {
                IntPtr hObject = FindChildWindowV(HostHandle, String.Empty, "AfxWndW",
                    String.Empty, false, false);

                IntPtr hWnd = FindChildWindowV(hObject, String.Empty, "AfxWndW",
                    String.Empty, false, false);

                return hWnd;
            }
            else
            {
                IntPtr hObject = InternalFindChildWindow(HostHandle, String.Empty, "AfxWndW",
                    String.Empty, false, condition);

                // The inner AfxWndW found under the outer one is the returned handle.
                IntPtr hWnd = InternalFindChildWindow(hObject, String.Empty, "AfxWndW",
                    String.Empty, false, condition);

                return hWnd;
            }
        }
    }
}
