/*
 * Holds the uploader settings kept as XML and handled with XmlSerializer. The IoT hub host and the
 * SAS are stored Base64-encoded in the Raw elements. Load decodes them into the plain properties,
 * and Save encodes the plain properties back before serializing, so callers work only with the
 * plain values. The auth host is copied unchanged in both directions. Filename records the last
 * path loaded or saved, so the parameterless Save writes back to it.
 */
using System;
using EventUploader.Core;
using EventUploader.Exceptions;
using EventUploader.Const;
using EventUploader.Utils;

using System.Xml;
using System.Xml.Serialization;

using System.IO;
using System.IO.Compression;

namespace EventUploader.Config
{
    /// <summary>
    /// アップローダー独自設定を格納したXMLのクラス
    /// </summary>
    /// <code>
    /// path/to/UploaderConfig.xml
    /// ＜UploaderConfig＞
    ///     ＜iothub_host＞XXXXXXXXXXXXXXXXXXX＜／iothub_host＞
    ///     ＜shared_access_signature＞XXXXXXXXXXXXXXXXXXXXXXXXXXXX＜／shared_access_signature＞
    /// ＜／UploaderConfig＞
    /// </code>
    [XmlRoot("UploaderConfig")]
    public class UploaderConfig
    {
        /// <summary>
        /// ファイル名.
        /// </summary>
        [XmlIgnore]
        public string Filename { get; set; }

        /// <summary>
        /// IoT HUBのホスト名(Base64文字列)
        /// </summary>
        [XmlElement("iothub_host")]
        public string IotHubHostRaw { get; set; }

        /// <summary>
        /// IoT HUBのホスト名(URL)
        /// </summary>
        [XmlIgnore]
        public string IotHubHost { get; set; }

        /// <summary>
        /// IoT HUBのSAS(Base64文字列)
        /// </summary>
        [XmlElement("shared_access_signature")]
        public string SasRaw { get; set; }

        /// <summary>
        /// IoT HUBのSAS(正体)
        /// </summary>
        [XmlIgnore]
        public string Sas { get; set; }

        /// <summary>
        /// 認証サーバーのホスト名
        /// </summary>
        [XmlElement("auth_host")]
        public string AuthHostRaw { get; set; }

        /// <summary>
        /// 認証サーバーのホスト名
        /// </summary>
        [XmlIgnore]
        public string AuthHost { get; set; }

        /// <summary>
        /// Debugモードフラグ
        /// </summary>
        [XmlElement]
        public string IsDebugStr { get; set; }

        /// <summary>
        /// Debugモードフラグ
        /// </summary>
        [XmlIgnore]
        public bool IsDebug
        {
            get 
            {
                bool result;

                // IsDebugStr comes from the XML element of the same name. bool.TryParse accepts
                // "true" or "false" in any letter case; a missing element or any other text gives
                // false.
                if (!bool.TryParse(IsDebugStr, out result))
                {
                    // 初期値はfalse
                    return false;
                }

                return result;
            }
        }

        /// <summary>
        /// アップロードファイルのサフィックス(拡張子を含まない）
        /// </summary>
        [XmlElement]
        public string DummyFileName { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UploaderConfig()
        {
            // The plain values start empty, so a config that is never loaded, such as the one
            // ContextFactory builds when no file exists, holds empty strings rather than null.
            IotHubHost = string.Empty;
            Sas = string.Empty;

            // Gives the parameterless Save a target even if Load is never called; Load, Save and
            // ContextFactory overwrite it with the actual path.
            this.Filename = Properties.Settings.Default.DefaultUploaderConfigPath;
        }

        /// <summary>
        /// 指定したファイルを読み込みます。
        /// </summary>
        /// <param name="filename">設定ファイルのパス</param>
        /// <returns>UploaderConfigのインスタンス</returns>
        public static UploaderConfig Load(string filename)
        {
            UploaderConfig result = null;
            // Unlike Save, Load catches nothing, so a missing file or malformed XML propagates to
            // the caller; ContextFactory catches and logs it.
            using (FileStream fs = File.OpenRead(filename))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(UploaderConfig));
                // XmlSerializer builds the object through the public constructor and then sets
                // only the non-ignored elements. The plain host and SAS are therefore still empty
                // here and are decoded from the Raw values next.
                result = (UploaderConfig)serializer.Deserialize(fs);
            }

            // Base64の値をデコードする
            result.IotHubHost = Base64ReaderWriter.DecodeToString(result.IotHubHostRaw);
            result.Sas = Base64ReaderWriter.DecodeToString(result.SasRaw);

            // The auth host is not Base64-encoded, so the element text is used as it is.
            result.AuthHost = result.AuthHostRaw;
            
            result.Filename = filename;

            return result;
        }

        /// <summary>
        /// 指定したファイル名で保存を行います。
        /// </summary>
        /// <param name="filename">設定ファイルのパス</param>
        public void Save(string filename)
        {
            // This check runs before the try, so a null or empty name throws ArgumentNullException
            // directly instead of being turned into a ConfigFileException.
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentNullException();
            }

            try
            {
                // Base64の値をエンコードする
                this.IotHubHostRaw = Base64ReaderWriter.Encode(IotHubHost);
                // The Raw values are overwritten from the plain ones, so edits made to IotHubHost
                // and Sas reach the XML.
                this.SasRaw = Base64ReaderWriter.Encode(Sas);

                this.AuthHostRaw = AuthHost;

                // File.Create truncates an existing file before the XML is written.
                using (FileStream fs = File.Create(filename))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(UploaderConfig));
                    serializer.Serialize(fs, this);
                }
            }
            catch(Exception ex)
            {
                SimpleLog.Instance.Error("設定ファイルの保存に失敗しました。ファイル名=[{0}]", filename);
                SimpleLog.Instance.Write(ex);
                // Any failure while encoding or writing is logged and rethrown as CD_40, and
                // Filename keeps its previous value.
                throw new ConfigFileException(EExitCode.CD_40);
            }

            // Updated only after a successful write.
            this.Filename = filename;
        }

        /// <summary>
        /// 今のファイルに保存を行います。
        /// </summary>
        public void Save()
        {
            this.Save(this.Filename);
        }

        /// <summary>
        /// アップローダー独自設定ファイルの内容を文字列にして返す。
        /// </summary>
        /// <returns>アップローダー独自設定ファイルの内容</returns>
        public override string ToString()
        {
            // Prints the decoded host and SAS, not their Base64 forms.
            return string.Format("\r\n" +
                                "    -----------------------------------\r\n" +
                                "    JSONファイル送信用URI     ：[{0}]\r\n" +
                                "    SAS                     ：[{1}]\r\n" +
                                "    SASキー発行URL(テスト用)  ：[{2}]\r\n" +
                                "    -----------------------------------",
                                this.IotHubHost,
                                this.Sas,
                                this.AuthHost);
        }
    }
}
