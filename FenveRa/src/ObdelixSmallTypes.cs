using FenveRa.Extensions;

namespace FenveRa
{
	/// <summary>
	/// Kinds of transaction another add-in announces with msgStartTransaction/msgEndTransaction.
	/// </summary>
	internal enum Transaction
	{
		HookTransaction = 1,
		RefreshInspectorTab = 2
	}

	/// <summary>
	/// Pane button glyphs, in the order of the skin image; Minimize takes four glyphs (one per
	/// side) in the classic design, and None draws no glyph.
	/// </summary>
	internal enum ObdelixTaskPaneButton
	{
		None = -1,
		Next = 0,
		Back = 1,
		Menu = 2,
		Close = 3,
		Minimize = 4,
		ScrollNext = 7,
		ScrollBack = 8
	}

	/// <summary>
	/// The state of one key, as OBDELIXAuditKeys reads it.
	/// </summary>
	internal class AuditKey
	{
		public AuditKeyState State;
		public bool EnableAction;
	}

	/// <summary>
	/// Commands of the native helper's AdvancedCommand export.
	/// </summary>
	internal enum OBDELIXAdvCommand : uint
	{
		RegisterMainLoopHandler = 1,
		UnregisterMainLoopHandler = 2
	}
}
