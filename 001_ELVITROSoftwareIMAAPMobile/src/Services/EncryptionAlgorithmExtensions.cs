/*
 * Provides string extension methods that hash text into lowercase hex, and that encrypt or decrypt
 * text with either AES or TripleDES using keys built into the class. Encrypt and Decrypt pick the
 * private routine from the EncryptionType value. Each encrypt routine returns Base64 text that
 * only the decrypt routine of the same algorithm can read back. AES derives its key and IV from a
 * password and salt through Rfc2898DeriveBytes and works on UTF-16 text, while TripleDES hashes
 * its key string with MD5 and works on UTF-8 text. The AES routines and ComputeHash turn failures
 * into an empty string, but the TripleDES routines let exceptions reach the caller.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ELVITRO.Software.IMAAPMobile.Services
{
    public static class EncryptionAlgorithmExtensions
    {
        #region member variables
        /// <summary>
        /// Only the InternalKey property reads this value; no routine in this class uses it.
        /// </summary>
        private static readonly string _internalKey = "<INTERNAL_KEY>";

        public static string InternalKey
        {
            get { return _internalKey; }
        }
        #endregion

        #region enum
        public enum eHashType
        {
            HMACMD5,
            HMACSHA1,
            HMACSHA256,
            HMACSHA384,
            HMACSHA512,
            MD5,
            SHA1,
            SHA256,
            SHA384,
            SHA512
        }

        public enum EncryptionType
        { 
            TDES,
            AES
        }

        #endregion
        
        /// <summary>
        /// Hashes the UTF-8 bytes of input and writes each byte as two lowercase hex digits, so a
        /// byte 0x0A becomes "0a" and a 32-byte SHA256 result becomes a 64-character string. Any
        /// exception, such as the one a null input raises in Encoding.UTF8.GetBytes, yields an
        /// empty string instead of propagating.
        /// </summary>
        public static string ComputeHash(this string input, EncryptionAlgorithmExtensions.eHashType hashType)
        {
            try
            {
                byte[] data = GetHash(input, hashType);
                StringBuilder sBuilder = new StringBuilder();
                for (int i = 0; i < data.Length; i++)
                {
                    sBuilder.Append(data[i].ToString("x2"));
                }

                return sBuilder.ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Any value other than TDES, including AES, goes to the AES routine. Text must be
        /// decrypted with the same type it was encrypted with, because the two routines use
        /// different keys and different text encodings.
        /// </summary>
        public static string Decrypt(this string input, EncryptionAlgorithmExtensions.EncryptionType type)
        {
            return type == EncryptionAlgorithmExtensions.EncryptionType.TDES ?
                TdesDecryption(input) : AesDecryption(input);
        }

        public static string Encrypt(this string input, EncryptionAlgorithmExtensions.EncryptionType type)
        {
            return type ==  EncryptionAlgorithmExtensions.EncryptionType.TDES?
                TdesEncryption(input) : AesEncryption(input);
        }

        #region private 
        /// <summary>
        /// Returns the digest from the algorithm that hash selects. A value outside the enum
        /// matches no case and falls through to return the raw UTF-8 bytes, so ComputeHash then
        /// hex-encodes the input itself.
        /// </summary>
        private static byte[] GetHash(string input, EncryptionAlgorithmExtensions.eHashType hash)
        {
            byte[] data = Encoding.UTF8.GetBytes(input);

            switch (hash)
            {
                case EncryptionAlgorithmExtensions.eHashType.HMACMD5:
                    return new HMACMD5().ComputeHash(data);
                case EncryptionAlgorithmExtensions.eHashType.HMACSHA1:
                    return new HMACSHA1().ComputeHash(data);
                case EncryptionAlgorithmExtensions.eHashType.HMACSHA256:
                    return new HMACSHA256().ComputeHash(data);
                case EncryptionAlgorithmExtensions.eHashType.HMACSHA384:
                    return new HMACSHA384().ComputeHash(data);
                case EncryptionAlgorithmExtensions.eHashType.HMACSHA512:
                    return new HMACSHA512().ComputeHash(data);
                case EncryptionAlgorithmExtensions.eHashType.MD5:
                    return MD5.Create().ComputeHash(data);
                case EncryptionAlgorithmExtensions.eHashType.SHA1:
                    return SHA1.Create().ComputeHash(data);
                case EncryptionAlgorithmExtensions.eHashType.SHA256:
                    return SHA256.Create().ComputeHash(data);
                case EncryptionAlgorithmExtensions.eHashType.SHA384:
                    return SHA384.Create().ComputeHash(data);
                case EncryptionAlgorithmExtensions.eHashType.SHA512:
                    return SHA512.Create().ComputeHash(data);
            }
            return data;
        }

        /// <summary>
        /// Reverses AesEncryption: it Base64-decodes the input, rebuilds the same key and IV from
        /// the same password and salt, decrypts, and reads the bytes back as UTF-16 text. Bad
        /// Base64, a mismatched key or broken padding all land in the catch and return an empty
        /// string.
        /// </summary>
        private static string AesDecryption(string input)
        {
            try
            {
                string mKey = "<AES_PASSWORD>";

                //Save the incoming string in a byte array
                byte[] cipherBytes = Convert.FromBase64String(input);

                using (Aes encryptor = Aes.Create())
                {
                    //2 factors - the password and the salt
                    byte[] SaltMain = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                    // The key and IV come from one derivation stream: the first 32 bytes form the
                    // AES-256 key and the next 16 form the IV. These calls must stay in this order
                    // and match AesEncryption exactly, or decryption fails.
                    Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(mKey, SaltMain);
                    encryptor.Key = pdb.GetBytes(32); //get the 32 bytes for our bits
                    encryptor.IV = pdb.GetBytes(16);


                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(cipherBytes, 0, cipherBytes.Length);
                            // Disposing the CryptoStream flushes the final padded block into ms
                            // before ToArray reads it. MemoryStream.ToArray still works after the
                            // stream has been closed.
                            cs.Dispose();

                        }
                        // This must be Encoding.Unicode (UTF-16) to match the encoding
                        // AesEncryption used for the plaintext.
                        input = Encoding.Unicode.GetString(ms.ToArray());
                    }
                }

                return input;
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Encodes input as UTF-16, at two bytes per char, encrypts it with the derived key and IV,
        /// and returns Base64. For example, 4 characters give 8 bytes, which the default PKCS7
        /// padding rounds up to one 16-byte block, or 24 Base64 characters.
        /// </summary>
        private static string AesEncryption(string input)
        {
            try
            {
                string mKey = "<AES_PASSWORD>";
                
                //Save the incoming string in a byte array
                byte[] clearBytes = Encoding.Unicode.GetBytes(input);

                using (Aes encryptor = Aes.Create())
                {
                    //2 factors - the password and the salt
                    byte[] SaltMain = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                    Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(mKey, SaltMain);
                    encryptor.Key = pdb.GetBytes(32); //get the 32 bytes for our bits
                    encryptor.IV = pdb.GetBytes(16);


                    //Create a new MemoryStream object to contain the encrypted bytes
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(clearBytes, 0, clearBytes.Length);
                            // As in AesDecryption, disposing first flushes the last block into ms
                            // before it is read.
                            cs.Dispose();

                        }
                        input = Convert.ToBase64String(ms.ToArray());
                    }
                }

                return input;


            }
            catch (Exception ex)
            {
                
                return string.Empty;
            }
        }

        /// <summary>
        /// Base64-decodes input and decrypts it with TripleDES in CBC mode with PKCS7 padding,
        /// returning UTF-8 text. There is no catch, so invalid Base64 (thrown before the try) or a
        /// wrong key or padding raises to the caller; the finally only releases des and md5.
        /// </summary>
        private static string TdesDecryption(string input)
        {
            byte[] bytes;
            UTF8Encoding utf8 = new UTF8Encoding();
            string Key = "<TDES_KEY>";
            string Iv = "<TDESIV>";

            // The IV bytes come straight from the UTF-8 string, so it must encode to exactly 8
            // bytes, the TripleDES block size, or the IV setter throws.
            byte[] ivdata = utf8.GetBytes(Iv);

            MD5 md5 = MD5.Create();
            byte[] hashedKey = md5.ComputeHash(utf8.GetBytes(Key));

            // The 16-byte MD5 digest fills the first 16 bytes of a 24-byte buffer, which is the
            // length assigned as the TripleDES key.
            byte[] realKey = new byte[24];
            Array.Copy(hashedKey, realKey, 16);

            TripleDES des = TripleDES.Create();
            des.Key = realKey;
            des.IV = ivdata;
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.PKCS7;

            byte[] data = Convert.FromBase64String(input);
            try
            {
                bytes = des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
            }
            finally
            {
                des.Dispose();
                md5.Dispose();
            }

            return utf8.GetString(bytes);
        }

        /// <summary>
        /// Mirrors TdesDecryption with the same key and IV setup: the UTF-8 bytes are encrypted in
        /// one TransformFinalBlock call and returned as Base64. PKCS7 pads to 8-byte blocks, so a
        /// 5-byte input gives 8 bytes (12 Base64 characters), and an 8-byte input gives 16 bytes
        /// because a full padding block is added.
        /// </summary>
        private static string TdesEncryption(string input)
        {
            byte[] bytes;
            UTF8Encoding utf8 = new UTF8Encoding();
            string Key = "<TDES_KEY>";
            string Iv = "<TDESIV>";

            byte[] ivdata = utf8.GetBytes(Iv);

            MD5 md5 = MD5.Create();
            byte[] hashedKey = md5.ComputeHash(utf8.GetBytes(Key));

            byte[] realKey = new byte[24];
            Array.Copy(hashedKey, realKey, 16);

            TripleDES des = TripleDES.Create();
            des.Key = realKey;
            des.IV = ivdata;
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.PKCS7;

            byte[] data = utf8.GetBytes(input);
            try
            {
                bytes = des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
            }
            finally
            {
                des.Dispose();
                md5.Dispose();
            }

            return Convert.ToBase64String(bytes);
        }

        #endregion
    }
}
