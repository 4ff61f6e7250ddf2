using System;

using FenveRa.Extensions;


namespace FenveRa
{
    /// <summary>
    /// Word メールアイテムのインスペクタ上のプレビューコントロール上部の
    /// Envelope コマンドバーを検索するクラスです。
    /// </summary>
    /// <remarks>
    /// このクラスは CommandBarEx のプロパティ用の補助クラスで、
    /// CommandBarEx 内からのみ使用できます。
    /// </remarks>

    internal class EnvelopeCommandBarForWordInspectorPreviwControlFinder : FindOutlookWindowObject
    {
        /// <summary>
        /// ある Outlook のボタンウィンドウの親インスペクタウィンドウを検索するクラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="hostVersion">親ウィンドウの Outlook のバージョンを指定します。</param>
        /// <param name="socialConnectorAddinConnected">
        /// ソーシャルコネクタアドインが有効かどうかを指定します。
        /// </param>

        public EnvelopeCommandBarForWordInspectorPreviwControlFinder(OBDELIXHostVersion hostVersion, bool socialConnectorAddinConnected)
            : base(hostVersion, socialConnectorAddinConnected)
        {
        }

        /// <summary>
        /// ある Outlook のボタンウィンドウの親インスペクタウィンドウを検索するクラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="hostVersion">親ウィンドウの Outlook のバージョンを指定します。</param>

        public EnvelopeCommandBarForWordInspectorPreviwControlFinder(OBDELIXHostVersion hostVersion)
            : base(hostVersion)
        {
        }

        /// <summary>
        /// Outlook 2000 環境では Word インスペクタプレビューコントロールは使われておらず、
        /// Envelope コマンドバーが存在しないことを返します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2000(IntPtr HostHandle, FindWindowCondition condition)
        {
            // No search is made for 2000. The result is always IntPtr.Zero.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Outlook 2002 の Word メールアイテムのインスペクタ上のプレビューコントロール上部の
        /// Envelope コマンドバーを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2002(IntPtr HostHandle, FindWindowCondition condition)
        {
            // Only OnlyName searches. Any other condition returns IntPtr.Zero.
            if (condition == FindWindowCondition.OnlyName)
            {
                // The command bar is looked for directly under the host by the string Envelope
                // together with the class MsoCommandBar. Both trailing flags are true.
                IntPtr hWnd = FindChildWindowV(HostHandle, "Envelope", "MsoCommandBar",
                    String.Empty, true, true);

                return hWnd;
            }
            else
            {
                // No search is made for conditions other than OnlyName.
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Outlook 2003 の Word メールアイテムのインスペクタ上のプレビューコントロール上部の
        /// Envelope コマンドバーを検索します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>指定したウィンドウハンドル。指定したウィンドウが見つからない場合は 0 になります。</returns>

        protected override IntPtr FindIn2003(IntPtr HostHandle, FindWindowCondition condition)
        {
            // This is the same Envelope search as FindIn2002.
            if (condition == FindWindowCondition.OnlyName)
            {
                // The lookup takes one step under the host, with no intermediate level.
                IntPtr hWnd = FindChildWindowV(HostHandle, "Envelope", "MsoCommandBar",
                    String.Empty, true, true);

                return hWnd;
            }
            else
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// プレビューコントロールが存在しないので、
        /// このメソッドは常に 0 を返します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>IntPtr.Zero</returns>

        protected override IntPtr FindIn2007(IntPtr HostHandle, FindWindowCondition condition)
        {
            // This always returns IntPtr.Zero, whatever the handle or condition.
            return IntPtr.Zero;
        }

        /// <summary>
        /// プレビューコントロールが存在しないので、
        /// このメソッドは常に 0 を返します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>IntPtr.Zero</returns>

        protected override IntPtr FindIn2010(IntPtr HostHandle, FindWindowCondition condition)
        {
            // This always returns IntPtr.Zero, whatever the handle or condition.
            return IntPtr.Zero;
        }

        /// <summary>
        /// プレビューコントロールが存在しないので、
        /// このメソッドは常に 0 を返します。
        /// </summary>
        /// <param name="HostHandle">親オブジェクトのウィンドウハンドル。</param>
        /// <param name="condition">返すウィンドウの状態。</param>
        /// <returns>IntPtr.Zero</returns>

        protected override IntPtr FindIn2013(IntPtr HostHandle, FindWindowCondition condition)
        {
            // This always returns IntPtr.Zero, whatever the handle or condition.
            return IntPtr.Zero;
        }
    }
}
