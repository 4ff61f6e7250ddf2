/*
 * Finds the inspector window of a contact item under a host window, with one override for each
 * Outlook release from 2000 to 2013. Each override walks one or two levels of child windows by
 * class name and splits on the search condition. OnlyName uses FindChildWindowV with both trailing
 * flags false, and other conditions use InternalFindChildWindow with the caller's condition. The
 * 2003 and 2007 overrides read the social connector flag given to the constructor, and when it is
 * true they add a second search level. In this class, every level of a two-level search gets the
 * caller's condition, not only the innermost level.
 */
using System;

using FenveRa.Extensions;


namespace FenveRa
{
    /// <summary>
    /// 住所録アイテムの Inspector ウィンドウを検索するクラスです。
    /// </summary>
    /// <remarks>
    /// このクラスは CommandBarEx のプロパティ用の補助クラスで、
    /// CommandBarEx 内からのみ使用できます。
    /// </remarks>

    internal class ContactInspectorFinder : FindOutlookWindowObject
    {
        /// <summary>
        /// ある Outlook のボタンウィンドウの親インスペクタウィンドウを検索するクラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="hostVersion">親ウィンドウの Outlook のバージョンを指定します。</param>
        /// <param name="socialConnectorAddinConnected">
        /// ソーシャルコネクタアドインが有効かどうかを指定します。
        /// </param>

        public ContactInspectorFinder(OBDELIXHostVersion hostVersion, bool socialConnectorAddinConnected)
            : base(hostVersion, socialConnectorAddinConnected)
        {
        }

        /// <summary>
        /// ある Outlook のボタンウィンドウの親インスペクタウィンドウを検索するクラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="hostVersion">親ウィンドウの Outlook のバージョンを指定します。</param>

        public ContactInspectorFinder(OBDELIXHostVersion hostVersion)
            : base(hostVersion)
        {
        }

        // 住所録標準インスペクタのクラス階層
        //
        // Outlook 2000 classes    : AfxWnd > AfxWnd
        // Outlook 2002 classes    : AfxWndA > AfxWndA
        //  - Social Connector アドインが有効な場合
        //    AfxWndA > #32770 > AfxWndA
        // Outlook 2003 classes    : AfxWndW > AfxWndW
        //  - Social Connector アドインが有効な場合
        //    AfxWndW > #32770 > AfxWndW
        // Outlook 2007 classes    :
        //  - Social Connector アドインが有効な場合
        //    AfxWndW > AfxWndW > AfxWndW
        // Outlook 2010 classes    : AfxWndW > AfxWndW

        /// <summary>
        /// Outlook 2000 の Contact アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル</returns>

        protected override IntPtr FindIn2000(IntPtr HostHandle, FindWindowCondition condition)
        {
            // Unlike the appointment finder, Outlook 2000 serves both branches here, and each
            // finds one AfxWnd child under the host.
            if (condition == FindWindowCondition.OnlyName)
            {
                // Only the class name AfxWnd is given. The two other strings are empty and both
                // flags are false.
                return FindChildWindowV(HostHandle, String.Empty, "AfxWnd",
                    String.Empty, false, false);
            }
            else
            {
                // Non-name conditions use the same class name with the caller's condition.
                return InternalFindChildWindow(HostHandle, String.Empty, "AfxWnd",
                    String.Empty, false, condition);
            }
        }

        /// <summary>
        /// Outlook 2002 の Contact アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2002(IntPtr HostHandle, FindWindowCondition condition)
        {
            // Outlook 2002 uses the class AfxWndA and does not read the social connector flag, so
            // both branches search one level.
            if (condition == FindWindowCondition.OnlyName)
            {
                return FindChildWindowV(HostHandle, String.Empty, "AfxWndA",
                    String.Empty, false, false);
            }
            else
            {
                // The caller's condition is applied to this single AfxWndA child.
                return InternalFindChildWindow(HostHandle, String.Empty, "AfxWndA",
                    String.Empty, false, condition);
            }
        }

