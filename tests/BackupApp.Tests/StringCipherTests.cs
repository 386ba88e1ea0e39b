using BackupApp;
using Xunit;

namespace BackupApp.Tests
{
    public class StringCipherTests
    {
        /// <summary>
        /// user.txt holds each setting as Encrypt's output, and the next start reads it back with
        /// Decrypt. A first close encrypts the empty defaults, so "" must come back too.
        /// </summary>
        [Fact]
        public void DecryptReadsBackWhatEncryptWrote()
        {
            foreach (string setting in new[] { "/var/snap/nextcloud/common/data/user's files", "" })
            {
                string line = StringCipher.Encrypt(setting, "PASSPHRASE_PLACEHOLDER");
                Assert.Equal(setting, StringCipher.Decrypt(line, "PASSPHRASE_PLACEHOLDER"));
            }
        }
    }
}
