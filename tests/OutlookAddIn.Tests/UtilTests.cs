using System;
using System.Security.Cryptography;
using OutlookAddIn.Settings;
using OutlookAddIn.Util;
using Xunit;

namespace OutlookAddIn.Tests
{
    public class UtilTests
    {
        [Theory]
        [InlineData(EXPIRATION_UNIT.DAY, 3, 3 * 86400L)]
        [InlineData(EXPIRATION_UNIT.WEEK, 2, 14 * 86400L)]
        [InlineData(EXPIRATION_UNIT.MONTH, 1, 30 * 86400L)]
        [InlineData(EXPIRATION_UNIT.YEAR, 1, 365 * 86400L)]
        [InlineData(EXPIRATION_UNIT.IMMEDIATELY, 5, 0L)]
        [InlineData(EXPIRATION_UNIT.MAX_ALLOWED, 5, 0L)]
        public void ExpirationConvertsToSeconds(EXPIRATION_UNIT pUnit, int pValue, long pSeconds)
        {
            Assert.Equal(pSeconds, DateUtils.ConvertExpirationToSeconds(pUnit, pValue));
        }

        /// <summary>
        /// The ribbon and message options list a unit only below the largest unit that fits the
        /// server's limit: one of each unit maps back to itself, and a limit just short of a unit
        /// maps to the unit below.
        /// </summary>
        [Fact]
        public void MaxUnitIsTheLargestUnitThatFits()
        {
            foreach (var unit in new[] { EXPIRATION_UNIT.DAY, EXPIRATION_UNIT.WEEK, EXPIRATION_UNIT.MONTH, EXPIRATION_UNIT.YEAR })
            {
                long seconds = DateUtils.ConvertExpirationToSeconds(unit, 1);
                Assert.Equal(unit, DateUtils.GetMaxUnitFromSeconds(seconds));
                Assert.Equal(unit - 1, DateUtils.GetMaxUnitFromSeconds(seconds - 1));
            }

            Assert.Equal(EXPIRATION_UNIT.WEEK, DateUtils.GetMaxUnitFromSeconds(DateUtils.ConvertExpirationToSeconds(EXPIRATION_UNIT.DAY, 10)));
        }

        [Fact]
        public void UnixTimestampIsFormattedAsUtc()
        {
            DateTime expiry = DateUtils.ConvertFromUnixTimestampToUtc(1709647620);

            Assert.Equal(DateTimeKind.Utc, expiry.Kind);
            Assert.Equal("2024-03-05 14:07 UTC", DateUtils.FormatUtcDateTime(expiry));
            Assert.Equal("Weeks", DateUtils.ConvertExpirationToReadable(EXPIRATION_UNIT.WEEK));
        }

        [Fact]
        public void ProtectedSecretsRoundTripOnlyThroughUnprotect()
        {
            const string secret = "p@ssw\u00f6rd";
            string stored = Encryption.Protect(secret);

            Assert.DoesNotContain(secret, stored);
            Assert.NotEqual(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(secret)), stored);
            Assert.Equal(secret, Encryption.Unprotect(stored));
            Assert.Equal(string.Empty, Encryption.Unprotect(Encryption.Protect(null)));

            byte[] tampered = Convert.FromBase64String(stored);
            tampered[tampered.Length - 1] ^= 0xFF;
            Assert.ThrowsAny<CryptographicException>(() => Encryption.Unprotect(Convert.ToBase64String(tampered)));
        }
    }
}
