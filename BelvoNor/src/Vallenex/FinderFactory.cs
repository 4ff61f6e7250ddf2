using Vallenex.Business.Contact.Social;

namespace Vallenex
{
    public static class FinderFactory
    {
        /// <summary>
        /// The finder asking the contact sources for a contact merged from all of them (SbContact
        /// merging keeps the first picture found). The add-in registers no contact source, so it
        /// holds no finder and answers no picture; the other finders of PictureFinder follow it.
        /// </summary>
        public static AggregatedPictureFinder GetMergedContactPictureFinder()
        {
            return new AggregatedPictureFinder();
        }
    }
}
