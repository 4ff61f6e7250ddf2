using System.Windows;
using System.Windows.Controls.Primitives;

namespace BelvoNor.Controls
{
    /// <summary>
    /// Popup showing the visual of a notification action.
    /// </summary>
    public class ZoominPopup : Popup
    {
        public object PopupContent
        {
            get { return Child; }
            set { Child = value as UIElement; }
        }
    }
}
