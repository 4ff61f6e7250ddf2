using System;
using System.Collections.Generic;
using Vallenex.Business.Mail;
using Vallenex.Core;
using Bratatra.Framework.Core.Log.Interface;

namespace Vallenex.Business.Contact
{
	/// <summary>
	/// Base class of types that locates instances of Contact objects.
	/// </summary>
	public abstract class ExchangeContactSource : IContactSource
	{
		/// <summary>
		/// Returns a contact, or null if that cannot be found.
		/// </summary>
		/// <param name="pSmtpAddress">MailAddress of the contact</param>
		/// <returns>Contact representation of a user, if this is a valid address</returns>
		/// <exception cref="Vallenex.Business.Mail.MailServiceException">Thrown by derived methods FindInContactFolders, ResolveNameInGALAndContactFolders</exception>
		public SbContact Find(SmtpAddress pSmtpAddress)
		{
			if (null == pSmtpAddress)
			{
				throw new ArgumentNullException("pSmtpAddress", "Invalid smtp address");
			}

			LogManager.This.PostLog(this, null, LogSeverityType.Debug, String.Format("Find smtp address: {0}", pSmtpAddress.ToString()));

			try
			{
				// Starts from a contact built from the address itself so a result exists even when
				// no folder or directory entry is found.
				SbContact contact = new SbContact(pSmtpAddress);

				using (new TimeLogger("Merge: " + pSmtpAddress.ToString()))
				{
					// Merge ignores a null result, so an unresolved address still returns the
					// address-only contact.
					contact.Merge(ResolveSmtpAddress(pSmtpAddress));
				}

				return contact;
			}
			catch (MailException)
			{
				// Rethrown without wrapping to keep the original type and stack trace for callers
				// that catch MailException.
				throw;
			}
			catch (Exception ex)
			{
				throw new MailException("Failed to find contact in Exchange: " + pSmtpAddress.ToString(), ex);
			}
		}

		/// <summary>
		/// Returns a contact based on the contact name, or null if that cannot be found.
		/// </summary>
		/// <param name="pName">Name of the contact</param>
		/// <returns>Contact representation of requested contact</returns>
		/// <exception cref="Vallenex.Business.Mail.MailServiceException">Thrown by derived methods FindInContactFolders, ResolveNameInGALAndContactFolders</exception>
		public SbContact Find(string pName)
		{
			if (string.IsNullOrEmpty(pName))
			{
				throw new ArgumentException("Invalid contact name", "pName");
			}

			LogManager.This.PostLog(this, null, LogSeverityType.Debug, "Find name: " + pName);

			try
			{
				// Unlike the address overload, this returns null when nothing resolves.
				return ResolveName(pName);
			}
			catch (MailException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new MailException("Failed to find contact in Exchange: " + pName, ex);
			}
		}

		/// <summary>
        /// Find the contact in the folders for contacts
        /// </summary>
        /// <exception cref="MailServiceException">If the service operation produces an error</exception>
        /// <exception cref="AddressListServiceException">If the service operation produces an error</exception>
		protected abstract List<SbContact> FindInContactFolders(SmtpAddress pSmtpAddress);

        /// <summary>
        /// Resolve the contact in GAL and folders for contacts
        /// </summary>
        /// <exception cref="MailServiceException">If the service operation produces an error</exception>
        /// <exception cref="AddressListServiceException">If the service operation produces an error</exception>
		protected abstract List<SbContact> ResolveNameInGALAndContactFolders(string pName, Vallenex.Core.SmtpAddress pSmtpAddressToMatchOnMailbox = null);

		private SbContact ResolveName(string pContactName)
		{
			SbContact contact = null;

			List<SbContact> lstContacts = ResolveNameInGALAndContactFolders(pContactName);

			if (lstContacts != null)
			{
				contact = SbContact.MergeAll(lstContacts);
			}

			return contact;
		}

		private SbContact ResolveSmtpAddress(SmtpAddress pSmtpAddress)
		{
			SbContact contact = null;

			using (new TimeLogger("ResolveSmtpAddress: " + pSmtpAddress.ToString()))
			{
				List<SbContact> lstContacts = new List<SbContact>();
				// Folder matches go first so MergeAll copies from them and later directory matches
				// only fill gaps.
				List<SbContact> lstFoundInFolders = FindInContactFolders(pSmtpAddress);

				if (null != lstFoundInFolders)
				{
					lstContacts.AddRange(lstFoundInFolders);
				}

				// Name lookup only runs with a display name, and passes the address so the
				// directory search can match the right mailbox.
				if (!string.IsNullOrEmpty(pSmtpAddress.DisplayName))
				{
					List<SbContact> lstResolvedDisplayName = ResolveNameInGALAndContactFolders(pSmtpAddress.DisplayName, pSmtpAddress);

					if (lstResolvedDisplayName != null)
					{
						lstContacts.AddRange(lstResolvedDisplayName);
					}
				}

				// An empty list yields null so the caller keeps its address-only contact.
				if (lstContacts.Count > 0)
				{
					contact = SbContact.MergeAll(lstContacts);
				}
			}

			return contact;
		}
	}
}
