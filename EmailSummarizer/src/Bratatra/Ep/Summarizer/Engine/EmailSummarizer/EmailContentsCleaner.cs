/*
 * Cleans an email body for summarizing. It splits the text into a bounded list of lines, finds
 * quoted-reply header blocks and sender signature blocks, and strips those blocks. It also removes
 * common noise (greetings, sign-offs, links, addresses, antivirus and device footers, control
 * characters) from the lines that remain. Nothing is parsed until the first public call; that call
 * runs ApplyFilters once to split lines, detect headers, collect senders from header From lines,
 * detect each sender's signatures, and sort both block lists by offset. GetFilteredText and
 * GetFilteredFirstPart then fill _cleanedLines step by step through _cleanedScanIndex.
 * RecentEmailBody recleans the lines before the first block, and CleanedKeywords drops keywords
 * made up only of sender address parts.
 */
using System;
using System.Net.Mail;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Generic;
using Bratatra.EP.Summarizer.Engine.Interface;

namespace Bratatra.Ep.Summarizer.Engine.EmailSummarizer
{
    sealed class EmailConversationPart
    {
        public MailAddress Sender { get; set; }
        public List<MailAddress> Recipients { get; set; }
        public string Content { get; set; }
    }

    sealed class EmailConversation
    {
        public List<EmailConversationPart> Parts { get;set; }

        public void Parse(string email)
        {
            Parts = new List<EmailConversationPart>();

            EmailConversationPart part = new EmailConversationPart();

            part.Content = email;

            Parts.Add(part);
        }
    }

    public class EmailContentsCleaner
    {
        /// <summary>
        /// Host names, user names and host labels are stripped only when longer than this: the
        /// label "mail" (4 chars) stays, while "example" (7) is removed.
        /// </summary>
        const int MIN_CLEANING_WORD_LENGTH = 4;

        public enum ProcessMailPart
        {
           All,                 // (default) gets all the mail body
           RecentReply,         // only get the most recent reply
           NextFewLeadingLines  // asked by MailSummarizer; filtered as All, GetFilteredFirstPart gives the leading lines
        }

        const string DUMMYNAME = "dummy";
        const string DUMMYADDRESS = "dummy@dummy.net";
        /// <summary>
        /// Caps the number of kept lines; text after the 500th kept line is never split, searched
        /// or returned.
        /// </summary>
        const int MAX_NUM_LINES_TO_ANALYZE = 500;

        /// <summary>
        /// Public and mutable. Lines longer than this are dropped by FillLinesWithText, and each
        /// Clean* step returns longer input unchanged. A change only affects splitting if made
        /// before the first filtered call.
        /// </summary>
        public int MAX_LINE_LENGTH_TO_AVOID_BOMBS = 1000;

        ProcessMailPart _emailPart;
        MailAddress _sender;
        /// <summary>
        /// Untrimmed raw lines; an index into this list is the line offset that header and
        /// signature blocks are read against.
        /// </summary>
        List<string> _lines = new List<string>();
        /// <summary>
        /// Original sender first, when given, then each distinct sender parsed from a header From
        /// line.
        /// </summary>
        List<MailAddress> _senderList = new List<MailAddress>();
        string _emailText;
        /// <summary>
        /// Stays null until ApplyFilters runs, and every public method uses that null check to
        /// trigger the one-time filtering.
        /// </summary>
        List<string> _cleanedLines;
        /// <summary>
        /// Next _lines index for CleanFilteredLines to process. It also advances past dropped
        /// lines, so later calls resume where the last stopped and never add a line twice.
        /// </summary>
        int _cleanedScanIndex;
        /// <summary>
        /// Sorted by Offset once ApplyFilters finishes; the forward-only block walk in
        /// CleanFilteredLines depends on that order.
        /// </summary>
        List<TextBlockLocation> _allHeaders;
        List<TextBlockLocation> _allSignatures;
        /// <summary>
        /// Only stores the inputs; splitting and detection wait until the first public call.
        /// </summary>
        public EmailContentsCleaner (string emailText, MailAddress sender, ProcessMailPart emailPart = ProcessMailPart.All)
        {
            _emailPart = emailPart;
            _sender = sender;
            _emailText = emailText;
        }

