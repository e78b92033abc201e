/*
 * Builds a throwaway copy of the ASP site in a temp folder, points its web.config at a SqlFixture
 * server, and serves it through fastcgi-mono-server4 behind nginx on ports picked at start. The
 * constructor copies files, starts both servers, writes nginx.conf and then polls the site until
 * it answers. Dispose stops nginx and kills every process the fixture started. SiteCollection
 * makes all Site tests share one instance, so deployed apps, registrations and logs persist across
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Allabex.Tests
{
	/// <summary>
	/// Starts the SQL Server stand-in, fastcgi-mono-server4 and nginx as start.sh does, on free ports,
	/// with a copy of the site root whose web.config points at the stand-in.
	/// </summary>
	public sealed class SiteFixture : IDisposable
	{
		/// <summary>
		/// FindRepoRoot walks up from the test binaries to the folder holding Allabex.sln.
		/// </summary>
		public static readonly string RepoRoot = FindRepoRoot();
		readonly List<Process> processes = new List<Process>();
		readonly SqlFixture sql = new SqlFixture();
		public readonly string RunDir = Path.Combine(Path.GetTempPath(), "allabex-test-" + Guid.NewGuid().ToString("N"));
		public readonly string SiteRoot;
		/// <summary>
		/// Each port comes from binding port 0 and releasing it, and the servers started below then
		/// bind it.
		/// </summary>
		public readonly int SitePort = FreePort(), FastCgiPort = FreePort();

		public string Url => "http://127.0.0.1:" + SitePort + "/";
		public string ConnectionString => sql.ConnectionString;

		public SiteFixture()
		{
			string site = Path.Combine(RepoRoot, "ASP");
			SiteRoot = Path.Combine(RunDir, "site");
			Directory.CreateDirectory(SiteRoot);
			foreach (var name in new[] { "Global.asax", "app.ashx", "Service.asmx" })
				File.Copy(Path.Combine(site, name), Path.Combine(SiteRoot, name));
			File.WriteAllText(Path.Combine(SiteRoot, "web.config"),
				File.ReadAllText(Path.Combine(site, "web.config")).Replace("127.0.0.1,14330", "127.0.0.1," + sql.Port));
			// cp -r is awaited so the bin folder exists before the test assembly is copied into
			// it.
			Run("cp", "-r \"" + Path.Combine(site, "bin") + "\" \"" + SiteRoot + "\"").WaitForExit();
			// the tests' own module classes are called by the site through class= and RegisterModule
			File.Copy(typeof(SiteFixture).Assembly.Location, Path.Combine(SiteRoot, "bin", "Allabex.Tests.dll"));

			Run("fastcgi-mono-server4", "/applications=/:\"" + SiteRoot + "\" /socket=tcp:127.0.0.1:" + FastCgiPort);
			// fastcgi_split_path_info cuts the URL after the first .ashx or .asmx, so
			// app.ashx/Hosted_1 runs app.ashx with PATH_INFO /Hosted_1. The map sends the real
			// peer as REMOTE_ADDR when X-Client-Address is empty and the header's value otherwise,
			// which lets tests pose as a remote client.
			File.WriteAllText(Path.Combine(RunDir, "nginx.conf"), string.Format(@"
worker_processes 1; daemon off; pid {0}/nginx.pid; error_log {0}/error.log;
events {{ worker_connections 64; }}
http {{ access_log off; client_body_temp_path {0}/body; client_max_body_size 100m;
  map $http_x_client_address $client {{ """" $remote_addr; default $http_x_client_address; }}
  server {{ listen 127.0.0.1:{1}; root {2};
    location / {{
      fastcgi_split_path_info ^(.+?\.(?:ashx|asmx))(/.*)$;
      fastcgi_pass 127.0.0.1:{3};
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME $document_root$fastcgi_script_name;
      fastcgi_param PATH_INFO $fastcgi_path_info;
      fastcgi_param REMOTE_ADDR $client;
    }} }} }}", RunDir, SitePort, SiteRoot, FastCgiPort));
			Run("nginx", "-c \"" + Path.Combine(RunDir, "nginx.conf") + "\"");

			// Polls every 500 ms; any answer below 500, even an error status, ends the wait, and
			// after 120 seconds the fixture tears itself down and rethrows.
			for (var started = DateTime.Now; ; Thread.Sleep(500))
			{
				try
				{
					using (var client = new WebClient())
					{
						client.Headers[HttpRequestHeader.UserAgent] = "curl";
						client.DownloadString(Url + "app.ashx?method=CacheInsert(\"ping\")");
					}
					break;
				}
				catch (WebException ex) when (DateTime.Now - started < TimeSpan.FromSeconds(120))
				{
					// nginx answers 502 until fastcgi-mono-server4 listens
					if (ex.Response is HttpWebResponse response && (int)response.StatusCode < 500) break;
				}
				catch (WebException)
				{
					Dispose(); // xunit disposes no fixture whose constructor failed
					throw;
				}
			}
		}

		Process Run(string file, string args)
		{
			var info = new ProcessStartInfo(file, args) { UseShellExecute = false };
			// MONO_IOMAP=all makes Mono match file paths case-insensitively in the started
			// process.
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			var process = Process.Start(info);
			processes.Add(process);
			return process;
		}

		static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		static string FindRepoRoot()
		{
			var dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "Allabex.sln")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			return dir;
		}

		public void Dispose()
		{
			// nginx is stopped through its pid file first; then any process still running is
			// killed and awaited.
			Run("nginx", "-c \"" + Path.Combine(RunDir, "nginx.conf") + "\" -s stop").WaitForExit();
			foreach (var process in processes)
				try { if (!process.HasExited) { process.Kill(); process.WaitForExit(5000); } } catch { }
			sql.Dispose();
		}
	}

	[CollectionDefinition("Site")]
	public class SiteCollection : ICollectionFixture<SiteFixture> { }
}
