using System;

namespace FenveRa.Extensions
{
    /// <summary>
    /// Errors caught in the library go to ProcessError, which hands them to Instance, or to the
    /// default reporting when no instance is set.
    /// </summary>
    internal abstract class ExceptionManager : IDisposable
    {
        public static ExceptionManager Instance;

        public static void ProcessError(Exception e, object sender, string whereHappened)
        {
            ExceptionManager instance = Instance;
            if (instance != null)
                instance.DoProcessError(e, sender, whereHappened);
            else
                OBDELIXExceptionManager.DoError(e, sender, whereHappened);
        }

        protected abstract void DoProcessError(Exception e, object sender, string whereHappened);

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The default reporting of an error nobody handled: it is written to the log.
    /// </summary>
    internal static class OBDELIXExceptionManager
    {
        public static void DoError(Exception e, object sender, string whereHappened)
        {
            Log.AddException(string.Format("{0}: {1}", whereHappened, e.Message),
                string.Format("{0} in {1}{2}{3}", e.GetType().FullName,
                    sender == null ? "(null)" : sender.GetType().FullName, Environment.NewLine, e));
        }
    }

    /// <summary>
    /// Passes errors to the manager, whose OnError subscribers may handle them.
    /// </summary>
    internal class ADXXOlExceptionManager : ExceptionManager
    {
        private FenveRaManager manager;

        public ADXXOlExceptionManager(FenveRaManager manager)
        {
            this.manager = manager;
        }

        protected override void DoProcessError(Exception e, object sender, string whereHappened)
        {
            manager.ProcessError(e, sender, whereHappened);
        }
    }
}