        public string GetFilteredText ()
        {
            if (_cleanedLines == null) 
            {
                ApplyFilters(_emailText, _sender);
            }

            if (_emailPart == ProcessMailPart.RecentReply) 
            {
                return RecentEmailBody;
                // ^--------------- RETURNS HERE
            }

            // Resumes from _cleanedScanIndex: after GetFilteredFirstPart, only the remaining lines
            // are processed, and a repeated call adds nothing.
            CleanFilteredLines (_lines.Count);
            return string.Join ("\r\n", _cleanedLines);
        }

        public string GetFilteredFirstPart ()
        {
            if (_cleanedLines == null) 
            {
                ApplyFilters(_emailText, _sender);
            }

            // With no header and no signature, both locations fall back to _lines.Count, so the
            // whole text is cleaned.
            int first_headerLocation = _allHeaders.Count > 0 ? _allHeaders.First().Offset : _lines.Count;
            int first_signatureLocation = _allSignatures.Count > 0 ? _allSignatures.First().Offset : _lines.Count;

            int first_location = Math.Min (first_headerLocation, first_signatureLocation);

            CleanFilteredLines (first_location);
            // Lines before the first block pass every block test and each adds one entry, so Take
            // returns exactly them even if GetFilteredText has already extended _cleanedLines.
            return string.Join ("\r\n", _cleanedLines.Take(first_location));
        }

        public List<IKeyword> CleanedKeywords (List<IKeyword> pInput)
        {
            if (_cleanedLines == null) 
            {
                ApplyFilters(_emailText, _sender);
            }
            string cleaned = string.Empty;
            List<IKeyword> keywords = new List<IKeyword>();
            foreach (IKeyword k in pInput) 
            {
                cleaned = CleanSenderInformation (k.Value, _senderList);
                if (!string.IsNullOrWhiteSpace(cleaned))
                {
                    keywords.Add(k);
                }
            }
            return keywords;
        }

        /// <summary>
        /// Unlike the other results, this ignores _cleanedLines and rebuilds the text on each read,
        /// leaving lines untrimmed.
        /// </summary>
        string RecentEmailBody 
        {
            get {
                StringBuilder sb = new StringBuilder ();
                TextBlockLocation headerLocation = _allHeaders.Count > 0 ? _allHeaders.First () : null;
                TextBlockLocation signatureLocation = _allSignatures.Count > 0 ? _allSignatures.First () : null;

                int maxLine = _lines.Count;

                if (headerLocation != null) 
                {
                    // we stop before the first header
                    maxLine = headerLocation.Offset - 1;
                }

                if (signatureLocation != null) 
                {
                    // or before the signature, if there is one
                    maxLine = Math.Min (maxLine, signatureLocation.Offset);
                }

                // Only a header at offset 0 with no earlier signature makes maxLine negative.
                if (maxLine < 0) 
                    return "";

                int lineIdx = 0;
                string cleanLine;
                foreach (string line in _lines) 
                {
                    cleanLine = line;
                    // Empty and one-character lines are appended as they are, without cleaning.
                    if (cleanLine.Length > 1)
                    {
                      cleanLine = CleanOther(line, _senderList);
                    }
                    sb.AppendLine(cleanLine);
                    lineIdx++;
                    if (lineIdx >= maxLine)
                        break;
                }

                return sb.ToString ();
            }
        }

