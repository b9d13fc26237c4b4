/*
 * Encrypts text to Base64 and decrypts Base64 back to text with DES, using one key string as both
 * key and IV.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ITMSmobileApp.Models
{
    public class JALRIRO_DES
    {
        private byte[] Key { get; set; }


        public JALRIRO_DES(string keyValue)
        {
            // DES takes an 8-byte key, so the key string must yield exactly eight ASCII bytes or
            // assigning Key in CodeResult throws.
            this.Key = Encoding.ASCII.GetBytes(keyValue);
        }

        public string CodeResult(DesType type, string input)
        {
            var des = new DESCryptoServiceProvider()
            {
                Key = this.Key,
                IV = this.Key
            };
            var ms = new MemoryStream();

            var convertCodeResult = new
            {
                transform = type.Equals(DesType.Encrypt) ? des.CreateEncryptor() : des.CreateDecryptor(),
                data = type.Equals(DesType.Encrypt) ? Encoding.UTF8.GetBytes(input.ToCharArray()) : Convert.FromBase64String(input)
            };

            var cs = new CryptoStream(ms, convertCodeResult.transform, CryptoStreamMode.Write);
            var values = convertCodeResult.data;

            cs.Write(values, 0, values.Length);
            // FlushFinalBlock writes the padded last block; without it the output would lack its
            // final bytes.
            cs.FlushFinalBlock();

            if (type.Equals(DesType.Encrypt))
            {
                return Convert.ToBase64String(ms.ToArray());
            }
            else
            {
                // GetBuffer returns the stream's whole internal array, which can run past the
                // written length with zero bytes; removing NUL characters drops that tail.
                return Encoding.UTF8.GetString(ms.GetBuffer()).Replace("\0", "");
            }
        }
    }

    public enum DesType
    {
        Encrypt,
        Decrypt
    }
}
