using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace BelvoNor.Helpers
{
	/// <summary>
	/// A background work that must be done in foreground, but with
	/// as lowest possible impact on User experience
	/// by using Dispatcher Idle time
	/// </summary>
	internal class ForegroundWork : IDisposable
	{
		/// <summary>
		/// Background work is Registered to a queue with different priorities
		/// This enumeration defines the different processing Queue Name
		/// </summary>
		public enum Priority
		{
			/// <summary>
			/// OnTick walks Enum.GetValues, which yields members in ascending numeric order, so 1
			/// runs first. Work at a higher number gets no tick while any lower-numbered list holds
			/// work.
			/// </summary>
			HighestPriority = 1,

			MailResult = 2,

			NewMailEvents = 3,

			MailLoading = 4,

			MailChangeEvents = 5,

			LowerPriority = 6
		}

		/// <summary>
		/// A Queue Manager that will manage all the background works
		/// </summary>
		private class Queue
		{
			//
			// Since only one instance of this class is need, we will use a singleton
			//
			private static Queue _instance = null;

			/// <summary>
			/// ApplicationIdle priority means a tick fires only when the dispatcher has no
			/// higher-priority input or rendering pending.
			/// </summary>
			private DispatcherTimer _timer;

			private Dictionary<Priority, ObservableCollection<ForegroundWork>> mRegisteredWork = new Dictionary<Priority, ObservableCollection<ForegroundWork>>();

			/// <summary>
			/// Return the Queue instance
			/// </summary>
			public static Queue Instance
			{
				get
				{
					// The instance and its timer belong to the dispatcher of the thread that first
					// reads Instance, so that first read must happen on the user interface thread.
					return _instance ?? (_instance = new Queue());
				}
			}

			/// <summary>
			///Create the queue and start its idle timer
			/// </summary>
			private Queue()
			{
				_timer = new DispatcherTimer(DispatcherPriority.ApplicationIdle, Dispatcher.CurrentDispatcher);

				// The 1 ms interval lets the next slice start as soon as the dispatcher is idle
				// again.
				_timer.Interval = TimeSpan.FromMilliseconds(1);

				_timer.Tick += OnTick;

				_timer.Start();
			}

			/// <summary>
			/// Register a background work to the work queue
			/// </summary>
			public void Register(ForegroundWork wrk)
			{
				ObservableCollection<ForegroundWork> wrkList;
				if (!mRegisteredWork.TryGetValue(wrk.WorkPriority, out wrkList))
				{
					wrkList = new ObservableCollection<ForegroundWork>();
					mRegisteredWork.Add(wrk.WorkPriority, wrkList);
				}
				wrkList.Add(wrk);
			}

			/// <summary>
			/// Unregister a background work to the work queue
			/// </summary>
			public void Unregister(ForegroundWork wrk)
			{
				ObservableCollection<ForegroundWork> wrkList;
				if (mRegisteredWork.TryGetValue(wrk.WorkPriority, out wrkList))
				{
					wrkList.Remove(wrk);
				}
			}

			// be carefull, this function is called in the user interface thread.
			private void OnTick(object src, EventArgs args)
			{
				foreach (Priority p in Enum.GetValues(typeof(Priority)))
				{
					//Process foreground work, starting with HighestPriority
					ObservableCollection<ForegroundWork> wrkList;
					// Emptied lists stay in the dictionary, so the Count check keeps First() from
					// throwing.
					if (mRegisteredWork.TryGetValue(p, out wrkList) && wrkList.Count > 0)
					{
						// Works run first-registered first within a priority, and a later work
						// waits until the earlier one finishes or stops.
						var wrk = wrkList.First();
						if (null != wrk)
						{
							wrk.OnTick();

							// Only one slice runs per tick, which returns control to the
							// dispatcher between slices.
							return;
						}
					}
				}
			}
		}

		private IEnumerator<double> _routine = null;

		private double _progress;

		public ForegroundWork(Priority priority, int timeSliceMs = 100)
		{
			this.MinimumTimeSlice = timeSliceMs;
			this.WorkPriority = priority;
		}

		/// <summary>
		/// Unregister looks up the current priority, so changing this while the work is registered
		/// leaves it in its old list.
		/// </summary>
		public Priority WorkPriority { get; set; }

		public event EventHandler Progressed;

		public event EventHandler Completed;

		/// <summary>
		/// Set the minimum amount of time needed to perform the actual work.
		/// The returned time before the next call will be let at the ui
		/// </summary>
		public double MinimumTimeSlice { get; set; }

		public double Progress
		{
			get
			{
				return (_progress);
			}
			set
			{
				if (_progress != value)
				{
					_progress = value;

					if (null != Progressed)
					{
						Progressed(this, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Start the work and register it to the work queue
		/// </summary>
		/// <param name="routine"></param>
		public void Start(IEnumerable<double> routine)
		{
			// Stopping first disposes any previous routine and removes the earlier registration,
			// so a restart never runs twice.
			this.Stop();

			_routine = routine.GetEnumerator();

			Queue.Instance.Register(this);
		}

		/// <summary>
		/// Stop the work and unregister it from the work queue
		/// </summary>
		public void Stop()
		{
			if (null != _routine)
			{
				((IDisposable)_routine).Dispose();
				_routine = null;
			}

			Queue.Instance.Unregister(this);
		}

		/// <summary>
		/// Called by the work queue to start the actual work
		/// </summary>
		public void OnTick()
		{
			// A disabled add-in drops the work on its next tick without raising Completed.
			if (!Globals.AddinEnabled)
			{
				Stop();

				return;
			}

			if (_routine != null)
			{
				var sw = new Stopwatch();
				sw.Start();
				// The slice keeps calling MoveNext until at least MinimumTimeSlice ms have passed,
				// so one slow step can overrun it.
				while (sw.ElapsedMilliseconds < MinimumTimeSlice)
				{
					if (!_routine.MoveNext())
					{
						//ended yield
						this.Stop();
						this.Progress = 1;
						if (null != this.Completed)
						{
							this.Completed(this, EventArgs.Empty);
						}
						return;
					}
				}
				//Update progress
				this.Progress = _routine.Current;
			}
		}

		#region IDisposable Members

		public virtual void Dispose()
		{
			Stop();
		}

		#endregion
	}
}
