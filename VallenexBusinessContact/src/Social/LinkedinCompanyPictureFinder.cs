/*
 * Finds a company logo by fetching the company page for the contact's company name and matching
 * the logo image tag whose alt text is that name. If the full name finds nothing, it retries
 * without a trailing ".com" and then with only the first word. The captured URL is turned into a
 * 200x200 variant, and any request or URL error is logged and gives null.
 */
using System;
using System.Text.RegularExpressions;
using Bratatra.Framework.Core.Log.Interface;
using Vallenex.Business.Mail;
using Vallenex.Core;
using Vallenex.Net;

namespace Vallenex.Business.Contact.Social
{
    public class LinkedinCompanyPictureFinder : IPictureFinder
    { 
        public LinkedinCompanyPictureFinder()
        {
        }

        public PictureInfo GetPictureInfo(BasicContact request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request", "Invalid null contact");
            }

            if (!request.IsCompany || string.IsNullOrEmpty(request.CompanyName))
                return null;


            PictureInfo result = null;
            string companyname = request.CompanyName;
            try
            {
                Match match = GetMatchForCompany(companyname);
                if (match == null || !match.Success)
                {
                    // Each fallback builds on the previous one, e.g. "Acme Widgets.com" is tried
                    // as is, then as "Acme Widgets", then as "Acme".
                    if (companyname.EndsWith(".com"))
                    {
                        companyname = companyname.Substring(0, companyname.Length - 4);
                        match = GetMatchForCompany(companyname);
                    }
                    if (match == null || !match.Success)
                    {
                        if (companyname.IndexOf(' ') >= 0)
                        {
                            //take only the first word
                            string[] words = companyname.Split(' ');
                            if(words.Length > 1)
                            {
                                companyname = words[0];
                                match = GetMatchForCompany(companyname);
                            }
                        }
                    }
                }


                if (match !=null  && match.Success)
                {
                    string url = "http" + match.Groups[1].Value;
                    url = url.Replace("/media/", "/mpr/mpr/shrink_200_200/");
                    result = new PictureInfo(new Uri(url), PictureFinderType.LinkedinCompany);
                }
            }
            catch (Exception ex)
            {
                LogManager.This.PostLog(this, null, LogSeverityType.Warning,"Failed to get LinkedIn picture for company: " + request.Address.Address,ex);
            }
            return result;
        }

        private Match GetMatchForCompany(string Company)
        {
            string html = null;
            html = HttpHelper.Request(LinkedinPictureFinder.BaseUrl + "/company/"+Company, LinkedinPictureFinder.LinkedInRequestTimeout);

            if (string.IsNullOrEmpty(html))
                return null;

            //individual picture => <img src="..." alt="..." class="photo coin">
            //company picture => <img src="..." alt="..." class="logo">
            string pattern = "<img src=\"http(.*)\" alt=\"" + Regex.Escape(Company) + "\" class=\"logo\"";
            // The alt text must equal the escaped name being tried, ignoring case, so a fallback
            // name succeeds only if the page uses that exact name.
            return Regex.Match(html, pattern, RegexOptions.IgnoreCase);
        }
    }
}
