/*
 * Finds the inspector window of a mail item under a host window, with one override for each
 * Outlook release from 2000 to 2013. The 2000 and 2002 overrides look for a #32770 child of an
 * outer AfxWnd or AfxWndA window. If that lookup gives IntPtr.Zero, they fall back to a child of
 * the outer class. In 2003 and 2007, a true social connector flag from the constructor adds a
 * second level: a #32770 child in 2003, an inner AfxWndW in 2007. The 2010 and 2013 overrides
 * always search two AfxWndW levels and match the outer one with AnyVisibleState. OnlyName uses
 * FindChildWindowV, and other conditions use InternalFindChildWindow.
 */
using System;

using FenveRa.Extensions;


namespace FenveRa
{
    /// <summary>
    /// メールアイテムの Inspector ウィンドウを検索するクラスです。
    /// </summary>
    /// <remarks>
    /// このクラスは CommandBarEx のプロパティ用の補助クラスで、
    /// CommandBarEx 内からのみ使用できます。
    /// </remarks>

    internal class MailInspectorFinder : FindOutlookWindowObject
    {
        /// <summary>
        /// ある Outlook のボタンウィンドウの親インスペクタウィンドウを検索するクラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="hostVersion">親ウィンドウの Outlook のバージョンを指定します。</param>
        /// <param name="socialConnectorAddinConnected">
        /// ソーシャルコネクタアドインが有効かどうかを指定します。
        /// </param>

        public MailInspectorFinder(OBDELIXHostVersion hostVersion, bool socialConnectorAddinConnected)
            : base(hostVersion, socialConnectorAddinConnected)
        {
        }


        /// <summary>
        /// ある Outlook のボタンウィンドウの親インスペクタウィンドウを検索するクラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="hostVersion">親ウィンドウの Outlook のバージョンを指定します。</param>

        public MailInspectorFinder(OBDELIXHostVersion hostVersion)
            : base(hostVersion)
        {
        }

        // Standard Mail Inspector
        //
        // Outlook 2000 classes
        //  AfxWnd > AfxWnd > #32770 > AfxWndW
        // Outlook 2002 classes
        //  AfxWndA > AfxWndA > #32770-0 > AfxWndA
        // Outlook 2003 classes
        //  AfxWndW > AfxWndW > AfxWndW > ...
        //     - Social Connector アドインが有効な場合
        //  AfxWndW > #32770 > ...
        // Outlook 2007 classes
        //  AfxWndW > AfxWndW > AfxWndW > AfxWndW > Internet Explorer_Server
        //     - Social Connector アドインが有効な場合
        //  AfxWndW > AfxWndW > AfxWndW > ...
        // Outlook 2010 classes
        //  AfxWndW > AfxWndW > AfxWndW > ...

        /// <summary>
        /// Outlook 2000 の Mail アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2000(IntPtr HostHandle, FindWindowCondition condition)
        {
            // Outlook 2000 tries a #32770 child of the outer AfxWnd first, then an AfxWnd child of
            // the same window.
            if (condition == FindWindowCondition.OnlyName)
            {
                // The outer AfxWnd under the host is the shared parent of both candidate lookups.
                IntPtr hObject = FindChildWindowV(HostHandle, String.Empty, "AfxWnd",
                    String.Empty, false, false);

                // The first candidate is a child of the standard Windows dialog class #32770, with
                // both trailing flags false.
                IntPtr hWnd = FindChildWindowV(hObject, String.Empty, "#32770", String.Empty, false, false);

                //対象スレッドのウィンドウハンドルが見つからなかったら
                if (hWnd == IntPtr.Zero)
                {
                    // This runs only when the #32770 lookup returned IntPtr.Zero. It looks for an
                    // AfxWnd child of the outer window with both flags true. For example, with no
                    // #32770 child present, the value returned is this AfxWnd result.
                    hWnd = FindChildWindowV(hObject, String.Empty, "AfxWnd", String.Empty, true, true);
                }

                // Returns the #32770 handle if found, and otherwise the fallback result, which can
                // itself be IntPtr.Zero.
                return hWnd;
            }
            else
            {
                // The caller's condition filters the outer AfxWnd as well as both candidates below
                // it.
                IntPtr hObject = InternalFindChildWindow(HostHandle, String.Empty, "AfxWnd",
                    String.Empty, false, condition);

                // The #32770 candidate gets the first flag false and the caller's condition.
                IntPtr hWnd = InternalFindChildWindow(hObject, String.Empty, "#32770", String.Empty, false, condition);

                //対象スレッドのウィンドウハンドルが見つからなかったら
                if (hWnd == IntPtr.Zero)
                {
                    // The fallback sets only the first flag to true and keeps the caller's
                    // condition, while the name branch sets both flags.
                    hWnd = InternalFindChildWindow(hObject, String.Empty, "AfxWnd", String.Empty, true, condition);
                }

                return hWnd;
            }
        }

