// Stand-in for zi-updater.EXE, the updater the add-in (Helpers/UpdateChecker.cs) starts from its own folder.
// It compares the version of BelvoNor.dll beside it with the newest version named in zi-updater.version
// (one version a line) beside it. "/justcheck" only answers: exit code 0 when a newer version is named,
// 2 when not. "/checknow" checks again, answers the same way and records what it found as a line in
// zi-updater.log beside it: the update it would install ("<current> -> <newest>") or "<current> is up to date".
// Exit code 1: no version to compare.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Stubs.Updater
{
	static class Program
	{
		static int Main(string[] args)
		{
			string folder = AppDomain.CurrentDomain.BaseDirectory;
			try
			{
				Version current = AssemblyName.GetAssemblyName(Path.Combine(folder, "BelvoNor.dll")).Version;
				Version newest = File.ReadAllLines(Path.Combine(folder, "zi-updater.version"))
					.Where(line => line.Trim().Length > 0).Select(line => Version.Parse(line.Trim())).Max();
				bool newer = newest != null && newest > current;
				if (args.Contains("/checknow", StringComparer.OrdinalIgnoreCase))
					File.AppendAllText(Path.Combine(folder, "zi-updater.log"), (newer ? current + " -> " + newest : current + " is up to date") + Environment.NewLine);
				return newer ? 0 : 2;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex.Message);
				return 1;
			}
		}
	}
}
