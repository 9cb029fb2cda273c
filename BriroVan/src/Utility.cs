/*
 * Provides string helpers: a SHA-256 digest of UTF-8 text written as lowercase hex, and a
 * regular-expression check for email addresses.
 */
using Shiny;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriroVan
{
    public class Utility
    {
        private static readonly SHA256 hashAlgorithm = SHA256.Create();

        public static string GetHash(string input)
        {
            byte[] hashBytes = hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(input));
            var sb = new StringBuilder();
            for (int i = 0; i < hashBytes.Length; i++)
            {
                // Two hex digits per byte, so the 32-byte digest yields 64 characters.
                sb.Append(hashBytes[i].ToString("x2"));
            }
            return sb.ToString();
        }
        public static bool isEmail(string email)
        {
            if (email == null) return false;

            string expression = @"^([a-zA-Z0-9_\-\.]+)@([a-zA-Z0-9_\-\.]+)\.([a-zA-Z]{2,5})$";
            return Regex.IsMatch(email, expression);
        }

    }
}
