/*
 * Collects the inputs for an evaluation request: a set of sender addresses without duplicates, a
 * folder name and a list of stems. Both lists are created lazily, so SenderAddresses and Stems
 * never return null, even after Stems is set to null.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;

namespace Vallenex.Core.Common.Model
{
    public class EvaluationRequestParameters
    {
        List<SmtpAddress> _senderAddresses;

        public IEnumerable<SmtpAddress> SenderAddresses
        {
            get
            {
                this.CreateSenderList();
                return _senderAddresses;
            }
        }

        /// <summary>
        /// A null list is ignored, and each entry goes through AddSender, so null entries and
        /// duplicates are skipped.
        /// </summary>
        public void AddSenders(List<SmtpAddress> addr)
        {
            if (addr == null)
            {
                return;
            }
            foreach (SmtpAddress x in addr)
            {
                this.AddSender(x);
            }
        }
        
        public void AddSender(SmtpAddress addr)
        {
            if (addr == null)
            {
                return;
            }

            CreateSenderList();
            // Duplicates are detected with SmtpAddress equality through a linear search, so adding
            // n senders costs about n squared comparisons.
            if (!_senderAddresses.Contains(addr))
            {
                _senderAddresses.Add(addr);
            }
        }

        public string Folder
        {
            get;
            set;
        }

        List<string> _stems;
        public List<string> Stems
        {
            get
            {
                // Setting Stems to null makes the next read create a fresh empty list.
                return _stems ?? (_stems = new List<string>());
            }
            set
            {
                _stems = value;
            }
        }

        public void CreateSenderList()
        {
            if (_senderAddresses == null)
            {
                _senderAddresses = new List<SmtpAddress>();
            }
        }
    }
}
