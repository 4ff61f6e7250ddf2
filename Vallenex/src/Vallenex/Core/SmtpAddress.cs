using System;
using System.Net.Mail;
using System.Text.RegularExpressions;
using Vallenex.Core.Utilities;

namespace Vallenex.Core
{
    /// <summary>
    /// An SMTP address with an optional display name. Two addresses are equal when their Address
    /// matches ignoring case; the display name plays no part. The parameterless constructor and
    /// the setters are there for XmlSerializer.
    /// </summary>
    public class SmtpAddress
    {
        private const string SmtpPrefix = "smtp:";
        private static readonly Regex ValidAddress = new Regex(@"^[^@\s<>,;:""]+@[^@\s<>,;:""]+\.[^@\s<>,;:""]+$");

        public SmtpAddress()
        {
        }

        public SmtpAddress(string address)
            : this(address, null)
        {
        }

        public SmtpAddress(string address, string displayName)
        {
            Address = address;
            DisplayName = displayName;
        }

        public string Address { get; set; }
        public string DisplayName { get; set; }

        /// <summary>
        /// The part before the last '@', or the whole address when it has none.
        /// </summary>
        public string User
        {
            get
            {
                int at = Address == null ? -1 : Address.LastIndexOf('@');
                return at < 0 ? Address : Address.Substring(0, at);
            }
        }

        /// <summary>
        /// The part after the last '@', empty when there is none.
        /// </summary>
        public string Host
        {
            get
            {
                int at = Address == null ? -1 : Address.LastIndexOf('@');
                return at < 0 ? string.Empty : Address.Substring(at + 1);
            }
        }

        /// <summary>
        /// Null when the address is not a valid SMTP address.
        /// </summary>
        public MailAddress MailAddress
        {
            get { return IsValidSmtpAddress(Address) ? new MailAddress(NormalizeAddress(Address, true), DisplayName) : null; }
        }

        /// <summary>
        /// "john.doe" split on '.' gives "john" and "doe"; false with empty names when the user
        /// part has no such separator between two non-empty parts.
        /// </summary>
        public bool GuessNameFromUser(char separator, out string firstName, out string lastName)
        {
            return StringExtensions.SplitOnLastToken(User, separator, out firstName, out lastName);
        }

        /// <summary>
        /// True when the text looks like an address: an '@' with text on both sides.
        /// </summary>
        public static bool IsSmtpAddressLenientCheck(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return false;

            int at = text.Trim().IndexOf('@');
            return at > 0 && at < text.Trim().Length - 1;
        }

        /// <summary>
        /// A single user@host.domain address, optionally wrapped as "SMTP:" (as in proxy
        /// addresses); X400/X500 and display-name forms are refused.
        /// </summary>
        public static bool IsValidSmtpAddress(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
                return false;

            return ValidAddress.IsMatch(NormalizeAddress(address, true));
        }

        /// <summary>
        /// Trimmed and lower-cased; with unwrapSmtp a leading "SMTP:" is removed too.
        /// </summary>
        public static string NormalizeAddress(string address, bool unwrapSmtp)
        {
            if (address == null)
                return null;

            string result = address.Trim();
            if (unwrapSmtp && result.StartsWith(SmtpPrefix, StringComparison.OrdinalIgnoreCase))
                result = result.Substring(SmtpPrefix.Length).Trim();

            return result.ToLowerInvariant();
        }

        public override bool Equals(object obj)
        {
            SmtpAddress other = obj as SmtpAddress;
            return other != null && string.Equals(Address, other.Address, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return Address == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Address);
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(DisplayName) ? Address : string.Format("{0} <{1}>", DisplayName, Address);
        }
    }
}
