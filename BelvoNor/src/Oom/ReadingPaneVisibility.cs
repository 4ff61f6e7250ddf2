/*
 * Declares two reading pane states, Off (0) and Visible (1).
 */
namespace BelvoNor.Oom
{
    public enum ReadingPaneVisibility
    {
        Off,
        Visible
    }


}
