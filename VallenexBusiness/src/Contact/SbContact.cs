using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Vallenex.Business.Mail;
using Vallenex.Core;
using Vallenex.Core.Utilities;
using Bratatra.Framework.Core.Log.Interface;

namespace Vallenex.Business.Contact
{
	/// <summary>
	/// Stackbox contact
	/// </summary>
	public class SbContact : IComparable
	{
		/// <summary>
		/// Stackbox specific box visibility, which is only relevant for the context of the ApproveContact process
		/// </summary>
		[Flags]
		public enum BoxVisibility
		{
			None		= 0x0,
			Dashboard	= 0x1,
			DoneBox		= 0x2,
			ThinkBox	= 0x4
		}

		public enum ContactType
		{
			VIP,
			Company,
			Stack
		}

		/// <summary>
		/// New contacts are visible in every box by default.
		/// </summary>
		BoxVisibility _stackvisibility = BoxVisibility.Dashboard | BoxVisibility.DoneBox | BoxVisibility.ThinkBox;
		string _stackInfo = string.Empty;
		private string _shortCompany;
		private string _company;

		private const char NameSplitSeparatorCharSpace = ' ';
		private const char NameSplitSeparatorCharDot = '.';

		private const char CharAt = '@';

		/// <summary>
		/// Gets or sets the type of SbContact
		/// Vip/Company
		/// </summary>
		public ContactType Type;

		/// <summary>
		/// Initializes a new instance of the SbContact class using its visible name
		/// </summary>
		/// <param name="pName">Visible name of contact</param>
		public SbContact(string pName)
		{
			Name = FilterNameField(pName);
			SplitNameIntoFirstAndLastNames();
		}

		/// <summary>
		/// Initializes a new instance of the SbContact class using a SMTP address
		/// </summary>
		/// <param name="pSmtpAddress">SMTP address of contact</param>
		public SbContact(SmtpAddress pSmtpAddress)
		{
			if (null == pSmtpAddress)
			{
				throw new ArgumentNullException("pSmtpAddress", "Invalid null MailAddress");
			}

			SmtpAddress = pSmtpAddress;

			// A display name that is itself an address is not used as a name, so the name falls
			// back to the address user part.
			if (!Core.SmtpAddress.IsSmtpAddressLenientCheck(pSmtpAddress.DisplayName))
			{
				Name = FilterNameField(pSmtpAddress.DisplayName);
			}

			SplitNameIntoFirstAndLastNames();
		}

		/// <summary>
		/// Initializes a new instance of the SbContact class from a stack
		/// </summary>
		/// <param name="stack">IStack implemented object</param>
		public SbContact(IStack stack)
		{
			// A random unique address keeps stack contacts distinct under address-based Equals.
			Initialize(stack.Entry, stack.Entry, "", new Core.SmtpAddress(System.Guid.NewGuid().ToString() + "@stack.com"));

			Type = ContactType.Stack;
		}

		/// <summary>
		/// Initializes a new instance of the SbContact class using specific inputs for all properties
		/// </summary>
		/// <param name="pName">Visible name of contact</param>
		/// <param name="pFirstName">First name of the contact, can be null</param>
		/// <param name="pLastName">Last name of the contact, can be null</param>
		/// <param name="pSmtpAddress">SMTP address of the contact</param>
		public SbContact(string pName, string pFirstName, string pLastName, SmtpAddress pSmtpAddress)
		{
			Initialize(pName, pFirstName, pLastName, pSmtpAddress);
		}

