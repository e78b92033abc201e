/*
 * Checks that content types are looked up by file extension, ignoring case and any folders in the
 * name, and that UploadingFile takes its content type the same way.
 */
using System.IO;
using Allabex.ASP.IO;
using Allabex.ASP.Mime;
using Xunit;

namespace Allabex.Tests
{
    public class AspMimeTypesTests
    {
        [Fact]
        public void ByExtension()
        {
            Assert.Equal("application/pdf", MimeTypes.FindByFileExt("report.pdf"));
            // The upper-case extension and the folder path still resolve.
            Assert.Equal("image/jpeg", MimeTypes.FindByFileExt("/data/Photo.JPG"));
            Assert.Equal("text/plain", MimeTypes.FindByFileExt(".txt"));

            // An uploaded file takes its content type from its name, unknown names fall back.
            Assert.Equal("text/html", new UploadingFile(new MemoryStream(), "page.html").ContentType);
            Assert.Equal("application/octet-stream", new UploadingFile(new MemoryStream(), "data.unknownext").ContentType);
        }
    }
}
