/*
 * Hashes the UTF-8 bytes of a string with MD5 or SHA1 and returns the digest as lowercase hex, two
 * digits per byte, so 32 characters for MD5 and 40 for SHA1.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace GameServer
{
    public class Hash
    {
        public static string HashString<T>(T HashAlgo, string input) where T : HashAlgorithm
        {
            StringBuilder hashStringBuilder = new StringBuilder();

            byte[] hashedBytes = HashAlgo.ComputeHash(Encoding.UTF8.GetBytes(input));

            hashStringBuilder.Length = 0;

            for (int i = 0; i < hashedBytes.Length; i++)
            {
                hashStringBuilder.Append(hashedBytes[i].ToString("x2"));
            }

            return hashStringBuilder.ToString();

        }

        public static string md5(string input)
        {
            // The using block disposes the algorithm once the hex string is built.
            using (HashAlgorithm hashAlgo = MD5.Create())
            {
                return HashString(hashAlgo, input);
            }
        }

        public static string sha1(string input)
        {
            using (HashAlgorithm hashAlgo = SHA1.Create())
            {
                return HashString(hashAlgo, input);
            }
        }
    }
}