		/// <summary>
		/// Complete initialization, used to simplify the constructor chain which supports different principal
		/// input parameter types.
		/// </summary>
		protected void Initialize(string pName, string pFirstName, string pLastName, SmtpAddress pSmtpAddress)
		{
			Name = FilterNameField(pName);
			FirstName = FilterNameField(pFirstName);
			LastName = FilterNameField(pLastName);
			SmtpAddress = pSmtpAddress;

			if (string.IsNullOrEmpty(FirstName) && string.IsNullOrEmpty(LastName))
			{
				SplitNameIntoFirstAndLastNames();
			}

			if (string.IsNullOrEmpty(FirstName) && string.IsNullOrEmpty(LastName))
			{
				// Reached only when the name is blank and the address has no usable user part.
				throw new MailException("Can't create a contact without usable name information");
			}
		}

		/// <summary>
		/// Initializes a new instance of the SbContact class as a copy of another SbContact
		/// </summary>
		/// <param name="pSource">Source object</param>
		public SbContact(SbContact pSource)
		{
			Copy(pSource);
		}

		/// <summary>
		/// Initializes a new instance of the SbContact class as a company contact, which identifies the company as a branded contact
		/// </summary>
		/// <param name="pCompanyName">Brand name of the company</param>
		/// <param name="pHost">Host name of the company as found on the internet (usualy privided in the form of a website)</param>
		public void InitializeCompany(string pCompanyName, string pHost)
		{
			// The fake@ prefix is what IsFakeContact detects; the first name is reassigned because
			// Initialize may have split the company name.
			Initialize(pCompanyName, pCompanyName, "", new SmtpAddress("fake@" + pHost));
			FirstName = pCompanyName;
			CompanyUrl = "http://www." + pHost;
			Type = ContactType.Company;
			Company = pCompanyName;
		}

		/// <summary>
		/// Copies the properties from an existing SbContact
		/// </summary>
		/// <param name="pSource">Source object</param>
		public void Copy(SbContact pSource)
		{
			if (null == pSource)
			{
				return;
			}

			Name = pSource.Name;
			Subject = pSource.Subject;
			Body = pSource.Body;
			FirstName = pSource.FirstName;
			LastName = pSource.LastName;
			Title = pSource.Title;
			Company = pSource.Company;
			Type = pSource.Type;
			_shortCompany = pSource._shortCompany;
			SmtpAddress = pSource.SmtpAddress;
			CompanyUrl = pSource.CompanyUrl;
			PictureInfo = pSource.PictureInfo;
			Score = pSource.Score;
			VipOrder = pSource.VipOrder;
		}

		/// <summary>
		/// Merges the properties of an input object to those of our own.
		/// </summary>
		/// <param name="pSource">Input object</param>
		public void Merge(SbContact pSource)
		{
			if (null == pSource)
			{
				return;
			}

			// Name, FirstName, LastName
			// Provide the name if there isn't any yet, or we don't have a full length name yet
			if (!string.IsNullOrEmpty(pSource.Name))
			{
				// A real name replaces one inferred from the address, and all three name fields
				// move together to stay consistent.
				if (string.IsNullOrEmpty(Name) || (this.NamesAreFromSmtpAddress && !pSource.NamesAreFromSmtpAddress))
				{
					Name = pSource.Name;
					FirstName = pSource.FirstName;
					LastName = pSource.LastName;
				}
			}

			// Subject
			if (string.IsNullOrEmpty(Subject) && !string.IsNullOrEmpty(pSource.Subject))
			{
				Subject = pSource.Subject;
			}

			// Body
			if (string.IsNullOrEmpty(Body) && !string.IsNullOrEmpty(pSource.Body))
			{
				Body = pSource.Body;
			}

			// Company
			if (string.IsNullOrEmpty(Company) && !string.IsNullOrEmpty(pSource.Company))
			{
				Company = pSource.Company;
			}

			// CompanyUrl
			if (string.IsNullOrEmpty(CompanyUrl) && !string.IsNullOrEmpty(pSource.CompanyUrl))
			{
				CompanyUrl = pSource.CompanyUrl;
			}

			// SmtpAddress, prefer a non-lenientparsed address for SmtpAddress
			if (null != pSource.SmtpAddress)
			{
				// Takes the source address when we have none, when only the source has a display
				// name, or when our display name looks like an address and the source's does not.
				if (null == SmtpAddress
					|| (string.IsNullOrWhiteSpace(SmtpAddress.DisplayName) && !string.IsNullOrWhiteSpace(pSource.SmtpAddress.DisplayName))
					|| (!string.IsNullOrWhiteSpace(SmtpAddress.DisplayName)
						&& Core.SmtpAddress.IsSmtpAddressLenientCheck(SmtpAddress.DisplayName)
						&& !string.IsNullOrWhiteSpace(pSource.SmtpAddress.DisplayName)
						&& !Core.SmtpAddress.IsSmtpAddressLenientCheck(pSource.SmtpAddress.DisplayName)))
				{
					SmtpAddress = pSource.SmtpAddress;
				}
			}

			// Title
			if (string.IsNullOrEmpty(Title) && !string.IsNullOrEmpty(pSource.Title))
			{
				Title = pSource.Title;
			}

			// PictureInfo
			if ((null == PictureInfo) && (null != pSource.PictureInfo))
			{
				PictureInfo = pSource.PictureInfo;
			}

			// Score
			if (0 == Score && 0 != pSource.Score)
			{
				Score = pSource.Score;
			}

			// VIP order
			if (0 == VipOrder && 0 != pSource.VipOrder)
			{
				VipOrder = pSource.VipOrder;
			}

			// Type is always overwritten, so the last merged source decides it.
			Type = pSource.Type;
		}

