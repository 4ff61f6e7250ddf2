namespace BelvoNor.Oom
{
    /// <summary>
    /// Handler for a particular evt
    /// </summary>
    /// <returns>true to continue the invocation list</returns>
    public delegate bool OomEventHandler<TOomEvent>(TOomEvent evt);
}
