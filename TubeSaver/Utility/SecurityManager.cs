/*
 * Encrypts and decrypts strings with DES, using a key and IV taken as ASCII text, and carries the
 * ciphertext as Base64. Each call builds a new provider, so the properties can change between
 * calls.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace TubeSaver.Utility
{
    /// <summary>  
    /// 加密解密  
    /// </summary>  
    public class SecurityManager
    {
        /// <summary>  
        /// 取得密码金钥  
        /// </summary>  
        public string KEY_64 { get; set; }

        /// <summary>  
        /// 取得初始化向量  
        /// </summary>  
        public string IV_64 { get; set; }

        /// <summary>  
        /// 构造函数  
        /// </summary>  
        public SecurityManager(string key_64, string iv_64)
        {
            KEY_64 = key_64;
            IV_64 = iv_64;
        }

        /// <summary>  
        /// 加密方法  
        /// </summary>  
        public string Encrypt(string data)
        {
            // DES needs exactly 8 key bytes and 8 IV bytes, so KEY_64 and IV_64 must each be 8
            // ASCII characters or CreateEncryptor throws.
            byte[] byKEY = System.Text.Encoding.ASCII.GetBytes(KEY_64);
            byte[] byIV = System.Text.Encoding.ASCII.GetBytes(IV_64);

            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            MemoryStream ms = new MemoryStream();
            CryptoStream cst = new CryptoStream(ms, cryptoProvider.CreateEncryptor(byKEY, byIV), CryptoStreamMode.Write);

            StreamWriter sw = new StreamWriter(cst);
            sw.Write(data);
            sw.Flush();
            // The writer is flushed first so all the text reaches the CryptoStream.
            // FlushFinalBlock then pads the data: 5 input bytes become one 8-byte block, and 8
            // bytes become 16.
            cst.FlushFinalBlock();
            sw.Flush();
            // GetBuffer can be longer than the data, so only ms.Length bytes are encoded; 8 bytes
            // give 12 Base64 characters.
            return Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);
        }

        /// <summary>  
        /// 解密方法  
        /// </summary>  
        public string Decrypt(string data)
        {
            byte[] byKEY = System.Text.Encoding.ASCII.GetBytes(KEY_64);
            byte[] byIV = System.Text.Encoding.ASCII.GetBytes(IV_64);

            byte[] byEnc;
            try
            {
                byEnc = Convert.FromBase64String(data);
            }
            catch
            {
                // Null or non-Base64 input gives null, but a wrong key or damaged ciphertext still
                // throws from ReadToEnd.
                return null;
            }

            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            MemoryStream ms = new MemoryStream(byEnc);
            CryptoStream cst = new CryptoStream(ms, cryptoProvider.CreateDecryptor(byKEY, byIV), CryptoStreamMode.Read);
            StreamReader sr = new StreamReader(cst);
            return sr.ReadToEnd();
        }
    }
}