        /// <summary>
        /// Appends cleaned copies of lines from _cleanedScanIndex up to maxLine, skipping lines
        /// inside any header or signature block (Offset &lt;= i &lt; End). Retained lines keep
        /// their slot even when cleaning leaves them empty.
        /// </summary>
        void CleanFilteredLines (int maxLine)
        {
            int headerIndex = 0;
            int signatureIndex = 0;
            int finalHeaderEnd = _allHeaders.Count > 0 ? _allHeaders.Last().End : -1;
            TextBlockLocation lastSignature = _allSignatures.Count > 0 ? _allSignatures.Last() : null;
            // The increment clause runs on every continue, so _cleanedScanIndex also counts
            // skipped lines.
            for (int i = _cleanedScanIndex; i < _lines.Count && i < maxLine; i++, _cleanedScanIndex++)
            {
                bool shouldRetain = true;

                if (lastSignature != null && i >= lastSignature.End)
                {
                    if (lastSignature.Count > 3 && _lines.Count - lastSignature.End < 20)
                        continue;
                    if (finalHeaderEnd != -1 && finalHeaderEnd <= lastSignature.End)
                        continue;
                }

                // headerIndex only moves forward; since blocks are sorted and i rises, blocks that
                // end at or before i are passed once and never rechecked.
                for (; headerIndex < _allHeaders.Count; headerIndex++)
                {
                    TextBlockLocation loc = _allHeaders[headerIndex];
                    if (i < loc.Offset)
                        break;
                    if (i < loc.End) 
                    {
                        shouldRetain = false;
                        break;
                    }
                }

                if (!shouldRetain)
                    continue;

                // Uses the same forward-only walk as the header loop.
                for (; signatureIndex < _allSignatures.Count; signatureIndex++)
                {
                    TextBlockLocation loc = _allSignatures[signatureIndex];
                    if (i < loc.Offset)
                        break;
                    if (i < loc.End) 
                    {
                        shouldRetain = false;
                        break;
                    }
                }

                if (shouldRetain)
                {
                    string cleanLine = _lines[i];
                    if (cleanLine.Length > 1)
                      cleanLine = CleanOther(_lines[i], _senderList);
                    // Trimmed after cleaning; an emptied line is still added as an empty string.
                    _cleanedLines.Add(cleanLine.Trim());
                }
            }
        }

        /// <summary>
        /// Fills _lines with raw lines and returns the same lines trimmed and joined with CRLF, so
        /// line k of the result is _lines[k]. Whitespace input returns empty without touching
        /// _lines.
        /// </summary>
        string FillLinesWithText (string pText, int pMaxNumLines)
        {
            if (string.IsNullOrWhiteSpace(pText))
            {
                return string.Empty;
            }
            _lines.Clear();

            string line = string.Empty;

            int numLines = 0;
            StringBuilder content = new StringBuilder();
            using (System.IO.StringReader sr = new System.IO.StringReader(pText))
            {
                while ((line = sr.ReadLine()) != null && numLines < pMaxNumLines)
                {
                    // Overlong lines are skipped entirely and not counted, which keeps the
                    // returned text and _lines aligned line for line.
                    if (line.Length <= MAX_LINE_LENGTH_TO_AVOID_BOMBS)
                    {
                        _lines.Add(line);
                        content.Append(line.Trim() + "\r\n");
                        numLines++;
                    }
                }
            }
            return content.ToString ();
        }

        /// <summary>
        /// Builds the sender list from the original sender plus, for each header block, the first
        /// line containing "from:" (case-insensitive). Scanning of a block stops at that line
        /// whether it parses, fails or is a duplicate.
        /// </summary>
        List<MailAddress> GetAllSenders(MailAddress pOriginalSender, ICollection<TextBlockLocation> pAllHeaders)
        {
            List<MailAddress> senderList = new List<MailAddress>();
            if (pOriginalSender != null)
            {
                senderList.Add(pOriginalSender);
            }
            if (pAllHeaders != null && pAllHeaders.Count > 0)
            {
                
                int startScan;
                MailAddress sender;
                foreach (TextBlockLocation block in pAllHeaders)
                {
                    startScan = block.Offset;
                    for (; startScan < block.Offset + block.Count; startScan++)
                    {
                        if (_lines[startScan].ToLower ().Contains ("from:")) 
                        {
                            sender = ParseFromField (_lines[startScan]);
                            // Duplicates are detected with List.Contains, that is, by MailAddress
                            // equality.
                            if (sender == null || senderList.Contains (sender))
                                break;
                            else 
                            {
                                senderList.Add (sender);
                                break;
                            }
                        }
                    }
                }
            }
            return senderList;
        }

