/*
 * Checks that NfoPageViewModel reads an NFO file's raw bytes from disk and turns them into text,
 * with each byte becoming the character the assertion expects.
 */
using System.IO;
using Selberex.NFO;
using Xunit;

namespace Selberex.Tests
{
    public class NfoTests
    {
        [Fact]
        public void NfoFileShowsItsCodePageArt()
        {
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, new byte[] { 0x41, 0xDB, 0xB0, 0x0D, 0x0A });
            try
            {
                Assert.Equal("A\u2588\u2591\r\n", new NfoPageViewModel(path, null).NFOContent);
            }
            finally
            {
                // This runs even when the assertion throws, so the temporary file never outlives
                // the test.
                File.Delete(path);
            }
        }
    }
}
