using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Allabex.Tests
{
	/// <summary>
	/// Starts the SQL Server stand-in on a free port with the demo database it ships.
	/// </summary>
	public sealed class SqlFixture : IDisposable
	{
		readonly Process process;
		public readonly int Port;

		public string ConnectionString => ConnectionStringFor(Port);

		public static string ConnectionStringFor(int port) =>
			"Data Source=127.0.0.1," + port + ";Initial Catalog=DWH;User ID=demo;Password=demo";

		public SqlFixture()
		{
			var info = new ProcessStartInfo("mono", "\"" + Path.Combine(SiteFixture.RepoRoot,
				"stubs/SqlServer/bin/Debug/net48/SqlServer.exe") + "\" 0") { UseShellExecute = false, RedirectStandardOutput = true };
			process = Process.Start(info);
			// "SQL Server stand-in listening on 127.0.0.1:<port>, data <file>"
			string line = process.StandardOutput.ReadLine();
			Port = int.Parse(line.Substring(line.LastIndexOf(':') + 1).Split(',')[0]);
		}

		public void Dispose()
		{
			try { process.Kill(); process.WaitForExit(5000); } catch { }
		}
	}

	[CollectionDefinition("Sql")]
	public class SqlCollection : ICollectionFixture<SqlFixture> { }
}
