/*
 * Declares a lookup that returns picture information for a basic contact.
 */
using Vallenex.Business.Mail;
using Vallenex.Core;


namespace Vallenex.Business.Contact.Social
{
    public interface IPictureFinder
    {
        PictureInfo GetPictureInfo(BasicContact request);
    }
}
