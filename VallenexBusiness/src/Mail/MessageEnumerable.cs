/*
 * Base for message sequences that also offer a count hint. The non-generic enumerator forwards to
 * the generic one.
 */
using System.Collections;
using System.Collections.Generic;

namespace Vallenex.Business.Mail
{
    public abstract class MessageEnumerable : IEnumerable<IMessageItem>
    {
		public abstract int GetCountHint();

		public abstract IEnumerator<IMessageItem> GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
    }
}
