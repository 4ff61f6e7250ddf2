using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Bratatra.Ep.Summarizer.Engine.EmailSummarizer
{
    /// <summary>
    /// Type of block to take into account 
    /// </summary>
    internal enum EmailBlockType
    {
        /// <summary>
        /// Header blocks are the quoted reply and forward headers found by EmailHeaderDetection.
        /// </summary>
        HEADER,
        /// <summary>
        /// Signature blocks are found from the sender's name and domain.
        /// </summary>
        SIGNATURE,
    }

    /// <summary>
    /// Interface for providing information on found text blocks
    /// </summary>
    [ComVisible(false)]
    public interface ITextBlockLocator
    {
        /// <summary>
        /// Locates all email component blocks from a given text
        /// </summary>
        /// <param name="pText"></param>
        /// <returns></returns>
        List<TextBlockLocation> LocateTextBlocks(string pText);
    }


}
