using System;

namespace Vallenex.Business.Mail
{
    /// <summary>
    /// Bits of the MAPI PR_MESSAGE_FLAGS property; Read is the name the mail table code uses for
    /// MSGFLAG_READ.
    /// </summary>
    [Flags]
    public enum PR_MESSAGE_FLAGS_VALUES
    {
        MSGFLAG_READ = 0x0001,
        Read = MSGFLAG_READ
    }
}
