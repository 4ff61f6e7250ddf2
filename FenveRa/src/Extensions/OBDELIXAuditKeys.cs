using System.Windows.Forms;

namespace FenveRa.Extensions
{
    internal class OBDELIXAuditKeys
    {
        public const int HightKey = 255;

        AuditKey auditKey = new AuditKey();

        /// <summary>
        /// Returns one shared instance on every call, so a returned value is overwritten by the
        /// next lookup.
        /// </summary>
        public AuditKey this[Keys key]
        {
            get
            {
                auditKey.EnableAction = true;
                auditKey.State = AuditKeyState.csReleased;
                short r = WindowsAPI.GetKeyState((int)key);
                // Bit 0x80 of GetKeyState (tested here as 128) is the key-down bit. The toggle bit
                // is ignored.
                if ((r & 128) > 0)
                    auditKey.State = AuditKeyState.csPressed;
                return auditKey;
            }
        }
    }
}
