/*
 * Lists known mail-server release levels in ascending order, followed by the Unknown and
 * NotSupported markers. None is an alias of Unknown, so both are zero and both are the enum's
 * default value.
 */
namespace Vallenex.Core.Common.Helper
{
    public enum MSExchangeVersion
    {
        Unknown,
        Exchange2007,       // 8.0.10xx.xx
        Exchange2007_SP1,   // 8.1.2xx.0
        Exchange2007_SP2,   // 8.2.2xx.1
        Exchange2007_SP3,   // 8.3.1xx.2
        Exchange2010,       // 14.0.0xx.0
        Exchange2010_SP1,   // 14.1.2xx.x
        Exchange2010_SP2,   // 14.2.xxx.x
        Exchange2010_SP2_RU4,
        Exchange2010_SP3,    // 14.3.1xx.x
        Exchange2013,		// 15.0.7xx.x

        NotSupported,
        None = Unknown
    }
}
