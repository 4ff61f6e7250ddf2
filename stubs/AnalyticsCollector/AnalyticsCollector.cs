// Stand-in for the Google Analytics collect endpoint (Measurement Protocol): an HTTP server on
// 127.0.0.1 that takes hits POSTed to /collect as form-encoded bodies and keeps each one, decoded
// into its name/value pairs, in arrival order. Other paths or methods get 404 and are not kept.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs.AnalyticsCollector
{
	public sealed class AnalyticsCollector : IDisposable
	{
		private readonly HttpListener _listener = new HttpListener();
		private readonly BlockingCollection<Dictionary<string, string>> _hits = new BlockingCollection<Dictionary<string, string>>();
		private readonly Thread _thread;

		public AnalyticsCollector()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			string root = string.Format("http://127.0.0.1:{0}/", port);
			Url = root + "collect";
			_listener.Prefixes.Add(root);
			_listener.Start();
			_thread = new Thread(Serve) { IsBackground = true, Name = "AnalyticsCollector" };
			_thread.Start();
		}

		/// <summary>
		/// The collect URL to post hits to.
		/// </summary>
		public string Url { get; private set; }

		/// <summary>
		/// The next hit received, waiting up to the timeout; null when none came.
		/// </summary>
		public Dictionary<string, string> NextHit(TimeSpan timeout)
		{
			Dictionary<string, string> hit;
			return _hits.TryTake(out hit, timeout) ? hit : null;
		}

		private void Serve()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = _listener.GetContext(); }
				catch (Exception) { return; }

				var req = ctx.Request;
				if (req.HttpMethod == "POST" && req.Url.AbsolutePath == "/collect")
				{
					using (var reader = new StreamReader(req.InputStream, req.ContentEncoding))
						_hits.Add(Parse(reader.ReadToEnd()));
					ctx.Response.StatusCode = 200;
				}
				else
				{
					ctx.Response.StatusCode = 404;
				}
				ctx.Response.Close();
			}
		}

		private static Dictionary<string, string> Parse(string body)
		{
			var hit = new Dictionary<string, string>();
			foreach (string pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string name = eq < 0 ? pair : pair.Substring(0, eq);
				string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
				hit[Uri.UnescapeDataString(name)] = Uri.UnescapeDataString(value.Replace('+', ' '));
			}
			return hit;
		}

		public void Dispose()
		{
			_listener.Close();
		}
	}
}
