/*
 * Round-trips an ExecutionMethod and other values through the Json and Binary serializers, plain
 * and zipped, over byte arrays, streams, base64 and other strings. Method builds the same call
 * each time: a name, a type name, Zip.On and two ordered parameters, one of them a 300-character
 * string. The Json tests also carry raw bytes and a DataTable with byte[] and Guid columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Allabex.ASP;
using Allabex.ASP.Core.Extensions;
using Allabex.ASP.Serialization;
using Xunit;

namespace Allabex.Tests
{
    public class AspSerializerTests
    {
        static ExecutionMethod Method()
        {
            var m = new ExecutionMethod { Name = "Sum", AssemblyQualifiedName = "Calc, Lib", ZipParams = Zip.On };
            m.AddParam("a", 2);
            // A 300-character string, whose full length is checked after the string round trips.
            m.AddParam("b", new string('x', 300));
            return m;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void JsonRoundTrip(bool zip)
        {
            // The server reads a POST body as a stream, zipped when the client asked for it.
            var body = new MemoryStream(zip ? Serializer.Json.ZipToByteArray(Method()) : Serializer.Json.SerializeToByteArray(Method()));
            var m = zip ? Serializer.Json.Unzip<ExecutionMethod>(body) : Serializer.Json.Deserialize<ExecutionMethod>(body);

            Assert.Equal("Sum", m.Name);
            Assert.Equal("Calc, Lib", m.AssemblyQualifiedName);
            Assert.Equal(Zip.On, m.ZipParams);
            // Parameters keep the order they were added in.
            Assert.Equal(new[] { "a", "b" }, m.Params.Keys);
            // The server then passes the parameters on as one Json argument.
            var args = new Dictionary<string, object>(m.Params).ToJson();
            // After the Json round trip the integer 2 comes back as a long, so 2L is expected; the
            // Binary test below still sees an int.
            Assert.Equal(2L, args.As<Dictionary<string, object>>()["a"]);

            var text = zip ? Serializer.Json.Zip(Method()) : Serializer.Json.Serialize(Method());
            // The string forms must restore the parameter in full, all 300 characters.
            Assert.Equal(300, ((string)(zip ? Serializer.Json.Unzip<ExecutionMethod>(text) : Serializer.Json.Deserialize<ExecutionMethod>(text)).Params["b"]).Length);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void BinaryRoundTrip(bool zip)
        {
            var data = zip ? Serializer.Binary.Zip(Method()) : Serializer.Binary.Serialize(Method());
            var m = zip ? Serializer.Binary.Unzip<ExecutionMethod>(data) : Serializer.Binary.Deserialize<ExecutionMethod>(data);

            Assert.Equal("Sum", m.Name);
            Assert.Equal(2, m.Params["a"]);
            Assert.Equal(new[] { "a", "b" }, m.Params.Keys);

            // GET requests carry the parameter values as base64 in the query string.
            var values = new object[] { 1, "two" };
            var query = zip ? Serializer.Binary.ZipToBase64String(values) : Serializer.Binary.SerializeToBase64String(values);
            // An object array of an int and a string must come back equal item by item through
            // base64, zipped or not.
            Assert.Equal(values, zip ? Serializer.Binary.UnzipBase64String<object[]>(query) : Serializer.Binary.DeserializeBase64String<object[]>(query));
            var text = zip ? Serializer.Binary.ZipToEncodeString(values) : Serializer.Binary.SerializeToEncodeString(values);
            Assert.Equal(values, zip ? Serializer.Binary.UnzipEncodeString<object[]>(text) : Serializer.Binary.DeserializeEncodeString<object[]>(text));
        }

        [Fact]
        public void BytesAndTableThroughJson()
        {
            var bytes = new byte[] { 0, 200, 7 };
            // Bytes 0, 200 and 7 must survive zipped Json, including the value above 127.
            Assert.Equal(bytes, Serializer.Json.Unzip<byte[]>(Serializer.Json.Zip(bytes)));

            var table = new DataTable("T");
            table.Columns.Add("Data", typeof(byte[]));
            table.Columns.Add("ID", typeof(Guid));
            table.Rows.Add(bytes, Guid.NewGuid());
            var row = Serializer.Json.Deserialize<DataTable>(Serializer.Json.Serialize(table)).Rows[0];
            Assert.Equal(bytes, row["Data"]);
            // The Guid column must come back as a value equal to the original, not as its text.
            Assert.Equal(table.Rows[0]["ID"], row["ID"]);
        }
    }
}
