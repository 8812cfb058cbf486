/*
 * Holds the agent settings, which are stored as Base64-encoded JSON and mapped through
 * DataContractJsonSerializer. Load decodes the file text with Base64ReaderWriter, parses it into a
 * new instance and remembers the path. Each load failure is logged and rethrown as a
 * ConfigFileException carrying its own exit code. Save runs the reverse path (serialize,
 * Base64-encode, write), but only when IsDebug is true; the parameterless Save reuses the
 * remembered path. Only members marked DataMember pass through the JSON, so Filename and IsDebug
 * never come from the file.
 */
using System;
using System.Linq;
using System.Text;

using EventUploader.Core;
using EventUploader.Exceptions;
using EventUploader.Const;
using EventUploader.Utils;

using System.Xml.Serialization;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

using System.IO;
using System.IO.Compression;

namespace EventUploader.Config
{
    /// <summary>
    /// エージェント生成設定ファイル(config.ini)の値を格納したJSONのクラス
    ///
    /// {
    ///  "device_id" : "xxxxx",
    ///  "mac_address" : "xxxxxxx",
    ///  "proxy_host" : "proxy.example.com",
    ///  "proxy_port" : "80",
    ///  "proxy_user" : "user_id",
    ///  "proxy_password" : "password"
    /// }
    ///
    /// </summary>
   [DataContract]
    public class AgentConfig
    {
        /// <summary>
        /// ファイル名.
        /// </summary>
        public string Filename
        {
            get;
            // Filename is not a DataMember, so the JSON never sets it; only Load and Save assign
            // it.
            private set;
        }

        /// <summary>
        /// NASの機器ID
        /// </summary>
        [DataMember(Name = "device_id")]
        public string DeviceId { get; set; }

        /// <summary>
        /// NASの代表MACアドレス
        /// </summary>
        [DataMember(Name = "mac_address")]
        public string MacAddress { get; set; }

        /// <summary>
        /// プロキシホスト名
        /// </summary>
        [DataMember(Name = "proxy_host")]
        public string ProxyHost { get; set; }

        /// <summary>
        /// プロキシポート番号（文字列）
        /// </summary>
        [DataMember(Name = "proxy_port")]
        public string ProxyPortStr { get; set; }

        /// <summary>
        /// プロキシポート番号（数値）
        /// </summary>
        public int ProxyPort
        {
            get
            {
                int result;

                // A null, empty or non-numeric ProxyPortStr falls back to port 80: "8080" gives
                // 8080, while "abc" or a missing proxy_port gives 80.
                if (!int.TryParse(this.ProxyPortStr, out result))
                {
                    // デフォルト値はポート80番
                    return 80;
                }

                return result;
            }
        }

        /// <summary>
        /// プロキシ認証 ユーザーID
        /// </summary>
        [DataMember(Name = "proxy_user")]
        public string ProxyUser { get; set; }

        /// <summary>
        /// プロキシ認証 パスワード
        /// </summary>
        [DataMember(Name = "proxy_password")]
        public string ProxyPassword { get; set; }

        /// <summary>
        /// Debugモードフラグ
        /// </summary>
        public bool IsDebug { get; set; }


        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public AgentConfig()
        {
            // DataContractJsonSerializer creates instances without running this constructor.
            // IsDebug is not a DataMember, so a loaded config keeps the bool default false until a
            // caller sets it, and Save refuses to run.
            IsDebug = false;
        }