        /// <summary>
        /// Merges all consecutive list items to 1 single contact.
        /// </summary>
        public static SbContact MergeAll(ICollection<SbContact> pContactList)
        {
            if (null == pContactList)
            {
                return null;
            }

            SbContact mergedContact = null;

            foreach (SbContact item in pContactList)
            {
                if (null == mergedContact)
                {
                    mergedContact = new SbContact(item);
                }
                else
                {
                    mergedContact.Merge(item);
                }
            }

            return mergedContact;
        }

		/// <summary>
		/// Indicates if the names were inferred from the SMTP address
		/// </summary>
		public bool NamesAreFromSmtpAddress
		{
			// True when all names are empty, or when the last name starts with '@', the marker
			// SplitNameIntoFirstAndLastNames writes when falling back to the address host.
			get { return (string.IsNullOrEmpty(this.Name) && string.IsNullOrEmpty(this.FirstName) && string.IsNullOrEmpty(this.LastName)) ||
					 (!string.IsNullOrEmpty(this.LastName) && this.LastName[0] == SbContact.CharAt); }
		}

		/// <summary>
		/// For debugging
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("[SbContact ", 200);

			if (null != SmtpAddress && !String.IsNullOrEmpty(SmtpAddress.Address))
			{
				sb.Append("[SmtpAddress:");
				sb.Append(SmtpAddress.Address);
				sb.Append("] ");
			}

			if (!String.IsNullOrEmpty(Name))
			{
				sb.Append("[Name:");
				sb.Append(Name);
				sb.Append("] ");
			}

			if (!String.IsNullOrEmpty(Subject))
			{
				sb.Append("[Subject:");
				sb.Append(Subject);
				sb.Append("] ");
			}

			if (PictureInfo != null)
			{
				if (PictureInfo.URI != null)
				{
					sb.Append("[PictureUri:");
					sb.Append(PictureInfo.URI.AbsoluteUri);
					sb.Append("] ");
				}

				sb.Append("[PictureFinder:");
				sb.Append(PictureInfo.Finder);
				sb.Append("] ");
			}

			if (0 != Score)
			{
				sb.Append("[Score:");
				sb.Append(Score);
				sb.Append("] ");
			}

			// Remove last space, end the string with ']'
			sb.Length = sb.Length - 1;
			sb.Append(']');

			return sb.ToString();
		}

