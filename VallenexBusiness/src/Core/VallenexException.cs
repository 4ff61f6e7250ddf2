using System;
using System.Runtime.Serialization;

namespace Vallenex.Core
{
	/// <summary>
	/// Base of the application's own exceptions.
	/// </summary>
	[Serializable]
	public class VallenexException : Exception
	{
		public VallenexException()
		{
		}

		public VallenexException(string pMessage)
			: base(pMessage)
		{
		}

		public VallenexException(string pMessage, Exception pInnerException)
			: base(pMessage, pInnerException)
		{
		}

		protected VallenexException(SerializationInfo pSerializationInfo, StreamingContext pStreamingContext)
			: base(pSerializationInfo, pStreamingContext)
		{
		}
	}
}
