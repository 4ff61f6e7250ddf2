using NetOffice.OutlookApi;

namespace BelvoNor.Oom
{
    public class OomExplorerHelper
    {
        /// <summary>
        /// Returns null when app is null. Otherwise it wraps the active explorer in a new Explorer
        /// that the caller owns.
        /// </summary>
        public static Explorer GetActiveExplorer(Application app)
        {
            if (app != null)
            {
                var e = app.ActiveExplorer();
                return new Explorer(e);
            }
            return null;
        }
    }
}
