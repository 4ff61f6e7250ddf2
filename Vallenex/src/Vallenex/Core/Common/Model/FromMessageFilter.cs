/*
 * Groups messages by one exact sender address and carries the sender's name and company for
 * display. Evaluate checks whether the message's sender list contains Address. The key, image and
 * colour all come from the address string, and the title comes from the stored names or the
 * address. The four-argument constructor passes both name parts through ToTitleCase before storing
 * them, while the parameterless one leaves every property for setters to fill.
 */
using System;
using System.Linq;
using System.Net.Mail;
using Vallenex.Core.Utilities;

namespace Vallenex.Core.Common.Model
{
    public class FromMessageFilter : StackFilterBase
    {
        public FromMessageFilter()
        {

        }

        public FromMessageFilter(SmtpAddress fromAddress, String firstName, String lastName, string companyName)
        {
            Address = fromAddress;
            FirstName = firstName.ToTitleCase();
            LastName = lastName.ToTitleCase();
            CompanyName = companyName;
        }

        public SmtpAddress Address { get; set; }
        public String FirstName { get; set; }

        public String LastName { get; set; }
        public String CompanyName { get; set; }

        public override bool Evaluate(Model.EvaluationRequestParameters requestParameters)
        {
            // Contains compares with SmtpAddress's own equality, so what counts as the same sender
            // depends on that type.
            return requestParameters.SenderAddresses.Contains(Address);
        }

        public override String GetFilterKey()
        {
            return "From: " + Address.Address;
        }

        public override ZoominResourceRef GetDefaultImage()
        {
            return new ZoominResourceRef(ZoominResourceGroup.People, Address.Address.FastHashCode());
        }

        public override ZoominResourceRef GetBackgroundColor()
        {
            return new ZoominResourceRef(ZoominResourceGroup.People, Address.Address.FastHashCode());
        }

        public override string GetDefaultTitle()
        {
            // Falls back in order to the full name, then the display name, then the bare address,
            // then "(untitled)". Only FirstName is checked, so FirstName "Ann" with a null
            // LastName gives "Ann " with a trailing space.
            if (!String.IsNullOrEmpty(FirstName))
            {
                return FirstName + " " + LastName;
            }

            if (Address != null && !String.IsNullOrEmpty(Address.DisplayName))
            {
                return Address.DisplayName;
            }

            if (Address != null && !String.IsNullOrEmpty(Address.Address))
            {
                return Address.Address;
            }

            return "(untitled)";
        }

        public override string GetFromAddress()
        {
            return Address.Address;
        }

        public override BasicContact GetImageRequest()
        {
            // Requests a person image (IsCompany false) with the address and names, unlike the
            // host filter, which sends only a company name.
            return new BasicContact()
            {
                IsCompany = false,
                Address = Address,
                FirstName = FirstName,
                LastName = LastName,
                CompanyName = CompanyName
            };
        }

        public override StackFilterSender GetSenderInfo()
        {
            return StackFilterSender.SingleSender;
        }

        public override void CombineCategory(ref StackFilterCategory category)
        {
            // Adds the VIP flag before the base class merges in its own flags.
            category |= StackFilterCategory.VIP;
            base.CombineCategory(ref category);

        }
    }
}
