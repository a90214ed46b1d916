/*
 * Hashes text or bytes with MD5 into hex strings, and encrypts or decrypts with AES in CBC mode
 * with PKCS7 padding, taking the key and IV as UTF-8 strings. The string AES pair wraps the byte
 * logic with UTF-8 and Base64 conversions, so AESDecrypt(string) reverses AESEncrypt(string) when
 * given the same key and IV. Every AES method catches any exception, logs it through
 * Other.OutputException and returns null, so callers must treat null as failure instead of
 * expecting a throw.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace DalteZo.Service.Method
{
    /// <summary>
    /// All members are static and each call builds its own hash or cipher objects, so no state is
    /// shared between calls.
    /// </summary>
    public class Cryptography
    {
        #region MD5

        /// <summary>
        /// 计算文本MD5值
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        public static string MD5(string Text, byte Type)
        {
            // Null or empty text yields null before any hashing, so this overload never returns a
            // hash of the empty string.
            if (string.IsNullOrEmpty(Text)) return null;
            MD5CryptoServiceProvider MD5 = new MD5CryptoServiceProvider();
            byte[] data = MD5.ComputeHash(Encoding.UTF8.GetBytes(Text));
            MD5.Dispose();
            StringBuilder Builder = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                // Each of the 16 hash bytes becomes two lowercase hex digits, so byte 0x0A becomes
                // "0a" and the full string is 32 characters.
                Builder.Append(data[i].ToString("x2"));
            }

            // Type picks the output form: 1 is uppercase 32 characters, 2 is lowercase 32
            // characters, 3 and 4 are the same cases cut to 16 characters, and any other value
            // returns null.
            switch (Type)
            {
                case 1:
                    return Builder.ToString().ToUpper();
                case 2:
                    return Builder.ToString().ToLower();
                case 3:
                    // Substring(8, 16) keeps characters 8 through 23 of the 32, dropping the first
                    // and last eight characters, which leaves the hex of the middle eight hash
                    // bytes.
                    return Builder.ToString().ToUpper().Substring(8, 16);
                case 4:
                    return Builder.ToString().ToLower().Substring(8, 16);
                default:
                    return null;
            }
        }

        /// <summary>
        /// 计算二进制数据MD5值
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        public static string MD5(byte[] Data, byte Type)
        {
            // Only null is rejected; an empty array is hashed normally, unlike the empty-string
            // case of the text overload.
            if (Data == null) return null;
            MD5CryptoServiceProvider MD5 = new MD5CryptoServiceProvider();
            byte[] data = MD5.ComputeHash(Data);
            MD5.Dispose();
            StringBuilder Builder = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                Builder.Append(data[i].ToString("x2"));
            }

            switch (Type)
            {
                case 1:
                    return Builder.ToString().ToUpper();
                case 2:
                    return Builder.ToString().ToLower();
                case 3:
                    return Builder.ToString().ToUpper().Substring(8, 16);
                case 4:
                    return Builder.ToString().ToLower().Substring(8, 16);
                default:
                    return null;
            }
        }
        #endregion

        #region AES
        /// <summary>
        /// AES加密
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="Key"></param>
        /// <param name="IV"></param>
        /// <returns></returns>
        public static string AESEncrypt(string Text, string Key, string IV)
        {
            try
            {
                // The key and IV are the UTF-8 bytes of the strings, so byte count matters and not
                // character count: the key must come to 16, 24 or 32 bytes and the IV to 16, or
                // the setter throws and the catch returns null.
                RijndaelManaged Rijndael = new RijndaelManaged
                {
                    Key = Encoding.UTF8.GetBytes(Key),
                    IV = Encoding.UTF8.GetBytes(IV),
                    Mode = CipherMode.CBC,
                    Padding = PaddingMode.PKCS7
                };
                byte[] Data = Encoding.UTF8.GetBytes(Text);
                ICryptoTransform Transform = Rijndael.CreateEncryptor();
                // PKCS7 always adds padding, so the output is the input length rounded up to the
                // next multiple of 16: 5 bytes give 16, and exactly 16 bytes give 32.
                byte[] DataResult = Transform.TransformFinalBlock(Data, 0, Data.Length);
                Transform.Dispose();
                // One 16-byte block encodes to 24 Base64 characters; AESDecrypt(string) expects
                // input in this form.
                return Convert.ToBase64String(DataResult, 0, DataResult.Length);
            }
            catch (Exception Exception)
            {
                Other.OutputException(Exception);
                return null;
            }
        }

        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="Key"></param>
        /// <param name="IV"></param>
        /// <returns></returns>
        public static string AESDecrypt(string Text, string Key, string IV)
        {
            try
            {
                RijndaelManaged Rijndael = new RijndaelManaged
                {
                    Key = Encoding.UTF8.GetBytes(Key),
                    IV = Encoding.UTF8.GetBytes(IV),
                    Mode = CipherMode.CBC,
                    Padding = PaddingMode.PKCS7
                };
                // Input that is not valid Base64 throws FormatException here, and the catch turns
                // it into null.
                byte[] Data = Convert.FromBase64String(Text);
                ICryptoTransform Transform = Rijndael.CreateDecryptor();
                // A wrong key or IV, or ciphertext that is not a whole number of blocks, usually
                // fails here in the padding or length check and also ends in null.
                byte[] DataResult = Transform.TransformFinalBlock(Data, 0, Data.Length);
                Transform.Dispose();
                return Encoding.UTF8.GetString(DataResult);
            }
            catch (Exception Exception)
            {
                Other.OutputException(Exception);
                return null;
            }
        }

        /// <summary>
        /// AES加密
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="Key"></param>
        /// <param name="IV"></param>
        /// <returns></returns>
        public static byte[] AESEncrypt(byte[] Data, string Key, string IV)
        {
            try
            {
                RijndaelManaged Rijndael = new RijndaelManaged
                {
                    Key = Encoding.UTF8.GetBytes(Key),
                    IV = Encoding.UTF8.GetBytes(IV),
                    Mode = CipherMode.CBC,
                    Padding = PaddingMode.PKCS7
                };
                ICryptoTransform Transform = Rijndael.CreateEncryptor();
                // A null Data fails at Data.Length and is logged and returned as null, like any
                // other failure.
                byte[] DataResult = Transform.TransformFinalBlock(Data, 0, Data.Length);
                Transform.Dispose();
                return DataResult;
            }
            catch (Exception Exception)
            {
                Other.OutputException(Exception);
                return null;
            }
        }

        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="Key"></param>
        /// <param name="IV"></param>
        /// <returns></returns>
        public static byte[] AESDecrypt(byte[] Data, string Key, string IV)
        {
            try
            {
                RijndaelManaged Rijndael = new RijndaelManaged
                {
                    Key = Encoding.UTF8.GetBytes(Key),
                    IV = Encoding.UTF8.GetBytes(IV),
                    Mode = CipherMode.CBC,
                    Padding = PaddingMode.PKCS7
                };
                ICryptoTransform Transform = Rijndael.CreateDecryptor();
                byte[] DataResult = Transform.TransformFinalBlock(Data, 0, Data.Length);
                Transform.Dispose();
                return DataResult;
            }
            catch (Exception Exception)
            {
                Other.OutputException(Exception);
                return null;
            }
        }
        #endregion
    }
}
