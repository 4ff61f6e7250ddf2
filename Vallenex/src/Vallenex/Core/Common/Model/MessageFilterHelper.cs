/*
 * Static helpers for message filters: XML round-tripping of filter trees, building root AND
 * filters for a sender or a company host, deriving default titles and combined categories, and
 * producing a synthetic SmtpAddress that stands for a filter. One XmlSerializer, rooted at
 * MessageFilterAnd and aware of the listed filter types, is created on first use and reused. Both
 * serialize and deserialize swallow every exception and return null, so a null result means empty
 * input, a null filter or a failure.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Net.Mail;


namespace Vallenex.Core.Common.Model
{
    public static class MessageFilterHelper
    {
        /// <summary>
        /// Reused because each XmlSerializer built with extra types generates a new serialization
        /// assembly.
        /// </summary>
        private static XmlSerializer cachedSerializer;

        private static XmlSerializer GetSerializer()
        {
            return cachedSerializer ?? (cachedSerializer = new XmlSerializer(RootType, Types));
        }

        public static Type RootType
        {
            get
            {
                return typeof(MessageFilterAnd);
            }
        }

        public static MessageFilterAnd CreateRootInstance()
        {
            return new MessageFilterAnd();
        }

        public static Type[] Types
        {
            get
            {
                // A new array is returned on each read; a filter type missing here makes
                // serialization throw, which AsXmlString turns into null.
                return new Type[] { 
                        typeof(MessageFilterOr),
                        typeof(FromHostMessageFilter),
                        typeof(FromMessageFilter),
                        typeof(ContainsKeywordMessageFilter),
                        typeof(FolderMessageFilter)
                    };
            }
        }

        public static MessageFilterList FromXmlString(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }

            try
            {
                StringReader sr = new StringReader(xml);
                XmlSerializer serializer = GetSerializer();
                // XML with the wrong root element or unknown types makes Deserialize throw, which
                // the catch turns into null.
                return (MessageFilterList)serializer.Deserialize(sr);
            }
            catch
            {
                return null;
            }
        }

        public static SmtpAddress GenerateDummyEmail(StackFilterBase filter, bool isOtherBox = false)
        {
            BasicContact c = filter.GetImageRequest();
            string address = "";
            string displayName = "";
            if (c != null)
            {
                if (c.IsCompany)
                {
                    address = "fake@" + c.CompanyName;
                    displayName = c.CompanyName;
                }
                else
                {
                    address = c.Address.Address;
                    if (!string.IsNullOrWhiteSpace(c.FirstName))
                        displayName = c.FirstName + c.LastName;
                    else
                        displayName = c.Address.Address;
                }
            }
            if (isOtherBox)
            {
                address = "Inbox@mail.example";
            }
            string aboutText = MessageFilterHelper.GetDefaultAboutText(filter);
            if (!string.IsNullOrWhiteSpace(aboutText))
            {
                aboutText = aboutText.Replace(",", "+");
                if (!string.IsNullOrWhiteSpace(address))
                    address = aboutText + "+" + address;
                else
                    address = aboutText + "@mail.example";
                if (string.IsNullOrEmpty(displayName))
                    displayName = "About: " + aboutText;
                else
                    displayName = displayName + " About: " + aboutText;
            }
            SmtpAddress addr = new SmtpAddress(address, displayName);
            // Whenever the contact has a non-blank first name, the display name is replaced by
            // "First Last", which drops any " About:" suffix built above.
            if (c != null && !string.IsNullOrWhiteSpace(c.FirstName))
                addr.DisplayName = c.FirstName + " " + c.LastName;
            return addr;
        }

        public static string AsXmlString(StackFilterBase filter)
        {
            if (filter == null)
            {
                return null;
            }

            try
            {
                StringWriter writer = new StringWriter();
                XmlSerializer serializer = GetSerializer();
                serializer.Serialize(writer, filter);
                return writer.ToString();
            }
            catch
            {
                return null;
            }

        }

        public static StackFilterBase GenerateSenderFilter(SmtpAddress address, string firstname, string lastname, string company)
        {
            // The single condition is wrapped in the same AND root type that MergeFilters and the
            // serializer use.
            MessageFilterAnd parent = MessageFilterHelper.CreateRootInstance();
            parent.Add(new FromMessageFilter(address, firstname,lastname,company));

            return parent;
        }

        public static StackFilterBase GenerateCompanyFilter(SmtpAddress address)
        {
            MessageFilterAnd parent = MessageFilterHelper.CreateRootInstance();
            parent.Add(new FromHostMessageFilter(address));

            return parent;
        }

        public static string GetDefaultFromText(StackFilterBase filter)
        {
            // Null or non-list filters have no default title and yield an empty string.
            MessageFilterList list = filter as MessageFilterList;
            if (list == null)
            {
                return string.Empty;
            }
            return list.GetDefaultFromTitle();
        }

        public static string GetDefaultAboutText(StackFilterBase filter)
        {
            MessageFilterList list = filter as MessageFilterList;
            if (list == null)
            {
                return string.Empty;
            }
            return list.GetDefaultAboutTitle();
        }

        public static StackFilterCategory GetCombinedCategories(StackFilterBase filter)
        {
            if (filter == null)
            {
                return StackFilterCategory.None;
            }
            StackFilterCategory cat = StackFilterCategory.None;
            // CombineCategory adds flags into cat, starting from None.
            filter.CombineCategory(ref cat);
            return cat;
        }

    }
}
