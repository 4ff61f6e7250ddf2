using System;
using System.Runtime.Serialization;

namespace Bratatra.EP.Summarizer.Engine
{
    /// <summary>
    /// Serializable so an instance can be written out and rebuilt by a formatter, which needs both
    /// this attribute and the protected constructor below.
    /// </summary>
    [Serializable]
    public class SummarizationException : Exception, ISerializable
    {
        public SummarizationException()
        {
        }

        public SummarizationException(string pMessage)
            : base(pMessage)
        {
        }

        public SummarizationException(string pMessage, Exception pInnerException)
            : base(pMessage, pInnerException)
        {
        }

        /// <summary>
        /// Used when deserializing; the class declares no fields, so all its state is restored by
        /// the base Exception constructor.
        /// </summary>
        protected SummarizationException(SerializationInfo pSerializationInfo, StreamingContext pStreamingContext)
            : base(pSerializationInfo, pStreamingContext)
        {
        }
    }
}
