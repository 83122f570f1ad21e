using System;
using System.Security.Cryptography;
using System.Text;
using Ralsanix.Common;
using Xunit;

namespace Ralsanix.Tests
{
    /// <summary>
    /// Common (002): the CRCs and the text encryption of saved files. GeneralMethods,
    /// ConfigGeneralMethods and SimuGeneralMethods (hex helpers, XML loaders, record builders, time
    /// literals) load WPF types when first touched, so they do not run here.
    /// </summary>
    public class CommonTests
    {
        static readonly byte[] Check = Encoding.ASCII.GetBytes("123456789");

        [Fact]
        public void Crc16IbmGivesItsOwnChecksums()
        {
            // ComputeChecksum and Crc32C are not the standard CRCs their names suggest (those give
            // 0xBB3D and 0xE3069283); the values pin the code's own tables.
            var crc = new Crc16Ibm();
            Assert.Equal(0x0C73, crc.ComputeChecksum(Check));
            Assert.Equal(new byte[] { 0x73, 0x0C }, crc.ComputeChecksumBytes(Check));
            Assert.Equal(0x31C3, crc.Crc16Ccitt(Check));
            Assert.Equal(0xFC4F2BE9u, crc.Crc32C(Check));
        }

        [Theory]
        [InlineData("", 0xFFFFFFFFu, 0u)]
        [InlineData("123456789", 0xFFFFFFFFu, 0xFC4F2BE9u)]
        [InlineData("123456789", 0u, 0xFCD74687u)]
        public void SeldelinCrc32StartsFromSeedAndInverts(string text, uint seed, uint expected)
        {
            Assert.Equal(expected, SeldelinCrc32.SeldelinComputeCrc(Encoding.ASCII.GetBytes(text), seed));
        }

        [Theory]
        [InlineData("<ConfigFields Version=\"1\" />")]
        [InlineData("Grüße, ÆØÅ")]
        [InlineData("")]
        public void TextEncryptionRoundTrips(string plain)
        {
            string cipher = EncoderDecoder.EncryptPlainTextToCipherText(plain);
            Assert.NotEqual(plain, cipher);
            Assert.Equal(plain, EncoderDecoder.DecryptCipherTextToPlainText(cipher));
        }

        [Fact]
        public void DecryptRejectsTextNotWrittenByEncrypt()
        {
            Assert.Throws<FormatException>(() => EncoderDecoder.DecryptCipherTextToPlainText("<ConfigFields />"));
            Assert.ThrowsAny<CryptographicException>(() => EncoderDecoder.DecryptCipherTextToPlainText(Convert.ToBase64String(new byte[5])));
        }
    }
}
