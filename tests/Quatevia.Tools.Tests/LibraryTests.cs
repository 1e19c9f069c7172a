/*
 * Checks with xUnit how Library reports the Windows version, upper-cases text and strips accents,
 * clips byte copies and ranges to both arrays, and builds a WebProxy from its settings.
 */
using System;
using System.Net;
using Xunit;

namespace Quatevia.Tools.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void GetSystemVersionIsUnknownOffWindowsAndKept()
        {
            // Expects Unknown on a non-Windows host, and the same answer again from a second call.
            Assert.Equal(WindowsVersion.Unknown, Library.GetSystemVersion());
            Assert.Equal(WindowsVersion.Unknown, Library.GetSystemVersion());
        }

        [Fact]
        public void UpperAndFilterEmphasisUpperCasesAndReplacesEachLettersAccents()
        {
            Assert.Equal("ABC XYZ", Library.UpperAndFilterEmphasis("abc xyz"));
            // à, â and ä must all map to one result and é to another, so accents fold onto their
            // base letter.
            string a = Library.UpperAndFilterEmphasis("à");
            Assert.Equal(a, Library.UpperAndFilterEmphasis("â"));
            Assert.Equal(a, Library.UpperAndFilterEmphasis("ä"));
            Assert.NotEqual(a, Library.UpperAndFilterEmphasis("é"));
        }

        [Fact]
        public void ByteArrayCopiesAreCutAtTheEndOfEitherArray()
        {
            byte[] source = { 1, 2, 3, 4, 5 };
            byte[] destination = new byte[4];
            // Three bytes are asked for from index 1 into index 2, but only two destination slots
            // remain, so only 2 and 3 land there.
            Library.CopyByteArray(source, 1, destination, 2, 3);
            Assert.Equal(new byte[] { 0, 0, 2, 3 }, destination);
            // Four bytes are asked for from index 3, but the source holds only 4 and 5 from that
            // point on.
            Library.CopyByteArray(source, 3, destination, 0, 4);
            Assert.Equal(new byte[] { 4, 5, 2, 3 }, destination);

            Assert.Equal(new byte[] { 2, 3 }, Library.GetByteArrayRange(source, 1, 2));
            Assert.Equal(new byte[] { 4, 5 }, Library.GetByteArrayRange(source, 3, 10));
            Assert.Empty(Library.GetByteArrayRange(source, 6, 1));
        }

        [Fact]
        public void CreateProxyFollowsItsSettings()
        {
            Assert.Null(Library.CreateProxy(false, "proxy.local", 8080, true, "user", "secret"));

            WebProxy proxy = Library.CreateProxy(true, "proxy.local", 8080, false, null, null);
            Assert.Equal(new Uri("http://proxy.local:8080/"), proxy.Address);
            Assert.Null(proxy.Credentials);

            proxy = Library.CreateProxy(true, "http://proxy.local", 3128, true, "user", "secret");
            Assert.Equal(new Uri("http://proxy.local:3128/"), proxy.Address);
            NetworkCredential credential = Assert.IsType<NetworkCredential>(proxy.Credentials);
            Assert.Equal("user", credential.UserName);
            Assert.Equal("secret", credential.Password);

            // A port already in the address takes precedence over the port argument.
            proxy = Library.CreateProxy(true, "http://proxy.local:9000", 3128, false, null, null);
            Assert.Equal(new Uri("http://proxy.local:9000/"), proxy.Address);
        }
    }
}
