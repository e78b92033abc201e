using System.IO;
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

        // the request as curl sends it (SiteTests.Call), to app.ashx/<path>
        byte[] Send(string path, byte[] body = null) => new SiteTests(fixture).Call(path, body).Body;

        [Fact]
        public void VersionedAppAnswersGetAndPost()
        {
            Deploy("Hosted_1");
            Assert.Equal("\"k\"", Encoding.UTF8.GetString(Send("/Hosted_1?method=CacheInsert(\"k\")")));

            var method = new ExecutionMethod { Name = "CacheInsert" };
            method.AddParam("Json", new Json("\"p\""));
            var answer = Send("/Hosted_1?format=binary&method=CacheInsert(\"k\")", Serializer.Binary.Serialize(method));
            Assert.Equal("p", Serializer.Binary.Deserialize<string>(answer));
        }

        [Fact]
        public void AppWithoutVersionIsFound()
        {
            Deploy("Plain");
            Assert.Equal("\"k\"", Encoding.UTF8.GetString(Send("/Plain?method=CacheInsert(\"k\")")));
        }

        [Fact]
        public void MissingAppAnswersError()
        {
            var answer = Encoding.UTF8.GetString(Send("/Missing_2?method=CacheInsert(\"k\")"));
            Assert.Contains("Приложение \\\"Missing\\\" версии {2} не найдено.", answer);
        }
    }
}
