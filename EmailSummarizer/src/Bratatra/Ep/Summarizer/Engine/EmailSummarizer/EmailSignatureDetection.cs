using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Bratatra.Ep.Summarizer.LCS;

namespace Bratatra.Ep.Summarizer.Engine.EmailSummarizer
{
    /// <summary>
    /// The logic for email signature detection.
    /// </summary>
    public class EmailSignatureDetection : ITextBlockLocator
    {
        #region Fields
        private string _username = string.Empty;
        private string _reverseUsername = string.Empty;
        private string _email = string.Empty;
        private string _companyDomain = string.Empty;
        private string _emailUser = string.Empty;
        private char[] _commonNameTitleSeparators = new char[] { ',', '/', '|' };

        /// <summary>
        /// The maximum number of allowed words in a full name.
        /// </summary>
        private const int MAX_FULL_NAME_WORDS = 4;
        private const int MAX_NUM_WORDS_IN_SIGNATURE_LINE = 10;

        /// <summary>
        /// Address cannot be longer than this. If it is, we call the rest the final empty line position
        /// </summary>
        private const int MAX_ADDRESS_WORDS = 15;

        /// <summary>
        /// A signature line contains this much common characters
        /// to be considered part of a signature section, instead of
        /// an unrelated string.
        /// </summary>
        private const int MIN_LCS_MATCH_LENGTH = 5;


        /// <summary>
        /// If the name takes up more than this number of characters, then we
        /// think something is wrong.
        /// </summary>
        private const int MAX_NAME_LENGTH = 35;

        /// <summary>
        /// If company name takes up more than this number of characters, then we
        /// think something is wrong.
        /// </summary>
        private const int MAX_COMPANY_NAME_LENGTH = 15;

        private const int MAX_SIGNATURE_LENGTH = 15;

        #endregion

        #region ITextBlockLocator Members

        // Locates signature blocks from target email message
        public List<TextBlockLocation> LocateTextBlocks(string pText)
        {
            return GetSignatureSections(pText);
        }

        #endregion

        #region Auxilliary functions for setting _email etc.

        /// <summary>
        /// User name
        /// </summary>
        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                // Dots, commas and @ become spaces, so "john.smith" and "Smith,John" both become
                // separate words for matching.
                _username = value.Replace(".", " ");

                // If something like "LastName, Name" we replace , with space.
                _username = _username.Replace(",", " ");

                // New stuff. Get prefix from email...
                string[] usernameEntries = _username.Split(new char[] { '@' }, StringSplitOptions.RemoveEmptyEntries);
                _username = _username.Replace("@", " ");

                // Concat _username of them in reverse (like domain name
                // This is to circumvent the case in which the signature is in NETBIOS format (Last, First)
                // instead of normal (First Last)
                StringBuilder reverseUsernameBuilder = new StringBuilder();
                if (usernameEntries != null)
                {
                    // The entries are added in reverse with a trailing space. For example, "a b"
                    // and "c" become "c a b ".
                    for (int i = usernameEntries.Length - 1; i >= 0; i--)
                    {
                        reverseUsernameBuilder.Append(usernameEntries[i] + " ");
                    }
                }

