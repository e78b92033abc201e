/*
 * Checks what the core keeps on disk. Settings saved through the shared CoreSettings.App are read
 * back by a newly built AppCoreSettings. The string cache keeps entries beyond the instance that
 * added them, until they are removed. Each test uses a GUID-based value or key, so data left from
 * earlier runs cannot match.
 */
using System;
using Allabex.DwhCore.Configuration;
using Allabex.DwhCore.DomainObjectsManagers.LocalCache;
using Xunit;

namespace Allabex.Tests
{
	/// <summary>
	/// What 006 and 007 keep on disk: user settings (user.config) and the local object cache.
	/// </summary>
	[Collection("Site")] // CoreSettings and the local cache are shared with the client tests there
	public class DwhCoreStorageTests
	{
		[Fact]
		public void SavedSettingsAreReadByAFreshLoad()
		{
			string server = "http://srv/" + Guid.NewGuid().ToString("N");
			CoreSettings.App.AppServer = server;
			CoreSettings.App.CommandTimeout = 77;
			CoreSettings.App.ProxyPassword = "секрет";
			CoreSettings.App.Save();

			var fresh = new AppCoreSettings();
			Assert.Equal(server, fresh.AppServer);
			Assert.Equal(77, fresh.CommandTimeout);
			Assert.Equal("секрет", fresh.ProxyPassword);
			// The indexer gives the stored form of ProxyPassword, which differs from the plain
			// text that the property returns.
			Assert.NotEqual("секрет", (string)fresh["ProxyPassword"]);
			Assert.True(fresh.IsDirectWorking);
		}

		[Fact]
		public void CacheAddsGetsReplacesAndRemoves()
		{
			string prefix = "TEST_" + Guid.NewGuid().ToString("N");
			var cache = new Cache<string>();
			cache.Add(prefix + "_A_1", "a1");
			// Adding an existing key replaces its value instead of failing.
			cache.Add(prefix + "_A_1", "a1 again");
			cache.Add(prefix + "_A_2", "a2");
			cache.Add(prefix + "_B_1", "b1");
			Assert.Equal("a1 again", cache.Get(prefix + "_A_1"));

			cache.Remove(prefix + "_A_1");
			Assert.False(cache.IsCached(prefix + "_A_1"));
			// Get on a key that is not cached throws instead of returning null.
			Assert.Throws<Exception>(() => cache.Get(prefix + "_A_1"));

			// RemoveLike takes a % pattern and matches without regard to case, so the lower-case
			// _a% removes the upper-case _A_2 key and leaves _B_1.
			cache.RemoveLike(prefix + "_a%");
			Assert.False(cache.IsCached(prefix + "_A_2"));
			// A new Cache instance still sees _B_1. The last line removes it so that nothing is
			// left behind.
			Assert.Equal("b1", new Cache<string>().Get(prefix + "_B_1"));
			cache.Remove(prefix + "_B_1");
		}
	}
}
