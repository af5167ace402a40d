using System.IO;
using System.Security.Cryptography;

namespace Pritelio.Application.Security
{
    /// <summary>
    /// Encrypts a dongle upgrade file with AES under a key derived from the password. The salt
    /// and IV go first in the file.
    /// </summary>
    public class HaspFileEncryption
    {
        private const int saltLength = 16;
        private const int iterations = 10000;

        private readonly string password;
        private readonly Stream stream;

        public HaspFileEncryption(string password, Stream stream)
        {
            this.password = password;
            this.stream = stream;
        }

        /// <summary>
        /// What is written to the returned stream is encrypted into the given stream, complete
        /// once the returned stream is closed.
        /// </summary>
        public Stream EncryptStream()
        {
            var salt = new byte[saltLength];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(salt);
            using (var aes = CreateAes(salt))
            {
                aes.GenerateIV();
                stream.Write(salt, 0, salt.Length);
                stream.Write(aes.IV, 0, aes.IV.Length);
                return new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write);
            }
        }

        public Stream DecryptStream()
        {
            var salt = ReadExactly(saltLength);
            using (var aes = CreateAes(salt))
            {
                aes.IV = ReadExactly(aes.BlockSize / 8);
                return new CryptoStream(stream, aes.CreateDecryptor(), CryptoStreamMode.Read);
            }
        }

        private Aes CreateAes(byte[] salt)
        {
            var aes = Aes.Create();
            using (var keyDerivation = new Rfc2898DeriveBytes(password, salt, iterations))
                aes.Key = keyDerivation.GetBytes(aes.KeySize / 8);
            return aes;
        }

        private byte[] ReadExactly(int length)
        {
            var buffer = new byte[length];
            var read = 0;
            int count;
            while (read < length && (count = stream.Read(buffer, read, length - read)) > 0)
                read += count;
            if (read < length)
                throw new CryptographicException();
            return buffer;
        }
    }
}
