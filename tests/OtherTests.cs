using System;
using System.Linq;
using Xunit;

namespace DalteZo.Service.Method.Tests
{
    public class OtherTests
    {
        [Fact]
        public void RandomTextHasALengthInRangeDrawnFromEveryCharacterOfItsType()
        {
            // Alphabets for Types 1 to 7 in order; at 3000 characters or more, every character of
            // an alphabet is all but sure to be drawn.
            string[] Alphabets =
            {
                "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789", "ABCDEFGHIJKLMNOPQRSTUVWXYZ",
                "abcdefghijklmnopqrstuvwxyz", "0123456789", "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789",
                "abcdefghijklmnopqrstuvwxyz0123456789", "ABCDEF0123456789"
            };
            for (byte Type = 1; Type <= 7; Type++)
            {
                string Text = Other.RandomText(3000, 3010, Type);
                Assert.InRange(Text.Length, 3000, 3010);
                // Sorted distinct characters must equal the sorted alphabet, so every character of
                // the type is used and no other.
                Assert.Equal(Alphabets[Type - 1].OrderBy(Char => Char), Text.Distinct().OrderBy(Char => Char));
            }
            // A minimum equal to the maximum gives exactly that length, while a maximum below the
            // minimum gives null.
            Assert.Equal(5, Other.RandomText(5, 5, 4).Length);
        }

        [Fact]
        public void RandomTextGivesNullForAnotherTypeOrMaxLenBelowMinLen()
        {
            Assert.Null(Other.RandomText(1, 5, 0));
            Assert.Null(Other.RandomText(1, 5, 8));
            Assert.Null(Other.RandomText(5, 4, 1));
        }

        [Fact]
        public void GetRequestIPGivesTheCallerOrTheAddressThatALocalProxyForwarded()
        {
            Assert.Equal("127.0.0.1", Site.Run(() => Other.GetRequestIP()));
            // A forwarded address is ignored unless the second argument is also given.
            Assert.Equal("127.0.0.1", Site.Run(() => Other.GetRequestIP(), null, "192.0.2.15"));
            Assert.Equal("192.0.2.15", Site.Run(() => Other.GetRequestIP(), "1.1 proxy", "192.0.2.15"));
            // From a comma-separated list, only the last address is taken.
            Assert.Equal("192.0.2.15", Site.Run(() => Other.GetRequestIP(), "1.1 proxy", "203.0.113.7, 192.0.2.15"));
            // A caller address that is not loopback is returned as it stands, and the forwarded
            // one is ignored.
            Assert.Equal("198.51.100.4", Site.Run(() => Other.GetRequestIP(), "1.1 proxy", "203.0.113.7", "198.51.100.4"));
        }

        [Fact]
        public void OutputExceptionAppendsTheExceptionToTheSiteLog()
        {
            string Logged = Site.Logged(() =>
            {
                try
                {
                    throw new InvalidOperationException("first failure");
                }
                catch (Exception Exception)
                {
                    Other.OutputException(Exception);
                }
                Other.OutputException(new ArgumentException("second failure"));
            });
            Assert.Contains("System.InvalidOperationException", Logged);
            Assert.Contains("first failure", Logged);
            // The caught exception's stack trace is logged, so it names this test method.
            Assert.Contains(nameof(OutputExceptionAppendsTheExceptionToTheSiteLog), Logged);
            // Entries are appended in call order.
            Assert.True(Logged.IndexOf("first failure") < Logged.IndexOf("second failure"));
            Assert.Contains(DateTime.Now.Year.ToString(), Logged);
        }
    }
}
