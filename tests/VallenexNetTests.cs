using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Bratatra.Framework.Core.Log.Interface;
using Vallenex.Net;
using Xunit;

namespace Tests
{
	[Collection("Lower parts")]
	public class VallenexNetTests
	{
		[Fact]
		public void HttpRequestReadsOkBodiesAndGivesNullOtherwise()
		{
			LogManagerOptions.UseVLogSystem = true;
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string root = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)probe.LocalEndpoint).Port);
			probe.Stop();

			using (var server = new HttpListener())
			{
				server.Prefixes.Add(root);
				server.Start();
				Task.Run(() =>
				{
					for (int i = 0; i < 2; i++)
					{
						var ctx = server.GetContext();
						bool found = ctx.Request.Url.AbsolutePath == "/hello";
						ctx.Response.StatusCode = found ? 200 : 404;
						byte[] body = Encoding.UTF8.GetBytes(found ? "hello there" : "missing");
						ctx.Response.OutputStream.Write(body, 0, body.Length);
						ctx.Response.Close();
					}
				});

				Assert.Equal("hello there", HttpHelper.Request(root + "hello", 5000));
				Assert.Null(HttpHelper.Request(root + "gone", 5000));
			}
			Assert.Null(HttpHelper.Request("not a url"));
		}
	}
}
