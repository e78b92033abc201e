/*
 * Checks the Zip helper: packing a string and unpacking it as UTF-8 bytes, and extracting archives
 * built in memory with SharpZipLib into fresh temporary folders, covering nested entries, an entry
 * aimed outside the target and read-only attributes. Each archive test deletes its folder in
 * finally.
 */
using System;
using System.IO;
using System.Text;
using Allabex.ASP.Core.Compression;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Allabex.Tests
{
    public class AspZipTests
    {
        [Fact]
        public void PackUnpack()
        {
            var text = new string('я', 2000);
            var packed = Zip.Pack(text);
            // 2000 copies of one two-byte UTF-8 character make 4000 bytes, so the bound shows real
            // compression took place.
            Assert.True(packed.Length < 200);
            Assert.Equal(text, Encoding.UTF8.GetString(Zip.Unpack(packed)));
        }

        static byte[] Archive(params string[] names)
        {
            var ms = new MemoryStream();
            using (var zip = new ZipOutputStream(ms))
            {
                foreach (var name in names)
                {
                    zip.PutNextEntry(new ZipEntry(name));
                    var data = Encoding.UTF8.GetBytes("data of " + name);
                    zip.Write(data, 0, data.Length);
                }
            }
            // Read only after the using block: disposing ZipOutputStream completes the archive,
            // and MemoryStream.ToArray still works once the stream is closed.
            return ms.ToArray();
        }

        [Fact]
        public void UnpackArchive()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                Zip.UnpackArchive(Archive("a.txt", "sub/b.txt"), dir);
                Assert.Equal("data of a.txt", File.ReadAllText(Path.Combine(dir, "a.txt")));
                Assert.Equal("data of sub/b.txt", File.ReadAllText(Path.Combine(dir, "sub", "b.txt")));

                // An entry pointing outside the target folder is refused.
                Assert.ThrowsAny<Exception>(() => Zip.UnpackArchive(Archive("../evil.txt"), Path.Combine(dir, "x")));
                Assert.False(File.Exists(Path.Combine(dir, "evil.txt")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void UnpackReadOnlyEntries()
        {
            var ms = new MemoryStream();
            using (var zip = new ZipOutputStream(ms))
            {
                zip.PutNextEntry(new ZipEntry("ro.txt") { ExternalFileAttributes = (int)FileAttributes.ReadOnly });
                // The trailing slash makes this a folder entry; neither entry carries any data.
                zip.PutNextEntry(new ZipEntry("ro/") { ExternalFileAttributes = (int)FileAttributes.ReadOnly });
            }
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                Zip.UnpackArchive(ms.ToArray(), dir);
                Assert.Equal(FileAttributes.ReadOnly, File.GetAttributes(Path.Combine(dir, "ro.txt")));
                // The folder must keep ReadOnly next to its Directory flag, and the file ReadOnly
                // alone.
                Assert.Equal(FileAttributes.ReadOnly | FileAttributes.Directory, File.GetAttributes(Path.Combine(dir, "ro")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
