/*
 * Makes an ObdelixContainerPane blink by toggling its highlight on a System.Threading.Timer.
 * Initialize sets the interval and blink count and starts the timer, and each tick flips the
 * owner's Highlighted flag. When the count runs out, the timer is stopped, the pane is left
 * highlighted and WM_PAINT is posted to its window. Ticks run on a thread-pool thread, so the flag
 * changes off the UI thread.
 */
using System;
using System.Threading;

namespace FenveRa.Extensions
{
    internal class ObdelixHighLightController
    {
        private const int WM_PAINT = 0x000F;

        private ObdelixContainerPane owner = null;
        private uint startTickCount = 0;
        private uint interval = 0;
        private uint period = 0;
        private bool isStoped = true;


        internal bool IsStoped
        {
            get { return isStoped; }
        }

        private IntPtr formHandle = IntPtr.Zero;

        internal IntPtr FormHandle
        {
            get { return formHandle; }
            set { formHandle = value; }
        }

        public ObdelixHighLightController(ObdelixContainerPane AOwner)
        {
            this.owner = AOwner;
            owner.fHighlighted = false;
        }

        public void Dispose()
        {
           StopTimer();
        }

        System.Threading.Timer threadTimer = null;
        private void StartTimer()
        {
            isStoped = false;
            if (threadTimer == null)
            {
                // Due time and period are both interval, so the first tick comes one interval
                // after the start; later starts re-arm the same timer through Change.
                threadTimer = new System.Threading.Timer(this.OnThreadTimer, null, interval, interval);
            }
            else
            {
                threadTimer.Change(interval, interval);
            }
        }

        private void StopTimer()
        {
            if (threadTimer != null)
            {
                threadTimer.Dispose();
                threadTimer = null;
            }
            isStoped = true;
        }

        internal void Initialize(ObdelixBlinkingParam blinkParam)
        {
            // A repeat call while a timer exists with the same Interval does nothing, so the blink
            // count and handle already in use are kept.
            if ((threadTimer == null) || (this.interval != blinkParam.Interval))
            {
                this.formHandle = blinkParam.FormHandle;
                this.interval = blinkParam.Interval;

                // Period 3 gives a count of 2; a Period of 0 or 1 gives 1.
                this.period = 1;
                if (blinkParam.Period > 1)
                {
                    this.period = blinkParam.Period - 1;
                }

                this.owner.Highlighted = false;
                this.startTickCount = WindowsAPI.GetTickCount();
                this.StartTimer();
            }
        }

        private void OnTimer(object sender, EventArgs e)
        {
            // period is unsigned, so this test means zero. With a count of 2 and the pane starting
            // unhighlighted, the ticks go on (count 1), off, on (count 0), off, and the fifth tick
            // stops the timer with the pane highlighted.
            if ((period <= 0) && !owner.Highlighted)
            {
                StopTimer();
                owner.Highlighted = true;
                WindowsAPI.PostMessage(owner.ObdelixHandle, WM_PAINT, 
                        IntPtr.Zero, IntPtr.Zero);
                return;
            }
            owner.Highlighted = !owner.Highlighted;
            
            if (period > 0)
            {
                if (owner.Highlighted)
                {
                    period--;
                }
            }
        }

        private void OnThreadTimer(object state)
        {
            OnTimer(null, new EventArgs());
        }
    }

}
