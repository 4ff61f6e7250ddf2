
namespace Vallenex.Business.Contact
{
	/// <summary>
	/// A source that locates contacts.
	/// </summary>
	public interface IContactSource
	{
	}
}
