/*
 * Walks message items batch by batch. MoveNext advances the current batch and, once it is spent or
 * none is loaded yet, asks the delegate for the next batch, passing the paging offset by
 * reference. Current and Reset act on the current batch only, so they need a prior successful
 * MoveNext.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Vallenex.Business.Mail
{
    public class MessageEnumerator : IEnumerator<IMessageItem>
    {
        private IEnumerator<IMessageItem> _messageItemsEnum;
        /// <summary>
        /// Starts at 0 and is moved only by the delegate through ref; once it turns negative, no
        /// more batches are requested.
        /// </summary>
        private int _pagingOffset;
        private GetNextMessageBatchDelegate GetNextMessageBatch;

        public MessageEnumerator(GetNextMessageBatchDelegate pGetNextMessageBatchDelegate)
        {
            if (pGetNextMessageBatchDelegate == null)
            {
                throw new ArgumentNullException("pGetNextMessageBatchDelegate");
            }
            GetNextMessageBatch = pGetNextMessageBatchDelegate;
        }

        #region IEnumerator<T> Members

        public IMessageItem Current
        {
            get { return _messageItemsEnum.Current; }
        }

        public void Dispose()
        {
            // empty
        }

        public void Reset()
        {
            // Rewinds only the current batch; _pagingOffset keeps its value.
            _messageItemsEnum.Reset();
        }

        #endregion

        #region IEnumerator Members

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            bool moved = false;

            // Automatically fetch next chunk of messages if we're at
            // current chunk's end.
            if (_messageItemsEnum != null)
            {
                moved = _messageItemsEnum.MoveNext();
            }
            // If the newly fetched batch is empty, this call returns false.
            if (!moved && _pagingOffset >= 0)
            {
                int totalMatched;
                _messageItemsEnum = GetNextMessageBatch(ref _pagingOffset, out totalMatched);
                moved = _messageItemsEnum.MoveNext();
            }

            return moved;
        }

        #endregion
    }
}
