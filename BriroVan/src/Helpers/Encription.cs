using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BriroVan.Helpers
{
    /// <summary>
    /// Cifra le credenziali salvate nelle Properties (AES; la chiave è derivata qui).
    /// </summary>
    public static class Encription
    {
        static readonly byte[] Key = new Rfc2898DeriveBytes("BriroVan.OneBooking.Credenziali",
            Encoding.UTF8.GetBytes("DorvaLin.Salt"), 1000).GetBytes(32);

        /// <summary>
        /// Gives Base64 of a random IV followed by the AES-CBC cipher text; "" stays "".
        /// </summary>
        public static string Encrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                aes.GenerateIV();
                using (var ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var bytes = Encoding.UTF8.GetBytes(text);
                        cs.Write(bytes, 0, bytes.Length);
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        /// <summary>
        /// The reverse of Encrypt; "" (a login saved without "Ricordami") stays "".
        /// </summary>
        public static string Decrypt(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            var data = Convert.FromBase64String(text);
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var cs = new CryptoStream(new MemoryStream(data, iv.Length, data.Length - iv.Length), aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(cs, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }
    }
}
