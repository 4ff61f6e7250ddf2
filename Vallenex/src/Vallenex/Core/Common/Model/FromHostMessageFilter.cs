/*
 * Groups messages by the host part of the sender address. Evaluate matches when any sender of the
 * message has the same host as Host, ignoring case, and the key, title, image and colour
 * references all derive from that same Host string. The SmtpAddress constructor takes Host from an
 * address, while the parameterless one leaves it for the setter to fill before Evaluate or the
 * hash-based lookups run.
 */
using System;
using System.Net.Mail;
using Vallenex.Core.Utilities;

namespace Vallenex.Core.Common.Model
{
    public class FromHostMessageFilter : StackFilterBase
    {
        public FromHostMessageFilter()
        {

        }

        public FromHostMessageFilter(SmtpAddress fromAddress)
        {
            Host = fromAddress.Host;
        }

        public String Host { get; set; }

        public override bool Evaluate(Model.EvaluationRequestParameters requestParameters)
        {
            // Stops at the first sender whose host matches, so one matching sender is enough even
            // if the others differ.
            foreach (var address in requestParameters.SenderAddresses)
            {
                if (Host.Equals(address.Host, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        public override String GetFilterKey()
        {
            return "Company: " + Host;
        }

        public override ZoominResourceRef GetDefaultImage()
        {
            // Image and background colour use the same Company group and the same hash of Host, so
            // each host gets one key for both.
            return new ZoominResourceRef(ZoominResourceGroup.Company, Host.FastHashCode());
        }

        public override ZoominResourceRef GetBackgroundColor()
        {
            return new ZoominResourceRef(ZoominResourceGroup.Company, Host.FastHashCode());
        }

        public override string GetDefaultTitle()
        {
            if (!String.IsNullOrEmpty(Host))
            {
                return Host;
            }

            return "(untitled)";
        }


        public override string GetFromAddress()
        {
            return Host;
        }

        public override BasicContact GetImageRequest()
        {
            return new BasicContact()
            {
                IsCompany = true,
                CompanyName = Host
            };
        }

        public override StackFilterSender GetSenderInfo()
        {
            // A host can cover several sender addresses, so this filter reports itself as
            // multi-sender.
            return StackFilterSender.MultiSender;
        }

        public override void CombineCategory(ref StackFilterCategory category)
        {
            category |= StackFilterCategory.Company;
            base.CombineCategory(ref category);

        }
    }
}
