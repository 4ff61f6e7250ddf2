/*
 * Tries a list of picture finders in order and returns the first non-null result, so the order in
 * which finders are added sets their priority. A finder that throws is logged and the next one is
 * tried. If none answers, a not-found line is logged and null is returned. It also holds the
 * diacritic-stripping helper that the LinkedIn finder and parser use on names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Bratatra.Framework.Core.Log.Interface;
using Vallenex.Business.Mail;
using Vallenex.Core;

namespace Vallenex.Business.Contact.Social
{
    public class AggregatedPictureFinder : List<IPictureFinder>, IPictureFinder {
        public AggregatedPictureFinder(params IPictureFinder[] pPictureFinders) {
            if (pPictureFinders == null)
                throw new ArgumentNullException("pPictureFinders");
            // Zero finders is allowed; GetPictureInfo then returns null.
            AddRange(pPictureFinders);
        }

        public static string RemoveDiacritics(string stIn) {
            if (string.IsNullOrEmpty(stIn))
                return stIn;

            // Decomposition splits an accented letter into its base letter and combining marks,
            // e.g. "é" becomes "e" plus a combining acute accent; the loop below drops the marks,
            // giving "e".
            string stFormD = stIn.Normalize(NormalizationForm.FormD);

            StringBuilder sb = new StringBuilder();

            for (int ich = 0; ich < stFormD.Length; ich++) {
                UnicodeCategory uc = CharUnicodeInfo.GetUnicodeCategory(stFormD[ich]);
                if (uc != UnicodeCategory.NonSpacingMark) {
                    sb.Append(stFormD[ich]);
                }
            }

            return (sb.ToString());
        }

        public PictureInfo GetPictureInfo(BasicContact request) {
            if (request == null) {
                throw new ArgumentNullException("request", "Invalid null contact");
            }
            PictureInfo result = null;

            IEnumerator<IPictureFinder> pictureFindersEnum = this.GetEnumerator();

            // The result check ends the loop at the first finder that answers, so later finders
            // are not called.
            while (pictureFindersEnum.MoveNext() && (result == null)) {
                try {
                    IPictureFinder finder = pictureFindersEnum.Current;
                    result = finder.GetPictureInfo(request);
                    if (result != null) {
                        LogManager.This.PostLog(this, null, LogSeverityType.Information, string.Format("Found picture for contact: '{0}' on: {1}", request, finder.GetType().Name));
                    }
                }
                catch (Exception ex) {
                    LogManager.Log("PictureFinder WTF?:" + ex);
                }
            }

            if (result == null) {
                LogManager.This.PostLog(this, null, LogSeverityType.Information, string.Format("No picture for contact: '{0}'", request));
            }

            return result;
        }
    }
}
