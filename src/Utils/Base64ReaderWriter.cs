/*
 * Converts text to and from Base64 files and strings, using UTF-8 as the byte encoding in both
 * directions. ReadAll and DecodeToString decode, while Write and the Encode overloads encode.
 */
using System;
using System.IO;
using System.Text;

namespace EventUploader.Utils
{
    /// <summary>
    /// Base64形式のファイルを読み込みUTF8に変換する機能
    /// </summary>
    public class Base64ReaderWriter
    {
        const Int32 BUFFER_SIZE = 1024;

        /// <summary>
        /// 全行を読み込み、Base64からstring型に変換して返却する。
        /// </summary>
        /// <param name="filename">ファイルパス</param>
        /// <returns>Base64デコードした文字列</returns>
        public static string ReadAll(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                // A null or empty path is refused before any file access.
                throw new ArgumentNullException();
            }

            // Lines are joined again with newlines. The Base64 decoder skips whitespace, so a
            // value wrapped over several lines decodes as one.
            var lines = File.ReadLines(filename);
            var builder = new StringBuilder();
            foreach(var line in lines)
            {
                builder.AppendLine(line);
            }
            return DecodeToString(builder.ToString());
        }

        public static void Write(string text, string filename)
        {
            var str = string.Empty;
            // Null text is written as an empty file, because empty input encodes to an empty
            // string.
            if(!string.IsNullOrEmpty(text))
            {
                str = text;
            }
            var encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
            File.WriteAllText(filename, encoded);
        }

        public static string DecodeToString(string encoded)
        {
            string result = string.Empty;
            if (string.IsNullOrEmpty(encoded))
            {
                return result;
            }

            // Input that is not valid Base64 throws FormatException here.
            var bytes = Convert.FromBase64String(encoded);
            result = Encoding.UTF8.GetString(bytes);

            return result;
        }

        public static string Encode(byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }

        public static string Encode(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            return Encode(bytes);
        }
    }
}
