/*
 * Holds two named system mutexes as shared static fields. Create builds both without taking
 * ownership and must run before any code uses them. Close closes and nulls each one in its own
 * try, so a failure on the first is logged and the second is still closed.
 */
using System;
using System.Threading;
using FenveRa.Extensions;

namespace FenveRa
{
    internal class Mutexes
    {
        public static Mutex ADXOLWatchEngineSendMessage;
        public static Mutex ADXOLOutlookEvent;

#pragma warning disable 1591		
        static public WindowsAPI.MutexBlock GetOutlookEventInstance(string Destination)
        {
            return null;
        }
#pragma warning restore 1591

        static public void Create()
        {
            ADXOLWatchEngineSendMessage = new Mutex(false, "ADXOLWatchEngineSendMessageMutex");
            
            ADXOLOutlookEvent = new Mutex(false, "ADXOLOutlookEvent");
        }

        static public void Close()
        {
            try { if (ADXOLOutlookEvent != null) { ADXOLOutlookEvent.Close(); ADXOLOutlookEvent = null; } }
            catch (Exception e) { Log.AddWarning("Mutexes.Close.ADXOLOutlookEvent: " + e.Message); }
           
            try { if (ADXOLWatchEngineSendMessage != null) { ADXOLWatchEngineSendMessage.Close(); ADXOLWatchEngineSendMessage = null; } }
            catch (Exception e) { Log.AddWarning("Mutexes.Close.ADXOLSendMessageMutex: " + e.Message); }
        }
    }
}
