using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace DalteZo.Service.Method.Tests
{
    public class CryptographyTests
    {
        private const string Key = "0123456789abcdef";
        private const string IV = "fedcba9876543210";

        [Fact]
        public void MD5GivesTheDigestOfTextAndBytesInItsFourForms()
        {
            string Digest = "e10adc3949ba59abbe56e057f20f883e"; // MD5 of "123456"
            // Types 1 and 2 give the full digest in upper and lower case, and Types 3 and 4 give
            // the same two cases cut to 16 characters.
            for (byte Type = 1; Type <= 2; Type++)
            {
                string Expected = Type == 1 ? Digest.ToUpper() : Digest;
                Assert.Equal(Expected, Cryptography.MD5("123456", Type));
                Assert.Equal(Expected, Cryptography.MD5(Encoding.UTF8.GetBytes("123456"), Type));
                // The short form is the middle of the full digest: 16 characters starting at index
                // 8.
                Assert.Equal(Expected.Substring(8, 16), Cryptography.MD5("123456", (byte)(Type + 2)));
                Assert.Equal(Expected.Substring(8, 16), Cryptography.MD5(Encoding.UTF8.GetBytes("123456"), (byte)(Type + 2)));
            }
        }

        [Fact]
        public void MD5GivesNullForEmptyTextNullBytesOrAnotherForm()
        {
            Assert.Null(Cryptography.MD5(string.Empty, 1));
            Assert.Null(Cryptography.MD5((byte[])null, 1));
            Assert.Null(Cryptography.MD5("123456", 5));
            Assert.Null(Cryptography.MD5(new byte[] { 1 }, 0));
        }

        [Fact]
        public void AESRoundTripGivesTextAndBytesBack()
        {
            string Cipher = Cryptography.AESEncrypt("明文 text", Key, IV);
            Assert.NotEqual("明文 text", Cipher);
            Assert.Equal("明文 text", Cryptography.AESDecrypt(Cipher, Key, IV));
            byte[] Data = { 0, 1, 2, 250, 255 };
            byte[] Encrypted = Cryptography.AESEncrypt(Data, Key, IV);
            // Five plaintext bytes come back as one 16-byte block.
            Assert.Equal(16, Encrypted.Length);
            Assert.Equal(Data, Cryptography.AESDecrypt(Encrypted, Key, IV));
        }

        [Fact]
        public void AESWithAKeyOfTheWrongSizeIsLoggedAndGivesNull()
        {
            string Logged = Site.Logged(() =>
            {
                Assert.Null(Cryptography.AESEncrypt("text", "short", IV));
                Assert.Null(Cryptography.AESDecrypt(new byte[16], "short", IV));
            });
            // Each failing call is logged once, so two calls with a five-character key give
            // exactly two entries of that exception type.
            Assert.Equal(2, Regex.Matches(Logged, "异常类型：System.Security.Cryptography.CryptographicException").Count);
        }
    }
}