        /// <summary>
        /// Runs a separate signature search for each sender and concatenates the results, unsorted;
        /// blocks found for several senders can appear more than once.
        /// </summary>
        List<TextBlockLocation> GetAllSignatures (string pText, List<MailAddress> pSenderList)
        {
            List<TextBlockLocation> allSignatures = new List<TextBlockLocation> ();
            EmailSignatureDetection signatureSearcher;
            List<TextBlockLocation> signatures;
            foreach (MailAddress sender in pSenderList) {
                signatureSearcher = new EmailSignatureDetection ();

                // Placeholder names from ParseFromField are never used as the search username, and
                // a sender named with the placeholder gets no username at all.
                if (!string.IsNullOrWhiteSpace(sender.DisplayName) && sender.DisplayName != DUMMYNAME) {
                    signatureSearcher.Username = sender.DisplayName;
                } else if (!string.IsNullOrWhiteSpace(sender.User) && sender.DisplayName != DUMMYNAME) {
                    signatureSearcher.Username = sender.User;
                }

                // The placeholder address is never searched for.
                if (sender.Address != DUMMYADDRESS) {
                    signatureSearcher.Email = sender.Address;
                }

                signatures = signatureSearcher.LocateTextBlocks (pText);
                
                if (signatures != null && signatures.Count > 0) {
                    allSignatures.AddRange (signatures);
                }
            }
            return allSignatures;
        }

        /// <summary>
        /// Each pattern runs only after a cheap case-insensitive substring test hints at it. A
        /// matching line becomes empty; all other lines pass through unchanged.
        /// </summary>
        string CleanCommonAntiVirusFooters (string pInput)
        {
            // Whitespace, one-character and overlong input is returned unchanged; the same guard
            // opens each Clean* step below.
            if (string.IsNullOrWhiteSpace(pInput) || pInput.Length < 2 || pInput.Length > MAX_LINE_LENGTH_TO_AVOID_BOMBS)
            {
                return pInput;
            }

            if (pInput.ContainsOrdinalIgnoreCase("no virus found in this message"))
            {
                return string.Empty;
            }

            if (pInput.ContainsOrdinalIgnoreCase("eset") || pInput.ContainsOrdinalIgnoreCase("nod32") || pInput.ContainsOrdinalIgnoreCase("avg"))
            {
                if (CommonRegularExpression.AntivirusFooterRegex1.IsMatch(pInput))
                {
                    return string.Empty;
                }
            }

            if (pInput.ContainsOrdinalIgnoreCase("version:"))
            {
                if (CommonRegularExpression.AntivirusFooterRegex2.IsMatch(pInput))
                {
                    return string.Empty;
                }
            }

            if (pInput.ContainsOrdinalIgnoreCase("nod32"))
            {
                if (CommonRegularExpression.AntivirusFooterRegex3.IsMatch(pInput))
                {
                    return string.Empty;
                }
            }
            return pInput;
        }

        string CleanCommonImageFiles(string pInput)
        {
            if (string.IsNullOrWhiteSpace(pInput) || pInput.Length < 2 || pInput.Length > MAX_LINE_LENGTH_TO_AVOID_BOMBS)
            {
                return pInput;
            }

            string cleaned = pInput;
            MatchCollection matches = CommonRegularExpression.ImageTags.Matches (pInput);
            if (matches != null && matches.Count > 0)
            {
                foreach (Match m in matches)
                {
                    cleaned = cleaned.Replace (m.Value, "");
                }
            }
            return cleaned;
        }

