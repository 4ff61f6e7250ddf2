using System.Collections.Generic;
using System.IO;
using BelvoNor.Helpers;
using BelvoNor.Model;

namespace BelvoNor.Test
{
	/// <summary>
	/// A test script: the XAML file AutomatedTestWindow loads and runs, test by test.
	/// </summary>
	public class AutomatedTests : List<AutomatedTest>
	{
	}

	/// <summary>
	/// A test of the script: saves a snapshot of the account's statistics as Name.xaml in the output
	/// directory, for QA to compare between runs.
	/// </summary>
	public class AutomatedTest
	{
		public string Name { get; set; }

		public void StartTest(AutomatedTestCntx cntx)
		{
			XamlHelper.Save(cntx.Account.GetStats(), new FileInfo(Path.Combine(cntx.OutputDirectory.FullName, Name + ".xaml")));
		}
	}

	/// <summary>
	/// What every test of a run shares: where results go and the account tested.
	/// </summary>
	public class AutomatedTestCntx
	{
		public AutomatedTestCntx(DirectoryInfo outputDirectory, ZoominAccount account)
		{
			OutputDirectory = outputDirectory;
			Account = account;
		}

		public DirectoryInfo OutputDirectory { get; private set; }
		public ZoominAccount Account { get; private set; }
	}
}
