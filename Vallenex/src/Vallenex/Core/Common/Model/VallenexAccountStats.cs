/*
 * Holds a snapshot of account counters for stacks, folders and e-mails, stamped with the local
 * time when it is built. Every counter starts at zero and is filled in by callers through public
 * setters.
 */
using System;

namespace Vallenex.Core.Common.Model
{
    /// <summary>
    /// Statistic data structure
    /// </summary>
    public class VallenexAccountStats
    {
        public VallenexAccountStats()
        {
            // Local time rather than UTC, and the private setter keeps the stamp fixed after
            // construction.
            this.DateTime = System.DateTime.Now;
        }

        public DateTime DateTime { get; private set; }

        //stack related
        public int TotalStacks { get; set; }
        /// <summary>
        /// The per-kind stack counts sit beside TotalStacks, and nothing here keeps them consistent
        /// with it.
        /// </summary>
        public int TotalVIPStacks { get; set; }
        public int TotalCompanyStacks { get; set; }
        public int TotalAboutStacks { get; set; }
        public int TotalFromAboutStacks { get; set; }
        public int VisiblePriorityStacks { get; set; }
        public int VisibleThinkStacks { get; set; }
        public int VisibleDoneStacks { get; set; }

        public int VisiblePriorityBootstrapStacks { get; set; }
        public int VisiblePrioritySuggestStacks { get; set; }
        public int VisiblePriorityCustomStacks { get; set; }
      
        //folder related
        public int TotalFolders { get; set; }

        //message related
        public int TotalEMails { get; set; }
        /// <summary>
        /// The per-kind e-mail counts are also not checked against TotalEMails.
        /// </summary>
        public int TotalVIPPriorityEMails { get; set; }
        public int TotalCompanyPriorityEMails { get; set; }
        public int TotalAboutPriorityEMails { get; set; }
        public int TotalFromAboutPriorityEMails { get; set; }
         
    }
}
