
namespace Vallenex.Business.Mail
{
	/// <summary>
	/// Identifies a message in its store.
	/// </summary>
	public class ItemId
	{
		private readonly string _universalId;

		public ItemId(string pUniversalId)
		{
			_universalId = pUniversalId;
		}

		/// <summary>
		/// The store-wide id, the same for every version of a message; compared by value.
		/// </summary>
		public string UniversalId()
		{
			return _universalId;
		}

		public override string ToString()
		{
			return _universalId;
		}
	}
}
