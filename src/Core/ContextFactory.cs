/*
 * Builds the run-time context from the parsed arguments and logs each chosen value. Every value
 * except the pool path comes from its option when present and from application settings otherwise.
 * The agent config is loaded from --configpath or the default path, and its failures propagate.
 * The uploader config is optional: a file that exists but fails to load is logged and left null,
 * and a missing file yields a default instance bound to that path. Parameters must be set before
 * CreateContext runs.
 */
using EventUploader.Config;
using EventUploader.Const;
using EventUploader.Utils;
using System;
using System.Collections.Generic;
using System.IO;

namespace EventUploader.Core
{
    /// <summary>
    /// Contextを生成する
    /// </summary>
    public class ContextFactory
    {
        /// <summary>
        /// 起動引数のリスト。
        /// </summary>
        public Dictionary<string, object> Parameters
        {
            get;
            set;
        }

        /// <summary>
        /// 実行時のコンテキストを生成します。
        /// </summary>
        /// <returns>生成したContext</returns>
        public IContext CreateContext()
        {
            ContextImpl context = new ContextImpl();
            Properties.Settings def = Properties.Settings.Default;

            //-------------------------------
            // イベントプールフォルダのパス
            context.EventPoolPath = Convert.ToString(this.Parameters[CommandLineConst.POOLPATH]);
            SimpleLog.Instance.Info("イベントプールフォルダのパス: {0}", context.EventPoolPath);

            //-------------------------------
            // リトライ回数
            if (this.Parameters.ContainsKey(CommandLineConst.RCOUNT))
            {
                // ArgParserOfRCount already accepted this string as a non-negative int, so this
                // conversion succeeds.
                context.SendRetryCount = Convert.ToInt32(this.Parameters[CommandLineConst.RCOUNT]);
            }
            else
            {
                context.SendRetryCount = def.DefaultRCount;
            }
            SimpleLog.Instance.Info("リトライ回数: {0}", context.SendRetryCount);

            //-------------------------------
            // リトライ間隔
            if (this.Parameters.ContainsKey(CommandLineConst.RSECONDS))
            {
                context.SendRetryInterval = Convert.ToInt32(this.Parameters[CommandLineConst.RSECONDS]);
            }
            else
            {
                context.SendRetryInterval = def.DefaultRSeconds;
            }
            SimpleLog.Instance.Info("リトライ間隔: {0}", context.SendRetryInterval);

            //-------------------------------
            // 送信済みの処理 (送信成功後のアップロードファイルの削除・移動の有無)
            if (this.Parameters.ContainsKey(CommandLineConst.TYPE))
            {
                // When --type is given, only "DEL" or "REN" reach this point, because the
                // validator rejects anything else.
                context.ActionType = Convert.ToString(this.Parameters[CommandLineConst.TYPE]);
            }
            else
            {
                context.ActionType = def.DefaultType;
            }
            SimpleLog.Instance.Info("送信済み処理タイプ: {0}", context.ActionType);

            //-------------------------------
            // エージェント生成設定ファイルのパス
            string c_path = def.DefaultConfigPath;
            if (this.Parameters.ContainsKey(CommandLineConst.CONFIGPATH))
            {
                c_path = Convert.ToString(this.Parameters[CommandLineConst.CONFIGPATH]);
            }
            SimpleLog.Instance.Info("エージェント生成設定ファイルパス: {0}", c_path);
            // Not caught here, so a ConfigFileException from Load ends context creation.
            context.AgentConfig = AgentConfig.Load(c_path);
            SimpleLog.Instance.Debug("エージェント生成設定ファイル内容: {0}", context.AgentConfig.ToString());

            //-------------------------------
            // アップローダー独自設定ファイルのパス
            string u_path = def.DefaultUploaderConfigPath;

            // This key is not registered in ArgParserHolder, so ArgParser never produces it; only
            // a caller that fills Parameters directly can supply it.
            if (this.Parameters.ContainsKey(Const.TestingConst.UPLOADERCONFIGPATH))
            {
                u_path = Convert.ToString(Parameters[Const.TestingConst.UPLOADERCONFIGPATH]);
            }

            SimpleLog.Instance.Info("アップローダー独自設定ファイルパス: {0}", u_path);

            if (File.Exists(u_path))
            {
                try
                {
                    SimpleLog.Instance.Info("アップローダー独自設定ファイルをロードします。");
                    context.UploaderConfig = UploaderConfig.Load(u_path);
                }
                catch (Exception ex)
                {
                    // After a failed load, context.UploaderConfig stays null, unlike the
                    // missing-file branch below.
                    SimpleLog.Instance.Write(ex);
                    SimpleLog.Instance.Warn("アップローダー独自設定ファイルのロードに失敗しました。");
                    SimpleLog.Instance.Warn("アップローダー独自設定ファイルはロードせずに処理を継続します。");
                }
            }
            else
            {
                // This default instance has an empty host and SAS, and its Filename is set so a
                // later Save() writes to this path.
                UploaderConfig config = new UploaderConfig();
                config.Filename = u_path;
                context.UploaderConfig = config;
                SimpleLog.Instance.Info("アップローダー独自設定ファイルが存在しないため、ロードをスキップします。");

            }
            return context;
        }
    }
}
