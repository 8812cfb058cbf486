/*
 * Runs one upload pass: parses and checks the arguments, stops when
 * SingleInstanceUtil.IsExistsSameFolderProcess is true, validates both config files, fetches a SAS
 * from the auth API when none is stored, then sends each pooled JSON event file and applies the
 * delete or rename post-action to it. Execute wraps Main and turns escaping exceptions into
 * Environment.ExitCode, while Main sets the exit code itself and returns early at each failing
 * stage. State is shared through ContextHolder.Instance: init fills its parameters, RequestGetSas
 * writes the SAS and hub URI into UploaderConfig and saves it, and RequestSendFile reads them
 * back.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using EventUploader.Const;
using EventUploader.Config;
using EventUploader.Core;
using EventUploader.Exceptions;
using EventUploader.Upload;
using EventUploader.Utils;
using EventUploader.Validator;

namespace EventUploader
{
    /// <summary>
    /// 本アプリケーションのメインクラス
    /// </summary>
    public class EventUploader : IDisposable
    {
        /// <summary>
        /// 同一プロセス起動制御クラス
        /// </summary>
        private SingleInstanceUtil _singleInstance;

        /// <summary>
        /// バリデータ
        /// </summary>
        private readonly IValidator _Validator;

        /// <summary>
        /// アップロード後処理
        /// </summary>
        private IPostAction _PostAction;


        /// <summary>
        /// 起動時引数のプロパティ
        /// </summary>
        public string[] Args { get; internal set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EventUploader()
        {
            // One validator serves every check in this class; after a failed Validate call its
            // ExitCode holds the code for that failure, so each caller reads it right after the
            // check that returned false.
            _Validator = new ValidatorImpl();
        }

        /// <summary>
        /// コマンドラインのヘルプを表示する
        /// </summary>
        private void printHelp()
        {
            var wrapper = AssemblyWrapper.Instance;
            Console.Write($@"
    タイトル：{wrapper.Title}
    バージョン：Ver {wrapper.Version}
    Copyright ：{wrapper.Copyright}
    
    Options:
      --info           print this version and program options.
      --poolpath       post event pool directory file path.(multi settings)
      --rcount         retry count.
      --rseconds       retry time span(seconds).
      --messagehide    hide display message.
      --type           target event type.
      --configpath     target config file path.
");
        }

        /// <summary>
        /// 本アプリケーションの処理を実行する。（例外トラップ付き）
        /// </summary>
        public void Execute()
        {
            // With no arguments at all, only the help text is printed: nothing is logged and
            // ExitCode keeps the value it already had.
            if (this.Args == null || this.Args.Length < 1)
            {
                this.printHelp();
                return;
            }

            SimpleLog.Instance.Info("アップロード処理を開始します。");

            try
            {
                // Main sets ExitCode on its own return paths; only exceptions escaping it are
                // mapped by the handlers below.
                this.Main();
            }
            catch (UploaderException e)
            {
                SimpleLog.Instance.Error("アップロード処理中にエラーが発生しました。");
                SimpleLog.Instance.Write(e);

                // UploaderException carries its own exit code, for example an
                // HttpResponseException thrown when a send fails.
                Environment.ExitCode = (int)e.ExitCode;
            }
            catch (Exception e)
            {
                SimpleLog.Instance.Error("アップロード処理中に予期しないエラーが発生しました。");
                SimpleLog.Instance.Write(e);

                // Any exception type not derived from UploaderException, such as an I/O error
                // while scanning the pool, ends with CD_255.
                Environment.ExitCode = (int)EExitCode.CD_255;
            }

            // Reached after every early return from Main as well, so the final exit code is always
            // logged.
            SimpleLog.Instance.Info("アップロード処理が終了しました。ExitCode = [{0}]", Environment.ExitCode);
        }

        /// <summary>
        /// 本アプリケーションのメインエントリとなる。
        /// </summary>
        protected void Main()
        {

            Dictionary<string, object> argParameters = null;

            // 引数のパース処理
            try
            {
                // A parse failure ends the run with the exception's exit code and no log entry
                // from this method.
                argParameters = ArgParser.Parse(this.Args);
            }
            catch (CommandLineException ce)
            {
                Environment.ExitCode = (int)ce.ExitCode;
                return;
            }

            // --info指定時のみ、パラメータ表示して終了
            if (argParameters.ContainsKey(CommandLineConst.INFO))
            {
                this.printHelp();
                // --info is handled before the single-instance check, so it still prints help and
                // exits with CD_0 while another instance is running.
                Environment.ExitCode = (int)EExitCode.CD_0;
                return;
            }

            // 本プロセス（exe）の起動をチェック
            this._singleInstance = new SingleInstanceUtil();
            // Kept in a field instead of a local so it stays alive until Dispose releases it after
            // the run.
            if (this._singleInstance.IsExistsSameFolderProcess)
            {
                SimpleLog.Instance.Error("プロセスは起動済みです。");
                Environment.ExitCode = (int)EExitCode.CD_8;
                return;
            }

            // --messagehide未指定あり時の場合はログコンソールを有効化
            if (argParameters.ContainsKey(CommandLineConst.MESSAGEHIDE) == false)
            {
                // Messages logged before this point, including the already-running error above,
                // are written before the console output is switched on.
                SimpleLog.Instance.EnableConsole();
                SimpleLog.Instance.Info("メッセージ出力を有効化します。");
            }

            // コマンドライン引数のチェック
            if (this._Validator.ValidateArgs(argParameters) == false)
            {
                SimpleLog.Instance.Error("コマンドライン引数が不正です。");
                // The validator's code for the failed argument check becomes the process exit
                // code.
                Environment.ExitCode = (int)this._Validator.ExitCode;
                return;
            }

            // 初期化
            IContext context;
            try
            {
                SimpleLog.Instance.Info("初期化処理を実行します。");

                // Must run before the context is read and before _PostAction is used in the send
                // loop, since init is what sets _PostAction.
                this.init(argParameters);

                SimpleLog.Instance.Info("初期化処理が完了しました。");

                // Read only after init succeeds; the catch below returns, so context is always
                // assigned when the SAS step runs.
                context = ContextHolder.Instance.Context;
            }
            catch (UploaderException ue)
            {
                SimpleLog.Instance.Error("初期化処理に失敗しました。");
                Environment.ExitCode = (int)ue.ExitCode;
                return;
            }

            // SAS取得
            if (string.IsNullOrEmpty(context.UploaderConfig?.Sas))
            {
                /// まだ取得していない場合
                try
                {
                    SimpleLog.Instance.Info("SASの取得を実行します。");

                    // A SAS saved by an earlier run skips this request; a stored SAS that leads to
                    // CD_160 on sending is refreshed later by RequestSendFileWithGetSas.
                    this.RequestGetSas();

                    SimpleLog.Instance.Info("SASの取得が完了しました。");
                }
                catch (UploaderException ue)
                {
                    SimpleLog.Instance.Error("SASの取得に失敗しました。");
                    Environment.ExitCode = (int)ue.ExitCode;
                    return;
                }
            }
            else
            {
                SimpleLog.Instance.Info("SASは取得済みのため、SASの取得をスキップします。");
            }

            // 送信処理
            var jsonSelector = new JsonFileSelector(context.EventPoolPath);
            // The first SearchNext call selects the first file, so CurrentTargetPath is valid
            // inside the loop; false here means no matching file (or an empty pool path) and the
            // run ends with CD_1.
            if (jsonSelector.SearchNext() == false)
            {
                /// 対象となるファイルなし
                SimpleLog.Instance.Warn("送信対象ファイルが存在しません。イベントプールのパス=[{0}]", context.EventPoolPath);
                Environment.ExitCode = (int)EExitCode.CD_1;
                return;
            }
            do
            {
                var file = jsonSelector.CurrentTargetPath;

                try
                {
                    SimpleLog.Instance.Info("ファイルの送信を実行します。ファイル名=[{0}]", file);

                    // Sends the file, refreshing the SAS and resending at most once if the first
                    // attempt fails with CD_160.
                    this.RequestSendFileWithGetSas(file);

                    SimpleLog.Instance.Info("ファイルの送信が完了しました。ファイル名=[{0}]", file);
                }
                catch (UploaderException ue)
                {
                    SimpleLog.Instance.Error("ファイルの送信に失敗しました。", file);
                    Environment.ExitCode = (int)ue.ExitCode;
                    // A failed send stops the whole run: this file gets no post-action and later
                    // files stay in the pool, while files already sent keep their post-action.
                    return;
                }

                // The post-action runs only after a successful send; a JsonFileException from it
                // is not caught here and ends the loop, and the pause that follows uses
                // SendIntervalMilSec, whose default setting is 0.
                this._PostAction.SentFilePath = file;
                this._PostAction.DoAction();

                // 送信間隔が設定されている場合は、待ち時間分待つ
                Thread.Sleep(Properties.Settings.Default.SendIntervalMilSec);

                SimpleLog.Instance.Info("次の送信対象ファイルを検索します。");

            } while (jsonSelector.SearchNext());

            SimpleLog.Instance.Info("全ての送信対象ファイルを送信しました。");

            // CD_0 is set only when every selected file was sent and post-processed.
            Environment.ExitCode = (int)EExitCode.CD_0;
        }


        /// <summary>
        /// 初期化処理を行う
        /// </summary>
        /// <param name="parameters"></param>
        private void init(Dictionary<string, object> parameters)
        {
            var holder = ContextHolder.Instance;
            // Main reads the context back through ContextHolder.Instance.Context after this method
            // returns.
            holder.Parameters = parameters;
            IContext context = holder.CreateInitContext();

            // アクション種別によってAction生成
            this._PostAction = PostActionFactory.CreatePostAction(context.ActionType);

            // Validate処理
            if (this._Validator.ValidateAgentConfig(context.AgentConfig) == false)
            {
                SimpleLog.Instance.Error("エージェント生成設定ファイル[{0}]が不正です。", context.AgentConfig.Filename);
                // The agent config is checked first, so when both files are invalid only the agent
                // config error is logged and its validator code is used.
                throw new ConfigFileException(this._Validator.ExitCode);
            }

            if (this._Validator.ValidateUploaderConfig(context.UploaderConfig) == false)
            {
                SimpleLog.Instance.Error("アップローダー独自設定ファイル[{0}]が不正です。", context.UploaderConfig.Filename);
                throw new ConfigFileException(this._Validator.ExitCode);
            }
        }

        /// <summary>
        /// SAS発行APIにリクエストする
        /// </summary>
        /// <param name="authorization">認証用ヘッダ（再実行時のみ指定する）</param>
        private void RequestGetSas(string authorization = "")
        {
            // The auth request identifies the device by DeviceId and MacAddress from the agent
            // config.
            var context = ContextHolder.Instance.Context;
            var agentConfig = context.AgentConfig;
            var uploaderConfig = context.UploaderConfig;

            var host = uploaderConfig.AuthHost;
            if (string.IsNullOrEmpty(host))
            { 
                // Used only when AuthHost is null or empty.
                host = @"https://authapi.example";
            }

            var api = new WebApiV1Auth(host, agentConfig.DeviceId, agentConfig.MacAddress);
            if (!string.IsNullOrEmpty(authorization))
            {
                // Set only on a refresh, where RequestSendFileWithGetSas passes the currently
                // stored SAS as the Authorization header.
                api.Authorization = authorization;
            }

            var result = api.Request();

            var validator = new WebApiV1AuthValidator();

            var statusCode = api.RequestResult.StatusCode;
            // The response status and parsed body are checked with WebApiV1AuthValidator; on
            // failure the validator's exit code goes into the thrown HttpResponseException.
            if (this._Validator.ValidateResponse(result, statusCode, validator) == false)
            {
                SimpleLog.Instance.Error("SAS発行API実行時にレスポンスエラーが発生しました。");
                // The raw response body is logged only for CD_159.
                if (this._Validator.ExitCode == EExitCode.CD_159)
                {
                    SimpleLog.Instance.Error("レスポンス:[{0}]", api.RequestResult.Content);
                }
                throw new HttpResponseException(this._Validator.ExitCode, statusCode);
            }

            // The new SAS and hub URI overwrite the config values and are saved, so
            // RequestSendFile picks them up on the same config object and a later run can skip the
            // auth request.
            uploaderConfig.Sas = result.EventNotification.RequestHeaders.Authorization;
            uploaderConfig.IotHubHost = result.EventNotification.RequestUri;

            uploaderConfig.Save();
        }

        /// <summary>
        /// At most one SAS refresh and one resend per file: a failure of the refresh or of the
        /// resend, including CD_160 again, propagates to Main.
        /// </summary>
        private void RequestSendFileWithGetSas(string sendFilePath)
        {
            try
            {
                this.RequestSendFile(sendFilePath);
            }
            catch (HttpResponseException e)
            {
                // Any other exit code is rethrown unchanged, and exception types other than
                // HttpResponseException are not caught at all.
                if (e.ExitCode != EExitCode.CD_160)
                {
                    throw;
                }
                SimpleLog.Instance.Info("SASの再取得を実行します。");

                this.RequestGetSas(ContextHolder.Instance.Context.UploaderConfig.Sas);

                SimpleLog.Instance.Info("SASの再取得が完了しました。");
                SimpleLog.Instance.Info("ファイルの再送信を実行します。ファイル名=[{0}]", sendFilePath);

                this.RequestSendFile(sendFilePath);
            }
        }

        private void RequestSendFile(string sendFilePath)
        {
            var context = ContextHolder.Instance.Context;
            var agentConfig = context.AgentConfig;
            var uploaderConfig = context.UploaderConfig;

            // A new API object is built on every call from the current config, so a SAS refreshed
            // between attempts is used by the resend.
            var api = new WebApiV1SendToIotHub(uploaderConfig.IotHubHost, uploaderConfig.Sas);
            var validator = new WebApiV1SendToIotHubValidator();

            var result = api.SendFile(sendFilePath);

            var statusCode = api.RequestResult.StatusCode;
            if (this._Validator.ValidateResponse(result, statusCode, validator) == false)
            {
                if (this._Validator.ExitCode == EExitCode.CD_159)
                {
                    SimpleLog.Instance.Error("レスポンス:[{0}]", api.RequestResult.Content);
                }
                // Any response rejected by WebApiV1SendToIotHubValidator becomes an
                // HttpResponseException with the validator's code, which RequestSendFileWithGetSas
                // inspects.
                throw new HttpResponseException(this._Validator.ExitCode, statusCode);
            }
        }

        public void Test()
        {
            Thread.Sleep(3000);
        }

        #region " Dispose処理（IDisposable実装） "

        /// <summary>
        /// 本クラスのDispose処理
        /// </summary>
        /// <param name="disposing">Disposeを行うかどうか</param>
        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeated Dispose calls do nothing after the first.
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    // Null when the run ended before the single-instance check (help, --info, a parse error).
                    this._singleInstance?.Dispose();
                    this._singleInstance = null;
                }
                this.disposedValue = true;
            }
        }

        #region IDisposable Support
        private bool disposedValue = false; // 重複する呼び出しを検出するには

        /// <summary>
        /// 本クラスのDispose処理
        /// </summary>
        public void Dispose() => this.Dispose(true);

        #endregion

        #endregion
    }


}
