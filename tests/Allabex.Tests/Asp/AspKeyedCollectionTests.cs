/*
 * Checks the thread-safe keyed collections: concurrent writes during enumeration, case-insensitive
 * keys taken from the items, replacement and removal, and the result of the non-generic IList.Add.
 */
using System.Linq;
using System.Threading.Tasks;
using Allabex.ASP.Core.Collections;
using Xunit;

namespace Allabex.Tests
{
    public class AspKeyedCollectionTests
    {
        class Item : ICollectionItem
        {
            public string Key;
            public int Value;
            public string GetKey() { return Key; }
        }

        [Fact]
        public void ThreadSafeIgnoreCaseKeys()
        {
            var items = new ThreadSafeStringIgnoreCaseKeyedCollection<Item>();
            // All 500 parallel writes must land, so Count is exactly 500 afterwards.
            Parallel.For(0, 500, i =>
            {
                items["K" + i] = new Item { Key = "K" + i, Value = i };
                items.Where(x => x.Value < 0).ToList(); // enumerating while others write
            });
            Assert.Equal(500, items.Count);

            Assert.Equal(7, items["k7"].Value);
            // Setting under a key that differs only in case replaces the item rather than adding
            // one, hence Count stays 500.
            items["k7"] = new Item { Key = "k7", Value = -7 };
            Assert.Equal(500, items.Count);
            Assert.Equal(-7, items["K7"].Value);

            Assert.True(items.Remove("K8"));
            Assert.False(items.Contains("k8"));
            // Unlike the Json indexer, a missing key gives null here instead of throwing.
            Assert.Null(items["k8"]);
        }

        [Fact]
        public void ListAddReturnsTheNewIndex()
        {
            System.Collections.IList list = new ThreadSafeCollection<string>();
            list.Add("a");
            // Duplicates are allowed, and Add returns the index of the new item: the second a sits
            // at 1.
            Assert.Equal(1, list.Add("a"));
        }
    }
}
