// Stand-in for zi-updater.EXE, the updater the add-in (Helpers/UpdateChecker.cs) starts from its own folder.
// It compares the version of BelvoNor.dll beside it with the newest version named in zi-updater.version
// (one version a line) beside it. "/justcheck" only answers: exit code 0 when a newer version is named,
// 2 when not. "/checknow" checks again and, when there is a newer version, records the update it would
// install as a line "<current> -> <newest>" in zi-updater.log beside it. Exit code 1: no version to compare.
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
				if (newest == null || newest <= current)
					return 2;
				if (args.Contains("/checknow", StringComparer.OrdinalIgnoreCase))
					File.AppendAllText(Path.Combine(folder, "zi-updater.log"), current + " -> " + newest + Environment.NewLine);
				return 0;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex.Message);
				return 1;
			}
		}
	}
}
