namespace FenveRa
{
    /// <summary>One form listed in an ObdelixContainer: its parameters and its cached picture.</summary>
    internal class ObdelixContainerForm
    {
        public ObdelixFormParam Param;
        public object Glyph;
    }
}
