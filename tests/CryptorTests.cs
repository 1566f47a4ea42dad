/*
 * Checks that Cryptor.Decrypt restores a multi-block text with non-ASCII characters under the
 * password it was encrypted with, and gives something else under another password.
 */
using Brimerel.Adapt.Util;
using Xunit;

namespace Brimerel.Adapt.Util.Tests
{
    public class CryptorTests
    {
        [Fact]
        public void EncryptThenDecryptGivesTheTextBackOnlyWithTheSamePassword()
        {
            string text = "Grüße aus Zürich – a text of several cipher blocks, 日本語 included.";

            string encrypted = Cryptor.Encrypt(text, "secret");

            Assert.Equal(text, Cryptor.Decrypt(encrypted, "secret"));
            Assert.NotEqual(text, Cryptor.Decrypt(encrypted, "another"));
        }
    }
}
