/*
 * Sends files, streams and folders to the shared test site, downloads a stream with progress,
 * checks that the URL built for a call is the one requested, and builds a connection from a
 * configuration file that goes through a proxy. Uploads go to ClientModule, whose Upload answers
 * name:content, and test files live under the site's RunDir. ClientSection lets the configuration
 * test read a Connection element from a mapped exe configuration.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using Allabex.ASP;
using Allabex.ASP.Connection;
using Allabex.ASP.IO;
using Xunit;

namespace Allabex.Tests
{
	/// <summary>A caller's configuration section holding the connection settings.</summary>
	public class ClientSection : ConfigurationSection
	{
		/// <summary>
		/// Maps the Connection element inside the section's XML to the connection settings element.
		/// </summary>
		[ConfigurationProperty("Connection")]
		public ConnectionSettingsConfigurationElement Connection => (ConnectionSettingsConfigurationElement)this["Connection"];
	}

	[Collection("Site")]
	public class ClientTransferTests
	{
		readonly SiteFixture site;
		public ClientTransferTests(SiteFixture site) { this.site = site; }

		[Fact]
		public void UploadFilesStreamsAndDirectories()
		{
			var client = ServiceClient.Create(new ConnectionParams(site.Url));
			var dir = Directory.CreateDirectory(Path.Combine(site.RunDir, "upload"));
			File.WriteAllText(Path.Combine(dir.FullName, "a.txt"), "A");
			File.WriteAllText(Path.Combine(dir.FullName, "b.txt"), "B");
			var a = Path.Combine(dir.FullName, "a.txt");
			Assert.Equal("a.txt:A", client.Request<string>(typeof(ClientModule), "Upload", new UploadingFile(a), DataFormat.Json));
			Assert.Equal("a.txt:A", client.Request<string>(typeof(ClientModule), "Upload", new FileInfo(a), DataFormat.Binary));
			Assert.EndsWith(":S", client.Request<string>(typeof(ClientModule), "Upload", new MemoryStream(Encoding.UTF8.GetBytes("S")), DataFormat.Json));
			// A stream is sent from its current position: of SKIP at position 2 only IP arrives.
			Assert.EndsWith(":IP", client.Request<string>(typeof(ClientModule), "Upload", new MemoryStream(Encoding.UTF8.GetBytes("SKIP")) { Position = 2 }, DataFormat.Json));
			File.WriteAllText(Path.Combine(site.RunDir, "c.txt"), "SKIP");
			// Length limits the upload to the first two bytes, so SK arrives.
			Assert.Equal("c.txt:SK", client.Request<string>(typeof(ClientModule), "Upload", new UploadingFile(Path.Combine(site.RunDir, "c.txt")) { Length = 2 }, DataFormat.Binary));
			// Uploads sorts the name:content pairs, so the order of files in the folder does not
			// matter.
			Assert.Equal("a.txt:A,b.txt:B", client.Request<string>(typeof(ClientModule), "Uploads", new UploadingDirectory(dir), DataFormat.Json));
			// With two arguments the site is expected to pick Upload(Json, HttpPostedFile), which
			// answers note|name:content.
			var withNote = ClientCallTests.Params("POST", DataFormat.Json, "Upload", "n", new FileInfo(a));
			withNote.Method.ZipParams = Zip.Auto;
			Assert.Equal("n|a.txt:A", client.Request<string>(withNote));
			Assert.Equal("n|a.txt:A", client.Request<string>(ClientCallTests.Params("POST", DataFormat.Binary, "Note", "n", new FileInfo(a))));
			// Building an UploadingDirectory over a folder that does not exist throws at once.
			Assert.Throws<DirectoryNotFoundException>(() => new UploadingDirectory(Path.Combine(dir.FullName, "none")));
		}

		[Fact]
		public void DownloadStreamWithProgress()
		{
			var client = ServiceClient.Create(new ConnectionParams(site.Url));
			var request = client.CreateRequest<Stream>(typeof(ClientModule), "Download", 100000, DataFormat.Json);
			var percents = new List<int>();
			request.ReceiveProgress += (s, e) => percents.Add(e.Percent);
			var data = new MemoryStream();
			using (var stream = client.Request(request))
				stream.CopyTo(data);
			// Download returns 100000 bytes counting 0 to 255 over and over, so each byte is
			// checked against i cast to byte.
			Assert.Equal(Enumerable.Range(0, 100000).Select(i => (byte)i), data.ToArray());
			// The last progress report must reach 100 percent.
			Assert.Equal(100, percents.Last());
			Assert.Throws<ArgumentNullException>(() => new Request<Stream>(new ConnectionParams(site.Url), null));
		}

		[Fact]
		public void UrlsAreTheOnesSent()
		{
			var client = ServiceClient.Create(new ConnectionParams(site.Url));
			foreach (var format in new[] { DataFormat.Json, DataFormat.Binary })
			{
				var args = new object[] { 5, "u" };
				var url = client.RequestUrl(typeof(ClientModule), "Sum", args, format);
				var request = client.CreateRequest<string>(typeof(ClientModule), "Sum", args, format);
				// The client's URL is the site URL with app.ashx appended, so the static CreateUrl
				// is given that address.
				Assert.Equal(url, Request<string>.CreateUrl(new ConnectionParams(site.Url + "app.ashx"), request.RequestParams));
				// The outcome of the call is ignored; only the URI the request was sent to is
				// compared.
				try { client.Request(request); } catch (RequestException) { }
				Assert.Equal(new Uri(url).AbsoluteUri, request.HttpRequest.RequestUri.AbsoluteUri);
			}
			client.AppName = "Hosted";
			client.AppVersion = "1";
			// With AppName and AppVersion set, the path gains Hosted_1 after app.ashx.
			Assert.StartsWith(site.Url + "app.ashx/Hosted_1?", client.RequestUrl(typeof(ClientModule), "Sum", new object[] { 5, "u" }, DataFormat.Json));
			client.AppName = client.AppVersion = null; // the client is shared with the other tests
		}

		[Fact]
		public void ConnectionFromConfigurationUsesItsProxy()
		{
			var file = Path.Combine(site.RunDir, "client.config");
			File.WriteAllText(file, "<configuration><configSections><section name='client' type='" + typeof(ClientSection).AssemblyQualifiedName + "'/></configSections>"
				+ "<client><Connection Address='http://app.invalid:1/' Timeout='7' UseProxy='true'><Proxy Address='" + site.Url + "'/></Connection></client></configuration>");
			var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None);
			var settings = ((ClientSection)config.GetSection("client")).Connection;
			var connection = ConnectionParams.CreateFromConfigSettings(settings);
			Assert.Equal(7, connection.Timeout);
			Assert.Equal("k8", ServiceClient.Create(connection, "proxied").Request<string>("CacheInsert", "k8", DataFormat.Json));
			var proxy = (ProxyConnectionSettingsConfigurationElement)settings.Proxy.Copy();
			Assert.True(settings.Proxy.Equals(proxy));
			proxy.BypassProxyOnLocal = true;
			// Copy gives an equal element, and changing one proxy setting makes it unequal.
			Assert.False(settings.Proxy.Equals(proxy));
			settings.Timeout = -1;
			// A negative timeout fails inside CreateFromConfigSettings, wrapped in an Exception
			// whose inner exception is an ArgumentException.
			Assert.IsType<ArgumentException>(Assert.Throws<Exception>(() => ConnectionParams.CreateFromConfigSettings(settings)).InnerException);
		}
	}
}
