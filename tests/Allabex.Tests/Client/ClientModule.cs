using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Allabex.ASP;

namespace Allabex.Tests
{
	/// <summary>
	/// A caller's module on the site (called by class=): typed, upload and download methods the client tests need.
	/// </summary>
	public class ClientModule
	{
		public string Sum(int a, string b) => b + (a + 1);

		public string ZipSum(int a, string b) => Sum(a, b);

		// a GET sends one Json value, a POST the named parameters
		public string Key(Json json) => json.RawString.StartsWith("{") ? json.As<Dictionary<string, string>>()["Param"] : json.AsString;

		public string Upload(HttpPostedFile file) => file.FileName + ":" + new StreamReader(file.InputStream).ReadToEnd();

		public string Upload(Json json, HttpPostedFile file) => Note(json.AsString, file);

		public string Note(string note, HttpPostedFile file) => note + "|" + Upload(file);

		public string Uploads(HttpFileCollection files) => string.Join(",", files.AllKeys.Select(k => Upload(files[k])).OrderBy(s => s));

		public Stream Download(Json json) => new MemoryStream(Enumerable.Range(0, json.AsInteger).Select(i => (byte)i).ToArray());

		public string Noise(Json json) => Noise(json.AsInteger);

		public string LogRequest(Json json)
		{
			Allabex.ASP.Server.RequestLogger.LogRequest(json.AsString, HttpContext.Current);
			return json.AsString;
		}

		// the handler's asynchronous entry point, run on a request of its own
		public string Async(Json json)
		{
			var current = HttpContext.Current;
			var output = new StringWriter();
			HttpContext.Current = new HttpContext(new CurlRequest(json.AsString, output));
			try
			{
				((Allabex.ASP.Server.IAsyncRequestHandler)new Fest.Asp.AppService()).ProcessRequestAsync(HttpContext.Current, r => { });
				HttpContext.Current.Response.Flush();
			}
			finally { HttpContext.Current = current; }
			return output.ToString();
		}

		class CurlRequest : System.Web.Hosting.SimpleWorkerRequest
		{
			public CurlRequest(string query, TextWriter output) : base("app.ashx", query, output) { }
			public override string GetKnownRequestHeader(int index) => index == HeaderUserAgent ? "curl/7.88" : null;
		}

		public static string Noise(int length) => Convert.ToBase64String(Enumerable.Range(0, length).Select(i => (byte)(i * 7919 % 251 ^ i >> 3)).ToArray());
	}
}