        /// <summary>
        /// Outlook 2003 の Contact アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2003(IntPtr HostHandle, FindWindowCondition condition)
        {
            // When the add-in flag is true, the search takes two steps and ends on a #32770 child
            // instead of an AfxWndW.
            if (SocialConnectorAddinConnected)
            {
                if (condition == FindWindowCondition.OnlyName)
                {
                    // Step one finds the AfxWndW under the host. It is kept only as the parent for
                    // step two.
                    IntPtr hObject = FindChildWindowV(HostHandle, String.Empty, "AfxWndW",
                        String.Empty, false, false);

                    // Step two finds the #32770 child of that AfxWndW, and that child is the
                    // handle returned. The search stops at this level and looks no deeper.
                    IntPtr hWnd = FindChildWindowV(hObject, "", "#32770", "", false, false);

                    return hWnd;
                }
                else
                {
                    // The caller's condition is applied to the outer AfxWndW as well as to the
                    // #32770 child, so both levels are filtered by it.
                    IntPtr hObject = InternalFindChildWindow(HostHandle, String.Empty, "AfxWndW",
                        String.Empty, false, condition);

                    // The parent here is whatever the outer lookup returned. The value is passed
                    // on as is.
                    IntPtr hWnd = InternalFindChildWindow(hObject, "", "#32770", "", false, condition);

                    return hWnd;
                }
            }
            else
            {
                // Without the add-in, the 2003 inspector is searched as a single AfxWndW under the
                // host.
                if (condition == FindWindowCondition.OnlyName)
                {
                    return FindChildWindowV(HostHandle, String.Empty, "AfxWndW",
                        String.Empty, false, false);
                }
                else
                {
                    // This is a single AfxWndW level with the caller's condition.
                    return InternalFindChildWindow(HostHandle, String.Empty, "AfxWndW",
                        String.Empty, false, condition);
                }
            }
        }

        /// <summary>
        /// Outlook 2007 の Contact アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2007(IntPtr HostHandle, FindWindowCondition condition)
        {
            // For 2007, the add-in flag again chooses between two AfxWndW levels and one.
            if (SocialConnectorAddinConnected)
            {
                if (condition == FindWindowCondition.OnlyName)
                {
                    // This is the outer AfxWndW under the host. Its handle is the parent of the
                    // next lookup.
                    IntPtr hObject = FindChildWindowV(HostHandle, "", "AfxWndW",
                        "", false, false);

                    // The inner AfxWndW under that handle is returned directly.
                    return FindChildWindowV(hObject, "", "AfxWndW",
                        "", false, false);
                }
                else
                {
                    // Both levels receive the caller's condition, unlike the appointment finder,
                    // which matches the outer level with AnyVisibleState.
                    IntPtr hObject = InternalFindChildWindow(HostHandle, "", "AfxWndW",
                        "", false, condition);

                    return InternalFindChildWindow(hObject, "", "AfxWndW",
                        "", false, condition);
                }
            }
            else
            {
                // Without the add-in, one AfxWndW level is searched, as in 2003.
                if (condition == FindWindowCondition.OnlyName)
                {
                    return FindChildWindowV(HostHandle, String.Empty, "AfxWndW",
                        String.Empty, false, false);
                }
                else
                {
                    // The caller's condition is applied to that single AfxWndW.
                    return InternalFindChildWindow(HostHandle, String.Empty, "AfxWndW",
                        String.Empty, false, condition);
                }
            }
        }

        /// <summary>
        /// Outlook 2010 の Contact アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2010(IntPtr HostHandle, FindWindowCondition condition)
        {
            // Outlook 2010 always searches two AfxWndW levels, whatever the add-in flag holds.
            if (condition == FindWindowCondition.OnlyName)
            {
                IntPtr hObject = FindChildWindowV(HostHandle, "", "AfxWndW",
                    "", false, false);

                // The inner AfxWndW found under the outer one is the result.
                return FindChildWindowV(hObject, "", "AfxWndW",
                    "", false, false);
            }
            else
            {
                // The caller's condition filters both the outer and the inner AfxWndW.
                IntPtr hObject = InternalFindChildWindow(HostHandle, "", "AfxWndW",
                    "", false, condition);

                return InternalFindChildWindow(hObject, "", "AfxWndW",
                    "", false, condition);
            }
        }

        /// <summary>
        /// Outlook 2013 の Contact アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2013(IntPtr HostHandle, FindWindowCondition condition)
        {
            // Outlook 2013 repeats the 2010 two-level search unchanged.
            if (condition == FindWindowCondition.OnlyName)
            {
                IntPtr hObject = FindChildWindowV(HostHandle, "", "AfxWndW",
                    "", false, false);

                return FindChildWindowV(hObject, "", "AfxWndW",
                    "", false, false);
            }
            else
            {
                // The condition is applied at both levels again. The inner lookup's parent is
                // whatever this outer lookup returned.
                IntPtr hObject = InternalFindChildWindow(HostHandle, "", "AfxWndW",
                    "", false, condition);

                return InternalFindChildWindow(hObject, "", "AfxWndW",
                    "", false, condition);
            }
        }
    }
}
