using System;
using System.IO;
using System.Threading;
using BelvoNor.Helpers;
using Xunit;

namespace Tests
{
	public class StartTests
	{
		[Fact]
		public void CheckUpdateStartsTheUpdateOnlyWhenTheUpdaterNamesANewerVersion()
		{
			var folder = Path.GetDirectoryName(new Uri(typeof(UpdateChecker).Assembly.CodeBase).LocalPath);
			var versions = Path.Combine(folder, "zi-updater.version");
			var log = Path.Combine(folder, "zi-updater.log");
			var current = typeof(UpdateChecker).Assembly.GetName().Version;
			var newer = new Version(current.Major, current.Minor + 1, 0);
			File.Delete(log);

			// /justcheck answers 2: nothing newer, so no /checknow (which would log "is up to date").
			File.WriteAllText(versions, current + Environment.NewLine);
			UpdateChecker.CheckUpdate();
			Thread.Sleep(1000);
			// /justcheck answers 0; /checknow is started without waiting and records the update.
			File.WriteAllText(versions, "1.0" + Environment.NewLine + newer + Environment.NewLine);
			UpdateChecker.CheckUpdate();
			for (var i = 0; i < 100 && !File.Exists(log); i++)
				Thread.Sleep(100);
			Thread.Sleep(200);

			Assert.Equal(new[] { current + " -> " + newer }, File.ReadAllLines(log));
		}
	}
}
