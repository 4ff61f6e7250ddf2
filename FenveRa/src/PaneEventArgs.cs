using System;

namespace FenveRa
{
	// The reading pane and to-do bar events, shaped like the navigation pane ones: the show and
	// move events carry the reading pane's position, the others carry no data.
	public class ReadingPaneHideEventArgs : EventArgs, IDisposable
	{
		internal ReadingPaneHideEventArgs()
		{
		}

		public void Dispose()
		{
		}
	}

	public class ReadingPaneShowEventArgs : EventArgs, IDisposable
	{
		private OBDELIXOlReadingPaneLayout _readingPaneLayout;

		internal ReadingPaneShowEventArgs(OBDELIXOlReadingPaneLayout readingPaneLayout)
		{
			this._readingPaneLayout = readingPaneLayout;
		}

		public void Dispose()
		{
		}

		public OBDELIXOlReadingPaneLayout ReadingPaneLayout
		{
			get{return this._readingPaneLayout;}
		}
	}

	public class ReadingPaneMoveEventArgs : EventArgs, IDisposable
	{
		private OBDELIXOlReadingPaneLayout _readingPaneLayout;

		internal ReadingPaneMoveEventArgs(OBDELIXOlReadingPaneLayout readingPaneLayout)
		{
			this._readingPaneLayout = readingPaneLayout;
		}

		public void Dispose()
		{
		}

		public OBDELIXOlReadingPaneLayout ReadingPaneLayout
		{
			get{return this._readingPaneLayout;}
		}
	}

	public class TodoBarHideEventArgs : EventArgs, IDisposable
	{
		internal TodoBarHideEventArgs()
		{
		}

		public void Dispose()
		{
		}
	}

	public class TodoBarMinimizeEventArgs : EventArgs, IDisposable
	{
		internal TodoBarMinimizeEventArgs()
		{
		}

		public void Dispose()
		{
		}
	}

	public class TodoBarShowEventArgs : EventArgs, IDisposable
	{
		internal TodoBarShowEventArgs()
		{
		}

		public void Dispose()
		{
		}
	}
}
