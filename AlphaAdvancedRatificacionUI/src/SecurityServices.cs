/*
 * Encrypts and decrypts strings with Rijndael. The key and IV are both taken from a
 * PasswordDeriveBytes stream built from a password and a fixed salt. Set encodes the text as
 * UTF-16, encrypts it and returns Base64, and UnSet reverses those steps. Both sides need the same
 * password and bit size, because the bit size fixes how many derived bytes form the key and
 * therefore which bytes follow as the IV.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Alpha.Advanced.Ratificacion.UI
{
    internal static class SecurityServices
    {
        /// <summary>
        /// Uses Rijndael's default CBC mode with PKCS7 padding. Closing the CryptoStream writes the
        /// final padded block into ms, which is why Close comes before ToArray.
        /// </summary>
        private static byte[] Segurizar(byte[] clearData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearData, 0, clearData.Length);
            cs.Close();
            return ms.ToArray();
        }

        public static string Set(string Data, string Password, int Bits)
        {
            byte[] ArregloDatos = System.Text.Encoding.Unicode.GetBytes(Data);
            PasswordDeriveBytes Derivar = new PasswordDeriveBytes(Password,
                System.Text.Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));

            // Key and IV come from consecutive output of one derivation: 16, 24 or 32 key bytes,
            // then the next 16 as IV. Any other Bits value returns the number as text, e.g. 64
            // gives "64" with nothing encrypted.
            if (Bits == 128)
            { return Convert.ToBase64String(Segurizar(ArregloDatos, Derivar.GetBytes(16), Derivar.GetBytes(16))); }
            if (Bits == 192)
            { return Convert.ToBase64String(Segurizar(ArregloDatos, Derivar.GetBytes(24), Derivar.GetBytes(16))); }
            if (Bits == 256)
            { return Convert.ToBase64String(Segurizar(ArregloDatos, Derivar.GetBytes(32), Derivar.GetBytes(16))); }
            return Bits.ToString();
        }

        /// <summary>
        /// Padding is checked and removed when the stream is closed, so a wrong password or damaged
        /// data usually throws at cs.Close() rather than at Write.
        /// </summary>
        private static byte[] DesSegurizar(byte[] cipherData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael Alg = Rijndael.Create();
            Alg.Key = Key;
            Alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, Alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            cs.Close();
            return ms.ToArray();
        }
        public static string UnSet(string Data, string Password, int Bits) {
            try
            {
                // Data that is not valid Base64 throws a FormatException here, before any
                // decryption.
                byte[] ArregloDatos = Convert.FromBase64String(Data);
                PasswordDeriveBytes Derivar = new PasswordDeriveBytes(Password,
                   System.Text.Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));
                if (Bits == 128)
                {
                    byte[] dato = DesSegurizar(ArregloDatos, Derivar.GetBytes(16), Derivar.GetBytes(16));
                    return System.Text.Encoding.Unicode.GetString(dato);
                }
                if (Bits == 192)
                {
                    byte[] dato = DesSegurizar(ArregloDatos, Derivar.GetBytes(24), Derivar.GetBytes(16));
                    return System.Text.Encoding.Unicode.GetString(dato);
                }
                if (Bits == 256)
                {
                    byte[] dato = DesSegurizar(ArregloDatos, Derivar.GetBytes(32), Derivar.GetBytes(16));
                    return System.Text.Encoding.Unicode.GetString(dato);
                }
                // As in Set, an unsupported bit size returns the number as text instead of
                // decrypted data.
                return Bits.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        
        }
    }
}
