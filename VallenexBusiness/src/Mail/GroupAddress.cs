/*
 * Subclass of SmtpAddress that adds no members; each constructor passes its arguments unchanged to
 * the base constructor.
 */
using Vallenex.Core;

namespace Vallenex.Business.Mail
{
    public class GroupAddress : SmtpAddress
    {
        public GroupAddress(string pSmtpAddress) : base(pSmtpAddress)
        {
        }

        public GroupAddress(string pSmtpAddress, string pDisplayName) : base(pSmtpAddress, pDisplayName)
        {
        }
    }
}
