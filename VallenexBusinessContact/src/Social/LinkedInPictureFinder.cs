/*
 * Finds a person's profile picture by fetching a public directory page for their first and last
 * name and scraping it with plain string searches. LinkedinParser cuts the page into one segment
 * per "vcard" marker and fills a VCard from each segment with names, titles and picture URLs. It
 * then picks the first card whose names match the contact's, ignoring case and accents, and whose
 * title or expanded title contains the company name. LinkedinPictureFinder rewrites the chosen
 * URL's size segment to 200x200.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Bratatra.Framework.Core.Log.Interface;
using Vallenex.Business.Mail;
using Vallenex.Core;
using Vallenex.Core.Utilities;
using Vallenex.Net;

namespace Vallenex.Business.Contact.Social
{
    class LinkedinParser
    {
        private string _Html;

        public LinkedinParser(string pHtml)
        {
            _Html = pHtml;
        }

        /// <summary>
        /// Returns all vcards found in the html
        /// </summary>
        /// <returns></returns>
        private VCard[] GetVCards()
        {
            var vCards = new List<VCard>();
            //add all vcard elements in one list of positions
            var positions = new List<int>();
            string html = _Html;
            int position = -1;
            int previousPos = 0;
            //english
            var vcardToken = "\"vcard\"";
            // Pages with the quoted class token use it; otherwise the space-delimited form is
            // searched, which catches "vcard" as one of several class names.
            if (html.IndexOf(vcardToken) ==-1)
            {
                //french and others
                vcardToken = " vcard ";
            }
            while ((position = html.IndexOf(vcardToken, previousPos)) > -1)
            {
                positions.Add(position);
                // Searching resumes one character past each hit, so each occurrence is recorded
                // once.
                previousPos = position + 1;
            }

            html = _Html;
            //position and all vcards are present. Analyse text between positions
            for (int index = 0; index < positions.Count; index++)
            {
                position = positions[index];

                int positionEnd = html.Length;
                if (index < positions.Count - 1)
                {
                    // Each segment runs from its token to the next token, and the last segment
                    // runs to the page end; e.g. tokens at 100 and 900 in a 1500-character page
                    // give segments 100–899 and 900–1499.
                    positionEnd = positions[index + 1];
                }

                // we now have one vcard text to analyse
                VCard vCard = new VCard();
                var vcardText = html.Substring(position, positionEnd - position);
                vCard.ViewProfileUrl = GetViewProfileUrl(vcardText);
                vCard.ProfileUrl = GetProfileUrl(vcardText);
                vCard.Title = GetTitle(vcardText);
                //sometimes extended title is given
                vCard.ExpandedTitle = GetExtendedTitle(vcardText);
                //sometimes names are given
                vCard.GivenName = GetFirstName(vcardText);
                vCard.FamilyName = GetLastName(vcardText);
                //sometimes matching profile picture is given
                vCard.PictureUrl = GetPictureUrl(vcardText); 


                // A card without a photo has an empty PictureUrl, which GetFullSizePictureUrl
                // returns unchanged.
                vCard.FullSizePictureUrl = GetFullSizePictureUrl(vCard.PictureUrl);
                vCards.Add(vCard);
            }

            return vCards.ToArray();
        }

        private string GetViewProfileUrl(string pText)
        {
            // The substring searches give relative offsets, so they are shifted back to absolute
            // positions before the final cut; the result is the href value after "view-profile",
            // or an empty string.
            int posViewProfile = pText.IndexOf("view-profile");
            if (posViewProfile != -1)
            {
                posViewProfile += "view-profile".Length;
                int posHref = pText.Substring(posViewProfile).IndexOf("href=\"");
                if (posHref != -1)
                {
                    posHref += posViewProfile + "href=\"".Length;
                    int posViewProfileEnd = pText.Substring(posHref).IndexOf('"');
                    if (posViewProfileEnd != -1)
                    {
                        return pText.Substring(posHref, posViewProfileEnd);
                    }
                }
            }
            return string.Empty;

        }

        /// <summary>
        /// Card names are already stripped of diacritics, and IgnoreNonSpace also ignores the
        /// caller's accents, so "José" matches "Jose".
        /// </summary>
        public Uri GetPictureUrl(string firstName,string lastName,string companyName)
        {
            VCard[] lVCards = GetVCards();

            foreach (VCard lCard in lVCards)
            {
                if (firstName != null 
                    && lCard.GivenName != null
                    && string.Compare(firstName,lCard.GivenName,CultureInfo.InvariantCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) == 0
                    && lastName != null 
                    && lCard.FamilyName != null
                    && string.Compare(lastName, lCard.FamilyName, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) == 0
                    && companyName !=null)
                {
                    // An empty company name is found at index 0 of any string, so it matches every
                    // card whose names match. Title and ExpandedTitle are not null here, because
                    // their helpers return an empty string when nothing is found.
                    if (lCard.Title.IndexOf(companyName, StringComparison.InvariantCultureIgnoreCase) != -1 ||
                        lCard.ExpandedTitle.IndexOf(companyName, StringComparison.InvariantCultureIgnoreCase) != -1)
                    {
                        //good we have matching records
                        if (!string.IsNullOrEmpty(lCard.FullSizePictureUrl))
                        {
                            return new Uri(lCard.FullSizePictureUrl);
                        }
                    }

                }
            }
            return null;
        }


        //http://c.lnkd.licdn.com/mpr/mpr/shrink_40_40/p/4/000/027/309/161557b.jpg
        //http://media.linkedin.com/p/4/000/027/309/161557b.jpg
        public string GetFullSizePictureUrl(string pPictureUrl)
        {
            //p/4/000/027/309/161557b.jpg

            int pos = pPictureUrl.IndexOf("/p/");
            if (pos != -1)
            {
                string file = pPictureUrl.Substring(pos);
                pos = pPictureUrl.IndexOf("linkedin.com");
                if (pos != -1)
                {
                    pos += "linkedin.com".Length;
                    return pPictureUrl.Substring(0, pos) + "/media" + file;
                }

            }
            return pPictureUrl;

        }

        /// <summary>
        /// Extracts the profile url from the first link following a &lt;strong&gt; tag
        /// </summary>
        /// <param name="lText"></param>
        /// <returns></returns>
        private string GetProfileUrl(string lText)
        {
            int position = lText.IndexOf("<strong>");
            if (position != -1)
            {
                int positionHttp = lText.IndexOf("http://", position + 1);
                if (positionHttp != -1)
                {
                    int positionEnd = lText.IndexOf('"', positionHttp);
                    if (positionEnd != -1)
                    {
                        return lText.Substring(positionHttp, positionEnd - positionHttp);
                    }
                }
            }
            return string.Empty;
        }
        private string GetTitle(string lText)
        {
            int pos = lText.IndexOf("vcard-basic");
            int posEnd;
            if (pos != -1)
            {
                //works in eng and fr
                int posClass = lText.Substring(pos).IndexOf("dd class");
                if (posClass != -1)
                {
                    posClass += pos;
                    // Moves posClass to the '>' that closes the "dd class" tag; the title text
                    // starts one character past it.
                    for (; posClass < lText.Length && lText[posClass] != '>'; posClass++)
                    {
                    }
                }
                // A card without a title has no "dd class".
                if (posClass == -1)
                {
                    return string.Empty;
                }
                posEnd = lText.Substring(posClass).IndexOf('<');
                if (posEnd != -1)
                {
                    // posEnd is counted from the '>', so the text length is posEnd - 1; e.g. ">CEO
                    // at Acme<" gives posEnd 12 and returns the 11 characters "CEO at Acme".
                    return lText.Substring(posClass+1, posEnd-1);
                }
            }
            return string.Empty;

        }
        private string GetExtendedTitle(string lText)
        {
            char[] cutChars = { (char)10, ' ' };
            int pos = lText.IndexOf("vcard-expanded");
            if (pos != -1)
            {
                int posSpan = lText.Substring(pos).IndexOf("<span>");
                if (posSpan != -1)
                {
                    posSpan += pos + "<span>".Length;
                    int posEnd = lText.Substring(posSpan).IndexOf("<");
                    if (posEnd != -1)
                    {
                        //<span>
                        //    HCL Technologies | Montreal Area, Canada
                        //    <span class="current-institute-count">(1 connection)</span>
                        //</span>
                        //Exemple of a bad bad string : HCL Technologies | Montreal Area, Canadatt<span class="current-institute-count">
                        return WebUtility.HtmlDecode(lText.Substring(posSpan, posEnd).Trim(cutChars));
                    }
                }
            }
            return string.Empty;
        }

        private string GetFirstName(string lText)
        {
            string res = GetHtmlValueByClass(lText, "given-name");
            // For example, "Jos&eacute;" decodes to "José" and becomes "Jose".
            res = AggregatedPictureFinder.RemoveDiacritics(res);
            return res;
        }
        private string GetLastName(string lText)
        {
            string res = GetHtmlValueByClass(lText, "family-name");
            res = AggregatedPictureFinder.RemoveDiacritics(res);
            return res;

        }
        private string GetPictureUrl(string lText)
        {
            //<img src="http://c.lnkd.licdn.com/mpr/mpr/shrink_40_40/p/4/000/027/309/161557b.jpg" width="40" height="40" alt="..." class="photo fn  header-photo">

            return GetAttributeValueByClass(lText, "photo", "src");
        }
        private string GetAttributeValueByClass(string lText, string pClass, string pAttribute)
        {
            // The class match is a prefix, so class="photo fn header-photo" matches "photo".
            int pos = lText.IndexOf("class=\"" + pClass);
            if (pos != -1)
            {
                //first we need to go back to reach the current pos, the tag opening sign
                for (; pos > -1 && lText[pos] != '<'; pos--)
                {
                }
                //then we need to find the attribute
                int posAttribute = lText.IndexOf(pAttribute, pos);
                // The attribute name is searched from the tag's '<', and the value is taken
                // between the next two double quotes and HTML-decoded; without a closing quote,
                // the rest of the text is returned undecoded.
                if (posAttribute != -1)
                {
                    for (; posAttribute < lText.Length && lText[posAttribute] != '"'; posAttribute++) ;
                    posAttribute++;
                    int posAttributeEnd = lText.IndexOf('"', posAttribute);
                    if (posAttributeEnd == -1)
                    {
                        return lText.Substring(posAttribute);
                    }
                    else
                    {
                        return WebUtility.HtmlDecode(lText.Substring(posAttribute, posAttributeEnd - posAttribute));
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="lText">html text</param>
        /// <param name="pClass">class reference</param>
        /// <returns></returns>
        private string GetHtmlValueByClass(string lText,string pClass)
        {
            int pos = lText.IndexOf("class=\"" + pClass);
            if (pos != -1)
            {
                //find the position next '>'
                for(;pos< lText.Length && lText[pos]!='>';pos++);
                // The value is the text between the first '>' after the class match and the next
                // '<', HTML-decoded; nested markup ends it early.
                int posStart = pos;
                //serach for '<' to find the value end
                for (; pos < lText.Length && lText[pos] != '<'; pos++) ;
                int posEnd = pos;

                return WebUtility.HtmlDecode(lText.Substring(posStart + 1, posEnd - posStart - 1));
            }
            return string.Empty;

        }
    }
    /// <summary>
    /// Holds the fields scraped from one vcard segment; the parser fills every field with a string,
    /// which is empty when nothing was found.
    /// </summary>
    class VCard
    {
        public string GivenName;
        public string FamilyName;
        public string ProfileUrl;
        /*          - <span>
                    HCL Technologies | Montreal Area, Canada 
                  <span class="current-institute-count">(1 connection)</span>
                    </span> 
                  <span class="title">Former Global Business Director with HCL Technologies| Montreal Area, Canada</span> 
                  This is the safest one. If 'original' name is same provided by caller, we can consider it as ok.
                  */
        public string ExpandedTitle;
        /// <summary>
        /// <dd class="title">...</dd> 
        /// </summary>
        public string Title;
        public string PictureUrl;
        public string ViewProfileUrl;
        public string FullSizePictureUrl;
    }
    public class LinkedinPictureFinder : IPictureFinder
    {
        /// <summary>
        /// This request timeout is passed to HttpHelper.Request and is shared with
        /// LinkedinCompanyPictureFinder.
        /// </summary>
        public const int LinkedInRequestTimeout = 15000;

        /// <summary>
        /// Setting: the site's base URL, also used by LinkedinCompanyPictureFinder.
        /// </summary>
        public static string BaseUrl = "http://www.linkedin.com";

        public LinkedinPictureFinder() { }

        public PictureInfo GetPictureInfo(BasicContact request)
        {
            if (request == null) 
            {
                throw new ArgumentNullException("request", "Invalid null contact");
            }
            if (request.IsCompany)
                return null;

            PictureInfo result = null;
            // Both names are required, because the directory URL is built from them.
            if (!string.IsNullOrEmpty(request.FirstName) && !string.IsNullOrEmpty(request.LastName)) 
            {
                string firstName = AggregatedPictureFinder.RemoveDiacritics(request.FirstName);
                string lastName = AggregatedPictureFinder.RemoveDiacritics(request.LastName);
                string httpResult = null;
                try
                {
                    // The stripped names go into the path as they are, e.g. "José" "Durand"
                    // requests BaseUrl + "/pub/dir/Jose/Durand".
                    httpResult = HttpHelper.Request(BaseUrl + "/pub/dir/" + firstName + "/" + lastName, LinkedInRequestTimeout);
                }
                catch (Exception ex)
                {
                    LogManager.This.PostLog(this, null, LogSeverityType.Warning
                        , "Failed to get LinkedIn picture for: " + request.Address.Address, ex);
                }

                // A failed request was logged above; both an empty page and a failed request give
                // null.
                if (string.IsNullOrEmpty(httpResult))
                    return null;

                LinkedinParser parser = new LinkedinParser(httpResult);
                // Matching uses the original names, which the accent-insensitive comparison treats
                // as equal to the stripped card names.
                Uri pictureUrl = parser.GetPictureUrl(request.FirstName, request.LastName, request.CompanyName);
                if (pictureUrl != null)
                {
                    // Resize Picture to 200x200
                    string url = pictureUrl.ToString();
                    // Any "shrink_W_H" segment becomes "shrink_200_200", e.g.
                    // ".../shrink_40_40/p/4/a.jpg" becomes ".../shrink_200_200/p/4/a.jpg"; a URL
                    // without one is unchanged.
                    url = Regex.Replace(url, "shrink_[0-9]+_[0-9]+", "shrink_200_200", RegexOptions.IgnoreCase);
                    result = new PictureInfo(new Uri(url), PictureFinderType.Linkedin);
                }
            }
            return result;
        }
    }
}
