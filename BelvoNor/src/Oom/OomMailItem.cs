using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;

using Vallenex.Business.Mail;
using Vallenex.Core;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;
using Vallenex.Core.Common.Model;
using Vallenex.Summarizer;

using Bratatra.Framework.Core.Log.Interface;

using QuadaNia.Summarizer;

using BelvoNor.Helpers;
using BelvoNor.Model;

namespace BelvoNor.Oom
{
  /// <summary>
  /// Static helpers here read and write the add-in's metadata on mail items. Every write to an item
  /// goes through its PropertyAccessor and is followed by Save; if Save is skipped, nothing is
  /// persisted.
  /// </summary>
  public class OomMailItem
    : OomItemWrapper<MailItem>
  {
    #region Properties

    public MailItem EMail { get { return WrappedObject; } }

    #endregion  // Properties

    #region Constructors

    public OomMailItem(OomObject parent, MailItem email)
      : base(parent, email, OlItemType.olMailItem)
    {
    }
    
    #endregion // Constructors

    /// <summary>
    /// HTML banner inserted above the body by InjectSummary. {0} receives the stored summary text,
    /// and the two trailing line breaks separate the banner from the original content.
    /// </summary>
    const string SummaryFormat
            = "<table width=\"98%\" align=\"left\" cellpadding=\"0\" cellspacing=\"0\">"
            + "<tr>"
            + "<td style=\"padding: 2px 2px 2px 2px;background:#cde2f5; font-size:12px; "
            + "font-family:Arial, Helvetica, sans-serif; font-weight:bold;\">{0}</td>"
            + "</tr>"
            + "<tr>"
            + "<td>"
            + "<table width=\"100px\" align=\"right\"  cellpadding=\"0\" cellspacing=\"0\">"
            + "<tr>"
            + "<td align=\"right\" style=\"padding: 2px 2px 2px 2px;background:#4e8eca;text-wrap:none;\">"
            + "<a href=\"http://www.mail-summary.example\" "
            + "style=\"font-size:9px;font-family:Arial, Helvetica, sans-serif; color:#FFF; "
            + "text-decoration:none; line-height:10px; white-space:nowrap;\">"
            + "summarized by Vallenex</a>"
            + "</td>"
            + "</tr>"
            + "</table>"
            + "</td>"
            + "</tr>"
            + "</table>" 
            + "<br><br>";
    
    #region Public method

    /// <summary>
    /// Process a batch of emails for summarization
    /// </summary>
    /// <param name="entryids"></param>
    /// <returns></returns>
    public static bool SummarizeBatch(ZoominStringSet entryids, ZoominSummarizerVersion version, int batchno)
    {
      // A null batch is the only failure reported. Individual summarization failures do not change
      // the return value.
      if (entryids == null)
        return false;

      LogManager.Log(LogSeverityType.Debug, "Starting batch {0} summarization ({1} emails)", batchno, entryids.Strings.Count);

      foreach (string id in entryids.Strings)
      {
        // Items that are not IDisposable become null here and are skipped. Only mail items are
        // summarized; other item types are released untouched.
        using (dynamic o = Globals.GetItemFromId(id) as IDisposable)
        {
          if (o != null)
          {
            MailItem email = o as MailItem;
            if (email != null)
              Summarize(email, version);
          }
        }
      }

      LogManager.Log(LogSeverityType.Debug, "Completed batch {0} summarization", batchno);

      return true;
    }

    /// <summary>
    /// Perform a summarization on the specified email,
    /// by loading its summarization request, summarizing it, and
    /// saving the result properties into the specified email
    /// </summary>
    /// <param name="email"></param>
    /// <param name="version"></param>
    /// <returns></returns>
    public static MessageSummarizerResult Summarize(MailItem email, ZoominSummarizerVersion version)
    {
      if (email == null)
        return null;

      using (var hTracer = new NetOfficeLeakLogger("Summarize", 0))
      {
        LogManager.Log(LogSeverityType.Debug, "Summarizing email : {0}", ToString(email));

        var request = GetSummarizerRequest(email, version);
        if (request == null)
          return null;
        var result = Summarize(request);
        if (result == null)
          return null;
        SaveSummarizationResult(email, result);
        return result;
      }
    }

    /// <summary>
    /// Loads a Summarizer request from an email instance
    /// </summary>
    /// <param name="email"></param>
    /// <param name="version"></param>
    /// <returns></returns>
    public static MessageSummarizerRequest GetSummarizerRequest(MailItem email, ZoominSummarizerVersion version)
    {
      if (email == null)
        return null;

      using (var hTracer = new NetOfficeLeakLogger("GetSummarizerRequest", 0))
      {
        MessageSummarizerRequest request = new MessageSummarizerRequest();
        request.Version = version;
        request.Subject = email.Subject;
        // Null when the sender has no resolvable SMTP address.
        request.From = OomAddressHelper.GetSmtpAddress(email.Sender).FirstOrDefault();

        // The HTML body is sent only for HTML mail. Plain and any other format, such as rich text,
        // send the plain body.
        if (email.BodyFormat == OlBodyFormat.olFormatHTML)
        {
          request.Body = email.HTMLBody;
          request.BodyTextIsHtml = true;
        }
        else if (email.BodyFormat == OlBodyFormat.olFormatPlain)
        {
          request.Body = email.Body;
          request.BodyTextIsHtml = false;
        }
        else
        {
          request.Body = email.Body;
          request.BodyTextIsHtml = false;
        }
        return request;
      }
    }

    /// <summary>
    /// Summarizes the specified request and computes its bigrams
    /// </summary>
    /// <param name="request"></param>
    /// <returns>Null if summatrization could not be performed, otherwise the tokenized summary</returns>
    public static MessageSummarizerResult Summarize(MessageSummarizerRequest request)
    {
      if (request == null)
        return null;

      MessageSummarizer s = new MessageSummarizer();

      MessageSummarizerResult result = s.PerformSummarization(request);
      if (result == null)
        return null;

      // Only the first two bigrams in extractor order are kept. For example, a list of five yields
      // two entries.
      result.Bigrams = ComputeBigrams(result.FilteredText, 2);

      return result;
    }

    public static List<string> ComputeBigrams(string plainText, int maxCount)
    {
      // Any extractor failure yields an empty list, so summarization never fails because of
      // bigrams.
      try
      {
        List<BigramExtractor.Bigram> bigrams = BigramExtractor.GetBigrams(plainText);
        if (bigrams == null)
          return new List<string>();

        return bigrams.Select(bigram => bigram.Entry).Take(maxCount).ToList();
      }
      catch(Exception exc)
      {
        ObjectHelper.NOOP(exc);

        return new List<string>();
      }
    }

    /// <summary>
    /// Replace email body with suggested one if different
    /// </summary>
    /// <param name="email"></param>
    /// <param name="newBody"></param>
    static private void ReplaceBody(MailItem email, string newBody)
    {
      // Compare strings
      string body = email.HTMLBody;
      // Ordinal comparison skips the write and Save when the HTML is unchanged, for example when
      // injecting twice or removing from a mail that has no banner.
      if (String.CompareOrdinal(body, newBody) != 0)
      {
        try
        {
          email.HTMLBody = newBody;
          email.Save();
        }
        catch (COMException exc)
        {
          ObjectHelper.NOOP(exc);
        }
      }
    }

    /// <summary>
    /// Removes from the HTML body of the email item that has the
    /// specified entryid the DIV containin the Vallenex summary
    /// </summary>
    /// <param name="entryId"></param>
    public static void RemoveSummary(string entryId)
    {
      using (MailItem item = Globals.GetItemFromId(entryId) as MailItem)
      {
        if (item != null)
        {
          LogManager.Log("Removing summary from " + item.Subject);
          ReplaceBody(item, MessageSummarizer.RemoveSummaryFromHtml(item.HTMLBody));
        }
      }
    }

    /// <summary>
    /// Injects, if any, the summary as an HTML div in the body of the item that has the specified entryid
    /// </summary>
    /// <param name="entryId"></param>
    public static void InjectSummary(string entryId)
    {
      using (MailItem item = Globals.GetItemFromId(entryId) as MailItem)
      {
        if (item != null)
        {
          LogManager.Log("Injecting summary into " + item.Subject);
          using (PropertyAccessor accessor = item.PropertyAccessor)
          {
            string summary;
            // Nothing is injected when no summary is stored or it is only whitespace.
            if (OomPropertyHelper.TryGetValue(accessor, MetadataProperty.WellKnownId.Summary.MAPIProperty, out summary)
            && !string.IsNullOrWhiteSpace(summary))
            {
              ReplaceBody(item, MessageSummarizer.InsertSummaryInHtml(item.HTMLBody, summary, SummaryFormat));
            }
          }
        }
      }
    }

    /// <summary>
    /// Sets the user properties of this item for the summarization result specified
    /// </summary>
    /// <param name="email"></param>
    /// <param name="result"></param>
    public static bool SetSummarizationResult(MailItem email, MessageSummarizerResult result, bool saveBigrams = true)
    {
      if (email == null || result == null)
        return false;

      try
      {
        using (PropertyAccessor accessor = email.PropertyAccessor)
        {
          OomPropertyHelper.SetValue(accessor, MetadataProperty.WellKnownId.Summary.MAPIProperty, result.Summary);
          OomPropertyHelper.SetValue(accessor, MetadataProperty.WellKnownId.Keywords.MAPIProperty, result.KeyworsdSet);
          OomPropertyHelper.SetValue(accessor, MetadataProperty.WellKnownId.Stems.MAPIProperty, result.StemsSet);
          // The entry id at summarization time is recorded alongside the results.
          OomPropertyHelper.SetValue(accessor, MetadataProperty.WellKnownId.OriginalEntryId.MAPIProperty, email.EntryID);

          if (saveBigrams)
          {
            OomPropertyHelper.SetValue(accessor, MetadataProperty.WellKnownId.Bigrams.MAPIProperty, result.BigramsSet);

            // A zero checksum will not match the account's stack checksum, as long as that
            // checksum is nonzero. InitializeVallenexProperties then re-evaluates stack membership
            // the next time the mail is loaded, which is needed because the bigrams may have
            // changed.
            OomPropertyHelper.SetValue(accessor, MetadataProperty.WellKnownId.StackEvalChecksum.MAPIProperty, 0); // force rework
          }

          // The version is written last among the summary fields. LoadSummarizationResult treats a
          // missing or Undefined version as "not summarized".
          OomPropertyHelper.SetValue(accessor, MetadataProperty.WellKnownId.SummarizerVersion.MAPIProperty, (int)result.Version);

          if (email.FlagStatus != OlFlagStatus.olNoFlag)
          {  // resync eventual change could have happened while being summarized
            // The flag may have been changed by the user while summarization ran, so the status is
            // rebuilt from the current flag. With no flag, the stored status is left as it was.
            OomPropertyHelper.SetValue(accessor, MetadataProperty.WellKnownId.Status.MAPIProperty, StatusFlagToBox(email.FlagStatus), false);
          }
        }

        return true;
      }
      catch (Exception exc)
      {
        ObjectHelper.NOOP(exc);

        return false;
      }
    }

    /// <summary>
    /// Sets the user properties of this item for the summarization result specified
    /// and saves it
    /// </summary>
    /// <param name="email"></param>
    /// <param name="result"></param>
    public static bool SaveSummarizationResult(MailItem email, MessageSummarizerResult result, bool saveBigrams = true)
    {
      using (var hTracer = new NetOfficeLeakLogger("SaveSummarizationResult", 0))
      {
        // Save is attempted only if every property was set. Any failure returns false and leaves
        // the item unsaved.
        if (SetSummarizationResult(email, result, saveBigrams))
        {
          try
          {
            email.Save();
            return true;
          }
          catch (Exception exc)    // Probably AccessDeniedException
          {
            ObjectHelper.NOOP(exc);
          }
        }
      }
      // Reached when either setting the properties or saving fails.
      return false;
    }
    
    /// <summary>
    /// Loads, if any, the summarization result from the emails user properties
    /// </summary>
    /// <param name="email"></param>
    /// <returns></returns>
    public static MessageSummarizerResult LoadSummarizationResult(MailItem email)
    {
      if (email == null)
        return null;

      PropertyAccessor accessor = email.PropertyAccessor;

      // Vallenex summarizer version
      ZoominSummarizerVersion version;
      // A missing or Undefined version means the mail was never summarized. The remaining
      // properties are then not read.
      if (!OomPropertyHelper.TryGetValue(accessor, MetadataProperty.WellKnownId.SummarizerVersion.MAPIProperty, out version)
          || version == ZoominSummarizerVersion.Undefined)
        return null;    // The email has not been summarized

      string summary;
      if (!OomPropertyHelper.TryGetValue(accessor, MetadataProperty.WellKnownId.Summary.MAPIProperty, out summary))
        return null;

      ZoominStringSet keywordsSet = new ZoominStringSet();
      // Keywords and stems are required; a mail missing either is treated as not summarized.
      if (!OomPropertyHelper.TryGetValue(accessor, MetadataProperty.WellKnownId.Keywords.MAPIProperty, keywordsSet))
        return null;

      ZoominStringSet stemsSet = new ZoominStringSet();
      if (!OomPropertyHelper.TryGetValue(accessor, MetadataProperty.WellKnownId.Stems.MAPIProperty, stemsSet))
        return null;

      ZoominStringSet bigramsSet = new ZoominStringSet();
      // Bigrams are optional because they may have been saved with saveBigrams false. If they are
      // absent, the set stays empty and loading still succeeds.
      OomPropertyHelper.TryGetValue(accessor, MetadataProperty.WellKnownId.Bigrams.MAPIProperty, bigramsSet);

      return new MessageSummarizerResult()
      {
        Version = version,
        Summary = summary,
        FilteredText = string.Empty,    // We NEVER retrieve the filtered text of the email
        Keywords = keywordsSet.ToList(),
        Stems = stemsSet.ToList(),
        Bigrams = bigramsSet.ToList()
      };
    }

    #region Loaders

    public static List<ZoominMail> LoadMailBatch(ZoominStringSet entryids, ZoominAccount account)
    {
      List<ZoominMail> vallenexEmails = new List<ZoominMail>();

      if (entryids == null || account == null)
        return vallenexEmails;

      foreach (string entryid in entryids.Strings)
      {
        ZoominMail vallenexEmail = LoadVallenexMail(entryid, account);
        if (vallenexEmail != null)
          vallenexEmails.Add(vallenexEmail);
      }

      return vallenexEmails;
    }

    public static ZoominMail ReadZoominMail(string entryid)
    {
      if (string.IsNullOrEmpty(entryid))
        return null;

      using (MailItem email = Globals.GetItemFromId(entryid) as MailItem)
      {
        if (email == null)
          return null;

        return ReadZoominMail(email);
      }
    }

    public static ZoominMail ReadZoominMail(MailItem email)
    {
      PropertyAccessor accessor = email.PropertyAccessor;

      // This reader derives the box from the follow-up flag, not the stored Status property. It
      // also never writes to the item, unlike LoadVallenexMail.
      ZoominBox box = StatusFlagToBox(email.FlagStatus);

      int stackEvalChecksum;
      // A missing checksum reads as 0, the same value used to force re-evaluation.
      if (!OomPropertyHelper.TryGetValue(accessor, MetadataProperty.WellKnownId.StackEvalChecksum.MAPIProperty, out stackEvalChecksum))
        stackEvalChecksum = 0;

      ZoominGuidSet stackMembership = new ZoominGuidSet();
      OomPropertyHelper.TryGetValue(accessor, MetadataProperty.WellKnownId.StackMembership.MAPIProperty, stackMembership);

      EvaluationRequestParameters emailParams = new EvaluationRequestParameters();

      emailParams.AddSender(OomMailHelper.GetSenderSmtpAddress(email));
      emailParams.AddSender(OomMailHelper.GetOnBehalfSmtpAddress(email));

      string folderEntryId = String.Empty;
      using (Folder parent = email.Parent as Folder)
      {
        if (parent != null)
        {
          emailParams.Folder = parent.Name;
          folderEntryId = parent.EntryID;
        }
      }

      ZoominStringSet stemsSet = new ZoominStringSet();
      if (OomPropertyHelper.TryGetValue(accessor, MetadataProperty.WellKnownId.Stems.MAPIProperty, stemsSet))
      {
        emailParams.Stems = stemsSet.ToList();
      }

      // Fallback for when the parent is not a Folder. The raw parent entry id is read from MAPI.
      if (string.IsNullOrEmpty(folderEntryId))
        OomPropertyHelper.TryGetValue(accessor, MAPIProperties.PR_PARENT_ENTRYID, out folderEntryId);
      
      // Only the accessor is released here. The remaining fields are read from the mail item
      // itself.
      accessor.Dispose();

      return new ZoominMail(email.EntryID, email.ReceivedTime.ToUniversalTime())
      {
        FolderEntryID = folderEntryId,
        Subject = email.Subject,
        IsRead = !email.UnRead,
        Box = box,
        StackEvalChecksum = stackEvalChecksum,
        StackMembership = stackMembership,
        EvaluationParameters = emailParams
      };
    }

    public static ZoominMail LoadVallenexMail(string entryid, ZoominAccount account)
    {
      if (string.IsNullOrEmpty(entryid) || account == null)
        return null;

      using (MailItem email = Globals.GetItemFromId(entryid) as MailItem)
      {
        if (email == null)
          return null;

        return LoadVallenexMail(email, account);
      }
    }

    public static ZoominMail LoadVallenexMail(MailItem email, ZoominAccount account)
    {
      if (email == null || account == null)
        return null;

      LogManager.Log(LogSeverityType.Debug, "Loading email: {0}", ToString(email));

      if (!InitializeVallenexProperties(email, account))
        return null;

      // The entry id and received time are taken after initialization, which may have saved the
      // item.
      ZoominMail output = new ZoominMail(email.EntryID, email.ReceivedTime.ToUniversalTime());

      using (PropertyAccessor accessor = email.PropertyAccessor)
      {
        ZoominBox box;
        // Any property missing after initialization makes the load fail, so callers get either a
        // complete ZoominMail or null.
        if (!OomPropertyHelper.TryGetValue(accessor, MetadataProperty.WellKnownId.Status.MAPIProperty, out box))
          return null;

        int stackEvalChecksum;
        if (!OomPropertyHelper.TryGetValue(accessor, MetadataProperty.WellKnownId.StackEvalChecksum.MAPIProperty, out stackEvalChecksum))
          return null;

        ZoominGuidSet stackMembership = new ZoominGuidSet();
        if (!OomPropertyHelper.TryGetValue(accessor, MetadataProperty.WellKnownId.StackMembership.MAPIProperty, stackMembership))
          return null;

        output.Subject = email.Subject;
        output.IsRead = !email.UnRead;
        output.Box = box;
        output.StackEvalChecksum = stackEvalChecksum;
        output.StackMembership = stackMembership;
      }
      
      return output;
    }

    public static VallenexMailEx LoadVallenexMailEx(string entryid)
    {
      using (var hTracer = new NetOfficeLeakLogger("OomMailItem.LoadVallenexMailEx", 0))
      {
        if (string.IsNullOrEmpty(entryid))
        {
          return null;
        }

        // Get the mail item with the requested entryId
        var item = Globals.GetItemFromId(entryid) as MailItem;
        using (item)
        {
          if (item == null)
          {
            return null;
          }

          // Make it a VallenexMailEx
          return LoadVallenexMailEx(item);
        }
      }
    }

    public static VallenexMailEx LoadVallenexMailEx(MailItem email)
    {
      using (NetOfficeLeakLogger hTracer = new NetOfficeLeakLogger("OomMailItem.LoadVallenexMailEx(mail)", 3))
      {
        // The account that is managing this item
        var owner = Globals.ThisAddIn.GetOomAccount(email);
        if (owner == null)
        {
          return null;
        }

        // The ZoominAccount held in the OomAccount
        var account = Globals.ThisAddIn.GetModelAccount(owner);
        if (account == null)
        {
          return null;
        }

        // Sender
        var sender = OomMailHelper.GetSenderSmtpAddress(email);   // shouldn't use a verified address so
        // The unverified sender address is used, and a mail with no sender address is not loaded
        // at all.
        if (sender == null)                                       // collectors don't miss messages from throw addresses
        {
          return null;
        }

        // OnBehalfOf
        var from = OomMailHelper.GetOnBehalfSmtpAddress(email);
        
        // MessageSummarizerResult ; Assign to ZoominMail.Summary
        var result = LoadSummarizationResult(email);
        // A summary is produced on demand when none is stored. This must happen before
        // LoadVallenexMail, whose membership evaluation returns false without a stored summary.
        if (result == null)
        {
          // Attempt to summarize using default settings
          result = Summarize(email, ZoominSettings.SummarizerVersion);
          if (result == null)
          {
            return null;
          }
        }

        // ZoominMail. ; Assign to ZoominMail.EMail
        var vallenexEmail = LoadVallenexMail(email, account);
        if (vallenexEmail == null)
        {
          return null;
        }

        return new VallenexMailEx()
        {
          Account = account,
          EMail = vallenexEmail,
          Sender = sender,
          From = from,
          Summary = result
        };
      }
    }

    private static bool InitializeVallenexProperties(MailItem email, ZoominAccount account)
    {
      if (email == null || account == null)
        return false;

      // Save is called only when something was written, which avoids changing untouched items.
      bool modified = false;

      try
      {
        var accessor = email.PropertyAccessor;

        ZoominBox box;
        
        if (!OomPropertyHelper.TryGetValue(accessor, MetadataProperty.WellKnownId.Status.MAPIProperty, out box))
        {
          // A mail seen for the first time gets the Undefined box.
          OomPropertyHelper.SetValue(accessor, MetadataProperty.WellKnownId.Status.MAPIProperty, ZoominBox.Undefined, false);
          modified = true;
        }

        int stackEvalChecksum;
        // Membership is re-evaluated when the checksum is missing or differs from the account's
        // current stack checksum. This keeps the stored membership in step with the account's
        // stacks.
        if (!OomPropertyHelper.TryGetValue(accessor, MetadataProperty.WellKnownId.StackEvalChecksum.MAPIProperty, out stackEvalChecksum)
          || stackEvalChecksum != account.StackContentsChecksum)
        {
          // This fails when the mail has no stored summary. The whole load then returns false, and
          // no Save happens for a Status default set just above.
          if (!EvaluateStackMembership(email, account))
            return false;

          modified = true;
        }

        if (modified)
          email.Save();
      }
      catch (COMException exc)
      {
        ObjectHelper.NOOP(exc);  // Probably Access Denied

        return false;
      }

      return true;
    }

    private static bool EvaluateStackMembership(MailItem email, ZoominAccount account)
    {
      ZoominGuidSet membership = new ZoominGuidSet();

      if (!EvalStackMembership(email, account, membership))
        return false;

      using (PropertyAccessor accessor = email.PropertyAccessor)
      {
        OomPropertyHelper.SetValue(accessor, MetadataProperty.WellKnownId.StackMembership.MAPIProperty, membership);
        OomPropertyHelper.SetValue(accessor, MetadataProperty.WellKnownId.StackEvalChecksum.MAPIProperty, account.StackContentsChecksum);

        return true;
      }
    }

    private static bool EvalStackMembership(MailItem email, ZoominAccount account, ZoominGuidSet membership)
    {
      if (email == null || account == null || membership == null)
        return false;

      bool expandLists = false;

      var ccSet = OomMailHelper.GetRecipientOfType(email, OlMailRecipientType.olCC, expandLists);
      // When the account is only on CC or BCC, this returns true with an empty membership. The
      // caller still stores that empty set and the current checksum, so the mail stays out of
      // every stack until the checksum changes.
      if (ccSet.Contains(account.SmtpAddress))
      {
        LogManager.Log(LogSeverityType.Debug, "Membership skipped because account address \"{0}\" is CC", account.SmtpAddress);
        return true; // Skip evaluation of membership if account is on CC
      }

      var bccSet = OomMailHelper.GetRecipientOfType(email, OlMailRecipientType.olBCC, expandLists);
      if (bccSet.Contains(account.SmtpAddress))
      {
        LogManager.Log(LogSeverityType.Debug, "Membership skipped because account address \"{0}\" is BCC", account.SmtpAddress);
        return true; // Skip evaluation of membership if account is BCC
      }
      
      // Filters evaluate stored stems, so membership can only be computed after a summary has been
      // saved on the item.
      var summary = LoadSummarizationResult(email);
      if (summary == null)
        return false;

      EvaluationRequestParameters emailParams = new EvaluationRequestParameters();

      emailParams.AddSender(OomMailHelper.GetSenderSmtpAddress(email));
      emailParams.AddSender(OomMailHelper.GetOnBehalfSmtpAddress(email));

      Folder folder = email.Parent as Folder;
      if (folder != null)
      {
        emailParams.Folder = folder.Name;
      }

      emailParams.Stems = summary.Stems;

      // Stacks are read under the account's lock so the list is not changed while it is being
      // enumerated.
      lock (account.StackLock)
      {
        foreach (ZoominStack stack in account.Stacks)
        {
          if (stack.Filters.Evaluate(emailParams))
          {
            membership.AddGuid(stack.StackID);
            LogManager.Log(LogSeverityType.Debug, "EMail member of: {0}", stack);
          }
        }
      }

      return true;
    }

    #endregion Loaders
    
    /// <summary>
    /// Only complete and marked flags map to a box; every other flag status is Undefined.
    /// </summary>
    public static ZoominBox StatusFlagToBox(OlFlagStatus flag)
    {
      switch (flag)
      {
        case OlFlagStatus.olFlagComplete: return ZoominBox.Done; 
        case OlFlagStatus.olFlagMarked: return ZoominBox.Later;
        default: return ZoominBox.Undefined;
      }
    }

    /// <summary>
    /// Inverse of StatusFlagToBox. Unknown boxes clear the flag.
    /// </summary>
    public static OlFlagStatus BoxToStatusFlag(ZoominBox box)
    {
      switch (box)
      {
        case ZoominBox.Done: return OlFlagStatus.olFlagComplete;
        case ZoominBox.Later: return OlFlagStatus.olFlagMarked;
        case ZoominBox.Undefined: return OlFlagStatus.olNoFlag;

        default: return OlFlagStatus.olNoFlag;
      }
    }

    /// <summary>
    /// Changes the message box both reflecting changes to the Outlook Flag Status (Later = red, Done = complete)
    /// </summary>
    /// <param name="selection">Selected mail items from Outlook Explorer</param>
    /// <param name="box">The box to assign</param>
    /// <returns></returns>
    public static bool ChangeMessageBox(OomExplorerSelections selection, ZoominBox box)
    {
      if (selection == null)
        return false;

      // Entries that do not resolve to a mail item are skipped. The result is true for any
      // non-null selection, even if single changes fail.
      foreach (OomExplorerSelection item in selection)
      {
        using (var email = Globals.GetItemFromId(item.EntryID) as MailItem)
        {
          if (email != null)
          {
            ChangeMessageBox(email, box);
          }
        }
      }
      return true;
    }

     /// <summary>
    /// Changes the message box both reflecting changes to the Outlook Flag Status (Later = red, Done = complete)
    /// </summary>
    /// <param name="email">Selected mail item in Outlook</param>
    /// <param name="box">The box to assign</param>
    /// <returns></returns>
    public static bool ChangeMessageBox(MailItem email, ZoominBox box, bool writeFlagStatus = true)
    {
      if (email == null)
        return false;

      try
      {
        LogManager.Log(LogSeverityType.Debug, "Changing box to {0} of email: {1}", box, ToString(email));

        OomPropertyHelper.SetValue(email.PropertyAccessor, MetadataProperty.WellKnownId.Status.MAPIProperty, box, false);
        // With writeFlagStatus false, only the stored box changes. This lets a caller reacting to
        // a flag change avoid writing the flag back.
        if (writeFlagStatus)  // Keep outlook flag class in line with box change (red flag = Later, checked flag = Done)
        {
          switch(box)
          {
            case ZoominBox.Undefined:
              email.ClearTaskFlag();
              break;

            case ZoominBox.Later:
              email.MarkAsTask(OlMarkInterval.olMarkNoDate);
              break;

            case ZoominBox.Done:
              // An already completed flag is not marked again, so its existing completion state is
              // kept.
              if (email.FlagStatus != OlFlagStatus.olFlagComplete)
                email.MarkAsTask(OlMarkInterval.olMarkComplete);
              break;
          }
        }

        // Moving a message to Later or Done marks it as read
        if (box == ZoominBox.Later || box == ZoominBox.Done)
          email.UnRead = false;

        email.Save();
      }
      catch (Exception exc)
      {
        LogManager.Log(exc, "While changing box of {0}", ToString(email));

        return false;
      }

      return true;
    }

    /// <summary>
    /// Used only for logging. It returns empty for null and the exception text if COM access fails,
    /// so it never throws.
    /// </summary>
    public static string ToString(MailItem email)
    {
      if (email == null)
        return string.Empty;
      try
      {
        return string.Format(
          "From: \"{0}\" Subject: \"{1}\" EntryID: {2}", 
          email.SenderName, 
          email.Subject,
          email.EntryID
        );
      }
      catch(Exception exc)
      {
        ObjectHelper.NOOP(exc);

        return exc.ToString();
      }
    }

    #endregion // Public method

    #region Overrides

    public override string ToString()
    {
        return ToString(EMail);
    }
    
    #endregion // Method
  }
}
