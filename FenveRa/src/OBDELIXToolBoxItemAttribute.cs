using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace FenveRa
{
    /// <summary>
    /// The toolbox picture of a component, taken from its first resource name.
    /// </summary>
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Class)]
    public class OBDELIXToolBoxItemAttribute : ToolboxBitmapAttribute
    {
        public OBDELIXToolBoxItemAttribute(Type type, string imageName, string imageName11)
            : base(type, imageName)
        {
        }
    }
}
