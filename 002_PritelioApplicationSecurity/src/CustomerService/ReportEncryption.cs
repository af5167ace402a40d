using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Pritelio.CustomerService.Reporting
{
    /// <summary>
    /// Encrypts reports with AES under the reporting key. The random IV goes first in the output.
    /// </summary>
    public static class ReportEncryption
    {
        /// <summary>
        /// Derived once per process from a fixed string, so every process gets the same 32-byte
        /// key, which makes AES use 256 bits.
        /// </summary>
        private static readonly byte[] key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("Pritelio.CustomerService.Reporting"));

        public static void EncryptToStream(MemoryStream source, Stream destination)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                // A new IV for each report, so the same report encrypts differently each time.
                aes.GenerateIV();
                destination.Write(aes.IV, 0, aes.IV.Length);
                // Disposing the CryptoStream writes the final padded block; the wrapper keeps
                // destination open after that.
                using (var crypto = new CryptoStream(new NonClosingStreamWrapper(destination), aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var content = source.ToArray();
                    crypto.Write(content, 0, content.Length);
                }
            }
        }

        public static void DecryptToStream(byte[] encrypted, Stream destination)
        {
            using (var aes = Aes.Create())
            {
                // One AES block: 128 / 8 = 16 bytes, the length EncryptToStream wrote first.
                var iv = new byte[aes.BlockSize / 8];
                // Shorter input throws the same exception type that bad padding raises below.
                if (encrypted.Length < iv.Length)
                    throw new CryptographicException();
                System.Array.Copy(encrypted, iv, iv.Length);
                using (var decryptor = aes.CreateDecryptor(key, iv))
                {
                    var plain = decryptor.TransformFinalBlock(encrypted, iv.Length, encrypted.Length - iv.Length);
                    destination.Write(plain, 0, plain.Length);
                }
            }
        }
    }
}
