/*
 * Extension method that picks an SMTP address for a contact. It tries the three e-mail fields in
 * order through OomAddressHelper's string resolver and returns the first address of the first
 * field that resolves. It returns null for a null contact or when no field resolves.
 */
using NetOffice.OutlookApi;
using System.Collections.Generic;
using System.Linq;
using Vallenex.Core.Common.Helper;
using BelvoNor.Helpers;
namespace BelvoNor.Oom
{
    public static class OomContactHelper
    {
        public static string GetSmtpAddress(this ContactItem contact)
        {
            if (contact == null)
            {
                return null;
            }

            List<string> smtp;
            using (var logger = new NetOfficeLeakLogger("OomContactHelper.GetSmtpAddress", 0))
            {

                // An empty field fails to resolve and moves on to the next field.
                if (OomAddressHelper.ResolveSmtpAddress(contact.Email1Address, out smtp))
                {
                    return smtp.FirstOrDefault();
                }

                if (OomAddressHelper.ResolveSmtpAddress(contact.Email2Address, out smtp))
                {
                    return smtp.FirstOrDefault();
                }

                if (OomAddressHelper.ResolveSmtpAddress(contact.Email3Address, out smtp))
                {
                    return smtp.FirstOrDefault();
                }
            }
            return null;
        }
    }
}
