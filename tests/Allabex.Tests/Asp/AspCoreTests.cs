/*
 * Checks small helpers of the ASP core library: raising multicast events and delegates, mapping
 * field types to CLR and SQL types, MD5 hashing of non-ASCII text, equality of proxy settings, and
 * a path-info object that re-reads the disk on Refresh. The disk test works on a fresh temporary
 * path and removes what it creates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Allabex.ASP.Connection;
using Allabex.ASP.Core.Data;
using Allabex.ASP.Core.Extensions;
using Allabex.ASP.Core.IO;
using Xunit;

namespace Allabex.Tests
{
    public class AspCoreTests
    {
        [Fact]
        public void EventAndDelegateCallEveryTarget()
        {
            var calls = new List<string>();
            EventHandler handler = (s, e) => calls.Add("a");
            handler += (s, e) => calls.Add("b");
            // InvokeEvent and InvokeDelegate are expected to call every target in the order added,
            // so the list ends as a, b, c, d.
            handler.InvokeEvent(this, EventArgs.Empty);
            Action action = () => calls.Add("c");
            action += () => calls.Add("d");
            action.InvokeDelegate();
            Assert.Equal(new[] { "a", "b", "c", "d" }, calls);
        }

        [Fact]
        public void BlobAndWideStringTypes()
        {
            Assert.Equal(typeof(byte[]), FieldType.Blob.ConvertToType());
            Assert.Equal(System.Data.SqlDbType.NVarChar, FieldType.WideString.ConvertToSqlDbType());
        }

        [Fact]
        public void CyrillicTextsHashApart()
        {
            // Two different Cyrillic words must give different hashes, which would not hold if
            // their non-ASCII characters were lost before hashing.
            Assert.NotEqual("мир".CalcMD5Hash(), "дом".CalcMD5Hash());
        }

        [Fact]
        public void SettingsWithoutLoginAreNotEqual()
        {
            var settings = new ProxyConnectionSettingsConfigurationElement { Address = "http://h/", Login = "u" };
            // Mono reads a Login never set as "", so null is set here
            Assert.False(settings.Equals(new ProxyConnectionSettingsConfigurationElement { Address = "http://h/", Login = null }));
        }

        [Fact]
        public void PathInfoFollowsTheDisk()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            File.WriteAllText(path, "x");
            var info = new FileSystemPathInfo(path);
            File.Delete(path);
            Directory.CreateDirectory(path);
            // Refresh makes the same object re-read the disk: the path was a file when info was
            // built and is now a folder.
            info.Refresh();
            Assert.False(info.IsFile);
            Assert.True(info.IsDirectory);
            Directory.Delete(path);
            info.Refresh();
            Assert.False(info.Exists);
            // The upper-cased path must be found in the set, so equality and hash code of
            // FileSystemPathInfo ignore case, even for a path that no longer exists.
            Assert.Contains(new FileSystemPathInfo(path.ToUpperInvariant()), new HashSet<FileSystemPathInfo> { info });
        }
    }
}
