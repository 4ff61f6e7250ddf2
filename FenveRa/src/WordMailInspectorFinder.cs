using System;

using FenveRa.Extensions;

namespace FenveRa
{
    /// <summary>
    /// Word メールアイテムのインスペクタウィンドウを検索するクラスです。
    /// </summary>
    /// <remarks>
    /// このクラスは CommandBarEx のプロパティ用の補助クラスで、
    /// CommandBarEx 内からのみ使用できます。
    /// </remarks>

    internal class WordMailInspectorFinder : FindOutlookWindowObject
    {
        /// <summary>
        /// ある Outlook のボタンウィンドウの親インスペクタウィンドウを検索するクラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="hostVersion">親ウィンドウの Outlook のバージョンを指定します。</param>
        /// <param name="socialConnectorAddinConnected">
        /// ソーシャルコネクタアドインが有効かどうかを指定します。
        /// </param>

        public WordMailInspectorFinder(OBDELIXHostVersion hostVersion, bool socialConnectorAddinConnected)
            : base(hostVersion, socialConnectorAddinConnected)
        {
        }

        /// <summary>
        /// ある Outlook のボタンウィンドウの親インスペクタウィンドウを検索するクラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="hostVersion">親ウィンドウの Outlook のバージョンを指定します。</param>

        public WordMailInspectorFinder(OBDELIXHostVersion hostVersion)
            : base(hostVersion)
        {
        }

        // Word Mail Inspector
        //
        // Outlook 2000 classes
        //  _WwB
        // Outlook 2002 classes
        //  _WwF > _WwB
        // Outlook 2003 classes
        //  _WwF > _WwB
        // Outlook 2007/2010/2013 classes
        //  _WwF > OpusApp

        /// <summary>
        /// Outlook 2000 の Word アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2000(IntPtr HostHandle, FindWindowCondition condition)
        {
            // Only OnlyName triggers a search. Every other condition returns IntPtr.Zero without
            // touching the window tree.
            if (condition == FindWindowCondition.OnlyName)
            {
                // For 2000 there is no frame level: _WwB is searched directly under the host.
                IntPtr hWnd = FindChildWindowV(HostHandle, String.Empty, "_WwB",
                    String.Empty, true, true);

                return hWnd;
            }
            else
            {
                // No search is made for conditions other than OnlyName in any version of this
                // finder.
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Outlook 2002 の Word アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2002(IntPtr HostHandle, FindWindowCondition condition)
        {
            if (condition == FindWindowCondition.OnlyName)
            {
                // Unlike the inner _WwB step, this _WwF search passes false and then true.
                IntPtr hObject = FindChildWindowV(HostHandle, String.Empty, "_WwF",
                    String.Empty, false, true);

                // _WwB is searched under the _WwF result, which is used without a zero check.
                IntPtr hWnd = FindChildWindowV(hObject, String.Empty, "_WwB",
                    String.Empty, true, true);

                return hWnd;
            }
            else
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Outlook 2003 の Word アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2003(IntPtr HostHandle, FindWindowCondition condition)
        {
            // This is the same _WwF then _WwB walk as FindIn2002.
            if (condition == FindWindowCondition.OnlyName)
            {
                IntPtr hObject = FindChildWindowV(HostHandle, String.Empty, "_WwF",
                    String.Empty, false, true);

                IntPtr hWnd = FindChildWindowV(hObject, String.Empty, "_WwB",
                    String.Empty, true, true);

                return hWnd;
            }
            else
            {
                // As in the other versions, only OnlyName searches.
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Outlook 2007 の Word アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2007(IntPtr HostHandle, FindWindowCondition condition)
        {
            // For 2007, 2010 and 2013 the result is IntPtr.Zero for any handle and any condition.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Outlook 2010 の Word アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2010(IntPtr HostHandle, FindWindowCondition condition)
        {
            // This always returns IntPtr.Zero, whatever the handle or condition.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Outlook 2013 の Word アイテムのインスペクタウィンドウを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2013(IntPtr HostHandle, FindWindowCondition condition)
        {
            // This always returns IntPtr.Zero, whatever the handle or condition.
            return IntPtr.Zero;
        }
    }
}