        /// <summary>
        /// A line naming one of these devices is blanked only when it also matches the device
        /// footer pattern.
        /// </summary>
        string CleanCommonDeviceFooters (string pInput)
        {
            if (string.IsNullOrWhiteSpace(pInput) || pInput.Length < 2 || pInput.Length > MAX_LINE_LENGTH_TO_AVOID_BOMBS)
            {
                return pInput;
            }

            if (pInput.ContainsOrdinalIgnoreCase("blackberry") || pInput.ContainsOrdinalIgnoreCase("ipad") || pInput.ContainsOrdinalIgnoreCase("iphone") || pInput.ContainsOrdinalIgnoreCase("android"))
            {
                if (CommonRegularExpression.DeviceFooter.IsMatch(pInput))
                {
                    return string.Empty;
                }
            }
            return pInput;
        }

        /// <summary>
        /// Phrase lists grouped by word count; CleanCommonByeBye compares a line only with the list
        /// matching its own word count.
        /// </summary>
        static readonly string[] CommonOneWordByeBye = new string[] { "sincerely", "thanks", "regards", "love", "later", "ciao", "faithfully", "enjoy", "respectfully", "hugs", "cheers", "cheerio", "yours" };
        static readonly string[] CommonTwoWordByeBye = new string[] { "thank you", "best regards", "yours sincerely", "sincerely yours", "kind regards", "kind wishes", "yours truly", "take care", "much love", "yours truely", "best wishes", "yours faithfully", "with anticipation", "many thanks", "warm regards", "respectfully yours", "write soon", "your friend" };
        static readonly string[] CommonThreeWordByeBye = new string[] { "thanks in advance", "hope that helps", "see you soon", "take it easy", "until next time", "lots of love" };
        static readonly string[] CommonFourWordByeBye = new string[] { "thanking you in advance", "talk to you soon", "wishing you the best", "talk to you later" };

        /// <summary>
        /// Removes a sign-off only from short lines. Example: "Best regards," has 2 words, matches
        /// "best regards", and leaves ",". "Thanks John" has 2 words but matches no two-word
        /// phrase, so it stays. Lines of 5 or more words are never touched.
        /// </summary>
        string CleanCommonByeBye (string pInput)
        {
            if (string.IsNullOrWhiteSpace(pInput) || pInput.Length < 2 || pInput.Length > MAX_LINE_LENGTH_TO_AVOID_BOMBS)
            {
                return pInput;
            }

            string cleaned = pInput;

            // Splits only on spaces, so tabs and punctuation do not separate words here.
            string[] words = cleaned.Split(new char[] {' '}, System.StringSplitOptions.RemoveEmptyEntries);
            string[] testAgainst = null;

            switch (words.Length)
            {
                case 1:  testAgainst = CommonOneWordByeBye;  break;
                case 2:  testAgainst = CommonTwoWordByeBye;  break;
                case 3:  testAgainst = CommonThreeWordByeBye;  break;
                case 4:  testAgainst = CommonFourWordByeBye;  break;
                default: testAgainst = null;  break;
            }

            if (testAgainst != null)
            {
                // Stops at the first phrase contained in the line; that phrase is removed at every
                // occurrence, case-insensitively.
                foreach (string phrase in testAgainst)
                {
                    if (cleaned.ContainsOrdinalIgnoreCase(phrase))
                    {
                        cleaned = Regex.Replace(cleaned, phrase, string.Empty, RegexOptions.IgnoreCase);
                        break;
                    }
                }
            }

            return cleaned;
        }

