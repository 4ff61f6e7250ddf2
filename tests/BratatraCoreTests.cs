using System;
using System.IO;
using Bratatra.Core.Analytics;
using Bratatra.Core.Log;
using Bratatra.Framework.Core.Log.Interface;
using Stubs.AnalyticsCollector;
using Vallenex.Core.Analytics;
using Xunit;

namespace Tests
{
	[Collection("Lower parts")]
	public class BratatraCoreTests
	{
		[Fact]
		public void LogManagerLogReachesVLogListenerAndTheLogFile()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			string oldPath = LogManagerOptions.LogFilePath, oldName = LogManagerOptions.LogFileName;
			LogManagerOptions.UseVLogSystem = true;
			LogManagerOptions.LogFilePath = dir;
			LogManagerOptions.LogFileName = "log.txt";
			var listener = new OutputVLogListener(false, false);
			listener.Formatter = new StandardVLogFormatter { Format = "{1}|{2}|{4}" };
			listener.StreamWriter = LogManagerOptions.CreateLogFile();
			listener.StartListening();
			try
			{
				LogManager.Log(LogSeverityType.Warning, "disk {0} full", "C:");
				LogManager.Log(new InvalidOperationException("boom"), "failed");
			}
			finally
			{
				listener.StopListening();
				listener.StreamWriter.Close();
				LogManagerOptions.LogFilePath = oldPath;
				LogManagerOptions.LogFileName = oldName;
			}

			string log = File.ReadAllText(Path.Combine(dir, "log.txt"));
			Assert.Contains("Warning|LegacyLog|disk C: full", log);
			Assert.Contains("Debug|LegacyLog|failed" + Environment.NewLine + "System.InvalidOperationException: boom", log);
			Directory.Delete(dir, true);
		}

		[Fact]
		public void ATimeLogIsPlacedAtTheTimedCodeNotInTheLogger()
		{
			LogManagerOptions.UseVLogSystem = true;
			VLogEntry entry = null;
			EventHandler<VLogEntry> handler = (s, e) => entry = e;
			VLog.LogEntryLogged += handler;
			VLogEntry.SessionOptions = VLogOpt.StackTrace;
			try
			{
				using (new Vallenex.Core.TimeLogger("load")) { }
			}
			finally
			{
				VLogEntry.SessionOptions = VLogOpt.None;
				VLog.LogEntryLogged -= handler;
			}

			Assert.StartsWith("Tests.BratatraCoreTests.", entry.Stack);
		}

		[Fact]
		public void GoogleAnalyticsEnginePostsHitsToTheCollector()
		{
			string oldUrl = GoogleAnalyticsEngine.EndPointURL;
			using (var collector = new AnalyticsCollector())
			{
				GoogleAnalyticsEngine.EndPointURL = collector.Url;
				var engine = new GoogleAnalyticsEngine(new ZoominGoogleAnalyticsAccount("john@acme.com") { MailServer = "Exchange" });
				var props = new AnalyticsProperties();
				props.SetProperty(AnalyticsProperty.ClientId, "client-1");
				props.SetProperty(AnalyticsProperty.ApplicationName, "BelvoNor");
				props.SetProperty(AnalyticsProperty.UserLanguage, "fr-CA");
				try
				{
					Assert.True(engine.StartEngine(props));
					GASettings.SendStatistic(engine, GASettings.TotalStackStatGroup, "stacks", 7);
					Assert.False(engine.Send(new AnalyticsEvent("", "Opened")));
				}
				finally
				{
					engine.StopEngine();
					GoogleAnalyticsEngine.EndPointURL = oldUrl;
				}

				var start = collector.NextHit(TimeSpan.FromSeconds(5));
				Assert.Equal("start", start["sc"]);
				Assert.Equal(GASettings.EncryptUserPropertyValue("john@acme.com"), start["cd4"]);
				Assert.Equal("Exchange", start["cd5"]);

				var stat = collector.NextHit(TimeSpan.FromSeconds(5));
				Assert.Equal("event", stat["t"]);
				Assert.Equal("1", stat["v"]);
				Assert.Equal(ZoominGoogleAnalyticsAccount.ProdTrackingID, stat["tid"]);
				Assert.Equal("client-1", stat["cid"]);
				Assert.Equal("BelvoNor", stat["an"]);
				Assert.Equal("fr-CA", stat["ul"]);
				Assert.Equal("Statistic", stat["ec"]);
				Assert.Equal("Total Stack", stat["ea"]);
				Assert.Equal("stacks", stat["el"]);
				Assert.Equal("7", stat["ev"]);
				Assert.False(stat.ContainsKey("sc"));

				Assert.Equal("end", collector.NextHit(TimeSpan.FromSeconds(5))["sc"]);
			}
		}
	}
}
