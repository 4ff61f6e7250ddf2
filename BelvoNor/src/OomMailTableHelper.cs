/*
 * Reads mail rows from an Outlook table through NetOffice and turns them into entry-ID sets,
 * batches of loaded mails and summarization requests, or sync values. The row readers first call
 * CreateReadingProperties, which fills the static property-spec strings once; then each replaces
 * the table's columns with only the specs it reads, walks rows until EndOfTable, keeps only
 * IPM.Note message classes where it checks them, and disposes the table. LoadExistingEmails and
 * ReportSyncEvents are iterators that yield progress fractions, so no row is read until the caller
 * enumerates them. ReadVallenexBox reconciles each row's stored box with its to-do flag and writes
 * the result back to the item when they differ.
 */
using System.Diagnostics.Contracts;
using NetOff = NetOffice.OutlookApi.Enums;

namespace BelvoNor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using NetOffice.OutlookApi;

    using Vallenex.Business.Mail;
    using Vallenex.Core;
    using Vallenex.Core.Common.Helper;
    using Bratatra.Core.Helper;
    using Vallenex.Core.Common.Model;
    using Vallenex.Core.Utilities;
    using BelvoNor.Helpers;
    using BelvoNor.Model;
    using BelvoNor.Oom;

    using EvaluationRequest = BelvoNor.Helpers.SummarizationQueue.EvaluationRequest;
    using SummarizationParameters = BelvoNor.Helpers.SummarizationQueue.SummarizationParameters;

    public static class OomMailTableHelper
    {
        /// <summary>
        /// These fields hold property-spec strings that serve both as table column names and as row
        /// indexers. They stay null until CreateReadingProperties runs, so any reader that indexes
        /// a row must call it first.
        /// </summary>
        private static string entryprop;
        private static string originalentryprop;
        private static string boxprop;
        private static string flagprop;
        private static string todoflagprop;
        private static string fromProp;
        private static string senderProp;
        private static string stemsProp;
        private static string dateprop;
        private static string stackmembershipprop;
        private static string stackevalchecksum;
        private static string summarizationversion;
        private static string messageclass;
        private static string subjectprop;

        private static void CreateReadingProperties()
        {
            // Only entryprop is tested, but every field is assigned in the same block, so a
            // non-null entryprop means all of them are set and later calls do nothing.
            if (entryprop == null)
            {
                entryprop = MAPIProperties.PR_LONG_TERM_ENTRYID_FROM_TABLE.GetPropertySpec<MAPIProptagPropertySpec>().PropertySpec;
                originalentryprop = MetadataProperty.WellKnownId.OriginalEntryId.MAPIProperty.GetPropertySpec<MAPIStringPropertySpec>().PropertySpec;
                boxprop = MetadataProperty.WellKnownId.Status.MAPIProperty.GetPropertySpec<MAPIStringPropertySpec>().PropertySpec;
                flagprop = MAPIProperties.PR_MESSAGE_FLAGS.GetPropertySpec<MAPIProptagPropertySpec>().PropertySpec;
                todoflagprop = MAPIProperties.PR_FLAG_STATUS.GetPropertySpec<MAPIProptagPropertySpec>().PropertySpec;
                fromProp = MAPIProperties.PR_SENT_REPRESENTING_ENTRYID.GetPropertySpec<MAPIProptagPropertySpec>().PropertySpec;
                senderProp = MAPIProperties.PR_SENDER_ENTRYID.GetPropertySpec<MAPIProptagPropertySpec>().PropertySpec;
                stemsProp = MetadataProperty.WellKnownId.Stems.MAPIProperty.GetPropertySpec<MAPIStringPropertySpec>().PropertySpec;
                dateprop = MAPIProperties.EMailDateTimeReceived.GetPropertySpec<MAPIContextClassPropertySpec>().PropertySpec;
                stackmembershipprop = MetadataProperty.WellKnownId.StackMembership.MAPIProperty.GetPropertySpec<MAPIStringPropertySpec>().PropertySpec;
                stackevalchecksum = MetadataProperty.WellKnownId.StackEvalChecksum.MAPIProperty.GetPropertySpec<MAPIStringPropertySpec>().PropertySpec;
                summarizationversion = MetadataProperty.WellKnownId.SummarizerVersion.MAPIProperty.GetPropertySpec<MAPIStringPropertySpec>().PropertySpec;
                subjectprop = MAPIProperties.PR_SUBJECT.GetPropertySpec<MAPIProptagPropertySpec>().PropertySpec;
                messageclass = MAPIProperties.MessageClass.GetPropertySpec<MAPIProptagPropertySpec>().PropertySpec;
            }
        }

        public static NetOffice.OutlookApi.Table GetRestrictedTable(NetOffice.OutlookApi.Table tbl, DateTime cuttoffDate)
        {
            var f = new OomFilterProp(MAPIProperties.EMailDateTimeReceived, OomFilterCondition.GreaterEq, cuttoffDate);

            return tbl.Restrict(@"@SQL=" + f.GetFilterStringDASL());
        }

        /// <summary>
        /// Returns the long-term entry IDs of every IPM.Note row as a set. The table is disposed
        /// after the loop, so the caller must not use it afterwards.
        /// </summary>
        public static ZoominStringSet GetAllEntryIDs(NetOffice.OutlookApi.Table tbl)
        {
            CreateReadingProperties();
            var entries = new ZoominStringSet();
            // Clearing the default columns first means each row carries only the entry ID and
            // message class, and both indexers below refer to columns that exist.
            tbl.Columns.RemoveAll();
            tbl.Columns.Add(entryprop);
            tbl.Columns.Add(messageclass);

            while (!tbl.EndOfTable)
            {
                try
                {
                    var row = tbl.GetNextRow();

                    if (row == null)
                        continue;

                    var msgclass = row[messageclass] as string;

                    // A prefix match accepts the base class and any class beginning with it, while
                    // a row with no message class is dropped.
                    if (msgclass == null || !msgclass.StartsWith("IPM.Note"))
                        continue;

                    var entryID = row.BinaryToString(entryprop);

                    entries.AddString(entryID);
                }
                catch (Exception ex)
                {
                    // A failure on one row is swallowed and the loop goes back to the EndOfTable
                    // check, so one bad row does not stop collection.
                    ObjectHelper.NOOP(ex);
                }
            }
            tbl.Dispose();
            
            return entries;
        }

        /// <summary>
        /// Produces the box for a row. The stored status is parsed first, and Inbox is used if it
        /// is missing, unparseable or throws. The to-do flag status is mapped separately, and Inbox
        /// is used when it can't be parsed. If the two differ, or the stored value was invalid, the
        /// item is opened, moved to the flag-derived box, and that box is returned, so the flag
        /// always wins. Example: stored status unreadable and flag missing gives Inbox for both,
        /// yet isInvalidBox still forces a write of Inbox.
        /// </summary>
        private static void ReadVallenexBox(Row row, string entryid, out ZoominBox box)
        {
            var isInvalidBox = false;
            try
            {
                if (!EnumHelper.TryConvert((row[boxprop]), out box))
                {
                    isInvalidBox = true;
                    box = ZoominBox.Inbox;
                }
            }
            catch (Exception ex)
            {
                ObjectHelper.NOOP(ex);
                isInvalidBox = true;
                box = ZoominBox.Inbox;
            }

            NetOff.OlFlagStatus todoFlag;
            var boxFromTodoFlag = ZoominBox.Inbox;
            if (EnumHelper.TryConvert(row[todoflagprop], out todoFlag))
            {
                boxFromTodoFlag = OomMailItem.StatusFlagToBox(todoFlag);
            }

            // This write-back opens the item, so rows whose stored box already matches the flag
            // are the cheap path.
            if (boxFromTodoFlag != box || isInvalidBox)
            {
                using (MailItem mitem = Globals.GetItemFromId(entryid) as MailItem)
                {
                    OomMailItem.ChangeMessageBox(mitem, boxFromTodoFlag, false);
                    box = boxFromTodoFlag;
                }
            }
        }

        /// <summary>
        /// Iterator that yields 0 first and then currentCount/rowCount after each row that runs to
        /// the end of the loop body. For each IPM.Note row on or after the cutoff, a stored
        /// summarizer version that differs from the current one queues the mail for summarization.
        /// Otherwise, if the entry ID is not in the ignore set, the row becomes a ZoominMail with
        /// an evaluation request. Both events are raised in batches of 512, and the remainder is
        /// raised after the table is disposed.
        /// </summary>
        public static IEnumerable<double> LoadExistingEmails(OomFolder folder, NetOffice.OutlookApi.Table tbl, DateTime cutoffDate, ZoominStringSet loadedMailsToIgnore, int stackEvaluationChecksumm, OomMailLoadedEvent loadedEvent, OomMailSummarizeEvent summarizerEvent, string debugPath)
        {
            CreateReadingProperties();
            // The leak logger's scope covers the whole enumeration, including every row read
            // between yields.
            using (new NetOfficeLeakLogger("LoadExistingEmails from table", -1))
            {
                var mailsFoundInTable = new ZoominStringSet();
                using (var timeLogger = new TimeLogger("Loading existing emails", 10))
                {

                    // Every property indexed on nexRow below must be listed here, because a row
                    // holds only the columns added.
                    tbl.Columns.RemoveAll();
                    tbl.Columns.Add(entryprop);
                    tbl.Columns.Add(summarizationversion);
                    tbl.Columns.Add(dateprop);
                    tbl.Columns.Add(senderProp);
                    tbl.Columns.Add(fromProp);
                    tbl.Columns.Add(subjectprop);
                    tbl.Columns.Add(originalentryprop);
                    tbl.Columns.Add(boxprop);
                    tbl.Columns.Add(flagprop);
                    tbl.Columns.Add(todoflagprop);
                    tbl.Columns.Add(stackmembershipprop);
                    tbl.Columns.Add(stackevalchecksum);
                    tbl.Columns.Add(stemsProp);
                    tbl.Columns.Add(messageclass);
                    var currentSummarizerVersion = (int)ZoominSettings.SummarizerVersion;
                    // Both counters are doubles so the ratio is a fraction, for example row 3 of 4
                    // gives 0.75. currentCount rises at the top of the loop, but a row left by
                    // continue reaches no yield, so skipped rows still advance the count without
                    // reporting progress.
                    double rowCount = tbl.GetRowCount();
                    double currentCount = 0;

                    yield return 0;
                    while (!tbl.EndOfTable)
                    {
                        currentCount++;
                        try
                        {
                            var nexRow = tbl.GetNextRow();

                            if (nexRow == null) continue;
                            var entryid = nexRow.BinaryToString(entryprop);
                            // A direct cast: a missing date throws, and the outer catch drops the
                            // row.
                            var emailDate = (DateTime)nexRow[dateprop];
                            if (emailDate < cutoffDate)  //discard too old mails
                                continue;
                            
                            var messageclassString = nexRow[messageclass] as string;
                            if (messageclassString == null || !messageclassString.StartsWith("IPM.Note"))
                                continue;

                            // A missing version stays 0, and so does a value whose cast fails.
                            // Such a row counts as outdated unless the current summarizer version
                            // is itself 0.
                            int summarizationVersion = 0;
                            try
                            {
                                var version = nexRow[summarizationversion];
                                if (version != null)
                                {
                                    summarizationVersion = (int)nexRow[summarizationversion];
                                }
                                else
                                {
                                    summarizationVersion = 0;
                                }
                            }
                            catch (Exception ex)
                            {
                                ObjectHelper.NOOP(ex);
                            }

                            // A mismatched row goes only to summarization and is not loaded in
                            // this pass. A null summarizerEvent means such rows are skipped
                            // entirely.
                            if (summarizationVersion != currentSummarizerVersion)
                            {
                                if (summarizerEvent != null)
                                {
                                    var summaraizeParams = CreateSummarizationParameters(nexRow, entryid);
                                    // Null comes back when the item is not a MailItem and its
                                    // version was stamped instead, so nothing is queued.
                                    if (summaraizeParams != null)
                                    {
                                        summaraizeParams.loadedMail.FolderEntryID = folder.EntryID;
                                        summarizerEvent.RequestParameters.Add(summaraizeParams);

                                        // Once 512 requests accumulate, the batch is raised and a
                                        // fresh event with the same source takes over, which keeps
                                        // each raised batch bounded.
                                        if (summarizerEvent.Count >= 512)
                                        {
                                            summarizerEvent.Raise();
                                            summarizerEvent = new OomMailSummarizeEvent(summarizerEvent.Source);
                                        }
                                    }
                                }
                            }
                            else if (!loadedMailsToIgnore.ContainsString(entryid))
                            {
                                // The ignore set holds mails already loaded. With no loadedEvent
                                // there is nothing to receive the row, so it is skipped.
                                if (loadedEvent == null)
                                    continue;

                                var membershipString = nexRow[stackmembershipprop] as string;
                                var originalEntryId = nexRow[originalentryprop] as string;
                                var stackEvaluationChecksum = 0;
                                if (nexRow[stackevalchecksum] != null)
                                    stackEvaluationChecksum = (int)nexRow[stackevalchecksum];

                                var evaluationRequest = (EvaluationRequest)null;
                                var membership = new ZoominGuidSet();
                                // The persisted membership string is parsed once, and the same set
                                // object is assigned to both StackMembership and
                                // PersistedStackMembership below.
                                membership.LoadFromString(membershipString);

                                evaluationRequest = CreateEvaluationRequestWithoutStems(nexRow, entryid);
                                if (evaluationRequest != null)
                                {
                                    // The request is added here, before the flags check, so it
                                    // stays in the event even if the row is later dropped for
                                    // unreadable flags.
                                    loadedEvent.EvaluationRequests.Add(evaluationRequest);
                                }
                                
                                var box = ZoominBox.Inbox;
                                // This call may open the item and change its box when the stored
                                // status disagrees with the to-do flag.
                                ReadVallenexBox(nexRow, entryid, out box);

                                PR_MESSAGE_FLAGS_VALUES flags;
                                // Rows whose message flags can't be parsed produce no ZoominMail.
                                if (!EnumHelper.TryConvert(nexRow[flagprop], out flags))
                                {
                                    continue;
                                }

                                // The row counts as modified when no original entry ID is stored,
                                // or when it differs ordinally from the current one. Stamping the
                                // current ID and saving makes the two equal on the next load, so
                                // the write happens once per change.
                                var modified = string.IsNullOrEmpty(originalEntryId) || !originalEntryId.Equals(entryid, StringComparison.Ordinal);
                                if (modified)
                                {
                                    using (MailItem mitem = Globals.GetItemFromId(entryid) as MailItem)
                                    {
                                        using (var pa = mitem.PropertyAccessor)
                                        {
                                            try
                                            {
                                                pa.SetValue(MetadataProperty.WellKnownId.OriginalEntryId.MAPIProperty, entryid);
                                                mitem.Save();
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failed stamp or save is ignored and the mail is
                                                // still loaded; the next load will try the stamp
                                                // again.
                                                ObjectHelper.NOOP(ex);
                                            }
                                        }
                                    }
                                }

                                if (evaluationRequest != null)
                                {
                                    var stemsString = nexRow[stemsProp] as string;

                                    using (MailItem mitem = Globals.GetItemFromId(entryid) as MailItem)
                                    {
                                        // too Long
                                        if (stemsString != null && stemsString.Length == 255)
                                        {
                                            // A stems value of exactly 255 characters is treated
                                            // as cut off by the table, so the full value is read
                                            // from the item. If that read fails, stems become
                                            // null.
                                            if (!mitem.PropertyAccessor.TryGetValue(MetadataProperty.WellKnownId.Stems.MAPIProperty, out stemsString))
                                            {
                                                stemsString = null;
                                            }
                                        }

                                        // Senders from the opened item are added on top of the
                                        // sender and sent-representing addresses already resolved
                                        // from the row's entry IDs.
                                        evaluationRequest.Params.AddSenders(OomAddressHelper.GetSmtpAddress(mitem.Sender));
                                        evaluationRequest.Params.Stems = stemsString.CommaSeparatedStringToList();
                                    }
                                }

                                var mail = new ZoominMail(entryid, emailDate);
                                mail.FolderEntryID = folder.EntryID;
                                mail.IsRead = flags.HasFlag(PR_MESSAGE_FLAGS_VALUES.Read);
                                mail.Box = box;
                                mail.StackMembership = membership;
                                mail.PersistedStackMembership = membership;
                                mail.StackEvalChecksum = stackEvaluationChecksum;
                                // The mail shares the request's parameter object, so stems and
                                // senders set above are visible through mail.EvaluationParameters.
                                mail.EvaluationParameters = evaluationRequest.Params;

                                loadedEvent.LoadedMails.Add(mail);

                                // This uses the same batching as the summarizer event: raise at
                                // 512 and continue with a new event on the same source.
                                if (loadedEvent.Count >= 512)
                                {
                                    loadedEvent.Raise();
                                    loadedEvent = new OomMailLoadedEvent(loadedEvent.Source);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure in a row, including the casts above, drops only that
                            // row.
                            ObjectHelper.NOOP(ex);
                        }
                        yield return currentCount / rowCount;
                    }
                    tbl.Dispose();

                    // These counts cover only the last, not yet raised batches and serve just the
                    // log text.
                    var loadedCount = loadedEvent?.Count ?? 0;
                    var toSummarizeCount = summarizerEvent?.Count ?? 0;
                    timeLogger.OperationName = string.Format("Loading {0} existing emails and {1} emails for summarization. Folder: {2}", loadedCount, toSummarizeCount, debugPath);
                }
            }

            // The final partial batches are raised here, after the table is disposed and both
            // loggers have closed.
            if (loadedEvent != null && loadedEvent.Count > 0)
            {
                loadedEvent.Raise();
            }

            if (summarizerEvent != null && summarizerEvent.Count > 0)
            {
                summarizerEvent.Raise();
            }
        }

        /// <summary>
        /// Resolves the sender and sent-representing entry IDs to SMTP address lists, passing null
        /// for an empty ID. Sender addresses are added before sent-representing ones. Stems are not
        /// set here; LoadExistingEmails fills them later from the row or the item.
        /// </summary>
        private static EvaluationRequest CreateEvaluationRequestWithoutStems(Row row, string entryid)
        {
            var senderEntryID = row.BinaryToString(senderProp);
            var fromEntryID = row.BinaryToString(fromProp);

            var senderAddress = (List<SmtpAddress>)null;
            var fromAddress = (List<SmtpAddress>)null;
            if (!string.IsNullOrEmpty(senderEntryID))
            {
                senderAddress = OomAddressHelper.GetSmtpAddress(senderEntryID);
            }

            if (!string.IsNullOrEmpty(fromEntryID))
            {
                fromAddress = OomAddressHelper.GetSmtpAddress(fromEntryID);
            }

            var request = new EvaluationRequest(entryid);
            request.Params.AddSenders(senderAddress);
            request.Params.AddSenders(fromAddress);

            return request;
        }

        /// <summary>
        /// Builds summarization parameters and the ZoominMail to load with them. From is the first
        /// resolved address, so the sender takes priority over the sent-representing address. The
        /// body comes from HTMLBody for HTML mail and from Body for any other format. The mail
        /// starts with no stack membership and a checksum of 0. Requires CreateReadingProperties to
        /// have run, since it indexes the row with the static specs.
        /// </summary>
        private static SummarizationParameters CreateSummarizationParameters(Row row, string entryid)
        {
            using (new NetOfficeLeakLogger("CreateSummarizationParameters", 0))
            {
                var date = (DateTime)row[dateprop];

                var senderEntryID = row.BinaryToString(senderProp);
                var fromEntryID = row.BinaryToString(fromProp);

                var senderAddress = (List<SmtpAddress>)null;
                var fromAddress = (List<SmtpAddress>)null;
                if (!string.IsNullOrEmpty(senderEntryID))
                {
                    senderAddress = OomAddressHelper.GetSmtpAddress(senderEntryID);
                }

                if (!string.IsNullOrEmpty(fromEntryID))
                {
                    fromAddress = OomAddressHelper.GetSmtpAddress(fromEntryID);
                }

                var param = new SummarizationParameters(entryid);
                param.EvaluationRequest.Params.AddSenders(senderAddress);
                param.EvaluationRequest.Params.AddSenders(fromAddress);

                var request = param.Request;

                request.From = param.EvaluationRequest.Params.SenderAddresses.FirstOrDefault();
                request.Subject = row[subjectprop] as string;
                request.Version = ZoominSettings.SummarizerVersion;

                // The item is held as dynamic so PropertyAccessor and Save can be called on items
                // that are not MailItem.
                dynamic itemObject = Globals.GetItemFromId(entryid);
                using (var item = itemObject as IDisposable)
                {
                    var mi = itemObject as MailItem;
                    // A non-mail item gets the current summarizer version stamped and saved, and
                    // null is returned. On the next load its version matches, so it is not queued
                    // again.
                    if (mi == null)
                    {
                        using (PropertyAccessor pa = itemObject.PropertyAccessor)
                        {
                            if (pa.SetValue(MetadataProperty.WellKnownId.SummarizerVersion.MAPIProperty, (int)ZoominSettings.SummarizerVersion))
                            {
                                itemObject.Save();
                                return null;
                            }
                        }
                    }

                    // Only HTML is sent as HTML. Plain text and any other format, such as RTF,
                    // fall back to the plain Body.
                    if (mi.BodyFormat == NetOff.OlBodyFormat.olFormatHTML)
                    {
                        request.Body = mi.HTMLBody;
                        request.BodyTextIsHtml = true;
                    }
                    else if (mi.BodyFormat == NetOff.OlBodyFormat.olFormatPlain)
                    {
                        request.Body = mi.Body;
                        request.BodyTextIsHtml = false;
                    }
                    else
                    {
                        request.Body = mi.Body;
                        request.BodyTextIsHtml = false;
                    }

                    // A missing subject, or one of exactly 255 characters that may be cut off by
                    // the table, is replaced by the item's full subject.
                    if (request.Subject == null || request.Subject.Length == 255)
                    {
                        request.Subject = mi.Subject;
                    }
                }

                var mail = new ZoominMail(entryid, date);
                param.loadedMail = mail;
                ZoominBox box;
                // The box is read with the same reconciliation as for loaded mails, which may also
                // write the flag-derived box back to the item.
                ReadVallenexBox(row, entryid, out box);

                mail.Box = box;
                PR_MESSAGE_FLAGS_VALUES flags;
                // Unparseable flags leave the mail unread here, whereas LoadExistingEmails drops
                // such rows.
                if (EnumHelper.TryConvert(row[flagprop], out flags))
                {
                    mail.IsRead = flags.HasFlag(PR_MESSAGE_FLAGS_VALUES.Read);
                }
                else
                {
                    mail.IsRead = false;
                }

                mail.StackEvalChecksum = 0;
                mail.StackMembership = new ZoominGuidSet();
                mail.EvaluationParameters = param.EvaluationRequest.Params;
                mail.Subject = request.Subject;

                return param;
            }
        }

        /// <summary>
        /// Iterator that records every row's entry ID in ExistingEntries. Only IDs in entryids that
        /// have parseable flags become SyncValues carrying box, flags and original entry ID.
        /// Progress divides by entryids.Count and advances only for rows that reach the end of the
        /// try block. Example: 4 requested IDs among 10 rows give 0.25, 0.5, 0.75 and 1.
        /// </summary>
        public static IEnumerable<double> ReportSyncEvents(NetOffice.OutlookApi.Table tbl, ZoominStringSet entryids, OomMailSourceFolder eventParent)
        {
            CreateReadingProperties();
            using (new TimeLogger(string.Format("Reporting changes on {0} emails in folder {1}", entryids.Count,
                                                           eventParent.Folder.Name, 30), 0))
            {
                // Only the five columns read below are kept.
                tbl.Columns.RemoveAll();
                tbl.Columns.Add(entryprop);
                tbl.Columns.Add(originalentryprop);
                tbl.Columns.Add(boxprop);
                tbl.Columns.Add(flagprop);
                tbl.Columns.Add(todoflagprop);

                var evt = new OomMailSyncEvent(eventParent);
                double rowCount = entryids.Count;
                double currentCount = 0;

                yield return 0;
                while (!tbl.EndOfTable)
                {
                    try
                    {
                        var row = tbl.GetNextRow();

                        if (row == null)
                            continue;

                        var entryid = row.BinaryToString(entryprop);

                        // The entry ID is recorded before the membership check, so ExistingEntries
                        // lists every row in the table, not only the requested ones.
                        evt.ExistingEntries.AddString(entryid);
                        if (!entryids.ContainsString(entryid))
                        {
                            continue;
                        }

                        PR_MESSAGE_FLAGS_VALUES flags;

                        if (!EnumHelper.TryConvert(row[flagprop], out flags))
                        {
                            continue;
                        }

                        var originalEntryid = row[originalentryprop] as string;

                        ZoominBox box;
                        // As in the other readers, this may rewrite the item's box to match its
                        // to-do flag.
                        ReadVallenexBox(row, entryid, out box);

                        var value = new OomMailSyncEvent.SyncValue();
                        value.EntryID = entryid;
                        value.Box = box;
                        value.Flags = flags;
                        value.OriginalEntryId = originalEntryid;
                        evt.SyncValues.Add(value);
                    }
                    catch (Exception ex)
                    {
                        ObjectHelper.NOOP(ex);
                    }
                    currentCount++;
                    yield return currentCount / rowCount;
                }

                tbl.Dispose();

                // The event is raised only when at least one SyncValue exists, so a pass with only
                // ExistingEntries reports nothing.
                if (evt.SyncValues.Count > 0)
                {
                    eventParent.RaiseOomEvent(evt);
                }
            }
        }
    }
}
