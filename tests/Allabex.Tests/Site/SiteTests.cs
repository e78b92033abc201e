/*
 * Sends requests to app.ashx through the fixture's nginx and Mono server and checks what a client
 * receives. The tests cover JSON and binary calls by GET and POST, zipped arguments, module
 * aliases, error detail, the browser page, ranges, multipart uploads, request logging and
 * sessions. Every request goes through Call, which HostedAppTests also uses through a fresh
 * instance. Arguments travel in method=Name(...), as JSON literals or, with format=binary,
 * URL-escaped base64 of the binary serializer, zipped when the zip flag is present.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Allabex.ASP;
using Allabex.ASP.Serialization;
using Xunit;

namespace Allabex.Tests
{
	/// <summary>
	/// app.ashx called as curl or a browser would call it.
	/// </summary>
	[Collection("Site")]
	public class SiteTests
	{
		readonly SiteFixture site;
		public SiteTests(SiteFixture site) { this.site = site; }

		/// <summary>
		/// URL-escaped assembly-qualified name of ClientModule, loaded by the site from the
		/// Allabex.Tests.dll the fixture puts in its bin, and passed as class=.
		/// </summary>
		static readonly string Module = Uri.EscapeDataString(typeof(ClientModule).AssemblyQualifiedName);

		internal class Answer { public int Status; public byte[] Body; public WebHeaderCollection Headers; public string Text => Encoding.UTF8.GetString(Body); }

		internal Answer Call(string query, byte[] body = null, string contentType = null, Action<HttpWebRequest> setup = null)
		{
			var request = (HttpWebRequest)WebRequest.Create(site.Url + "app.ashx" + query);
			// The curl agent keeps the site in call mode; a browser agent gets the HTML form
			// instead, as BrowserGetsThePage shows.
			request.UserAgent = "curl/7.88";
			request.AllowAutoRedirect = false;
			// setup runs before any body is written, while headers such as Range can still be
			// changed.
			setup?.Invoke(request);
			if (body != null)
			{
				request.Method = "POST";
				request.ContentType = contentType ?? "application/octet-stream";
				using (var stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
			}
			HttpWebResponse response;
			try { response = (HttpWebResponse)request.GetResponse(); }
			catch (WebException ex) when (ex.Response != null) { response = (HttpWebResponse)ex.Response; }
			using (response)
			using (var ms = new MemoryStream())
			{
				response.GetResponseStream().CopyTo(ms);
				return new Answer { Status = (int)response.StatusCode, Body = ms.ToArray(), Headers = response.Headers };
			}
		}

		static string Base64(params object[] args) => Uri.EscapeDataString(Serializer.Binary.SerializeToBase64String(args));

		[Fact]
		public void StartAndStopAreLogged()
		{
			// the site's Loggers.CreateDefaultLogger file: no entry assembly there, so the folder has the default names
			string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
				"Allabex.DwhCore", "Allabex.DwhCore", "Logs", "log" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
			// Counts occurrences by splitting the whole log: a text found twice splits it into
			// three parts, giving 2.
			Func<string, int> count = text => File.ReadAllText(log).Split(new[] { text }, StringSplitOptions.None).Length - 1;
			Call("?method=CacheInsert(\"up\")");
			int started = count("Сервер приложений запущен."), stopped = count("Сервер приложений остановлен.");
			Assert.True(started > 0);
			// a changed web.config unloads the site: Application_End, then a new start on the next request
			File.AppendAllText(Path.Combine(site.SiteRoot, "web.config"), "\n");
			Assert.True(System.Threading.SpinWait.SpinUntil(() => count("Сервер приложений остановлен.") > stopped, 20000));
			System.Threading.Thread.Sleep(3000); // the old AppDomain finishes unloading
			Assert.Equal("\"again\"", Call("?method=CacheInsert(\"again\")").Text);
			Assert.True(count("Сервер приложений запущен.") > started);
		}

		[Fact]
		public void JsonCallByGet()
		{
			Assert.Equal("\"k1\"", Call("?method=CacheInsert(\"k1\")").Text);
			Assert.Equal("\"k2\"", Call("?method=CacheInsert(\"k2\")").Text);
			// CacheInsert closes its connection each time: the pool keeps one to the stand-in, not one a call
			Func<int> open = () => System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
				.Count(c => c.State == System.Net.NetworkInformation.TcpState.Established && site.ConnectionString.Contains("," + c.RemoteEndPoint.Port + ";"));
			// Counts established TCP connections whose remote port appears in the connection
			// string as ",port;", the SQL server's port; five more calls may add at most one.
			int before = open();
			for (int i = 0; i < 5; i++) Call("?method=CacheInsert(\"k" + i + "\")");
			Assert.True(open() - before <= 1);
		}

		[Fact]
		public void JsonCallByPostRepacksParams()
		{
			// The name carries its own argument list, yet the answer is the posted Param value, so
			// for a POST the body's parameters are the ones used.
			var method = new ExecutionMethod { Name = "Key(ignored)", AssemblyQualifiedName = typeof(ClientModule).AssemblyQualifiedName };
			method.AddParam("Param", "posted");
			Assert.Equal("\"posted\"", Call("?format=json", Serializer.Json.SerializeToByteArray(method), "application/json").Text);
		}

		[Fact]
		public void BinaryCallByGetAndPostWithAndWithoutZip()
		{
			string math = Uri.EscapeDataString(typeof(Math).AssemblyQualifiedName);
			// Any type can serve as class=: Math.Max gets 3 and 7 as base64 arguments and answers
			// 7; with zip the arguments are zipped before base64, here Max(9, 2) = 9.
			Assert.Equal(7, Serializer.Binary.Deserialize<int>(Call("?format=binary&class=" + math + "&method=Max(" + Base64(3, 7) + ")").Body));
			Assert.Equal(9, Serializer.Binary.Deserialize<int>(Call("?format=binary&zip&class=" + math + "&method=Max(" +
				Uri.EscapeDataString(Serializer.Binary.ZipToBase64String(new object[] { 9, 2 })) + ")").Body));

			var method = new ExecutionMethod { Name = "Sum", AssemblyQualifiedName = typeof(ClientModule).AssemblyQualifiedName };
			method.AddParam("Param1", 1);
			method.AddParam("Param2", "p");
			// With a body the whole ExecutionMethod is posted, naming its own type; zip posts it
			// compressed and must give the same answer.
			Assert.Equal("p2", Serializer.Binary.Deserialize<string>(Call("?format=binary", Serializer.Binary.Serialize(method)).Body));
			Assert.Equal("p2", Serializer.Binary.Deserialize<string>(Call("?format=binary&zip", Serializer.Binary.Zip(method)).Body));
		}

		[Fact]
		public void FlagBeforeAMethodItPrefixes()
		{
			// The Zip flag stands right before ZipSum, whose name it prefixes; the call must still
			// treat Zip as the flag for the zipped arguments and run ZipSum.
			Assert.Equal("a6", Serializer.Binary.Deserialize<string>(Call("?format=binary&Zip&class=" + Module + "&ZipSum(" +
				Uri.EscapeDataString(Serializer.Binary.ZipToBase64String(new object[] { 5, "a" })) + ")").Body));
		}

		[Fact]
		public void AsyncEntryPointSendsTheResult()
		{
			// The single argument is a JSON string holding a query; Async runs it and returns its
			// JSON answer as a string, so the reply is the CacheInsert answer encoded a second
			// time.
			var query = Uri.EscapeDataString("\"method=CacheInsert(\\\"a1\\\")\"");
			Assert.Equal("\"\\\"a1\\\"\"", Call("?class=" + Module + "&method=Async(" + query + ")").Text);
		}

		[Fact]
		public void RegisteredModuleIsCalledByAlias()
		{
			// A fresh alias each run, since the site outlives the test and a second registration
			// of the same module is refused.
			string alias = "mod" + Guid.NewGuid().ToString("N"), handler = Uri.EscapeDataString(typeof(Allabex.ASP.Server.AppServiceHandler).AssemblyQualifiedName);
			Assert.Equal(200, Call("?format=binary&class=" + handler + "&method=RegisterModule(" + Base64(typeof(ClientModule).AssemblyQualifiedName, alias) + ")").Status);
			Assert.Equal("a6", Serializer.Binary.Deserialize<string>(Call("?format=binary&class=" + alias + "&method=Sum(" + Base64(5, "a") + ")").Body));
			// the same module twice is refused with the module's own message
			var again = Call("?format=binary&debug&class=" + handler + "&method=RegisterModule(" + Base64(typeof(ClientModule).AssemblyQualifiedName, alias) + ")");
			Assert.Equal(306, again.Status);
			Assert.Contains("уже зарегистрирован", Serializer.Binary.Deserialize<ServiceError>(again.Body).FullMessage);
		}

		[Fact]
		public void UnknownMethodAnswersServiceError()
		{
			var error = Call("?method=Nope(\"x\")");
			Assert.Equal(306, error.Status);
			var json = Serializer.Json.Deserialize<ServiceError>(error.Text);
			Assert.Contains("\"Nope\"", json.Message);
			Assert.Contains("не найден", json.Message);
			// Without debug the stack trace is empty; with it the trace names FindExecuteMethod,
			// and test answers a text report naming the core assembly.
			Assert.Equal("", json.StackTrace);
			Assert.Contains("FindExecuteMethod", Serializer.Json.Deserialize<ServiceError>(Call("?method=Nope(\"x\")&debug").Text).StackTrace);
			var report = Call("?method=Nope(\"x\")&test");
			Assert.Contains("Сборка ядра  : \"Allabex.ASP", report.Text);
			Assert.Contains("не найден", report.Text);
			// a client on another machine (the fixture's X-Client-Address) gets neither the report nor the stack trace
			Action<HttpWebRequest> remote = r => r.Headers["X-Client-Address"] = "203.0.113.10";
			Assert.Equal("", Serializer.Json.Deserialize<ServiceError>(Call("?method=Nope(\"x\")&test&debug", setup: remote).Text).StackTrace);
		}

		[Fact]
		public void BrowserGetsThePage()
		{
			var page = Call("", setup: r => r.UserAgent = "Mozilla/5.0");
			Assert.Equal(200, page.Status);
			Assert.Contains("<form", page.Text);
			Assert.Contains("method", page.Text);
		}

		[Fact]
		public void SeekableStreamAnswersRanges()
		{
			// Download(100) sends bytes 0 to 99, and the answer advertises Accept-Ranges for the
			// ranged requests below.
			string query = "?class=" + Module + "&method=Download(100)";
			var whole = Call(query);
			Assert.Equal("bytes", whole.Headers["Accept-Ranges"]);
			Assert.Equal(Enumerable.Range(0, 100).Select(i => (byte)i), whole.Body);
			// AddRange(0, 9) asks for bytes 0 through 9, both ends inclusive: ten bytes.
			var head = Call(query, setup: r => r.AddRange(0, 9));
			Assert.Equal(206, head.Status);
			Assert.Equal(Enumerable.Range(0, 10).Select(i => (byte)i), head.Body);
			// Mono's AddRange(-10) sends bytes=0-10, so the suffix range goes in as it is
			var tail = Call(query, setup: r => typeof(WebHeaderCollection).GetMethod("AddWithoutValidate",
				System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(r.Headers, new object[] { "Range", "bytes=-10" }));
			Assert.Equal(206, tail.Status);
			// bytes=-10 means the last ten bytes, 90 through 99.
			Assert.Equal(Enumerable.Range(90, 10).Select(i => (byte)i), tail.Body);
			// Two ranges give a multipart/byteranges body with a fixed boundary; Content-Length
			// must count the whole multipart body, not the ten data bytes.
			var two = Call(query, setup: r => { r.AddRange(0, 4); r.AddRange(10, 14); });
			Assert.Equal(206, two.Status);
			Assert.Equal("multipart/byteranges; boundary=<q1w2e3r4t5y6u7i8o9p0>", two.Headers["Content-Type"]);
			Assert.Equal(two.Body.Length.ToString(), two.Headers["Content-Length"]);
			// Each part has its own headers, five data bytes and a CRLF; code page 28591 maps each
			// byte to the char of the same value, so the body compares as text built from byte
			// values.
			string Part(int start) => "--<q1w2e3r4t5y6u7i8o9p0>\r\nContent-Type: application/octet-stream\r\nContent-Range: bytes " + start + "-" + (start + 4) + "/100\r\n\r\n"
				+ new string(Enumerable.Range(start, 5).Select(i => (char)i).ToArray()) + "\r\n";
			Assert.Equal(Part(0) + Part(10) + "--<q1w2e3r4t5y6u7i8o9p0>--\r\n", Encoding.GetEncoding(28591).GetString(two.Body));
			// Without method= the bare call gives the same ten-byte range.
			var bare = Call("?class=" + Module + "&Download(100)", setup: r => r.AddRange(0, 9));
			Assert.Equal(206, bare.Status);
			Assert.Equal(head.Body, bare.Body);
			// The ETag is the quoted base64 of the method name; any matching tag in If-None-Match
			// gives 304, even with a Range header.
			string tag = "\"" + Convert.ToBase64String(Encoding.ASCII.GetBytes("Download")) + "\"";
			Assert.Equal(304, Call(query, setup: r => { r.AddRange(0, 9); r.Headers["If-None-Match"] = "\"x\", " + tag; }).Status);
		}

		[Fact]
		public void MultipartPostReachesFileParameters()
		{
			// Each file's content is its upper-cased first letter three times, so a.txt holds AAA.
			Assert.Equal("\"a.txt:AAA\"", Call("?class=" + Module + "&method=Upload", Multipart(out var type, "a.txt"), type).Text);
			Assert.Equal("\"a.txt:AAA,b.txt:BBB\"", Call("?class=" + Module + "&method=Uploads", Multipart(out type, "a.txt", "b.txt"), type).Text);
		}

		static byte[] Multipart(out string contentType, params string[] files)
		{
			string boundary = "----b" + Guid.NewGuid().ToString("N");
			contentType = "multipart/form-data; boundary=" + boundary;
			var text = new StringBuilder();
			foreach (var file in files)
				text.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + file + "\"; filename=\"" + file +
					"\"\r\nContent-Type: text/plain\r\n\r\n" + new string(char.ToUpper(file[0]), 3) + "\r\n");
			text.Append("--" + boundary + "--\r\n");
			return Encoding.UTF8.GetBytes(text.ToString());
		}

		[Fact]
		public void RequestLoggerAppendsTheRequestToItsFile()
		{
			// LogRequest writes to a path relative to the site root and answers that path; the log
			// gets the request line and headers, and an empty path is a service error.
			Assert.Equal("\"logs/request.log\"", Call("?class=" + Module + "&method=LogRequest(\"logs/request.log\")").Text);
			string log = File.ReadAllText(Path.Combine(site.SiteRoot, "logs", "request.log"));
			Assert.Contains("GET /app.ashx?class=", log);
			Assert.Contains("User-Agent: curl/7.88", log);
			Assert.Equal(306, Call("?class=" + Module + "&method=LogRequest(\"\")").Status);
			// a caller's lock given after the logger was initialized is refused
			Allabex.ASP.Server.RequestLogger.Initialize();
			Assert.Throws<Exception>(() => Allabex.ASP.Server.RequestLogger.Initialize(new System.Threading.ReaderWriterLockSlim()));
		}

		[Fact]
		public void UnregisteredSessionReachesMethodWithoutSession()
		{
			Assert.Equal("\"s1\"", Call("?session=unknown&method=CacheInsert(\"s1\")").Text);
		}
	}
}