                _reverseUsername = reverseUsernameBuilder.ToString();
            }
        }

        /// <summary>
        /// Stupid email address had to go and not be possible for us to 
        /// pick user and company names from. Thank god for other sources.
        /// </summary>
        public string Email
        {
            get
            {
                return _email;
            }

            set
            {
                // An address containing "cn=" is rejected with an exception.
                if (value.ToLower().Contains("cn="))
                {
                    throw new Exception("Expecting SMTP address, but got: " + value);
                }

                _email = value;
                string[] entries = _email.Split(new char[] { '@' }, StringSplitOptions.RemoveEmptyEntries);
                // The user and domain are set only when there is exactly one @ with text on both
                // sides. Otherwise both are cleared, and company matching then has no domain parts
                // to search.
                if (entries != null && entries.Length == 2)
                {
                    _emailUser = entries[0];
                    _companyDomain = entries[1];
                }
                else
                {
                    _emailUser = String.Empty;
                    _companyDomain = String.Empty;
                }
            }
        }
        #endregion

        #region Support logic for reading emails from file

        /// <summary>
        /// Read an entire email component file from disk and return it as StringReader. 
        /// </summary>
        private StringReader GetStringReader(string pPath)
        {
            StringReader stringReader = null;

            // Sanity check
            if (string.IsNullOrEmpty(pPath))
            {
                return stringReader;
            }

            // A missing file throws here. A null or empty path returns null instead.
            using (FileStream fileStream = new FileStream(pPath, FileMode.Open, FileAccess.Read))
            {
                if (fileStream == null)
                {
                    return stringReader;
                }

                using (StreamReader stream = new StreamReader(fileStream))
                {

                    if (stream == null)
                    {
                        return stringReader;
                    }

                    // Read our email
                    string stringData = stream.ReadToEnd();

                    // Create string reader
                    stringReader = new StringReader(stringData);
                }
            }

            return stringReader;
        }

        #endregion

        /// <summary>
        /// Returns the presumed signature sections' offsets and sizes
        /// </summary>
        /// <returns></returns>
        private List<TextBlockLocation> GetSignatureSections(string pText)
        {
            // Callers get null, not an empty list, for blank text or when no signature is found.
            if (string.IsNullOrWhiteSpace(pText))
            {
                return null;
            }

            List<string> linesList = new List<string>();
            if (!FillLinesList(pText, ref linesList))
            {
                return null;
            }

            return GetSignatureSections(linesList);
        }

        private List<TextBlockLocation> GetSignatureSections(List<string> pTextToProcess)
        {
            // Section 1. Approximate signature-related lines
            List<TextBlockLocation> textBlockLocations = new List<TextBlockLocation>();

            // Line 0 is skipped, in the same way as in header detection.
            for (int lineIndex = 1; lineIndex < pTextToProcess.Count; lineIndex ++)
            {
                //  Find name string.
                if (FindName(pTextToProcess[lineIndex]))
                {
                    // Count is -1 here to mark that the size is still unknown. The second section
                    // replaces it.
                    TextBlockLocation textBlockLocation = new TextBlockLocation(lineIndex, -1);
                    textBlockLocations.Add(textBlockLocation);
                }
                else if (FindCompany(pTextToProcess[lineIndex]))
                {
                    TextBlockLocation textBlockLocation = new TextBlockLocation(lineIndex, -1);
                    textBlockLocations.Add(textBlockLocation);
                }
            }

            // Section 2. Determining the sizes of the text blocks
            if (textBlockLocations.Count == 0)
            {
                return null;
            }

            for (int i = 0; i < textBlockLocations.Count; i++)
            {
                // Determine offset of start of real signature
                int startOfSignatureOffset = Math.Min(
                    textBlockLocations[i].Offset + 1,
                    pTextToProcess.Count - 1);

                // Determine end of signature. Sentinel value is 45
                // That is, if at index i+45, we believe that we have a new email
                int sentinelOffset = Math.Min(startOfSignatureOffset + 45, pTextToProcess.Count - 1);

                // Move right in all subsequent signature sections until we believe we have
                // hit a section that we don't believe to be part of signature or up to the maximum
                // sentinel value

                int nonEmptyLineCount = 0;

                int j;
                for (j = startOfSignatureOffset; j <= sentinelOffset; j++)
                {
                    // Don't process if empty line, otherwise we'd end the signature prematurely
                    if (!string.IsNullOrWhiteSpace(pTextToProcess[j]))
                    {
                        // This counts non-empty lines, not words. The loop stops at the 15th
                        // non-empty line.
                        nonEmptyLineCount ++;
                        if (nonEmptyLineCount >= MAX_SIGNATURE_LENGTH)
                        {
                            // We've reached the max count that we'll allow for a signature,
                            // so we'll stop here and accept what we have
                            break;
                        }

                        // A line that does not look like part of a signature ends it
                        if (!LooksLikePartOfSignature(pTextToProcess[j]))
                        {
                            // Count is set to offset difference
                            textBlockLocations[i].Count = j - textBlockLocations[i].Offset;

                            // Time to stop
                            break;
                        }
                    }
                }

                // If no exit in the above loop, set count per previous case
                if (textBlockLocations[i].Count == -1)
                {
                    // This count is measured from the name line, not from startOfSignatureOffset,
                    // so it includes the name line. For example, with Offset 10 and j = 25, Count
                    // is 15.
                    textBlockLocations[i].Count = j - textBlockLocations[i].Offset;
                }
            }

            return textBlockLocations;
        }

        #region Individual rules checkers

        /// <summary>
        /// Check for a bunch of common false positives that we don't want to send to our
        /// signature detection algorithms, thus saving us some time, but most importantly,
        /// reducing risk of false positives
        /// </summary>
        /// <param name="pInput"></param>
        /// <returns></returns>
        private bool CheckForCommonFalsePositives(string pInput)
        {
            string trimmedInput = pInput.Trim();

            // Ignore empty strings
            if (String.IsNullOrWhiteSpace(trimmedInput))
            {
                // Returning true means "reject". Blank lines are never treated as name or company
                // lines.
                return true;
            }

            // 'Dear' or 'Hello' is a giveaway that the signature detection probably got the wrong part. Skip that bad boy
            if (trimmedInput.StartsWith("Dear") || trimmedInput.StartsWith("Hello"))
            {
                return true;
            }

            // Skip if the inspected line is a header. This is so that it does not miss the actual
            // signature component of the email if one is available
            if (IsEmailHeader(trimmedInput))
            {
                return true;
            }

            // Skip common signature traits
            if (CommonSignatureTraits(trimmedInput))
            {
                return true;
            }

            // Skip something that's greater than 10 words in length. It's probably not a signature.
            string[] words = pInput.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words != null && words.Length > MAX_NUM_WORDS_IN_SIGNATURE_LINE)
            {
                return true;
            }

            // Skip greater than 4 words with no separators. Sounds like a name, but a pretty long one...
            if (words != null && words.Length > MAX_FULL_NAME_WORDS && trimmedInput.IndexOfAny(_commonNameTitleSeparators) == -1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Search an LCS in the given string for the company name
        /// </summary>
        /// <param name="pInput"></param>
        /// <returns></returns>
        private bool FindCompany(string pInput)
        {
            // Clean up pData
            if (CheckForCommonFalsePositives(pInput))
                return false;

            string trimmedInput = pInput.Trim();

            // First, check up for lines with less than n words
            string[] entries = trimmedInput.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // The line may have at most two more words than the domain has parts. For example,
            // "acme.com" allows up to 4 words.
            string[] domainEntries = _companyDomain.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (entries == null || entries.Length > domainEntries.Length + 2)
            {
                return false;
            }

            // Process:
            // Go over domain name parts and search each one for LCS in string
            // Skip the last part of the domain name since that's the extension name (com, net...)
            for (int i = 0; i < domainEntries.Length - 1; i++ )
            {
                // If we have found a LCS above 50% or 33% of the original name in the target
                if (FindNameWithLcs(domainEntries[i], trimmedInput))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Search an LCS in the given string for names
        /// </summary>
        /// <param name="pInput"></param>
        /// <returns></returns>
        private bool FindName(string pInput)
        {
            // Clean up pData
            if (CheckForCommonFalsePositives(pInput))
                return false;

            string trimmedInput = pInput.Trim();

            // Check for pData containing common name title separators (/.|) if pData has more than MAX_FULL_NAME_WORDS words
            string[] entries = trimmedInput.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string[] nameTitleEntries;
            // For a line such as "John Smith, Senior Director of Sales", only the text before the
            // first separator is compared with the name, and it may be at most 35 characters long.
            if (entries != null && entries.Length > MAX_FULL_NAME_WORDS && trimmedInput.IndexOfAny(_commonNameTitleSeparators) != -1)
            {
                nameTitleEntries = trimmedInput.Split(_commonNameTitleSeparators, StringSplitOptions.RemoveEmptyEntries);
                // Take name preceding name title separator into account
                if (nameTitleEntries != null && nameTitleEntries.Length > 1 && nameTitleEntries[0].Length <= MAX_NAME_LENGTH)
                {
                    if (FindNameWithLcs(_username, nameTitleEntries[0]))
                    {
                        return true;
                    }
                    else if (FindNameWithLcs(_reverseUsername, nameTitleEntries[0]))
                    {
                        return true;
                    }

                    return false;
                }
            }

            string[] fullnameEntries = _username.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string[] fullreversenameEntries = _reverseUsername.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // Check up for lines with less than n words
            if (entries == null || entries.Length > fullnameEntries.Length + 2)
            {
                return false;
            }

            // Check if username inside string
            if (FindNameWithLcs(_username, trimmedInput))
            {
                return true;
            }

            if (entries == null || entries.Length > fullreversenameEntries.Length + 2)
            {
                return false;
            }

            // First, check for full reverse name inside string
            if (FindNameWithLcs(_reverseUsername, trimmedInput))
            {
                return true;
            }

            // For sure we can search for common name, as it's reasonable to assume that if this
            // is found, then we found a name.

            // Secondly, check for email user
            if (!String.IsNullOrWhiteSpace(_emailUser))
            {
                // Email users of 4 characters or fewer are ignored, since short strings give loose
                // matches.
                if (_emailUser.Length > 4 && FindNameWithLcs(_emailUser, trimmedInput))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Search for name using LCS
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="pData"></param>
        /// <returns></returns>
        private bool FindNameWithLcs(string pName, string pData)
        {
            string trimmedData = pData.Trim();

            // Remove the last dot if it exists because sig may contain a
            // .com at the end but there won't be an equivalent in the source of pName
            trimmedData = trimmedData.TrimEnd(new char[] { '.' });

            // Take out spaces from name and store in specific var that contains it
            // and uses & for character interspersing.
            string longestCommonSubsequence = LCSFinder.GetLCS(PrepareForLcs(pName), PrepareForLcs(trimmedData));
            // First check if _username found inside whole string. Well, not really just the username, but rather
            // similar parts to the username...
            if (longestCommonSubsequence.Length < MIN_LCS_MATCH_LENGTH) 
            { 
                return false; 
            }

            // The divisor is the longer of the two raw lengths. Note that the data side uses the
            // trimmed length. For example, an LCS of 11 over a length of 20 gives 0.55, which
            // passes.
            int longerLength = pName.Length > pData.Length ? pName.Length : trimmedData.Length;
            // Test here if we got 50% or higher of the username found. If we do, we
            // are happy, otherwise, fall to the else case.
            float lcsRatioToSource = (float)longestCommonSubsequence.Length / longerLength;
            if (lcsRatioToSource > 0.5)
            {
                return true;
            }

            // Check for parts of name as well. If the full name is not available, perhaps
            // the first name or the last name are.
            string[] dataEntries = trimmedData.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // The fallback checks single words of 5 or more characters. A word passes if all of it
            // appears, in order, within the name.
            for (int i = 0; i < dataEntries.Length; i++)
            {
                // Take out spaces from name and store in specific var that contains it
                // and uses & for character interspersing.
                if (dataEntries[i].Length >= MIN_LCS_MATCH_LENGTH)
                {
                    string entryPart = dataEntries[i].Trim(_commonNameTitleSeparators);

                    longestCommonSubsequence = LCSFinder.GetLCS(
                        PrepareForLcs(pName.Trim(_commonNameTitleSeparators)),
                        PrepareForLcs(entryPart));

                    // If even a part of the name is found (either first or last), then we return true
                    if (longestCommonSubsequence.Length == entryPart.Length)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        private bool CommonSignatureTraits(string pData)
        {
            // Skip hyperlinks and links. These are probably signature anyways
            if (pData.ToLower().Contains("hyperlink"))
            {
                return true;
            }

            // Description of (something with a lot of slashes i.e. \\SERVER1\server2)
            if (pData.ToLower().Contains("description:"))
            {
                // The line must also contain more than two backslashes, for example
                // "\\server\share".
                if (pData.Count(x => x == '\\') > 2)
                {
                    return true;
                }
            }

            // Email regex match (must do before regular ones from tests)
            if (pData.Contains("@") && CommonRegularExpression.EmailRegex.IsMatch(pData))
            {
                return true;
            }

            // Check for link
            if (pData.ContainsOrdinalIgnoreCase("http") || pData.ContainsOrdinalIgnoreCase("ftp") || 
                pData.ContainsOrdinalIgnoreCase("mailto") || pData.ContainsOrdinalIgnoreCase("news"))
            {
                if (CommonRegularExpression.LinkRegex.IsMatch(pData))
                {
                    return true;
                }
            }

            // Check for domain
            if (pData.ContainsOrdinalIgnoreCase("www") && CommonRegularExpression.WWWRegex.IsMatch(pData))
            {
                return true;
            }


            // Check that this does not contain a popular domain as well, irrespectively
            // of whether a "www." domain was detected.
            if (CommonRegularExpression.PopularDomainRegex.IsMatch(pData))
            {
                return true;
            }

            // No US phones in the signature
            if (CommonRegularExpression.UsPhoneRegex.IsMatch(pData))
            {
                return true;
            }

            // A line in which more than half the characters are digits is treated as a signature
            // trait, such as a fax number or an ID.
            if (this.ContainsMoreNumbersThanLetters(pData))
            {
                return true;
            }
               

            return false;
        }

        private bool IsEmailHeader(string pData)
        {
            if (pData.ToLower().Contains("subject:") ||
                        pData.ToLower().Contains("from:") ||
                        pData.ToLower().Contains("date:") ||
                        pData.ToLower().Contains("cc:") ||
                        pData.ToLower().Contains("bcc:") ||
                        pData.ToLower().Contains("to:") ||
                        pData.ToLower().Contains("sent:") ||
                        pData.ToLower().Contains("fw:"))
            {
                return true;
            }

            return false;
        }

        private bool LooksLikePartOfSignature(string pData)
        {
            // Link, email, phone and numeric lines extend the signature before the header check
            // runs.
            if (CommonSignatureTraits(pData))
            {
                return true;
            }
            
            if (IsEmailHeader(pData))
            {
                return false;
            }

            // No email header...

            string trimmedData = pData.Trim();

            // Rule 1: Remove the last dot and the last comma if they exist. Some people like to
            // write SIGNATURE, Username-Computer, IT Department. instead of SIGNATURE, Username-Computer, IT Department
            trimmedData = trimmedData.TrimEnd(new char[] { '.' });
            trimmedData = trimmedData.TrimEnd(new char[] { ',' });

            // Rule 1a: If there are no alpha characters in data, then we can conclude
            // it's not a signature section. There are probably URLs or numbers on those lines.
            int totalNonAlphaCharsInData = trimmedData.Count(
                x =>
                !((x >= 'A' && x <= 'Z') ||
                (x >= 'a' && x <= 'z') ||
                (x == ' ') ||
                (x > 127)));

            // A line with no ASCII letters, such as "+1 555 0100", counts as part of the
            // signature.
            if (totalNonAlphaCharsInData >= trimmedData.Length)
            {
                return true;
            }

            // Rule 2: We compute the amount of uppercase and lowercase characters
            // in a string. If there are more uppercase letters than lowercase letters,
            // then it's probably a signature. Otherwise, it might be just another email line.
            int upperCaseCount = trimmedData.Count(x => x >= 'A' && x <= 'Z');
            string[] entries = trimmedData.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Lines of 10 or more words use ratio tests instead of the word-by-word checks.
            if (entries == null || entries.Length >= MAX_NUM_WORDS_IN_SIGNATURE_LINE)
            {
                // If more than 15% of the characters are non-alphabetic, then chances are it is a signature.
                if ((float)totalNonAlphaCharsInData / (float)trimmedData.Length > 0.15)
                {
                    return true;
                }

                // If we have greater than 60 % upper characters, then it is most likely a signature
                if ((float)upperCaseCount / entries.Length >= 0.6)
                {
                    return true;
                }

                // Otherwise, return false
                return false;
            }

            // Otherwise, we do hunt for individual words CAPITALIZATION.
            int multiCharEntryCount = 0;
            for (int i = 0; i < entries.Length; i++)
            {
                if (entries[i].Length > 1 )
                {
                    multiCharEntryCount++;
                }
            }

            // This divides uppercase letters by the number of words longer than one character. If
            // there are no such words the result is infinity or NaN, and a comparison with NaN is
            // false.
            if ((float)upperCaseCount / multiCharEntryCount >= 0.6)
            {
                return true;
            }

            // Rule 3: We check for address type of lines, i.e. 275 George St, Plantation, FL 33324.
            // Take into account that in emails, numbers are often themselves separated by spaces.
            int integerCount = 0;
            int dotCount = trimmedData.Count(x => x == '.');
            int commaCount = trimmedData.Count(x => x == ',');

            // Parse subpiece by subpiece
            for (int i = 0; i < entries.Length; i++)
            {
                int numCheck = -1;

                // Trim whitespace + commas and dots
                if (int.TryParse(entries[i].Trim(new char[] { ',', '.', ' ' }), out numCheck ))
                {
                    integerCount ++;
                }
            }

            if (integerCount > 0)
            {
                if (dotCount > 0 || commaCount > 0)
                {
                    // If we have integers precent in addition to dots or commas, then
                    // we think it is an address, which is a type of signature sometimes found at the end.
                    return true;
                }
            }

            // Rule 4: Make sure it's not a big empty line
            if (multiCharEntryCount < 5)
            {
                if (totalNonAlphaCharsInData > 0)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Take longest common subsequence with interspersing of some other
        /// string or character in-between entries. This disambiguates our greatest
        /// common subsequence finding.
        /// </summary>
        /// <param name="pInput"></param>
        /// <returns></returns>
        private string PrepareForLcs(string pInput)
        {
            if (String.IsNullOrWhiteSpace(pInput))
            {
                return String.Empty;
            }

            // First clean up spaces. If we don't get rid of these
            // before, then they will cause some confusion with the
            // contribution of whitespace in computing Lcs later.
            string nameProcessed = pInput.Replace(" ", "");
            StringBuilder trimmedName = new StringBuilder();
            for (int i = 0; i < nameProcessed.Length; i++)
            {
                trimmedName.Append(nameProcessed[i] + " ");
            }

            // Trim and return.
            return trimmedName.ToString().Trim();
        }

        /// <summary>
        /// Check if string contains numbers
        /// </summary>
        /// <param name="pData"></param>
        /// <returns></returns>
        private bool ContainsNumbers(string pData)
        {
            if (string.IsNullOrWhiteSpace(pData))
            {
                return false;
            }

            for (int i = 0; i < pData.Length; i++)
            {
                char c = pData[i];

                int dummyInt = -1;
                if (int.TryParse(c.ToString(), out dummyInt))
                {
                    return true;
                }
            }

            return false;
        }

        private bool ContainsMoreNumbersThanLetters(string pData)
        {
            if (string.IsNullOrWhiteSpace(pData))
            {
                return false;
            }

            int numberCount = 0;

            for (int i = 0; i < pData.Length; i++)
            {
                char c = pData[i];

                int dummyInt = -1;
                if (int.TryParse(c.ToString(), out dummyInt))
                {
                    numberCount++;
                }
            }

            // The ratio is over all characters, including spaces and punctuation.
            if ((float)numberCount / (float)pData.Length > 0.5)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fill a lines pList from pText
        /// </summary>
        /// <param name="pText"></param>
        /// <param name="pLines"></param>
        /// <returns>Returns false on error</returns>
        private bool FillLinesList(string pText, ref List<string> pLines)
        {
            if (pLines == null || pText == null)
            {
                return false;
            }

            // Any existing contents are cleared. ReadLine treats CR, LF and CRLF as line breaks.
            pLines.Clear();

            string line = string.Empty;
            using (StringReader reader = new StringReader(pText))
            {
                while ((line = reader.ReadLine()) != null)
                {
                    pLines.Add(line);
                }
            }

            return true;
        }
        #endregion
    }
}
