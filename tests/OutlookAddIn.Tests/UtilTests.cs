/*
 * Checks that Encryption.Protect hides a secret, that only Unprotect restores it, that null
 * returns as an empty string, and that a changed byte makes Unprotect throw.
 */
using System;
using System.Security.Cryptography;
using OutlookAddIn.Util;
using Xunit;

namespace OutlookAddIn.Tests
{
    public class UtilTests
    {
        [Fact]
        public void ProtectedSecretsRoundTripOnlyThroughUnprotect()
        {
            // The non-ASCII character checks that the round trip keeps Unicode text.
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
