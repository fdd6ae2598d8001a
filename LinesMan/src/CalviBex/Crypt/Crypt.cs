/*
 * Converts strings to Base64 text with TripleDES under the key and IV held in the two constants,
 * and back again. Encrypt and Decrypt mirror each other, so Decrypt only restores text that
 * Encrypt produced with the same constants. Both methods catch every exception and return an empty
 * string instead of throwing.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace CalviBex.Crypt
{
    /// <summary>
    /// 簡易暗号化
    /// 復号化には同じキーとIVが必要。
    /// </summary>
    public class Crypt
    {
        // 暗号キー（24バイト）
        private const String CKEY = "PLACEHOLDER_KEY_24BYTES!";
        // 初期化ベクタ（8バイト）
        private const String CVEC = "IV_PLCHD";

        /// <summary>
        /// TripleDESで暗号化し、Base64文字列で返す
        /// </summary>
        /// <param name="str">暗号化前の文字列</param>
        /// <returns>暗号化後の文字列（失敗時は空文字列）</returns>
        public static String Encrypt(String str)
        {
            try
            {
                // UTF-8でbyte配列に変換
                Byte[] src = System.Text.Encoding.UTF8.GetBytes(str);

                // 共通鍵暗号アルゴリズムを使ってテキストを暗号化するよ

                Byte[] key = System.Text.Encoding.UTF8.GetBytes(CKEY);
                // The constants are plain ASCII, so the key gives 24 bytes and the IV gives 8
                // bytes, which is one TripleDES block; lengths TripleDES rejects make
                // CreateEncryptor throw, and the catch turns that into "".
                Byte[] IV = System.Text.Encoding.UTF8.GetBytes(CVEC);

                // The provider defaults to CBC with PKCS7 padding, so output grows to whole 8-byte
                // blocks: a 6-byte input such as "123456" gives 8 bytes, which is 12 Base64
                // characters.
                TripleDESCryptoServiceProvider sa = new TripleDESCryptoServiceProvider();
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                CryptoStream cs = new CryptoStream(ms, sa.CreateEncryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(src, 0, src.Length);
                // Close flushes the final padded block; calling ms.ToArray before this would lose
                // it, and ToArray still works after the CryptoStream has closed the MemoryStream.
                cs.Close();

                // 暗号化されたテキスト
                Byte[] dst = ms.ToArray();
                ms.Close();

                // 暗号化後の文字列  
                return Convert.ToBase64String(dst);
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Base64文字列をTripleDESで復号化する
        /// </summary>
        /// <param name="str">暗号化された文字列</param>
        /// <returns>復号化後の文字列（失敗時は空文字列）</returns>
        public static String Decrypt(String str)
        {
            try
            {
                // 暗号化後のテキストをbyte配列に変換
                Byte[] src = System.Convert.FromBase64String(str);

                // 共通鍵暗号アルゴリズムを使ってテキストを復号化していく

                Byte[] key = System.Text.Encoding.UTF8.GetBytes(CKEY);
                Byte[] IV = System.Text.Encoding.UTF8.GetBytes(CVEC);

                TripleDESCryptoServiceProvider sa = new TripleDESCryptoServiceProvider();
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                CryptoStream cs = new CryptoStream(ms, sa.CreateDecryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(src, 0, src.Length);
                // The padding is checked and removed on Close, so a padding error, for example
                // from data made with other constants, lands in the catch.
                cs.Close();

                // 復号化されたテキスト
                Byte[] dst = ms.ToArray();
                ms.Close();

                return System.Text.Encoding.UTF8.GetString(dst);
            }
            catch (Exception ex)
            {
                return "";
            }
        }
    }
}
