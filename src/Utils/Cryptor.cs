/*
 * Hashes a string with SHA-256 over its UTF-8 bytes and returns the digest as hex text, reusing
 * one static provider for every call.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace EventUploader.Utils
{
    /// <summary>
    /// 暗号関連のユーティリティクラス
    /// </summary>
    public class Cryptor
    {
        /// <summary>
        /// SHA256ハッシュプロバイダのキャッシュ（ファイルオープン回数削減のため）
        /// </summary>
        private static readonly SHA256CryptoServiceProvider _DefaultSHA256Provider = new SHA256CryptoServiceProvider();

        /// <summary>
        /// SHA256暗号化文字列を返却する
        /// </summary>
        /// <param name="s">暗号化対象文字列</param>
        /// <returns>16進数文字列に変換したSHA256暗号化済み文字列</returns>
        public static string GenerateHash256(string s)
        {
            var bytes = Encoding.UTF8.GetBytes(s);
            // BitConverter gives pairs such as "AB-CD". Removing the dashes and lowering the case
            // yields 64 lowercase hex characters for the 32-byte digest.
            return BitConverter.ToString(_DefaultSHA256Provider.ComputeHash(bytes)).Replace("-", "").ToLower();
        }
    }
}