        /// <summary>
        /// Blanks lines that are attachment descriptions with more than two backslashes, contain
        /// "unsubscribe", or contain "Image removed by sender.". It strips subject and
        /// reply/forward markers and a leading "dear"/"dearest" from the rest.
        /// </summary>
        string CleanCommonJunkWords (string pInput)
        {
            if (string.IsNullOrWhiteSpace(pInput) || pInput.Length < 2 || pInput.Length > MAX_LINE_LENGTH_TO_AVOID_BOMBS)
            {
                return pInput;
            }

            string cleaned = pInput;

            if (cleaned.ContainsOrdinalIgnoreCase("description:"))
            {
                // probably an attachment description
                // e.g. status = pdf file excluded from filtering by file type (Description: image_001.pdf. path usernameimage_001.pdf)
                if (cleaned.Count(x => x == '\\') > 2)
                {
                    return string.Empty;
                }
            }

            if (cleaned.ContainsOrdinalIgnoreCase("unsubscribe"))
            {
                // not interested in noise
                return string.Empty;
            }

            if (cleaned.ContainsOrdinalIgnoreCase("Image removed by sender."))
            {
                return string.Empty;
            }
            // Left alone when "hyperlinks" appears anywhere in the line.
            if (cleaned.ContainsOrdinalIgnoreCase("hyperlink") && !cleaned.ContainsOrdinalIgnoreCase("hyperlinks"))
            {
                cleaned = Regex.Replace(cleaned, "hyperlink", "", RegexOptions.IgnoreCase);
            }
            if (cleaned.ContainsOrdinalIgnoreCase("trpix"))
            {
                cleaned = Regex.Replace(cleaned, "trpix", "", RegexOptions.IgnoreCase);
            }

            if (cleaned.ContainsOrdinalIgnoreCase("subject:"))
            {
                cleaned = Regex.Replace(cleaned, "subject:", "", RegexOptions.IgnoreCase);
            }

            if (cleaned.ContainsOrdinalIgnoreCase("re:"))
            {
                // in english, usually an answer. in french, référence (idiotic)
                // check at the beginning of the line
                int pos = cleaned.IndexOf("re:", System.StringComparison.OrdinalIgnoreCase);
                // Example: for "> Re: plan", the lead "> " contains '>', so "re:" is removed. For
                // "Are: x", the lead "A" blocks removal.
                string leadCharacters = cleaned.Substring(0, pos);
                if (string.IsNullOrWhiteSpace(leadCharacters) || leadCharacters.IndexOfAny(new char[] {'>', '|' } ) != -1)
                {
                    cleaned = Regex.Replace(cleaned, "re:", "", RegexOptions.IgnoreCase);
                }
            }

            if (cleaned.ContainsOrdinalIgnoreCase("fw:"))
            {
                cleaned = Regex.Replace(cleaned, "fw:", "", RegexOptions.IgnoreCase);
            }

            if (cleaned.ContainsOrdinalIgnoreCase("fwd:"))
            {
                cleaned = Regex.Replace(cleaned, "fwd:", "", RegexOptions.IgnoreCase);
            }

            // The prefix test gates the replace, but Regex.Replace then removes every "dear " in
            // the line.
            if (cleaned.StartsWith("dear ", System.StringComparison.OrdinalIgnoreCase))
            {
                cleaned = Regex.Replace(cleaned, "dear ", "", RegexOptions.IgnoreCase);
            }

            if (cleaned.StartsWith("dearest ", System.StringComparison.OrdinalIgnoreCase))
            {
                cleaned = Regex.Replace(cleaned, "dearest ", "", RegexOptions.IgnoreCase);
            }

            return cleaned;
        }

        /// <summary>
        /// Removes URL, email and www matches in three passes. Each pass runs only when a cheap
        /// substring test suggests a match, and each matched text is removed at every occurrence.
        /// </summary>
        string CleanCommonLinks (string pInput)
        {
            if (string.IsNullOrWhiteSpace(pInput) || pInput.Length < 2 || pInput.Length > MAX_LINE_LENGTH_TO_AVOID_BOMBS)
            {
                return pInput;
            }

            string cleaned = pInput;
            
            if (cleaned.ContainsOrdinalIgnoreCase("http") || cleaned.ContainsOrdinalIgnoreCase("ftp") || cleaned.ContainsOrdinalIgnoreCase("mailto") || cleaned.ContainsOrdinalIgnoreCase("news"))
            {
                MatchCollection matches = CommonRegularExpression.LinkRegex.Matches(cleaned);
                if (matches != null && matches.Count > 0)
                {
                    foreach (Match m in matches)
                    {
                        cleaned = cleaned.Replace(m.Value, "");
                    }
                }
            }
            if (cleaned.Contains ("@"))  {
                MatchCollection matches = CommonRegularExpression.EmailRegex.Matches (cleaned);
                if (matches != null && matches.Count > 0)
                {
                    foreach (Match m in matches)
                    {
                        cleaned = cleaned.Replace (m.Value, "");
                    }
                }
            }
            if (cleaned.ContainsOrdinalIgnoreCase("www"))
            {
                MatchCollection matches = CommonRegularExpression.WWWRegex.Matches(cleaned);
                if (matches != null && matches.Count > 0)
                {
                    foreach (Match m in matches)
                    {
                        cleaned = cleaned.Replace(m.Value, "");
                    }
                }
            }
            
            return cleaned;
        }