		#region Computed properties
		/// <summary>
		/// Gets stripped company name (Inc. Corp. Ltd. removed)
		/// </summary>
		public String ShortCompany
		{
			get
			{
				// Cached result; an empty string means not yet computed, so a company that
				// shortens to empty is recomputed every time.
				if (!String.IsNullOrEmpty(_shortCompany))
				{
					return _shortCompany;
				}

				if (Company == null)
				{
					return null;
				}

				// Plain substring removal: "Lincoln Ltd." gives "lcoln" because "inc" inside words
				// is also removed.
				string[] cutWords = new[] {"inc", "corp", "ltd"};

				_shortCompany = Company.ToLower();

				foreach (string cutWord in cutWords)
				{
					_shortCompany = _shortCompany.Replace(cutWord, "");
				}

				_shortCompany = _shortCompany.Trim(new[] {' ', '.'});

				return _shortCompany;
			}
		}
		#endregion

		#region Public properties
		/// <summary>
		/// Gets the visible name
		/// </summary>
		public virtual string Name { get; protected set; }

		/// <summary>
		/// Gets the first name
		/// </summary>
		public virtual string FirstName { get; protected set; }

		/// <summary>
		/// Gets the last name
		/// </summary>
		public virtual string LastName { get; protected set; }

		/// <summary>
		/// Gets or sets the title of the contact within its company
		/// </summary>
		public virtual string Title { get; set; }

		/// <summary>
		/// Gets the contact's SMTP address
		/// </summary>
		public virtual SmtpAddress SmtpAddress { get; protected set; }

		/// <summary>
		/// Gets or sets the canonical URL of a company. For non-companies this is normally null
		/// </summary>
		public virtual string CompanyUrl { get; set; }

		/// <summary>
		/// Gets or sets picture resolution metadata
		/// </summary>
		public virtual PictureInfo PictureInfo { get; set; }

		/// <summary>
		/// Gets or sets the complected calculated score for a contact, which is a combination
		/// of quality of information (multiple last names, company urls, titles provides a higher
		/// value), plus the score that we added when the BestCompanyLocator finds a right match
		/// for a company web site.
		/// </summary>
		public virtual int Score { get; set; }

		/// <summary>
		/// Gets or sets the vip order which is given by the different vip sources (EECard, VipPower, VipPro, VipManager)
		/// The lower the number, the higher the VIP order.
		/// </summary>
		public virtual int VipOrder { get; set; }

		/// <summary>
		/// Gets or sets the Subject.
		/// </summary>
		public virtual string Subject { get; set; }

		/// <summary>
		/// Gets or sets the Body.
		/// </summary>
		public virtual string Body { get; set; }
		#endregion

		#region Public Flags
		/// <summary>
		/// Gets or sets if the picture of this contact has been found.
		/// </summary>
		public bool IsPictureFound
		{
			get
			{
				return null != PictureInfo;
			}

			set
			{
				if (value)
				{
					PictureInfo = new PictureInfo(null, PictureFinderType.None);
				}
				else
				{
					PictureInfo = null;
				}
			}
		}

		/// <summary>
		/// Indicates that this contact is not based on a real email address.
		/// </summary>
		public bool IsFakeContact
		{
			get
			{
				// Throws when SmtpAddress is null.
				return SmtpAddress.Address.StartsWith("fake@");
			}
		}

		#endregion

