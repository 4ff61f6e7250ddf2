// Stand-in for NetOffice's Outlook enums, with Outlook's own values.
namespace NetOffice.OutlookApi.Enums
{
	public enum OlAccountType { olExchange = 0, olImap = 1, olPop3 = 2, olHttp = 3, olEas = 4, olOtherAccount = 5 }

	public enum OlAddressEntryUserType { olExchangeUserAddressEntry = 0, olExchangeRemoteUserAddressEntry = 5, olSmtpAddressEntry = 30 }

	public enum OlAutoPreview { olAutoPreviewUnread = 1, olAutoPreviewNone = 2 }

	public enum OlBodyFormat { olFormatPlain = 1, olFormatHTML = 2 }

	public enum OlContextMenu { }

	public enum OlDefaultFolders
	{
		olFolderDeletedItems = 3, olFolderOutbox = 4, olFolderSentMail = 5, olFolderInbox = 6, olFolderCalendar = 9,
		olFolderContacts = 10, olFolderJournal = 11, olFolderNotes = 12, olFolderTasks = 13, olFolderDrafts = 16,
		olPublicFoldersAllPublicFolders = 18, olFolderConflicts = 19, olFolderSyncIssues = 20, olFolderLocalFailures = 21,
		olFolderServerFailures = 22, olFolderJunk = 23, olFolderRssFeeds = 25, olFolderToDo = 28, olFolderManagedEmail = 29,
		olFolderSuggestedContacts = 30
	}

	public enum OlExchangeConnectionMode
	{
		olNoExchange = 0, olCachedOffline = 200, olCachedDisconnected = 400, olCachedConnectedHeaders = 500, olCachedConnectedDrizzle = 600, olCachedConnectedFull = 700
	}

	public enum OlExchangeStoreType { olPrimaryExchangeMailbox = 0, olNotExchange = 3 }

	public enum OlFlagStatus { olNoFlag = 0, olFlagComplete = 1, olFlagMarked = 2 }

	public enum OlItemType
	{
		olMailItem = 0, olAppointmentItem = 1, olContactItem = 2, olTaskItem = 3, olJournalItem = 4, olNoteItem = 5,
		olPostItem = 6, olDistributionListItem = 7, olMobileItemSMS = 11
	}

	public enum OlMailRecipientType { olTo = 1, olCC = 2, olBCC = 3 }

	public enum OlMarkInterval { olMarkNoDate = 4, olMarkComplete = 5 }

	public enum OlObjectClass { olExplorer = 34, olInspector = 35, olAccount = 105 }

	public enum OlPane { olPreview = 3 }

	public enum OlShowItemCount { olNoItemCount = 0, olShowUnreadItemCount = 1 }

	public enum OlUserPropertyType { olText = 1, olNumber = 3, olDateTime = 5, olYesNo = 6, olInteger = 20 }

	public enum OlViewSaveOption { olViewSaveOptionThisFolderOnlyMe = 1 }

	public enum OlViewType { olTableView = 0 }
}