        /// <summary>
        /// Outlook 2002 の Mail アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル</returns>

        protected override IntPtr FindIn2002(IntPtr HostHandle, FindWindowCondition condition)
        {
            // Outlook 2002 uses the same #32770-then-fallback order, with AfxWndA as the outer and
            // fallback class.
            if (condition == FindWindowCondition.OnlyName)
            {
                // The outer AfxWndA under the host is the parent of both candidates.
                IntPtr hObject = FindChildWindowV(HostHandle, String.Empty, "AfxWndA",
                    String.Empty, false, false);

                IntPtr hWnd = FindChildWindowV(hObject, String.Empty, "#32770", String.Empty, false, false);

                //対象スレッドのウィンドウハンドルが見つからなかったら
                if (hWnd == IntPtr.Zero)
                {
                    // This is reached only when the #32770 lookup gave IntPtr.Zero. It takes an
                    // AfxWndA child of the outer window, with both flags true.
                    hWnd = FindChildWindowV(hObject, String.Empty, "AfxWndA",
                        String.Empty, true, true);
                }

                return hWnd;
            }
            else
            {
                // The caller's condition applies to the outer AfxWndA too.
                IntPtr hObject = InternalFindChildWindow(HostHandle, String.Empty, "AfxWndA",
                    String.Empty, false, condition);

                IntPtr hWnd = InternalFindChildWindow(hObject, String.Empty, "#32770", String.Empty, false, condition);

                //対象スレッドのウィンドウハンドルが見つからなかったら
                if (hWnd == IntPtr.Zero)
                {
                    // This fallback to an AfxWndA child uses the first flag true and the caller's
                    // condition.
                    hWnd = InternalFindChildWindow(hObject, String.Empty, "AfxWndA",
                        String.Empty, true, condition);
                }

                return hWnd;
            }
        }

        /// <summary>
        /// Outlook 2003 の Mail アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル</returns>

        protected override IntPtr FindIn2003(IntPtr HostHandle, FindWindowCondition condition)
        {
            // For 2003, a true add-in flag adds a second step that ends on a #32770 child of the
            // outer AfxWndW.
            if (SocialConnectorAddinConnected)
            {
                if (condition == FindWindowCondition.OnlyName)
                {
                    // Step one finds the AfxWndW under the host. It is used only as the parent of
                    // step two.
                    IntPtr hObject = FindChildWindowV(HostHandle, String.Empty, "AfxWndW",
                        String.Empty, false, false);

                    // Step two finds the #32770 child of that AfxWndW, and that child is returned.
                    // There is no fallback in this override.
                    IntPtr hWnd = FindChildWindowV(hObject, "", "#32770", "", false, false);

                    return hWnd;
                }
                else
                {
                    // The caller's condition is applied to the outer AfxWndW and, in the next
                    // call, to the #32770 child.
                    IntPtr hObject = InternalFindChildWindow(HostHandle, String.Empty, "AfxWndW",
                        String.Empty, false, condition);

                    // The parent is whatever the outer lookup returned, passed on as is.
                    IntPtr hWnd = InternalFindChildWindow(hObject, "", "#32770", "", false, condition);

                    return hWnd;
                }
            }
            else
            {
                // Without the add-in, the 2003 mail inspector is a single AfxWndW under the host.
                if (condition == FindWindowCondition.OnlyName)
                {
                    IntPtr hWnd = FindChildWindowV(HostHandle, String.Empty, "AfxWndW",
                        String.Empty, false, false);

                    return hWnd;
                }
                else
                {
                    // This is a single AfxWndW level with the caller's condition.
                    IntPtr hWnd = InternalFindChildWindow(HostHandle, String.Empty, "AfxWndW",
                        String.Empty, false, condition);

                    return hWnd;
                }
            }
        }

