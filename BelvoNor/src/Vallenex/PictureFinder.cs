/*
 * Builds the picture lookup command on an aggregated finder of six sources and logs which sources
 * were configured.
 */
using Bratatra.Framework.Core.Log.Interface;
using Vallenex.Business.Contact.Social;
using BelvoNor.Helpers.PictureFinder;

namespace Vallenex
{
    public class PictureFinder : PictureFinderCommand
    {
        /// <summary>
        /// The finders are passed in this order, and the log line lists them in the same order.
        /// </summary>
        public PictureFinder()
            : base(new AggregatedPictureFinder(FinderFactory.GetMergedContactPictureFinder(), new OutlookLocalCachePictureFinder(), new OutlookPictureFinder(), new LinkedinPictureFinder(), new LinkedinCompanyPictureFinder(), new GravatarPictureFinder()))
        {
            LogManager.Log("[PictureFinder] Finder configured with finders=" + FinderFactory.GetMergedContactPictureFinder()
                + ", OutlookLocalCachePictureFinder"
                + ", OutlookPictureFinder"
                + ", LinkedinPictureFinder"
                + ", LinkedinCompanyPictureFinder"
                + ", GravatarPictureFinder");
        }
    }
}
