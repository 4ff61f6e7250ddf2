/*
 * Maps an Exchange server version number to a named release and renders that release as short
 * text. GetExchangeVersion compares the version against release thresholds from newest to oldest
 * and returns the first one it reaches, so the checks must stay in descending order. ToString
 * turns the resulting value into a label.
 */
using System;

namespace Vallenex.Core.Common.Helper
{
    public static class ExchangeHelper
    {
        public static MSExchangeVersion GetExchangeVersion(Version ver)
        {
            if (ver == null)
                return MSExchangeVersion.Unknown;
            else if (ver >= new Version(15, 0, 0, 0))// server assembly version 15.00.0516.028:
                return MSExchangeVersion.Exchange2013;
            else if (ver >= new Version(14, 3, 123, 4)) // server assembly version 14.03.0123.004:
                return MSExchangeVersion.Exchange2010_SP3;
            else if (ver >= new Version(14, 2, 318, 4)) // server assembly version 14.02.0318.004:
                return MSExchangeVersion.Exchange2010_SP2_RU4;
            else if (ver >= new Version(14, 2, 247, 5)) // server assembly version 14.02.0247.005:
                return MSExchangeVersion.Exchange2010_SP2;
            else if (ver >= new Version(14, 1, 218, 15)) // server assembly version 14.01.0218.015:
                return MSExchangeVersion.Exchange2010_SP1;
            else if (ver >= new Version(14, 0, 639, 21)) // server assembly version 14.00.0639.021:
                return MSExchangeVersion.Exchange2010;
            else if (ver >= new Version(8, 3, 83, 0)) // server assembly version 08.03.0083.000:
                return MSExchangeVersion.Exchange2007_SP3;
            else if (ver >= new Version(8, 2, 176, 0)) // server assembly version 08.02.0176.002:
                return MSExchangeVersion.Exchange2007_SP2;
            else if (ver >= new Version(8, 1, 240, 6)) // server assembly version 08.01.0240.006:
                return MSExchangeVersion.Exchange2007_SP1;
            else if (ver >= new Version(8, 0, 685, 24)) // server assembly version 08.00.0685.024:
                return MSExchangeVersion.Exchange2007;

            return MSExchangeVersion.Unknown;
        }

        /// <summary>
        /// Static and taking a parameter, so it does not override object.ToString and is called as
        /// ExchangeHelper.ToString(ver). Unknown and any unlisted value give "unknown".
        /// </summary>
        public static string ToString(MSExchangeVersion ver)
        {
            switch (ver)
            {
                case MSExchangeVersion.Exchange2007:
                    return "2007";
                case MSExchangeVersion.Exchange2007_SP1:
                    return "2007 (SP1)";
                case MSExchangeVersion.Exchange2007_SP2:
                    return "2007 (SP2)";
                case MSExchangeVersion.Exchange2007_SP3:
                    return "2007 (SP3)";

                case MSExchangeVersion.Exchange2010:
                    return "2010";
                case MSExchangeVersion.Exchange2010_SP1:
                    return "2010 (SP1)";
                case MSExchangeVersion.Exchange2010_SP2:
                    return "2010 (SP2)";
                case MSExchangeVersion.Exchange2010_SP2_RU4:
                    return "2010 (SP2/RU4)";
                case MSExchangeVersion.Exchange2010_SP3:
                    return "2010 (SP3)";

                case MSExchangeVersion.Exchange2013:
                    return "2013";
            }

            return "unknown";
        }
    }
}