		/// <summary>
		/// Gets or sets the company name
		/// </summary>
		public virtual string Company
		{
			get
			{
				return _company;
			}
			set
			{
				// Do not reset _shortCompany when the same text is written
				if (value == null || !value.Equals(_company))
				{
					_shortCompany = string.Empty;
					_company = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the visibility property of the box
		/// </summary>
		public BoxVisibility StackVisibility
		{
			get { return _stackvisibility; }
			set { _stackvisibility = value; }
		}

		/// <summary>
		/// Gets or sets contextual information about the stackbox in the form of a string.
		/// </summary>
		public string StackInfo
		{
			get { return _stackInfo; }
			set { _stackInfo = value; }
		}

		#region Private methods
		/// <summary>
		/// Filters name content to remove leading and trailing single quote marks (common to Outlook display names) and missing spaces after a comma
		/// </summary>
		/// <returns>Null when pName is null, empty, or only contains whitespace</returns>
		static string FilterNameField(string pName)
		{
			if (String.IsNullOrWhiteSpace(pName))
			{
				return null;
			}

			string nameFiltered = pName.Trim();
			// Outer single quotes are removed after trimming whitespace, then line breaks become
			// spaces.
			nameFiltered = Regex.Replace(nameFiltered.Trim(new[] { '\'' }), @"\r?\n", " ");
			// Collapses runs of whitespace into one space, e.g. "Sam\t\tSailsman" becomes "Sam
			// Sailsman".
			nameFiltered = Regex.Replace(nameFiltered, @"\s+", " ");
			nameFiltered = Regex.Replace(nameFiltered, @"\s", " ");

			if (String.IsNullOrWhiteSpace(nameFiltered))
			{
				nameFiltered = null;
			}

			return nameFiltered;
		}

		void SplitNameIntoFirstAndLastNames()
		{
			if (!String.IsNullOrWhiteSpace(Name))
			{
				// 'Sam Sailsman' => [First] Sam [Last] Sailsman
				if (SplitNameOnSeparator(Name, NameSplitSeparatorCharSpace))
				{
					return;
				}

				// 'Sam.Sailsman' => [First] Sam [Last] Sailsman
				if (SplitNameOnSeparator(Name, NameSplitSeparatorCharDot))
				{
					return;
				}

				// singular words only names => go with it as the last name
				LastName = Name;
				return;
			}
			else if (null != SmtpAddress && !String.IsNullOrWhiteSpace(SmtpAddress.User))
			{
				// 'sam.sailsman@co.am' => [First] Sam [Last] Sailsman
				if (SplitNameOnSeparator(SmtpAddress.User, NameSplitSeparatorCharDot))
				{
					return;
				}

				// Use all user to put it as Last Name
				if (!String.IsNullOrWhiteSpace(SmtpAddress.Host))
				{
					FirstName = SmtpAddress.User;
					LastName = '@' + SmtpAddress.Host;
					LogManager.This.PostLog(this, null, LogSeverityType.Debug, string.Format("Not enough contact information to infer first name and last name. Using smtp address for contact name: {0}", SmtpAddress.ToString()));
				}
			}

			LogManager.This.PostLog(this, null, LogSeverityType.Debug, string.Format("Contact name fields: Name:{0}, FirstName:{1}, LastName:{2}", Name, FirstName, LastName));
		}

		bool SplitNameOnSeparator(string pName, char pSeparator)
		{
			string firstName;
			string lastName;

			if (StringExtensions.SplitOnLastToken(pName, pSeparator, out firstName, out lastName))
			{
				FirstName = firstName;
				LastName = lastName;
				return true;
			}

			return false;
		}
		#endregion

		/// <summary>
		/// Equals based on smtp address comparison
		/// </summary>
		public override bool Equals(object pObject)
		{
			SbContact testObject = pObject as SbContact;

			if (null == testObject)
			{
				return false;
			}

			// Contacts without an SmtpAddress compare equal only to each other.
			return object.Equals(SmtpAddress, testObject.SmtpAddress);
		}

		/// <summary>
		/// Get hashcode base on Smtp address
		/// </summary>
		public override int GetHashCode()
		{
			return null == SmtpAddress ? 0 : SmtpAddress.GetHashCode();
		}

		/// <summary>
		/// Comparator used to sort contacts
		/// </summary>
		public int CompareTo(Object obj)
		{
			SbContact p = obj as SbContact;
			if (p == null)
			{
				return -1;
			}

			// Sorts by ascending Score; non-contacts sort after.
			return this.Score.CompareTo(p.Score);
		}
	}
}
