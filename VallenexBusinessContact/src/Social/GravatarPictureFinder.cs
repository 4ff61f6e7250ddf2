/*
 * Checks for an avatar by downloading an image URL built from a hash of the lowercased mail
 * address plus a size. A successful download returns that URL; companies and any failed download
 * give null.
 */
using System;
using System.Net;
using Bratatra.Framework.Core.Log.Interface;
using Vallenex.Business.Mail;
using Vallenex.Core;
using Vallenex.Core.Utilities;

namespace Vallenex.Business.Contact.Social
{
    public class GravatarPictureFinder : IPictureFinder
    {
        /// <summary>
        /// Setting: the avatar service's base URL.
        /// </summary>
        public static string BaseUrl = "http://www.gravatar.com/avatar/";

        public int Size { get; set; }

        public GravatarPictureFinder()
        {
            Size = 200;
        }

        private static string GetUrl(string email,int size)
        {
            string url = GetHashedURL(email);
            // Size 0 leaves out the size parameter; the default 200 gives BaseUrl + hash +
            // "?d=404&s=200".
            if(size < 0 || size >600)
            {
                throw new ArgumentOutOfRangeException("size", "The image size should be between 20 and 80");
            }    
            if (size > 0)
            {
                url += "&s="+size;
            }

            return url;
        }

        private static string GetHashedURL(string email)
        {
            email = email.ToLower();
            // Lowercasing first maps case variants of an address to one hash; "d=404" makes the
            // service answer 404 instead of a default image when no avatar exists.
            email = email.ComputeMd5Hash();
            //return default image
            return BaseUrl + email + "?d=404";
        }

        public PictureInfo GetPictureInfo(BasicContact request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request", "Invalid null contact");
            }
            if (request.IsCompany)
                return null;

            string email = request.Address.Address;

            string url = GetUrl(email,Size);


            WebClient wc = new WebClient();
            try
            {
                // The bytes are discarded, since the download only proves the image exists; a 404
                // for a missing avatar lands in the empty catch.
                wc.DownloadData(url);
                return new PictureInfo(new Uri(url),PictureFinderType.Gravatar);
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
