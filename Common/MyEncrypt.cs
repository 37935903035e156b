using System.Security.Cryptography;
using System.Text;

namespace Common
{
    public static class MyEncrypt
    {
        /// <summary>
        /// Lower-case hex SHA1 of the UTF-8 text, as User.password stores it.
        /// </summary>
        public static string EncryptToSHA1(string text)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
