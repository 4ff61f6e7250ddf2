using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace BelvoNor
{
    /// <summary>
    /// Child window created with the given parameters that shows WPF content.
    /// </summary>
    public class VallenexPaneClient : ElementHost
    {
        private readonly CreateParams _createParams;

        public VallenexPaneClient(CreateParams createParams, UIElement content)
        {
            _createParams = createParams;
            Child = content;
        }

        protected override CreateParams CreateParams
        {
            get { return _createParams; }
        }
    }
}