        /// <summary>
        /// Char.IsControl also covers tab, CR and LF. The caller passes only non-whitespace text,
        /// so str is never null here.
        /// </summary>
        string CleanControlCharacters (string str) 
        {
            StringBuilder sb = new StringBuilder (str.Length);
            foreach (char c in str.Where (c => !Char.IsControl (c))) 
            {
                sb.Append (c);
            }
            return sb.ToString ();
        }

        /// <summary>
        /// For each sender, removes in order: the full address, the host if longer than 4, the user
        /// if longer than 4, each host label except the last if longer than 4, and finally "." plus
        /// the last label. Example: host example.com removes "example" and ".com".
        /// </summary>
        string CleanSenderInformation(string pInput, List<MailAddress> pSenderList)
        {
            if (string.IsNullOrWhiteSpace(pInput) || pInput.Length < 2 || pInput.Length > MAX_LINE_LENGTH_TO_AVOID_BOMBS)
            {
                return pInput;
            }

            string cleaned = pInput;
            string[] hostLabels;
            foreach (MailAddress sender in pSenderList)
            {
                if (cleaned.ContainsOrdinalIgnoreCase (sender.Address))
                {
                    cleaned = Regex.Replace (cleaned, sender.Address, "", RegexOptions.IgnoreCase);
                }

                if (cleaned.ContainsOrdinalIgnoreCase (sender.Host) && sender.Host.Length > MIN_CLEANING_WORD_LENGTH)
                {
                    cleaned = Regex.Replace (cleaned, sender.Host, "", RegexOptions.IgnoreCase);
                }

                if (cleaned.ContainsOrdinalIgnoreCase (sender.User) && sender.User.Length > MIN_CLEANING_WORD_LENGTH)
                {
                    cleaned = Regex.Replace (cleaned, sender.User, "", RegexOptions.IgnoreCase);
                }

                // The last label is only removed with its leading dot, so the bare letters "com"
                // inside other words survive.
                hostLabels = sender.Host.Split(new char[] {'.'}, System.StringSplitOptions.RemoveEmptyEntries);
                if (hostLabels != null && hostLabels.Length > 0)
                {
                    for (int i = 0; i < hostLabels.Length - 1; i ++)
                    {
                        if (hostLabels[i].Length > MIN_CLEANING_WORD_LENGTH)
                        {
                            cleaned = Regex.Replace (cleaned, hostLabels[i], "", RegexOptions.IgnoreCase);
                        }
                    }
                    if (cleaned.ContainsOrdinalIgnoreCase ("." + hostLabels[hostLabels.Length-1]))
                    {
                        cleaned = Regex.Replace (cleaned, "." + hostLabels[hostLabels.Length-1], "", RegexOptions.IgnoreCase);
                    }
                }
            }
            return cleaned;
        }

        string CleanOther (string pInput, List<MailAddress> pSenderList)
        {
            string cleaned = pInput;
            if (string.IsNullOrWhiteSpace(cleaned))
            {
                return cleaned;
            }

            cleaned = CleanCommonJunkWords (cleaned);
            if (string.IsNullOrWhiteSpace(cleaned))
            {
                return cleaned;
            }

            cleaned = CleanCommonLinks (cleaned);
            if (string.IsNullOrWhiteSpace(cleaned))
            {
                return cleaned;
            }

            cleaned = CleanControlCharacters (cleaned);
            if (string.IsNullOrWhiteSpace(cleaned))
            {
                return cleaned;
            }

            cleaned = CleanCommonByeBye (cleaned);
            if (string.IsNullOrWhiteSpace(cleaned))
            {
                return cleaned;
            }

            cleaned = CleanCommonAntiVirusFooters (cleaned);
            if (string.IsNullOrWhiteSpace(cleaned))
            {
                return cleaned;
            }

            cleaned = CleanCommonDeviceFooters (cleaned);
            if (string.IsNullOrWhiteSpace(cleaned))
            {
                return cleaned;
            }

            return cleaned;
        }

