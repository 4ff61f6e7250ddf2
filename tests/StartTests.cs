using System;
using System.IO;
using System.Threading;
using BelvoNor;
using BelvoNor.Helpers;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
	public class StartTests
	{
		[Fact]
		public void RegisterFunctionWritesTheAddinKeysAndUnregisterFunctionRemovesThem()
		{
			var clsid = "CLSID\\{" + typeof(ThisAddIn).GUID.ToString().ToUpper() + "}";
			const string addinKey = @"Software\Microsoft\Office\Outlook\AddIns\BelvoNor.Addin";

			ThisAddIn.RegisterFunction(typeof(ThisAddIn));
			using (var key = Registry.CurrentUser.OpenSubKey(addinKey))
			{
				Assert.Equal(3, key.GetValue("LoadBehavior"));
				Assert.Equal("Zoomin Mail Outlook Addin", key.GetValue("FriendlyName"));
			}
			using (var key = Registry.ClassesRoot.OpenSubKey(clsid + "\\InprocServer32\\1.0.0.0"))
				Assert.Equal(typeof(ThisAddIn).Assembly.CodeBase, key.GetValue("CodeBase"));
			Assert.NotNull(Registry.ClassesRoot.OpenSubKey(clsid + "\\Programmable"));

			ThisAddIn.UnregisterFunction(typeof(ThisAddIn));
			Assert.Null(Registry.CurrentUser.OpenSubKey(addinKey));
			Assert.Null(Registry.ClassesRoot.OpenSubKey(clsid + "\\Programmable"));
			Registry.ClassesRoot.DeleteSubKeyTree(clsid, false);
		}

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
