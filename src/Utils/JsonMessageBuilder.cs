/*
 * Turns a JSON file into the message body for upload. The constructor records the path and takes
 * the program name from settings and the version from the assembly wrapper. ToJsonMessage parses
 * the file, adds upld_name and upld_ver, keeps dev_id for logging, and serializes the result back
 * to text. Any failure while reading or changing the file becomes one JsonFileException.
 */
using System.IO;
using System.Collections.Generic;
using Codeplex.Data;
using EventUploader.Utils;
using EventUploader.Core;
using EventUploader.Exceptions;
using EventUploader.Const;
using EventUploader.Properties;

namespace EventUploader.Utils
{
    public class JsonMessageBuilder
    {
        /// <summary>
        /// 送信対象のファイルパス
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// 送信プログラム名
        /// </summary>
        public string ProgramName { get; set; }

        /// <summary>
        /// 送信プログラムのバージョン
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 送信したJsonメッセージに含まれているdev_id要素の値（デバッグログ用）
        /// </summary>
        public string Debug_dev_id { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="filename">送信対象のファイルパス</param>
        public JsonMessageBuilder(string filename)
        {
            Filename = filename;

            // 送付対象のファイルの情報を取得
            var asmw = AssemblyWrapper.Instance;
            ProgramName = Settings.Default.UploaderNameJson;
            Version = asmw.Version;
        }

        /// <summary>
        /// Javascript形式のJsonメッセージを作成して返却する
        /// </summary>
        /// <returns>Json形式文字列</returns>
        public string ToJsonMessage()
        {
            var jsonMessage = string.Empty;
            // A missing file, invalid JSON or a failed property write all reach the catch below,
            // so callers see only JsonFileException with CD_192.
            try
            {
                // JSONファイル読み取り
                dynamic source = DynamicJson.Parse(File.ReadAllText(Filename));

                // 送信対象としてマークアップ
                source.upld_name = ProgramName;

                // 送信プログラムのバージョンを書き込む
                source.upld_ver = Version;

                // デバッグ用にdev_idパラメータを抽出（ログ書き込み用なのでNGの場合は抑止して継続する）
                try
                {
                    // If dev_id is missing or cannot be cast to string, Debug_dev_id keeps its
                    // previous value and the message is still built.
                    Debug_dev_id = (string)source.dev_id;
                }
                catch (System.Exception)
                {
                }

                jsonMessage = source.ToString();
                // Runs after serializing so that escaped slashes in the output are restored.
                jsonMessage = FilterUnescape(jsonMessage);
            }
            catch (System.Exception ex)
            {
                SimpleLog.Instance.Error("JSONファイル[{0}]の読み取りに失敗しました。", Filename);
                SimpleLog.Instance.Write(ex);
                throw new JsonFileException(EExitCode.CD_192);
            }

            return jsonMessage;
        }

        /// <summary>
        /// ファイルからJsonメッセージを作成して返却する
        /// </summary>
        /// <param name="filename">送信対象のファイルパス</param>
        /// <returns>Json形式文字列</returns>
        public static string CreateJsonMessage(string filename)
        {
            // Convenience wrapper for a single file; the builder and its Debug_dev_id are
            // discarded afterwards.
            var builder = new JsonMessageBuilder(filename);
            return builder.ToJsonMessage();
        }

        /// <summary>
        /// Maps escaped sequences back to plain text; with "\\/" mapped to "/", a serialized "a\/b"
        /// becomes "a/b".
        /// </summary>
        private static readonly Dictionary<string, string> FILTER_DIC = new Dictionary<string, string>()
        {
            { "\\/", "/" },
        };

        private static string FilterUnescape(string json)
        {
            if (string.IsNullOrEmpty(json)) return json;

            var result = json;
            foreach (var pair in FILTER_DIC)
            {
                result = result.Replace(pair.Key, pair.Value);
            }
            return result;
        }
    }
}
