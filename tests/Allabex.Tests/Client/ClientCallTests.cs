/*
 * Calls the shared test site through ServiceClient and Request, synchronously and asynchronously,
 * in Json and Binary over GET and POST, with zipped parameters and responses, and checks how
 * failures surface. Params builds RequestParams aimed at ClientModule, whose Sum returns b
 * followed by a + 1, so 41 and x give x42. PostingContext behaves like a window's context so the
 * test can tell whether progress reports come through it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Allabex.ASP;
using Xunit;

namespace Allabex.Tests
{
	[Collection("Site")]
	public class ClientCallTests
	{
		readonly SiteFixture site;
		public ClientCallTests(SiteFixture site) { this.site = site; }

		internal static RequestParams Params(string http, DataFormat format, string method, params object[] args)
		{
			var p = new RequestParams { HttpMethod = http, Format = format };
			p.Method.Name = method;
			p.Method.AssemblyQualifiedName = typeof(ClientModule).AssemblyQualifiedName;
			// One argument is named Param, more are Param0, Param1 and so on; ClientModule.Key
			// reads the Param entry of a POST.
			for (int i = 0; i < args.Length; i++) p.Method.AddParam("Param" + (args.Length > 1 ? i.ToString() : ""), args[i]);
			return p;
		}

		[Fact]
		public void SyncJsonAndBinaryByGetAndPost()
		{
			var client = ServiceClient.Create(new ConnectionParams(site.Url));
			// Create with equal connection params is expected to hand back the same instance.
			Assert.Same(client, ServiceClient.Create(new ConnectionParams(site.Url)));
			var aliased = ServiceClient.Create(new ConnectionParams(site.Url), "aliased");
			// Reads the private disposed field by name, so the aliased client must be live;
			// renaming that field breaks this line.
			Assert.False((bool)typeof(ServiceClient).GetField("disposed", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(aliased));
			Assert.Equal("kGET", aliased.Request<string>("CacheInsert", "kGET", DataFormat.Json));
			Assert.Equal("bPOST", client.Request<string>("POST", null, "CacheInsert", new Json("\"bPOST\""), DataFormat.Binary));
			// As a POST, Key receives the named parameters as an object and returns its Param
			// entry.
			Assert.Equal("kPOST", client.Request<string>("POST", typeof(ClientModule), "Key", "kPOST", DataFormat.Json));
			var longText = ClientModule.Noise(3000); // 4000 characters: a GET longer than ASP.NET's default query string
			Assert.Equal(longText, client.Request<string>(Params("GET", DataFormat.Json, "Key", longText)));
			foreach (var http in new[] { "GET", "POST" })
				Assert.Equal("x42", client.Request<string>(http, typeof(ClientModule), "Sum", new object[] { 41, "x" }, DataFormat.Binary));
			Assert.Throws<ArgumentNullException>(() => ServiceClient.Create(null));
		}

		[Fact]
		public void AsyncCallsCompleteOnceWithTheResult()
		{
			var client = ServiceClient.Create(new ConnectionParams(site.Url));
			var results = new List<object>();
			int sent = 0, received = 0;
			var done = new ManualResetEventSlim();
			client.RequestAsync<string>("POST", typeof(ClientModule), "Key", "async", DataFormat.Json,
				p => sent++, p => received++, r => { results.Add(r.Result ?? r.Error); done.Set(); });
			// without a synchronization context the worker's progress reports are posted to the thread pool and may come
			// after the completion that unsubscribes them, so only the result is checked here
			Assert.True(done.Wait(30000));

			// Sum with 1 and y yields y2, the second result expected below.
			var request = new Request<string>(new ConnectionParams(site.Url), Params("GET", DataFormat.Binary, "Sum", 1, "y"));
			var again = new ManualResetEventSlim();
			var reportedThroughContext = new List<bool>();
			request.ReceiveProgress += (s, e) => { lock (results) reportedThroughContext.Add(PostingContext.Inside); };
			request.Completed += (s, e) => { results.Add(e.Result ?? (object)e.Error); again.Set(); };
			// The context is set only around ExecuteAsync, so the test expects the request to keep
			// the context that was current when it started.
			SynchronizationContext.SetSynchronizationContext(new PostingContext()); // a window's context: the worker reports through it
			request.ExecuteAsync();
			SynchronizationContext.SetSynchronizationContext(null);
			// A second ExecuteAsync on a request still running is expected to throw.
			Assert.ThrowsAny<Exception>(() => request.ExecuteAsync());
			Assert.True(again.Wait(30000));
			// Gives posted progress callbacks time to run before their flags are checked.
			Thread.Sleep(300);
			Assert.Equal(new object[] { "async", "y2" }, results);
			lock (results) Assert.True(reportedThroughContext.Count > 0 && reportedThroughContext.TrueForAll(b => b));
		}

		class PostingContext : SynchronizationContext
		{
			[ThreadStatic] public static bool Inside;
			/// <summary>
			/// base.Post queues the wrapped callback on the thread pool; Inside is set only while
			/// it runs, so a handler sees true only when called through this context.
			/// </summary>
			public override void Post(SendOrPostCallback d, object state) => base.Post(s => { Inside = true; try { d(s); } finally { Inside = false; } }, state);
		}

		[Fact]
		public void ZippedParamsAndResponses()
		{
			var client = ServiceClient.Create(new ConnectionParams(site.Url));
			var text = new string('z', 300);
			foreach (var zip in new[] { Zip.On, Zip.Auto })
				foreach (var http in new[] { "GET", "POST" })
				{
					var p = Params(http, DataFormat.Json, "Key", text);
					p.Method.ZipParams = zip;
					Assert.Equal(text, client.Request<string>(p));
					p = Params(http, DataFormat.Binary, "Sum", 1, text);
					p.Method.ZipParams = zip;
					// Sum appends 1 + 1 to its string, hence the text followed by 2.
					Assert.Equal(text + 2, client.Request<string>(p));
				}
			foreach (var format in new[] { DataFormat.Json, DataFormat.Binary })
				foreach (var length in new[] { 9000, 10 })
				{
					var request = client.CreateRequest<string>(Params("GET", format, "Noise", length));
					request.RequestParams.ZipResponse = true;
					var noise = ClientModule.Noise(length);
					Assert.Equal(noise, client.Request(request));
					// The 9000-byte case, 12000 base64 characters, must arrive shorter than its
					// text, while the 10-byte case of 16 characters must not.
					Assert.Equal(length > 5120, request.HttpResponse.ContentLength < noise.Length);
				}
		}

		[Fact]
		public void ErrorsRaiseRequestException()
		{
			var client = ServiceClient.Create(new ConnectionParams(site.Url));
			var error = Assert.Throws<RequestException>(() => client.Request<string>("Nope", null, DataFormat.Json));
			// An unknown method name comes back as a server error that quotes the name.
			Assert.Contains("\"Nope\"", error.ServerError.Message);
			// Nothing is expected to listen on port 1, so this checks the message for a failed
			// connection.
			error = Assert.Throws<RequestException>(() => ServiceClient.Create(new ConnectionParams("http://127.0.0.1:1/")).Request<string>("Nope", null, DataFormat.Json));
			Assert.StartsWith("Нет соединения с сервером приложений", error.Message);
			error = Assert.Throws<RequestException>(() => client.Request<string>("PUT", null, "CacheInsert", "k", DataFormat.Json));
			// PUT is rejected, and the reason sits two InnerException levels down.
			Assert.Contains("PUT", error.InnerException.InnerException.Message);
		}
	}
}