        /// <summary>
        /// Resets _cleanedLines first, so even whitespace text leaves the state initialised and
        /// later calls skip refiltering. Empty lists make every public result empty.
        /// </summary>
        void ApplyFilters (string pText, MailAddress pSender)
        {
            _cleanedLines = new List<string>();
            if (string.IsNullOrWhiteSpace(pText)) 
            {
                _allHeaders = new List<TextBlockLocation>();
                _allSignatures = new List<TextBlockLocation>();
                _lines = new List<string>();
                return;
            }

            string joinedText = FillLinesWithText(pText, MAX_NUM_LINES_TO_ANALYZE);

            EmailHeaderDetection headerSearcher = new EmailHeaderDetection();
            // Headers are located in the trimmed joined text; their offsets are then used directly
            // as _lines indices.
            _allHeaders = headerSearcher.LocateTextBlocks(joinedText);

            // Must run after header detection, because it reads From lines inside the header
            // blocks.
            _senderList = GetAllSenders (pSender, _allHeaders);

            _allSignatures = GetAllSignatures (joinedText, _senderList);

            // Sorting happens last, after the sender and signature passes have used the detection
            // order.
            _allHeaders = _allHeaders.OrderBy(x => x.Offset).ToList();
            _allSignatures = _allSignatures.OrderBy(x => x.Offset).ToList();
        }

        /// <summary>
        /// Turns a From line into a MailAddress, returning null for whitespace input or when any
        /// step throws, such as a bad address or a Substring with negative length.
        /// </summary>
        MailAddress ParseFromField (string pInput)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(pInput))
                {
                    return null;
                }
                string username = DUMMYNAME;
                string email = DUMMYADDRESS;

                Match m = CommonRegularExpression.EmailRegex.Match (pInput);

                if (m != null && m.Success)
                {
                    email = m.Value.Trim();
                    email = email.Trim('\"');
                    if (pInput.Contains("<"))
                    {
                        username = pInput.Substring (pInput.IndexOf(':') + 1, pInput.IndexOf ('<') - pInput.IndexOf(':') -1).Trim().Trim(TrimChars);
                    }
                    else if (pInput.Contains("["))
                    {
                        username = pInput.Substring (pInput.IndexOf(':') + 1, pInput.IndexOf ('[') - pInput.IndexOf(':') -1).Trim().Trim(TrimChars);
                    }
                    else if (pInput.IndexOf(':') + m.Index > 2)
                    {
                        username = pInput.Substring(pInput.IndexOf(':') + 1, m.Index - pInput.IndexOf(':') - 1).Trim().Trim(TrimChars);
                    }
                    else
                    {
                        // If neither bracket nor a leading name is found, the matched address
                        // itself becomes the name.
                        GroupCollection groups = m.Groups;
                        if (groups.Count >= 1) {
                            username = groups[0].Value;
                        }
                    }
                }
                else
                {
                    // With no address found, the address stays the placeholder and the name is the
                    // lowercased line without "from:".
                    username = pInput.ToLower ().Replace ("from:", "").Trim().Trim(TrimChars);
                }

                // Names containing "hyperlink" are blanked but the sender is still returned.
                if (username.ToLower().Contains("hyperlink"))
                {
                    username = string.Empty;
                }
                return new MailAddress (email, username);
            }
            catch 
            {
                // Any failure yields null, which GetAllSenders treats as "no sender in this
                // block".
                return null;
            }
        }

        static readonly char[] TrimChars = new char[] { '\"' };
    }
}
