using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Cogworks.Core.Whois;
using Stubs;
using Vallenex.Business.Contact;
using Vallenex.Business.Contact.Social;
using Vallenex.Business.Mail;
using Vallenex.Core;
using Vallenex.Core.Utilities;
using Xunit;

namespace Tests
{
	public class ContactTests
	{
		/// <summary>
		/// The disk cache with the picture bytes written as they are.
		/// </summary>
		class BytesCachePictureFinder : LocalCachePictureFinder
		{
			protected override void SaveImageToCache(object img, string fullpath)
			{
				File.WriteAllBytes(fullpath, (byte[])img);
			}
		}

		static int ClosedPort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		static BasicContact Person(string pAddress)
		{
			return new BasicContact { Address = new SmtpAddress(pAddress) };
		}

		[Fact]
		public void PictureFinderCommandAsksEachFinderInTurn()
		{
			PictureServer server = new PictureServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PictureServerData"));
			GravatarPictureFinder.BaseUrl = server.BaseUrl + "/avatar/";
			LinkedinPictureFinder.BaseUrl = server.BaseUrl;
			BytesCachePictureFinder cache = new BytesCachePictureFinder();
			PictureFinderCommand command = new PictureFinderCommand(new AggregatedPictureFinder(
				cache, new LinkedinPictureFinder(), new LinkedinCompanyPictureFinder(), new GravatarPictureFinder()));

			PictureInfo gravatar = command.ExecuteSync(Person("Ann.Smith@gravatar-user.test"));
			Assert.Equal(PictureFinderType.Gravatar, gravatar.Finder);
			Assert.Equal(server.BaseUrl + "/avatar/" + "ann.smith@gravatar-user.test".ComputeMd5Hash() + "?d=404&s=200", gravatar.URI.ToString());

			// Of the two people of that name, the one whose title names the company.
			BasicContact bob = Person("bob.jones@acmewidgets.test");
			bob.CompanyName = "Acme Widgets";
			PictureInfo linkedin = command.ExecuteSync(bob);
			Assert.Equal(PictureFinderType.Linkedin, linkedin.Finder);
			Assert.Equal(server.BaseUrl + "/mpr/mpr/shrink_200_200/p/bob-jones.png", linkedin.URI.ToString());

			PictureInfo company = command.ExecuteSync(new BasicContact { IsCompany = true, CompanyName = "Globex", Address = new SmtpAddress("fake@globex.test") });
			Assert.Equal(PictureFinderType.LinkedinCompany, company.Finder);
			Assert.Equal(server.BaseUrl + "/mpr/mpr/shrink_200_200/p/globex-logo.png", company.URI.ToString());
			// An unknown company name is tried again by its first word.
			Assert.Equal(company.URI, command.ExecuteSync(new BasicContact { IsCompany = true, CompanyName = "Globex Asia Pacific", Address = new SmtpAddress("fake@globex.asia") }).URI);

			BasicContact carol = Person("carol@cached.test");
			byte[] picture = { 1, 2, 3 };
			cache.AddToCache(carol, new PictureInfo(new Uri(server.BaseUrl + "/carol.png"), PictureFinderType.Gravatar), picture);
			try
			{
				PictureInfo cached = command.ExecuteSync(Person("carol@cached.test"));
				Assert.Equal(PictureFinderType.LocalCache, cached.Finder);
				Assert.Equal(picture, cached.Data);
			}
			finally
			{
				File.Delete(Path.Combine(cache.CacheDirectory.FullName, "carol@cached.test.png"));
			}

			Assert.Null(command.ExecuteSync(Person("nobody@unknown.test")));
		}

		[Fact]
		public void CompanyNameComesFromWhoisElseFromTheHost()
		{
			WhoisServer whois = new WhoisServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "whois.tsv"));
			WhoisLookup.Server = "127.0.0.1:" + whois.Port;
			CompanyNameResolver.CertificateProbeUrl = "https://127.0.0.1:" + ClosedPort() + "/{0}";

			Assert.Equal("Acme Widgets Inc.", CompanyNameResolver.ResolveCompany(new SmtpAddress("sales@acmewidgets.test")));
			// The registrant there does not name the host, and no certificate answers.
			Assert.Equal("globex.test", CompanyNameResolver.ResolveCompany(new SmtpAddress("info@globex.test")));
			Assert.Equal("unlisted.test", CompanyNameResolver.ResolveCompany(new SmtpAddress("info@unlisted.test")));

			// Asynchronous lookups call back once per caller, also when two ask for one host.
			string[] hosts = Enumerable.Range(0, 6).Select(i => "host" + i + ".test").Concat(new[] { "acmewidgets.test" }).ToArray();
			ConcurrentBag<string> names = new ConcurrentBag<string>();
			CountdownEvent pending = new CountdownEvent(hosts.Length * 2);
			foreach (string host in hosts.Concat(hosts))
			{
				CompanyNameResolver.ResolveCompanyAsync(new SmtpAddress("info@" + host), name => { names.Add(name); pending.Signal(); });
			}
			Assert.True(pending.Wait(30000), pending.CurrentCount + " callbacks missing");
			Assert.Equal(hosts.Concat(hosts).Select(h => h == "acmewidgets.test" ? "Acme Widgets Inc." : h).OrderBy(n => n), names.OrderBy(n => n));
		}

		class SentItems : VIPAddressFinder.IMessageAnalysisSource
		{
			public IMessageItem[] Messages;

			public System.Collections.Generic.List<VIPAddressFinder.MessageAnalysisItem> GetMessagesForAnalysis(int maxMessages)
			{
				return Messages.Take(maxMessages).Select(m => new VIPAddressFinder.MessageAnalysisItem { ToRecipients = m.ToRecipients }).ToList();
			}
		}

		[Fact]
		public void BootstrapRanksRecipientsAndTheirCompanies()
		{
			SentItems sent = new SentItems
			{
				Messages = new IMessageItem[]
				{
					new TestMessage("1", "ann.lee@acme.test", "bo.chan@acme.test"),
					new TestMessage("2", "Ann.Lee@acme.test", "cy@globex.test"),
					new TestMessage("3", "ann.lee@acme.test", "di@initech.test"),
					new TestMessage("4", "cy@globex.test")
				}
			};
			VIPAddressFinder finder = new VIPAddressFinder(sent);
			finder.Bootstrap(1, 1);

			Assert.Equal(new[] { "ann.lee@acme.test", "cy@globex.test" }, finder.VIPs.Take(2).Select(v => v.Contact.Address.Address));
			Assert.Equal(new[] { 3, 2, 1, 1 }, finder.VIPs.Select(v => v.VipScore));
			Assert.Equal(new[] { true, false, false, false }, finder.VIPs.Select(v => v.Visible));
			Assert.Equal("ann", finder.VIPs[0].Contact.FirstName);

			Assert.Equal(new[] { "acme.test", "globex.test", "initech.test" }, finder.Companies.Select(c => c.Contact.Address.Host));
			Assert.Equal(new[] { 4, 2, 1 }, finder.Companies.Select(c => c.VipScore));
			Assert.True(finder.Companies[0].Visible);
			Assert.False(finder.Companies[1].Visible);
			Assert.Equal("acme", finder.Companies[0].Contact.CompanyName);
		}
	}
}