        /// <summary>
        /// 指定したファイルを読み込みます。
        /// </summary>
        /// <param name="filename">ファイル名.</param>
        public static AgentConfig Load(string filename)
        {
            AgentConfig result = null;

            try
            {
                // エージェント生成設定ファイル(Base64エンコード)を読み込みデコード
                string def_str = Base64ReaderWriter.ReadAll(filename);

                // JSONパース
                using (MemoryStream st = new MemoryStream(Encoding.Unicode.GetBytes(def_str)))
                {
                    var serializer = new DataContractJsonSerializer(typeof(AgentConfig));
                    // ReadObject fills only the DataMember properties, matching JSON keys by their
                    // Name values such as "device_id".
                    result = (AgentConfig)serializer.ReadObject(st);
                }

            }
            catch (FormatException formatExcep)
            {
                // A FormatException is reported as a failure to decode the Base64 text and mapped
                // to CD_33.
                SimpleLog.Instance.Error("エージェント生成設定ファイル[{0}]のデコードに失敗しました。", filename);
                SimpleLog.Instance.Write(formatExcep);
                throw new ConfigFileException(EExitCode.CD_33);
            }
            catch (SerializationException serEx)
            {
                // The text decoded but was not JSON matching this contract, so the code is CD_34.
                SimpleLog.Instance.Error("エージェント生成設定ファイル[{0}]をJSON形式で読取に失敗しました。", filename);
                SimpleLog.Instance.Write(serEx);
                throw new ConfigFileException(EExitCode.CD_34);                
            }
            catch (Exception ex)
            {
                // Every remaining exception becomes CD_32. This catch must stay after the two
                // specific ones, or it would take their cases.
                SimpleLog.Instance.Error("エージェント生成設定ファイル[{0}]の読み取りに失敗しました。", filename);
                SimpleLog.Instance.Write(ex);
                throw new ConfigFileException(EExitCode.CD_32);                
            }

            // ファイルの位置を保持する
            result.Filename = filename;
            // Every failure path above throws, so reaching this point means the parse succeeded
            // and Filename now holds the source path for the parameterless Save.
            return result;
        }

        /// <summary>
        /// 指定したファイルに保存をします。
        /// </summary>
        /// <param name="filename">ファイル名.</param>
        public void Save(string filename)
        {
            // The debug check comes first, so outside debug mode even a null filename yields
            // NotImplementedException.
            if (!this.IsDebug)
            {
                throw new NotImplementedException("テスト用の機能のため、本番用には実装されていません。");
            }
            if (string.IsNullOrEmpty(filename))
            {
                // Null and empty names both raise ArgumentNullException, without a parameter name.
                throw new ArgumentNullException();
            }

            byte[] jsonBytes = null;

            // JSONシリアライズ
            using (MemoryStream st = new MemoryStream())
            {
                var serializer = new DataContractJsonSerializer(typeof(AgentConfig));
                serializer.WriteObject(st, this);
                // ToArray copies the serialized JSON bytes out of the stream before it is
                // disposed.
                jsonBytes = st.ToArray();

            }

            // JSON文字列にシリアライズされたデータをbase64エンコードされたデータに変換する。
            string base64str = Base64ReaderWriter.Encode(jsonBytes);

            // エージェント設定ファイルに保存
            File.WriteAllText(filename, base64str);

            // ファイルの位置を保持する
            this.Filename = filename;
        }

        /// <summary>
        /// 今のファイルに保存をします。
        /// </summary>
        public void Save()
        {
            // Uses the path from the last Load or Save. An instance that was never loaded or saved
            // has a null Filename, so Save(string) throws: NotImplementedException outside debug
            // mode, ArgumentNullException inside it.
            this.Save(this.Filename);
        }

        /// <summary>
        /// エージェント生成設定ファイルの内容を文字列にして返す。
        /// </summary>
        /// <returns>エージェント生成設定ファイルの内容</returns>
        public override string ToString()
        {
            // Produces the multi-line block that ContextFactory logs at Debug level after loading.
            return string.Format(
                                "\r\n" +
                                "    -----------------------------------\r\n" +
                                "    NASの機器ID         ：[{0}]\r\n" +
                                "    NASの代表MACアドレス ：[{1}]\r\n" +
                                "    Proxy設定\r\n" +
                                "        ホスト名        ：[{2}]\r\n" +
                                "        ポート番号      ：[{3}]\r\n" +
                                "        ユーザーID      ：[{4}]\r\n" +
                                "        パスワード      ：[{5}]\r\n" +
                                "    -----------------------------------",
                                this.DeviceId,
                                this.MacAddress,
                                this.ProxyHost,
                                this.ProxyPortStr,
                                this.ProxyUser,
                                this.ProxyUser);
        }
    }
}
