using System.Security.Cryptography;
using System.Text;

namespace ASP.Deperson.Logic.Helpers
{
    /// <summary>
    /// Hash helper
    /// </summary>
    public class HashHelper
    {
        /// <summary>
        /// Hash algoritmus alapján a paraméterül kapott érték titkosítása visszafejthetlen kódrá
        /// </summary>
        /// <param name="origValue">eredeti érték</param>
        /// <returns>string: visszafejthetlen kód</returns>
        public static string CreateHash(string origValue)
        {
            // The text is hashed as UTF-8, so the same text gives the same code on every platform;
            // a null origValue makes GetBytes throw.
            byte[] data = System.Text.Encoding.UTF8.GetBytes(origValue);
            SHA256Managed sha = new SHA256Managed();
            string hash = "";

            foreach (byte b in sha.ComputeHash(data))
            {
                // Each byte becomes two lowercase hex digits, so the result is always 64
                // characters, for example 0x0A gives "0a".
                hash += string.Format("{0:x2}", b);
            }
            return hash;
        }
    }
}
