/*
 * Checks DomainProxy.ExecuteCommand in both modes: that the two modes give the same results, that
 * a missing command fails, and how the local cache keyed by CommandArguments.Code answers, skips
 * and refreshes entries. Each cache test builds a unique code, so entries never collide across
 * tests or passes. It switches caching on after ClientModes.Use, which turns it off, and turns it
 * off again in a finally block so that later tests in the collection run uncached.
 */
using System;
using Allabex.DwhCore.Configuration;
using Allabex.DwhCore.DomainObjects;
using Allabex.DwhCore.DomainObjects.ProjectClass;
using Allabex.DwhCore.DomainObjectsManagers;
using Allabex.DwhCore.DomainObjectsManagers.LocalCache;
using Xunit;

namespace Allabex.Tests
{
	/// <summary>
	/// DomainProxy.ExecuteCommand in direct mode and through the site's web service, with its local cache.
	/// </summary>
	[Collection("Site")]
	public class DomainProxyTests
	{
		readonly SiteFixture site;
		public DomainProxyTests(SiteFixture site) { this.site = site; }

		/// <summary>
		/// Appends a fresh GUID in "N" form, which is 32 hex digits with no dashes, so every call
		/// yields a new cache key.
		/// </summary>
		static string Code(string prefix) { return prefix + Guid.NewGuid().ToString("N"); }

		void Caching(bool direct)
		{
			ClientModes.Use(site, direct);
			CoreSettings.App.IsCaching = true;
		}

		[Fact]
		public void SameResultInBothModes()
		{
			var results = new ProjectClass[2];
			for (int i = 0; i < 2; i++)
			{
				ClientModes.Use(site, ClientModes.Both[i]);
				results[i] = new DomainProxy<ProjectClass>().ExecuteCommand(new ProjectClassHelper().GetProjectClass, ClientModes.Args());
				var error = Assert.Throws<Exception>(() => new DomainProxy<ProjectClass>().ExecuteCommand(null, ClientModes.Args()));
				Assert.Equal("Невозможно выполнить неинициализированную команду.", error.Message);
			}
			Assert.Equal("Демонстрационный комплекс", results[0].Name);
			Assert.Equal(new[] { results[0].Name, results[0].Version, results[0].NavigatorQuery, results[0].MainMenuQuery },
				new[] { results[1].Name, results[1].Version, results[1].NavigatorQuery, results[1].MainMenuQuery });
			// After the loop the last mode set is Both[1], which is service mode, so empty
			// arguments make the web method fail and the proxy reports the web-method error.
			var failed = Assert.Throws<ApplicationException>(() => new DomainProxy<ProjectClass>().ExecuteCommand(new ProjectClassHelper().GetProjectClass, new CommandArguments()));
			Assert.Equal("Ошибка при выполнении веб-метода.", failed.Message);
		}

		[Fact]
		public void SecondCallIsAnsweredFromTheCacheUntilCleared()
		{
			try
			{
				foreach (bool direct in ClientModes.Both)
				{
					Caching(direct);
					var args = CommandArgumentsBuilder.Create(new object[0], Code("PROJECT_CLASS_"));
					var first = new DomainProxy<ProjectClass>().ExecuteCommand(new ProjectClassHelper().GetProjectClass, args);
					Assert.True(new Cache<ProjectClass>().IsCached(args.Code));
					// Points both the connection string and the server URL at port 1 on the local
					// host, so any real fetch fails and the next call can succeed only from the
					// cache.
					args.ConnectionString = "Data Source=127.0.0.1,1;Initial Catalog=DWH;User ID=demo;Password=demo";
					CoreSettings.App.AppServer = "http://127.0.0.1:1/Service.asmx";
					Assert.Equal(first.Name, new DomainProxy<ProjectClass>().ExecuteCommand(new ProjectClassHelper().GetProjectClass, args).Name);
					// Clearing Cache<object> also empties Cache<ProjectClass>, as the next
					// assertion shows, so the following call goes to the unreachable server and
					// throws.
					Cache<object>.Clear();
					Assert.False(new Cache<ProjectClass>().IsCached(args.Code));
					Assert.ThrowsAny<Exception>(() => new DomainProxy<ProjectClass>().ExecuteCommand(new ProjectClassHelper().GetProjectClass, args));
				}
			}
			finally { CoreSettings.App.IsCaching = false; }
		}

		[Fact]
		public void ClassificatorListIsFetchedAgainWhenItsGuidChanged()
		{
			try
			{
				foreach (bool direct in ClientModes.Both)
				{
					Caching(direct);
					const string list = "DICTIONARY_CLASSIFICATOR_ITEM-REGIONS-1";
					var args = CommandArgumentsBuilder.Create(new object[] { list, null }, Code(list + "-"));
					var stale = new DocumentList { Documents = new System.Data.DataTable(), Guid = "stale" };
					// Seeds the cache with an empty list whose Guid differs from the server's, so
					// the proxy fetches the list again and gets two items.
					new Cache<DocumentList>().Add(args.Code, stale);
					var fresh = new DomainProxy<DocumentList>().ExecuteCommand(new DocumentListHelper().GetDocumentList, args);
					Assert.Equal(2, fresh.Count);
					Assert.Equal("3f2504e0-4f89-11d3-9a0c-0305e82c3301", fresh.Guid);

					stale.Guid = fresh.Guid;
					// Now that the cached Guid equals the server's, the proxy keeps the cached
					// empty table, so the count is 0.
					new Cache<DocumentList>().Add(args.Code, stale);
					Assert.Equal(0, new DomainProxy<DocumentList>().ExecuteCommand(new DocumentListHelper().GetDocumentList, args).Count);
				}
			}
			finally { CoreSettings.App.IsCaching = false; }
		}

		[Fact]
		public void DataSourceIsFetchedAgainWhenItsGuidChanged()
		{
			try
			{
				foreach (bool direct in ClientModes.Both)
				{
					Caching(direct);
					var args = CommandArgumentsBuilder.Create(new object[] { 1, "DICTIONARY_DATASOURCE" }, Code("DATASOURCE_"));
					new Cache<Document>().Add(args.Code, new Document { Guid = "stale", Link = 42 });
					// ClientCommands.DataSource returns a Document that carries only the server's
					// Guid, so a refetch shows Link 0, while a cached entry with a matching Guid
					// keeps Link 42.
					var fresh = new DomainProxy<Document>().ExecuteCommand(new ClientCommands().DataSource, args);
					Assert.Equal(0, fresh.Link);
					Assert.Equal("9b2d0f6a-1c3e-4b5a-8d7f-2e4c6a8b0d1f", fresh.Guid);

					new Cache<Document>().Add(args.Code, new Document { Guid = fresh.Guid, Link = 42 });
					Assert.Equal(42, new DomainProxy<Document>().ExecuteCommand(new ClientCommands().DataSource, args).Link);
				}
			}
			finally { CoreSettings.App.IsCaching = false; }
		}

		[Fact]
		public void NullResultsAreNotCached()
		{
			try
			{
				foreach (bool direct in ClientModes.Both)
				{
					Caching(direct);
					var args = CommandArgumentsBuilder.Create(new object[0], Code("NOTHING_"));
					Assert.Null(new DomainProxy<string>().ExecuteCommand(new ClientCommands().Nothing, args));
					// The null result is returned to the caller but is not stored under the code.
					Assert.False(new Cache<string>().IsCached(args.Code));
				}
			}
			finally { CoreSettings.App.IsCaching = false; }
		}
	}
}
