/*
 * Keeps quick replies keyed by title, seeds five defaults on construction, and synchronizes with
 * an incoming list by updating bodies, adding new titles and removing titles no longer present.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Vallenex.Core;

namespace Vallenex.Model {
    public class QuickReplyCollection : Bratatra.Core.ObservableKeyedCollection<string, QuickReply> {

        public QuickReplyCollection() {

            this.GenerateDefaults();
        }

        public void SynchronizeQuickReplies(List<QuickReply> qrs) {

            // Null or empty input returns early, so the current entries, defaults included, are
            // kept.
            if (qrs == null || qrs.Count == 0)
                return;

            var titlesToKeep = new HashSet<string>();

            foreach (var qr in qrs) {

                // Entries without a title are skipped because Title is the key; they also never
                // reach titlesToKeep.
                if (string.IsNullOrEmpty(qr.Title))
                    continue;

                // A repeated title in the input finds the entry added earlier and overwrites its
                // Body, so the last body wins.
                QuickReply qrcol = this.TryGetValue(qr.Title);

                if (qrcol == null) {
                    this.Add(qrcol = new QuickReply(qr.Title, qr.Body));
                }
                else {
                    qrcol.Body = qr.Body;
                }

                titlesToKeep.Add(qr.Title);
            }

            {

                // Removal runs from the end so that RemoveAt does not shift the indices still to
                // be visited.
                for (int i = this.Count - 1; i >= 0; i--) {

                    var qrcol = this[i];

                    if (!titlesToKeep.Contains(qrcol.Title)) {
                        this.RemoveAt(i);
                    }
                }
            }
        }


        /// <summary>
        /// Each default uses the same text as title and body.
        /// </summary>
        public void GenerateDefaults() {

            this.Add(new QuickReply("Yes, I agree.", "Yes, I agree."));

            this.Add(new QuickReply("No, I disagree.", "No, I disagree."));

            this.Add(new QuickReply("I need to think about it.", "I need to think about it."));

            this.Add(new QuickReply("Let's discuss.", "Let's discuss."));

            this.Add(new QuickReply("I'll be late.", "I'll be late."));
        }

        /// <summary>
        /// The key is read when an item is added; changing Title afterwards does not update the
        /// lookup.
        /// </summary>
        protected override string GetKeyForItem(QuickReply item) {
            return item.Title;
        }
    }

    public class QuickReply : ZoominObject {

        private string _title;
        private string _body;

        public QuickReply() {

        }

        public QuickReply(string title, string body) {
            _title = title;
            _body = body;
        }

        #region PROPERTIES

        public string Title {
            get {
                return _title;
            }
            set {
                _title = value;
            }
        }

        public string Body {
            get {
                return _body;
            }
            set {
                _body = value;
            }
        }

        #endregion PROPERTIES
    }
}
