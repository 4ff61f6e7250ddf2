/*
 * Holds a contact's name, company flag and address, and can fill empty names from the address or
 * test a search string against it. Both methods dereference Address, so it must be set before
 * either is called.
 */
using System;
using System.Linq;
using Bratatra.Core;
using Vallenex.Core;
using System.ComponentModel;
using Vallenex.Core.Utilities;

namespace Vallenex.Core
{
    public class BasicContact : ZoominObject
    {
        public bool IsCompany { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CompanyName { get; set; }
        public SmtpAddress Address { get; set; }

        public void DeduceNamesFromAddress()
        {
            if (IsCompany)
                return;

            if (string.IsNullOrEmpty(FirstName) && string.IsNullOrEmpty(LastName))
            {
                string firstName, lastName;

                // Tries '.' as the separator first and falls back to '_' only when that guess
                // reports failure. Whatever the second call outputs is stored, even if it also
                // fails.
                if (!Address.GuessNameFromUser('.', out firstName, out lastName))
                    Address.GuessNameFromUser('_', out firstName, out lastName);

                FirstName = firstName;
                LastName = lastName;
            }

            if (string.IsNullOrEmpty(CompanyName))
            {
                string domain, topLevelDomain;
                // CompanyName gets the first output of splitting the host on its last '.'.
                StringExtensions.SplitOnLastToken(Address.Host, '.', out domain, out topLevelDomain);

                CompanyName = domain;
            }        
        }

        public bool Matches(string searchString)
        {
            // The address must contain '@'. The search then matches case-insensitively anywhere in
            // the address or the display name, so an empty search string matches every such
            // address.
            return (!string.IsNullOrEmpty(Address.Address)
                    && Address.Address.Contains("@")
                    && (Address.Address.IndexOf(searchString, StringComparison.InvariantCultureIgnoreCase) >= 0
                            || (!string.IsNullOrEmpty(Address.DisplayName) && Address.DisplayName.IndexOf(searchString, StringComparison.InvariantCultureIgnoreCase) >= 0)));
        }
    }
}
