using System;
using System.Collections.Generic;

namespace Vallenex.Business.Mail
{
	/// <summary>
	/// The box a message is in. The values are stored in mailboxes and follow ZoominBox.
	/// </summary>
	public enum MessageStatusType
	{
		Priority,
		Done,
		Think
	}

	/// <summary>
	/// What differs between two versions of a message.
	/// </summary>
	[Flags]
	public enum MessageChange
	{
		None = 0x0,
		Status = 0x1,
		Read = 0x2,
		Folder = 0x4
	}

	public enum EmailAttachmentType
	{
		File
	}

	public class MessageBody
	{
	}

	public interface IEmailAttachment
	{
	}

	/// <summary>
	/// Returns the batch at pOffset and moves pOffset on to the next one; a negative offset means
	/// there is none.
	/// </summary>
	public delegate IEnumerator<IMessageItem> GetNextMessageBatchDelegate(ref int pOffset, out int pTotalMatched);

	/// <summary>
	/// An entry of a stack, e.g. a bigram.
	/// </summary>
	public interface IStack
	{
		string Entry { get; }
	}
}
