namespace Bratatra.Ep.Summarizer.Engine.EmailSummarizer
{
    /// <summary>
    /// This class contains a location to a detected text block. It contains
    /// an Offset, which is where the corresponding block starts, and a Count,
    /// which is the number of lines in the text block.
    /// </summary>
    public class TextBlockLocation
    {
        /// <summary>
        /// Count may be -1 while a signature block is still being sized.
        /// </summary>
        public TextBlockLocation(int pOffset, int pCount)
        {
            this.Offset = pOffset;
            this.Count = pCount;
        }

        #region Public Properties

        public int Offset { get; set; }
        public int Count { get; set; }
        public int End
        {
            get
            {
                // This is an exclusive end. For example, Offset 3 with Count 2 covers lines 3 and
                // 4, and End is 5.
                return this.Offset + this.Count;
            }
        }

        #endregion
    }
}
