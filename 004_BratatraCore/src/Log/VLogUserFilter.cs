namespace Bratatra.Core.Log
{
	/// <summary>
	/// The user's choice of entries that listeners pass on; with nothing chosen every entry passes.
	/// </summary>
	public class VLogUserFilter : VLogFilter
	{
		public override bool FilterEntry(VLogEntry entry)
		{
			return true;
		}
	}
}
