using System.IO;
using System.Net;
using System.Text;
using Allabex.ASP;
using Allabex.ASP.Serialization;
using Xunit;

namespace Allabex.Tests
{
    /// <summary>
    /// app.ashx/&lt;App&gt;[_&lt;Version&gt;] hands the request to the app deployed under APPS, in its own AppDomain.
    /// </summary>
    [Collection("Site")]
    public class HostedAppTests
    {
        readonly SiteFixture fixture;

        public HostedAppTests(SiteFixture fixture)
        {
            this.fixture = fixture;
        }

        // deploys APPS/<folder> as a caller would: the site's own app.ashx, web.config and bin
        void Deploy(string folder)
        {
            var app = Path.Combine(fixture.SiteRoot, "APPS", folder);
            Directory.CreateDirectory(Path.Combine(app, "bin"));
            foreach (var name in new[] { "app.ashx", "web.config" })
                File.Copy(Path.Combine(fixture.SiteRoot, name), Path.Combine(app, name), true);
            foreach (var dll in Directory.GetFiles(Path.Combine(fixture.SiteRoot, "bin")))
                File.Copy(dll, Path.Combine(app, "bin", Path.GetFileName(dll)), true);
        }

        byte[] Send(string path, byte[] body = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(fixture.Url + path);
            request.UserAgent = UserAgent.DotNET.Name;
            request.AllowAutoRedirect = false; // Mono refuses the handler's error status 306 as a redirect
            if (body != null)
            {
                request.Method = "POST";
                using (var stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
            }
            WebResponse response;
            try { response = request.GetResponse(); }
            catch (WebException ex) when (ex.Response != null) { response = ex.Response; }
            using (response)
            using (var ms = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(ms);
                return ms.ToArray();
            }
        }

        [Fact]
        public void VersionedAppAnswersGetAndPost()
        {
            Deploy("Hosted_1");
            Assert.Equal("\"k\"", Encoding.UTF8.GetString(Send("app.ashx/Hosted_1?method=CacheInsert(\"k\")")));

            var method = new ExecutionMethod { Name = "CacheInsert" };
            method.AddParam("Json", new Json("\"p\""));
            var answer = Send("app.ashx/Hosted_1?format=binary&method=CacheInsert(\"k\")", Serializer.Binary.Serialize(method));
            Assert.Equal("p", Serializer.Binary.Deserialize<string>(answer));
        }

        [Fact]
        public void AppWithoutVersionIsFound()
        {
            Deploy("Plain");
            Assert.Equal("\"k\"", Encoding.UTF8.GetString(Send("app.ashx/Plain?method=CacheInsert(\"k\")")));
        }

        [Fact]
        public void MissingAppAnswersError()
        {
            var answer = Encoding.UTF8.GetString(Send("app.ashx/Missing_2?method=CacheInsert(\"k\")"));
            Assert.Contains("Приложение \\\"Missing\\\" версии {2} не найдено.", answer);
        }
    }
}
