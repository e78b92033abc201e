using System.IO;
using System.Net;
using System.Net.Sockets;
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
        // (with sqlPort, the app's web.config names its own SQL server)
        void Deploy(string folder, int sqlPort = 0)
        {
            var app = Path.Combine(fixture.SiteRoot, "APPS", folder);
            Directory.CreateDirectory(Path.Combine(app, "bin"));
            foreach (var name in new[] { "app.ashx", "web.config" })
                File.Copy(Path.Combine(fixture.SiteRoot, name), Path.Combine(app, name), true);
            foreach (var dll in Directory.GetFiles(Path.Combine(fixture.SiteRoot, "bin")))
                File.Copy(dll, Path.Combine(app, "bin", Path.GetFileName(dll)), true);
            if (sqlPort != 0)
            {
                string config = Path.Combine(app, "web.config");
                File.WriteAllText(config, File.ReadAllText(config).Replace(fixture.ConnectionString, SqlFixture.ConnectionStringFor(sqlPort)));
            }
        }

        // the request as curl sends it (SiteTests.Call), to app.ashx/<path>
        byte[] Send(string path, byte[] body = null) => new SiteTests(fixture).Call(path, body).Body;

        [Fact]
        public void VersionedAppAnswersGetAndPost()
        {
            // CacheInsert opens the DevMSSQL connection of the app's own web.config: it reaches this listener
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            Deploy("Hosted_1", ((IPEndPoint)server.LocalEndpoint).Port);
            var connected = server.AcceptTcpClientAsync().ContinueWith(client => client.Result.Close());
            Assert.Equal("\"k\"", Encoding.UTF8.GetString(Send("/Hosted_1?method=CacheInsert(\"k\")")));
            Assert.True(connected.Wait(10000));
            server.Stop();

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
