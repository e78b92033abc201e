/*
 * Checks the Json wrapper: wrapping an object, lazy parsing of a stream body, typed views such as
 * As, AsInteger and the indexer, and failure on bad text or a missing key.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Allabex.ASP;
using Xunit;

namespace Allabex.Tests
{
    public class AspJsonTests
    {
        public class Point { public int X; public string Name; }

        [Fact]
        public void WrapParseAndAs()
        {
            var json = Json.Wrap(new Point { X = 3, Name = "a" });
            Assert.Equal(3, json.As<Point>().X);
            Assert.Equal("a", json["Name"]);
            Assert.True(json.IsDictionary);

            // A body read from the wire is parsed on first use.
            var body = new MemoryStream(Encoding.UTF8.GetBytes("{\"X\":7,\"Name\":\"b\"}"));
            Assert.Equal("b", new Json(body).As<Point>().Name);

            Assert.Equal(42, new Json("42").AsInteger);
            Assert.False(new Json("not json").TryAs(out Point _));
        }

        [Fact]
        public void StreamReadOnceNewValueAndMissingKey()
        {
            var body = new Json(new MemoryStream(Encoding.UTF8.GetBytes("{\"X\":7,\"Name\":\"b\"}")));
            // The anonymous object only gives the target shape; the next line reads the same
            // stream-backed Json again, so the parsed body must be kept after the first read.
            Assert.Equal(7, body.As(new { X = 0 }).X);
            Assert.Equal("b", body.As<Point>().Name);

            var json = new Json("1");
            Assert.Equal(1, json.AsInteger);
            json.AsInteger = 2;
            Assert.Equal(2, json.AsInteger);
            Assert.Throws<KeyNotFoundException>(() => body["Missing"]);
        }
    }
}
