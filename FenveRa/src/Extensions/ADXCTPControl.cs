using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FenveRa.Extensions
{
   /// <summary>
    /// Provides the GUID for the Add-in interface, ICTP.
    /// </summary>
    /// <remarks>
    /// Modify the GUID Guid("...") for a new control.
    /// </remarks>
    [ToolboxItem(false)]
    [Guid("21CA4241-B50A-47df-88AF-A20D07B404BE")]
    [ProgId("ADXXServicePane.ProgID")]
    public class ADXCTPControl:Control
    {
 
    }

}
