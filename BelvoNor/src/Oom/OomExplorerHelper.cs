using NetOffice.OutlookApi;

namespace BelvoNor.Oom
{
    public class OomExplorerHelper
    {
        /// <summary>
        /// Returns null when app is null or no explorer is active. Otherwise it wraps the active explorer in a new Explorer
        /// that the caller owns.
        /// </summary>
        public static Explorer GetActiveExplorer(Application app)
        {
            if (app != null)
            {
                var e = app.ActiveExplorer();
                if (e == null)
                    return null;
                return new Explorer(e);
            }
            return null;
        }
    }
}
