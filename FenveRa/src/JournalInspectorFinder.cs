using System;

using FenveRa.Extensions;


namespace FenveRa
{
    /// <summary>
    /// 記録テンプレートアイテムの Inspector ウィンドウを検索するクラスです。
    /// </summary>

    internal class JournalInspectorFinder : FindOutlookWindowObject
    {
        /// <summary>
        /// ある Outlook のボタンウィンドウの親インスペクタウィンドウを検索するクラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="hostVersion">親ウィンドウの Outlook のバージョンを指定します。</param>
        /// <param name="socialConnectorAddinConnected">
        /// ソーシャルコネクタアドインが有効かどうかを指定します。
        /// </param>

        public JournalInspectorFinder(OBDELIXHostVersion hostVersion, bool socialConnectorAddinConnected)
            : base(hostVersion, socialConnectorAddinConnected)
        {
        }


        /// <summary>
        /// ある Outlook のボタンウィンドウの親インスペクタウィンドウを検索するクラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="hostVersion">親ウィンドウの Outlook のバージョンを指定します。</param>

        public JournalInspectorFinder(OBDELIXHostVersion hostVersion)
            : base(hostVersion)
        {
        }

        //
        // 記録テンプレートアイテム標準インスペクタのクラス階層
        //

        // Standard Outlook 2000 Inspector
        //  AfxWnd
        // Standard Outlook 2002 Inspector
        //  AfxWndA
        // Standard Outlook 2003 Inspector
        //  AfxWndW
        // Standard Outlook 2007 Inspector
        //  AfxWndW
        // Standard Outlook 2010 Inspector
        //  AfxWndW > AfxWndW > MsoCommandBarDock (> MsoCommandBarDockLeft) ...
        //     > AfxWndW > CWnd ...
        //     > AfxWndW > CWnd ...
        // Standard Outlook 2013 Inspector
        //  AfxWndW > AfxWndW > MsoCommandBarDock (> MsoCommandBarDockLeft) ...
        //     > AfxWndW > MsoCommandBarDock > MsoCommandBarDockTop ...
        //     > AfxWndW > CWnd ...
        //     > AfxWndW > CWnd ...

        /// <summary>
        /// Outlook 2000 の記録テンプレートアイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2000(IntPtr HostHandle, FindWindowCondition condition)
        {
            // For 2000 through 2007 one level under the host is returned. The class is AfxWnd,
            // AfxWndA or AfxWndW by version.
            if (condition == FindWindowCondition.OnlyName)
            {
                IntPtr hWnd = FindChildWindowV(HostHandle, String.Empty, "AfxWnd",
                    String.Empty, false, false);

                return hWnd;
            }
            else
            {
                IntPtr hWnd = InternalFindChildWindow(HostHandle, String.Empty, "AfxWnd",
                    String.Empty, false, condition);

                return hWnd;
            }
        }

        /// <summary>
        /// Outlook 2002 の記録テンプレートアイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2002(IntPtr HostHandle, FindWindowCondition condition)
        {
            // For 2002 this is one AfxWndA level under the host.
            if (condition == FindWindowCondition.OnlyName)
            {
                IntPtr hWnd = FindChildWindowV(HostHandle, String.Empty, "AfxWndA",
                    String.Empty, false, false);

                return hWnd;
            }
            else
            {
                IntPtr hWnd = InternalFindChildWindow(HostHandle, String.Empty, "AfxWndA",
                    String.Empty, false, condition);

                return hWnd;
            }
        }

        /// <summary>
        /// Outlook 2003 の記録テンプレートアイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2003(IntPtr HostHandle, FindWindowCondition condition)
        {
            // For 2003 this is one AfxWndW level under the host.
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
        /// Outlook 2007 の記録テンプレートアイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2007(IntPtr HostHandle, FindWindowCondition condition)
        {
            // For 2007 this is one AfxWndW level, the same as 2003.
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
        /// Outlook 2010 の Journal アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2010(IntPtr HostHandle, FindWindowCondition condition)
        {
            if (condition == FindWindowCondition.OnlyName)
            {
                // Outlook 2010 の場合、FindWindowCondition.OnlyName は使用できない
                IntPtr hObject = FindChildWindowV(HostHandle, "", "AfxWndW",
                    "", false, false);

                // The result is the AfxWndW inside the first AfxWndW, with hObject used unchecked.
                IntPtr hWnd = FindChildWindowV(hObject, "", "AfxWndW",
                    "", false, false);

                return hWnd;
            }
            else
            {
                // The outer step always passes AnyVisibleState. Only the returned inner window is
                // filtered by the caller's condition.
                IntPtr hObject = InternalFindChildWindow(HostHandle, "", "AfxWndW",
                    "", false, FindWindowCondition.AnyVisibleState);

                // The caller's condition applies only at this inner level.
                IntPtr hWnd = InternalFindChildWindow(hObject, "", "AfxWndW",
                    "", false, condition);

                return hWnd;
            }
        }

        /// <summary>
        /// Outlook 2013 の Journal アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2013(IntPtr HostHandle, FindWindowCondition condition)
        {
            if (condition == FindWindowCondition.OnlyName)
            {
                // Outlook 2013 の場合、FindWindowCondition.OnlyName は使用できない
                IntPtr hObject = FindChildWindowV(HostHandle, "", "AfxWndW",
                    "", false, false);

                // As for 2010, two AfxWndW levels are walked and the inner one is returned.
                IntPtr hWnd = FindChildWindowV(hObject, "", "AfxWndW",
                    "", false, false);

                return hWnd;
            }
            else
            {
                // The outer level is fixed to AnyVisibleState here too.
                IntPtr hObject = InternalFindChildWindow(HostHandle, "", "AfxWndW",
                    "", false, FindWindowCondition.AnyVisibleState);

                // Only this returned window is filtered by condition.
                IntPtr hWnd = InternalFindChildWindow(hObject, "", "AfxWndW",
                    "", false, condition);

                return hWnd;
            }
        }
    }
}
