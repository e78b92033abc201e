/*
 * Exercises the core utilities as a caller would: leveled and rolling loggers, settings saved by
 * one process and read by the next, and profile strings. It also covers plugins loaded from a
 * file, embedded resources, the HTML report builder, string, date and path helpers, reflection
 * calls, and the background loader template. SumPlugin and SumLoader are the caller-side types
 * handed to those helpers. Settings are checked in separate mono processes compiled during the
 * test, each pointed at its own data folder.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Allabex.DwhCore.Configuration;
using Allabex.DwhCore.DomainObjects;
using Allabex.DwhCore.Logging;
using Allabex.DwhCore.MessageBox;
using Allabex.DwhCore.Plugins;
using Allabex.DwhCore.ResourcesHelper;
using Allabex.DwhCore.Utils;
using ResourceHelper = Allabex.DwhCore.ResourcesHelper.ResourceHelper;
using Xunit;

namespace Allabex.Tests
{
	/// <summary>A caller's plugin: PluginHandler loads it from the test assembly's file.</summary>
	[Serializable, System.ComponentModel.Description("сумма")]
	[PluginArguments("from, to")]
	public class SumPlugin : IPlugin
	{
		/// <summary>
		/// The handler sets this through the write-only property. Execute calls it, so it must be
		/// set before Execute runs.
		/// </summary>
		PluginCallBack callBack;
		public bool SupportsOffline => true;
		public PluginCallBack PluginCallBack { set { callBack = value; } }
		public object Execute(ArrayList argumentsList)
		{
			callBack("sum");
			// Arguments arrive in the order that PluginArguments lists them, from and then to. In
			// the test, 2 + 40 gives 42.
			return (int)argumentsList[0] + (int)argumentsList[1];
		}
	}

	/// <summary>
	/// 006's utilities as a caller uses them: logging, settings, plugins, resources, helpers; 005's HTML report.
	/// </summary>
	public class DwhUtilsTests
	{
		/// <summary>Today's default log, read while other tests may be writing to it.</summary>
		internal static string ReadDefaultLog()
		{
			// The default log is named after the current day under LogDirectory.
			string file = Path.Combine(Loggers.LogDirectory, "log" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
			// Sharing ReadWrite and Delete lets the file open while a logger still holds it for
			// writing.
			using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
				return reader.ReadToEnd();
		}

		[Fact]
		public void LoggersWriteFromTheirLevelUpUnderLogDirectory()
		{
			Loggers.CreateDefaultLogger();
			string mark = Guid.NewGuid().ToString("N");
			Loggers.Main.Info("main " + mark);
			Loggers.Main.Debug("debug " + mark);
			string log = ReadDefaultLog();
			Assert.Contains("main " + mark, log);
			// The default logger keeps Info lines and drops Debug lines.
			Assert.DoesNotContain("debug " + mark, log);

			// With Warn level and the last two arguments set to 300 and 2, ten warnings of over
			// 100 characters each leave the current file plus two archives.
			Loggers.CreateLogger("Allabex.Tests." + mark, Path.Combine(Loggers.LogDirectory, mark + ".log"), Loggers.LogLevel.Warn, 300, 2);
			var logger = Loggers.GetLogger("Allabex.Tests." + mark);
			for (int i = 0; i < 10; i++) logger.Warn("warn " + i + new string('x', 100));
			logger.Info("info " + mark);
			var files = Directory.GetFiles(Loggers.LogDirectory, mark + "*");
			// the file and its two newest archives, numbered before the extension
			Assert.Equal(3, files.Length);
			Assert.All(files, f => Assert.Matches("^" + mark + @"(\.\d+)?\.log$", Path.GetFileName(f)));
			// The newest warning is in the live file. The Info line, being below Warn, appears in
			// none of the files.
			Assert.Contains("warn 9", File.ReadAllText(Path.Combine(Loggers.LogDirectory, mark + ".log")));
			Assert.DoesNotContain(files, f => File.ReadAllText(f).Contains("info " + mark));
			foreach (var f in files) File.Delete(f);
		}

		/// <summary>
		/// Source of a small console program. Given an argument, it sets and saves the app, UI and
		/// updater settings. In every case it prints the current values joined by "|". Its fixed
		/// company and product attributes give each run the same identity.
		/// </summary>
		const string SettingsProgram = @"
using System; using Allabex.DwhCore.Configuration;
[assembly: System.Reflection.AssemblyCompany(""AllabexTests"")]
[assembly: System.Reflection.AssemblyProduct(""SettingsCheck"")]
class P { static void Main(string[] a) {
	var upd = new UpdaterSettings();
	if (a.Length > 0) {
		CoreSettings.App.AppServer = a[0]; CoreSettings.App.ProxyPassword = ""P@ss;#1""; CoreSettings.UI.ShowLargeToolbarIcons = true;
		upd.UpdServicePort = 8081; upd.UpdFileCatalog = ""/srv/upd"";
		CoreSettings.App.Save(); CoreSettings.UI.Save(); upd.Save();
	}
	Console.Write(string.Join(""|"", CoreSettings.App.AppServer, CoreSettings.App.ProxyPassword, CoreSettings.UI.ShowLargeToolbarIcons, upd.UpdServicePort, upd.UpdFileCatalog, upd.UpdServiceTimeout));
}}";

		static string RunSettings(string dir, string args)
		{
			// XDG_DATA_HOME points the child's per-user data at the test folder. MONO_PATH lets
			// the compiled program find the core assembly next to the test binaries.
			var info = new ProcessStartInfo("mono", Path.Combine(dir, "settings.exe") + " " + args) { UseShellExecute = false, RedirectStandardOutput = true };
			info.EnvironmentVariables["XDG_DATA_HOME"] = dir;
			info.EnvironmentVariables["MONO_PATH"] = AppDomain.CurrentDomain.BaseDirectory;
			using (var process = Process.Start(info))
			{
				// Standard output is read to the end before WaitForExit, so a full pipe cannot
				// stall the child process.
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}

		[Fact]
		public void SettingsSavedByOneProcessAreReadByTheNextAndProfilesRoundTrip()
		{
			string dir = Path.Combine(Path.GetTempPath(), "allabex-settings-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "settings.cs"), SettingsProgram);
			// The program is compiled against System.Configuration and the core assembly, and it
			// must build with exit code 0.
			var mcs = Process.Start(new ProcessStartInfo("mcs", "-out:" + Path.Combine(dir, "settings.exe") + " -r:System.Configuration.dll -r:" +
				typeof(CoreSettings).Assembly.Location + " " + Path.Combine(dir, "settings.cs")) { UseShellExecute = false });
			mcs.WaitForExit();
			Assert.Equal(0, mcs.ExitCode);
			// a new process that saved nothing reads the defaults
			Assert.Equal("||False|80||300", RunSettings(dir, ""));
			Assert.Equal("http://srv/app|P@ss;#1|True|8081|/srv/upd|300", RunSettings(dir, "http://srv/app"));
			// A later process with no argument reads what the previous one saved.
			Assert.Equal("http://srv/app|P@ss;#1|True|8081|/srv/upd|300", RunSettings(dir, ""));
			Directory.Delete(dir, true);

			var profile = new AppCoreProfile { ProfileName = "Основной", AppServer = "http://srv/", DataBase = "DWH", Server = "sql1", UserName = "demo",
				IsDirectWorking = true, useProxy = true, proxyServer = "proxy", proxyPort = 3128, proxyLogin = "user", proxyPass = "пароль" };
			// ConvertToString stores the proxy password in its SecurityManager-encrypted form,
			// never as plain text.
			string text = AppCoreProfile.ConvertToString(new[] { profile, profile });
			Assert.DoesNotContain("пароль", text);
			Assert.Contains(SecurityManager.Instance.Encrypt("пароль"), text);
			// a record cut short is dropped
			var back = AppCoreProfile.ConvertFromString(text + "# Старый;http://old/;DWH");
			// The two full records survive, and the short trailing record is dropped.
			Assert.Equal(2, back.Length);
			// IsNTLM and useIEProxySettings, which the initializer leaves alone, come back false.
			// Every other field comes back as set, including the decrypted password.
			Assert.Equal(new object[] { "Основной", "http://srv/", "DWH", "sql1", "demo", true, false, true, "proxy", 3128, false, "user", "пароль" },
				new object[] { back[1].ProfileName, back[1].AppServer, back[1].DataBase, back[1].Server, back[1].UserName, back[1].IsDirectWorking, back[1].IsNTLM,
					back[1].useProxy, back[1].proxyServer, back[1].proxyPort, back[1].useIEProxySettings, back[1].proxyLogin, back[1].proxyPass });
		}

		[Fact]
		public void PluginHandlerRunsThePluginWithTheGettersValues()
		{
			var asked = new ArrayList();
			object called = null;
			// The plugin is named by its type's full name, then "@", then the assembly file name.
			// The getter is called once per PluginArguments name, and the last delegate becomes
			// the plugin's callback.
			object result = PluginHandler.Execute(typeof(SumPlugin).FullName + "@" + Path.GetFileName(typeof(SumPlugin).Assembly.Location),
				name => { asked.Add(name); return name == "from" ? 2 : 40; }, value => called = value);
			Assert.Equal(42, result);
			Assert.Equal(new[] { "from", "to" }, asked.Cast<string>());
			Assert.Equal("sum", called);
			// no "@File" part
			Assert.Throws<ArgumentException>(() => PluginHandler.Execute(typeof(SumPlugin).FullName, name => 0, null));
		}

		[Fact]
		public void ResourceHelperLoadsThroughTheResourcesMap()
		{
			// Resource loads go through the map built from the core assembly, so the map is
			// initialized first.
			ResourcesMap.Initialize(typeof(KSZipHandler).Assembly);
			using (var xslt = ResourceHelper.LoadStream("Allabex.DWH.Resources.XMLReport.xslt"))
				Assert.Contains("xsl:stylesheet", new StreamReader(xslt).ReadToEnd());
			// Icons load at width 16, and strings come from the assembly's resources.
			Assert.Equal(16, ResourceHelper.LoadIcon("blank").Width);
			var warning = ResourceHelper.LoadImage("warning");
			Assert.StartsWith("Значение аргумента", ResourceHelper.LoadString("ArgumentCantBeNull"));
			// missing names: the placeholder image, no icon, the name itself
			Assert.Equal(warning.Size, ResourceHelper.LoadImage("no-such-image").Size);
			Assert.Null(ResourceHelper.LoadIcon("no-such-icon"));
			Assert.Equal("NoSuchString", ResourceHelper.LoadString("NoSuchString"));
		}

		[Fact]
		public void HtmlReportRendersHeaderAndDataWithTheHighestResult()
		{
			// In this worked example, the header and column tables carry cRepResult values 1 and
			// 2, and the report keeps the higher, 2. Column rows with a title become TH cells.
			// cRepHeader and cRepFooter wrap the grid.
			var ds = new DataSet();
			var header = ds.Tables.Add("H");
			foreach (var c in new[] { "XMLHeader", "code", "value" }) header.Columns.Add(c);
			header.Rows.Add("", "cRepHeader", "<H1>Остатки</H1>");
			header.Rows.Add("", "cRepFooter", "<P>Конец</P>");
			header.Rows.Add("", "cRepResult", "1");
			var columns = ds.Tables.Add("C");
			foreach (var c in new[] { "XMLColumn", "code", "value" }) columns.Columns.Add(c);
			columns.Rows.Add("Счёт", "", "");
			columns.Rows.Add("Сумма", "", "");
			columns.Rows.Add("", "cRepResult", "2");
			var data = ds.Tables.Add("D");
			data.Columns.Add("acc");
			data.Columns.Add("sum");
			data.Rows.Add("40817", "100.50");
			data.Rows.Add("40702", "7");

			// There are data tables but no generated HTML table yet.
			Assert.True(HTMLReport.ExistsRawReport(ds));
			Assert.False(HTMLReport.ExistsHtmlCodeAndResult(ds));
			var report = HTMLReport.GetHtmlCode(ds);
			Assert.Equal(2, report.Result);
			// Line breaks are removed so the regex can match across the rendered table.
			string html = report.HTMLCode.Replace("\n", "").Replace("\r", "");
			Assert.Matches("<H1>Остатки</H1><TABLE CLASS=\"GRID\">\\s*<TR CLASS=\"TITLE\">\\s*<TH>Счёт</TH>\\s*<TH>Сумма</TH>\\s*</TR>\\s*<TR>\\s*<TD CLASS=\"CELL\">40817</TD>\\s*<TD CLASS=\"CELL\">100.50</TD>", html);
			Assert.Contains("<P>Конец</P>", html);

			HTMLReport.AddHtmlCodeToDataSet(ds);
			// added twice: the second call adds nothing
			HTMLReport.AddHtmlCodeToDataSet(ds);
			// Three source tables plus one added table holding HTMLCODE and RESULT.
			Assert.Equal(4, ds.Tables.Count);
			Assert.True(HTMLReport.ExistsHtmlCodeAndResult(ds));
			Assert.Equal(2, ds.Tables[3].Rows[0]["RESULT"]);
			Assert.Contains("40702", (string)ds.Tables[3].Rows[0]["HTMLCODE"]);
		}

		/// <summary>
		/// Waits in LoadDataProc until Go is set, so the test can act while a load is running. It
		/// returns the sum together with the id of the thread it ran on.
		/// </summary>
		class SumLoader : ObjAsyncLoaderTemplate
		{
			public SumLoader(object[] args) : base(args) { }
			public readonly ManualResetEvent Go = new ManualResetEvent(false);
			protected override object LoadDataProc(params object[] args)
			{
				Go.WaitOne();
				return (int)args[0] + (int)args[1] + "@" + Thread.CurrentThread.ManagedThreadId;
			}
		}

		[Fact]
		public void HelpersConvertFormatAndLoad()
		{
			Assert.Equal("0L/RgNC40LLQtdGC", "привет".ConvertToBase64String());
			Assert.Equal("привет", "0L/RgNC40LLQtdGC".ConvertFromBase64String());
			// ToDBAwareString doubles single quotes and wraps the text in them.
			// EscapeQuotes(false) escapes double quotes with a backslash.
			Assert.Equal("'O''Brien'", "O'Brien".ToDBAwareString());
			Assert.Equal("say \\\"hi\\\"", "say \"hi\"".EscapeQuotes(false));

			string temp = PathHelper.GetTempFileName("zip");
			// TempPath ends with a slash, which is why one is appended to the directory name
			// before comparing.
			Assert.Equal(Path.GetFullPath(PathHelper.TempPath), Path.GetDirectoryName(temp) + "/");
			Assert.EndsWith(".zip", temp);
			Assert.StartsWith(PathHelper.ApplicationPath, PathHelper.UserPath);
			Assert.True(Directory.Exists(PathHelper.UserPath));

			// GetNumber chooses a plural form from the last digits: 1 and 21 take one form, 2
			// another, and 5, 11 and 112 the third. Because 11 and 112 end in 11 and 12, they
			// follow the teens rule.
			Assert.Equal("1 файл|2 файла|5 файлов|11 файлов|21 файл|112 файлов",
				string.Join("|", new[] { 1, 2, 5, 11, 21, 112 }.Select(n => Utils.GetNumber("файл", n))));
			// Mode 0 turns dd.MM.yyyy, time allowed, into yyyyMMdd. Mode 1 turns yyyyMMdd into
			// dd.MM.yyyy, but a DateTime in mode 1 gives ddMMyyyy without dots.
			Assert.Equal("20241231", Utils.FormatDate("31.12.2024 10:00:00", 0));
			Assert.Equal("31.12.2024", Utils.FormatDate("20241231", 1));
			Assert.Equal("31122024", Utils.FormatDate(new DateTime(2024, 12, 31), 1));
			// not dd.MM.yyyy: returned as it came
			Assert.Equal("2024-12-31", Utils.FormatDate("2024-12-31", 0));
			var error = new Exception("снаружи", new InvalidOperationException("внутри"));
			// Messages are gathered innermost first, each preceded by CRLF.
			Assert.Equal("\r\nвнутри\r\nснаружи", Utils.GetAllInnerExceptionMessages(error));
			Assert.Equal("внутри", Utils.GetInnerestExceptionMessage(error));

			// The method is found by assembly name and type name, and the parameter types choose
			// the overload.
			string cipher = (string)ReflectionHelper.ExecuteMethod("Allabex.DwhCore", typeof(SecurityManager).FullName, "Encrypt", new[] { typeof(string) }, new object[] { "секрет" });
			Assert.Equal("секрет", SecurityManager.Instance.Decrypt(cipher));
			Assert.Equal("ab", ReflectionHelper.ExecuteMethod(new StringBuilder("a"), "Append", new[] { typeof(string) }, new object[] { "b" }).ToString());
			// An unknown method gives null instead of throwing.
			Assert.Null(ReflectionHelper.ExecuteMethod(new StringBuilder("a"), "NoSuchMethod", null, null));

			var context = SynchronizationContext.Current;
			// The loader runs with no synchronization context, and the test's own context is put
			// back in finally.
			SynchronizationContext.SetSynchronizationContext(null);
			try
			{
				var loader = new SumLoader(new object[] { 2, 40 });
				var done = new ManualResetEvent(false);
				loader.QueryComplete += (s, e) => done.Set();
				loader.StartQuery();
				// started again while it loads
				Assert.Throws<InvalidOperationException>(() => loader.StartQuery());
				// Data stays null until the load completes.
				Assert.Null(loader.Data);
				loader.Go.Set();
				Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
				Assert.StartsWith("42@", (string)loader.Data);
				// The load ran on a thread other than the test's.
				Assert.NotEqual("42@" + Thread.CurrentThread.ManagedThreadId, loader.Data);
				// a failed load passes its error on with the completion
				var failing = new SumLoader(new object[] { 2, "x" });
				Exception failure = null;
				done.Reset();
				failing.QueryComplete += (s, e) => { failure = (e as System.ComponentModel.AsyncCompletedEventArgs)?.Error; done.Set(); };
				// Go is set before the start, so this load runs straight through. Casting "x" to
				// int throws, and the handler receives that InvalidCastException as the Error of
				// AsyncCompletedEventArgs.
				failing.Go.Set();
				failing.StartQuery();
				Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
				Assert.IsType<InvalidCastException>(failure);
			}
			finally { SynchronizationContext.SetSynchronizationContext(context); }
		}
	}
}
