/*
 * Holds interface ID strings for event and object wrappers, grouped by explorers, inspectors and
 * the application object.
 */
namespace FenveRa
{
    /// <summary>
    /// Names suffixed _10 or _11 are further IDs in the same group as the unsuffixed name. All are
    /// const, so their values are compiled into the code that uses them.
    /// </summary>
    class GuidConsts
    {
        public const string ExplorersEventsID = "00063078-0000-0000-C000-000000000046";
        public const string ExplorerEventsID = "0006304F-0000-0000-C000-000000000046";
        public const string ExplorerEventsID_10 = "0006300F-0000-0000-C000-000000000046";

        public const string InspectorsEventsID = "00063079-0000-0000-C000-000000000046";
        public const string InspectorEventsID = "0006307D-0000-0000-C000-000000000046";
        public const string InspectorEventsID_10 = "0006302A-0000-0000-C000-000000000046";
        public const string OlInspectorID = "00063005-0000-0000-C000-000000000046";

        public const string OutlookApplicationEventsID = "0006304E-0000-0000-C000-000000000046";
        public const string OutlookApplicationEventsID_10 = "0006300E-0000-0000-C000-000000000046";
        public const string OutlookApplicationEventsID_11 = "0006302C-0000-0000-C000-000000000046";
    }
}
