using System;

namespace Vallenex.Business.Mail
{
	public enum PictureFinderType
	{
		None,
		Gravatar,
		Linkedin,
		LinkedinCompany,
		LocalCache,
		PstFile
	}

	/// <summary>
	/// Where a contact's picture was found: a URI to load it from, or its bytes.
	/// </summary>
	public class PictureInfo
	{
		public PictureInfo(Uri pUri, PictureFinderType pFinder)
		{
			URI = pUri;
			Finder = pFinder;
		}

		public PictureInfo(PictureFinderType pFinder, byte[] pData)
		{
			Finder = pFinder;
			Data = pData;
		}

		public Uri URI { get; private set; }
		public PictureFinderType Finder { get; private set; }
		public byte[] Data { get; private set; }
	}
}