        /// <summary>
        /// Outlook 2007 の Mail アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2007(IntPtr HostHandle, FindWindowCondition condition)
        {
            // For 2007, the add-in flag chooses between two AfxWndW levels (flag true) and one
            // (flag false).
            if (SocialConnectorAddinConnected)
            {
                if (condition == FindWindowCondition.OnlyName)
                {
                    // This is the outer AfxWndW under the host, used as the parent of the inner
                    // lookup.
                    IntPtr hObject = FindChildWindowV(HostHandle, String.Empty, "AfxWndW",
                        String.Empty, false, false);

                    // The inner AfxWndW under that window is the result.
                    IntPtr hWnd = FindChildWindowV(hObject, "", "AfxWndW",
                        "", false, false);

                    return hWnd;
                }
                else
                {
                    // Both levels get the caller's condition here, unlike the 2010 and 2013
                    // overrides, which match the outer level with AnyVisibleState.
                    IntPtr hObject = InternalFindChildWindow(HostHandle, String.Empty, "AfxWndW",
                        String.Empty, false, condition);

                    IntPtr hWnd = InternalFindChildWindow(hObject, "", "AfxWndW",
                        "", false, condition);

                    return hWnd;
                }
            }
            else
            {
                // Without the add-in, one AfxWndW level is searched, as in 2003.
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
        }

        /// <summary>
        /// Outlook 2010 の Mail アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2010(IntPtr HostHandle, FindWindowCondition condition)
        {
            // Outlook 2010 の場合、FindWindowCondition.OnlyName は使用できない
            // OnlyName を設定すると AfxWnd ウィンドウが見つからなくなるので

            if (condition == FindWindowCondition.OnlyName)
            {
                // Outlook 2010 always searches two levels, whatever the add-in flag holds. This is
                // the outer AfxWndW.
                IntPtr hObject = FindChildWindowV(HostHandle, String.Empty, "AfxWndW",
                    String.Empty, false, false);

                // The AfxWndW child of the outer window is the returned handle.
                IntPtr hWnd = FindChildWindowV(hObject, "", "AfxWndW",
                    "", false, false);

                return hWnd;
            }
            else
            {
                // The outer AfxWndW is matched with AnyVisibleState, so the caller's condition is
                // not applied to it.
                IntPtr hObject = InternalFindChildWindow(HostHandle, String.Empty, "AfxWndW",
                    String.Empty, false, FindWindowCondition.AnyVisibleState);

                // Only this inner lookup receives the caller's condition.
                IntPtr hWnd = InternalFindChildWindow(hObject, "", "AfxWndW",
                    "", false, condition);

                return hWnd;
            }
        }

        /// <summary>
        /// Outlook 2013 の Mail アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2013(IntPtr HostHandle, FindWindowCondition condition)
        {
            // Outlook2013 の場合、FindWindowCondition.OnlyName は使用できない
            // OnlyName を設定すると AfxWnd ウィンドウが見つからなくなるので

            if (condition == FindWindowCondition.OnlyName)
            {
                // Outlook 2013 repeats the 2010 two-level search. This is the outer AfxWndW under
                // the host.
                IntPtr hObject = FindChildWindowV(HostHandle, String.Empty, "AfxWndW",
                    String.Empty, false, false);

                // The inner AfxWndW under the outer result is returned.
                IntPtr hWnd = FindChildWindowV(hObject, "", "AfxWndW",
                    "", false, false);

                return hWnd;
            }
            else
            {
                // As in 2010, the outer level uses AnyVisibleState rather than the caller's
                // condition.
                IntPtr hObject = InternalFindChildWindow(HostHandle, String.Empty, "AfxWndW",
                    String.Empty, false, FindWindowCondition.AnyVisibleState);

                // The caller's condition is checked only against the inner AfxWndW, whose parent
                // is whatever the outer lookup returned.
                IntPtr hWnd = InternalFindChildWindow(hObject, "", "AfxWndW",
                    "", false, condition);

                return hWnd;
            }
        }
    }
}
