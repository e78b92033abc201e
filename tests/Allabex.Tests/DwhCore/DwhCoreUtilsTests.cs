/*
 * Checks several core utilities by round trip. A ServiceResult goes through serialization and
 * compression, a password goes through SecurityManager, and query strings go through ParseQuery
 * and BuildQuery. Log lines are written through a file logger that filters by level.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using Allabex.DwhCore.Logging;
using Allabex.DwhCore.Utils;
using Xunit;

namespace Allabex.Tests
{
	/// <summary>
	/// 006's utilities: what the service sends, the password cipher, query strings and logging.
	/// </summary>
	public class DwhCoreUtilsTests
	{
		[Fact]
		public void ServiceResultSurvivesSerializeCompressDecompress()
		{
			// The exception and the mixed object array must both come back intact after serialize,
			// compress, decompress and deserialize.
			var sent = new ServiceResult { error = true, e = new InvalidOperationException("boom"), result = new object[] { 1, "два" } };
			byte[] packed = KSZipHandler.Compress(ObjectSerializer.Serialize(sent));
			var back = (ServiceResult)ObjectSerializer.Deserialize(KSZipHandler.Decompress(packed), typeof(ServiceResult));
			Assert.True(back.error);
			Assert.Equal("boom", back.e.Message);
			Assert.Equal(new object[] { 1, "два" }, (object[])back.result);
		}

		[Fact]
		public void SecurityManagerDecryptsWhatItEncrypted()
		{
			const string secret = "пароль P@ss;#";
			string cipher = SecurityManager.Instance.Encrypt(secret);
			Assert.NotEqual(secret, cipher);
			Assert.Equal(secret, SecurityManager.Instance.Decrypt(cipher));
			// Decrypt turns null into an empty string, but text that is not base64 raises
			// ApplicationException.
			Assert.Equal("", SecurityManager.Instance.Decrypt(null));
			Assert.Throws<ApplicationException>(() => SecurityManager.Instance.Decrypt("not base64!"));
		}

		[Fact]
		public void QueryStringParsesAndBuilds()
		{
			// The pair with an empty value is dropped, which leaves a count of 2, and values stay
			// percent-encoded exactly as given.
			Hashtable query = "a=1&b=x%20y&empty=".ParseQuery();
			Assert.Equal(2, query.Count);
			Assert.Equal("1", query["a"]);
			Assert.Equal("x%20y", query["b"]);
			// BuildQuery output parses back into an equal table.
			Assert.Equal(query, StringHelper.BuildQuery(query).ParseQuery());
			Assert.Equal("a=1&b=2", StringHelper.BuildQuery(new NameValueCollection { { "a", "1" }, { "b", "2" } }));
			Assert.Equal("1,0,2", new[] { 1, 0, 2 }.ToString(","));
		}

		[Fact]
		public void CreateLoggerWritesFromItsLevelUp()
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
			Loggers.CreateLogger("Allabex.Tests.Log", file, Loggers.LogLevel.Info);
			var log = Loggers.GetLogger("Allabex.Tests.Log");
			// The logger is at Info level, so the Debug line is filtered out. Written lines carry
			// their level followed by a "[thread:" marker.
			log.Debug("hidden line");
			log.Info("shown line");
			string text = File.ReadAllText(file);
			File.Delete(file);
			Assert.Contains("Info [thread:", text);
			Assert.Contains("shown line", text);
			Assert.DoesNotContain("hidden line", text);
		}
	}
}
