/*
 * Exception type for mail failures, deriving from the shared VallenexException; each constructor
 * forwards its arguments unchanged to the matching base constructor.
 */
using System;

namespace Vallenex.Business.Mail
{
    [Serializable]
    public class MailException : Core.VallenexException, System.Runtime.Serialization.ISerializable
    {
        public MailException()
        {
        }

        public MailException(string pMessage)
            : base(pMessage)
        {
        }

        public MailException(string pMessage, Exception pInnerException)
            : base(pMessage, pInnerException)
        {
        }

        /// <summary>
        /// Deserialization constructor: hands the serialized data to the base class, which restores
        /// the message and inner exception.
        /// </summary>
        protected MailException(System.Runtime.Serialization.SerializationInfo pSerializationInfo, System.Runtime.Serialization.StreamingContext pStreamingContext) :
            base(pSerializationInfo, pStreamingContext)
        {
        }
    }
}
