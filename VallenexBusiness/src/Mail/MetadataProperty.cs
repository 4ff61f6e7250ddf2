using System;

namespace Vallenex.Business.Mail
{
	/// <summary>
	/// A value kept with a message under a well-known id; the id's MAPIProperty says where a store
	/// keeps it.
	/// </summary>
	public abstract class MetadataProperty
	{
		protected MetadataProperty(WellKnownId pId)
		{
			Id = pId;
		}

		public WellKnownId Id { get; private set; }

		/// <summary>
		/// One instance per id, compared by reference, so an id can key a dictionary.
		/// </summary>
		public sealed class WellKnownId
		{
			private WellKnownId(MAPIProperty pProperty)
			{
				MAPIProperty = pProperty;
			}

			public MAPIProperty MAPIProperty { get; private set; }

			/// <summary>
			/// The application's own properties are named properties in the PublicStrings set.
			/// </summary>
			private static WellKnownId Named(string pName, Type pType)
			{
				MAPIProperty property = new MAPIProperty(pName, pType);
				property.AddPropertySpec(new MAPIStringPropertySpec("Vallenex" + pName));
				return new WellKnownId(property);
			}

			public static readonly WellKnownId FlagStatus = new WellKnownId(MAPIProperties.PR_FLAG_STATUS);
			public static readonly WellKnownId Status = Named("Status", typeof(int));
			public static readonly WellKnownId OriginalEntryId = Named("OriginalEntryId", typeof(string));
			public static readonly WellKnownId OriginalReplyEntryId = Named("OriginalReplyEntryId", typeof(string));
			public static readonly WellKnownId Summary = Named("Summary", typeof(string));
			public static readonly WellKnownId Keywords = Named("Keywords", typeof(string));
			public static readonly WellKnownId Stems = Named("Stems", typeof(string));
			public static readonly WellKnownId Bigrams = Named("Bigrams", typeof(string));
			public static readonly WellKnownId SummarizerVersion = Named("SummarizerVersion", typeof(int));
			public static readonly WellKnownId StackMembership = Named("StackMembership", typeof(string));
			public static readonly WellKnownId StackEvalChecksum = Named("StackEvalChecksum", typeof(int));
			public static readonly WellKnownId SearchFolderCutoffDate = Named("SearchFolderCutoffDate", typeof(DateTime));
			public static readonly WellKnownId ContactType = Named("ContactType", typeof(string));
			public static readonly WellKnownId StackType = Named("StackType", typeof(string));
			public static readonly WellKnownId StackGuid = Named("StackGuid", typeof(Guid));
			public static readonly WellKnownId StackInfo = Named("StackInfo", typeof(string));
			public static readonly WellKnownId StackFromText = Named("StackFromText", typeof(string));
			public static readonly WellKnownId StackAboutText = Named("StackAboutText", typeof(string));
			public static readonly WellKnownId StackVisibility = Named("StackVisibility", typeof(int));
			public static readonly WellKnownId StackSource = Named("StackSource", typeof(int));

			/// <summary>
			/// The ids kept on a message itself (the stack, contact and folder ids are not).
			/// </summary>
			public static readonly WellKnownId[] AllMessageIds =
			{
				FlagStatus, Status, OriginalEntryId, OriginalReplyEntryId, Summary, Keywords, Stems, Bigrams,
				SummarizerVersion, StackMembership, StackEvalChecksum
			};
		}
	}

	public class MetadataPropertyInt : MetadataProperty
	{
		public MetadataPropertyInt(WellKnownId pId, int pValue)
			: base(pId)
		{
			Value = pValue;
		}

		public int Value { get; private set; }
	}
}
