/*
 * Writes timestamped log lines to every listener of one TraceSource through a single shared
 * instance. The level methods add a tag such as [INFO] and drop messages finer than the switch
 * level read from settings. Write(string) skips both the tag and the filter. Exception and
 * detailed-error entries add the caller's file, line and member, which the compiler fills in
 * through caller-info attributes. Console output is a listener added or removed on demand.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;

namespace EventUploader.Utils
{
    /// <summary>
    /// ロギング用クラス
    /// シングルトン実装（SONAR指摘対応）
    /// </summary>
    public class SimpleLog
    {
        /// <summary>
        /// セパレーター (半角SPC)
        /// </summary>
        private const String SEPARATOR = " ";

        /// <summary>
        /// イベントID
        /// </summary>
        private const int event_id = 0;

        /// <summary>
        /// コンソールトレースハンドラ
        /// </summary>
        private static readonly ConsoleTraceListener _Console = new ConsoleTraceListener();

        /// <summary>
        /// The static initializer creates this instance, so the first access reads the level
        /// settings and builds the TraceSource.
        /// </summary>
        private static volatile SimpleLog _instance = new SimpleLog();

        /// <summary>
        /// ロギング用
        /// TraceSouceクラス ;
        /// </summary>
        public TraceSource TraceHandler
        {
            get;
            protected set;
        }

        /// <summary>
        /// 例外詳細ログ出力用のログレベル.
        /// </summary>
        public SourceLevels ExceptionLogLevel
        {
            // Can be changed at run time; it affects only Write(Exception), which logs at this
            // level.
            get;
            set;
        }

        /// <summary>
        /// インスタンスの取得
        /// </summary>
        public static SimpleLog Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// SourceLevels:ログレベル文字列 Map(string)
        /// </summary>
        private readonly Dictionary<SourceLevels, string> level_string_dic = new Dictionary<SourceLevels, string>()
        {
            { SourceLevels.Verbose, "DEBUG" },
            { SourceLevels.Information, "INFO" },
            { SourceLevels.Warning, "WARN" },
            { SourceLevels.Error, "ERROR" }
        };

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private SimpleLog()
        {
            // Created first because every level method reads TraceHandler.Switch.
            TraceHandler = CreateTraceSource();
            ExceptionLogLevel = getDefaultExceptionLogLevel();
        }

        /// <summary>
        /// TraceSourceの生成
        /// </summary>
        /// <returns>新しく生成したTraceSource</returns>
        private TraceSource CreateTraceSource()
        {
            TraceSource trace = new TraceSource("Uploader");
            // Sets the switch from settings, replacing any level the TraceSource picked up on
            // creation.
            trace.Switch.Level = getDefaultSourceLevels();
            return trace;
        }

        /// <summary>
        /// ロギングレベルの初期値を取得します。
        /// </summary>
        /// <returns>SourceLevels</returns>
        private SourceLevels getDefaultSourceLevels()
        {
            // The default is Error; a null setting keeps it.
            SourceLevels result = SourceLevels.Error;

            Properties.Settings config = Properties.Settings.Default;
            SourceLevels? config_value = config.LogLevel;

            if(config_value.HasValue)
            {
                result = config_value.Value;
            }

            return result;
        }

        /// <summary>
        /// 例外ログレベルの初期値を取得します。
        /// </summary>
        /// <returns>SourceLevels</returns>
        private SourceLevels getDefaultExceptionLogLevel()
        {
            // Write(Exception) uses this level, which falls back to Error, so exception entries
            // show unless the switch is Off or Critical.
            SourceLevels result = SourceLevels.Error;

            Properties.Settings config = Properties.Settings.Default;
            SourceLevels? config_value = config.ExceptionLogLevel;

            if (config_value.HasValue)
            {
                result = config_value.Value;
            }

            return result;
        }

        /// <summary>
        /// コンソール出力を有効にします。
        /// </summary>
        public void EnableConsole()
        {
            // Locking the shared instance keeps the check and the add together, so concurrent
            // calls cannot add the console listener twice.
            lock (_instance)
            {
                if (!TraceHandler.Listeners.Contains(_Console))
                {
                    TraceHandler.Listeners.Add(_Console);
                    return;
                }
            }
        }

        /// <summary>
        /// コンソール出力を無効にします。
        /// </summary>
        public void DisableConsole()
        {
            // Shares the lock with EnableConsole, so adding and removing do not interleave.
            lock (_instance)
            {
                TraceHandler.Listeners.Remove(_Console);
            }
        }

        /// <summary>
        /// 単純書き込み。
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void Write(string format, params object[] args)
        {
            // Not filtered and not tagged: the text goes straight to the timestamped writer
            // whatever the switch level.
            this.print(format, args);
        }

        /// <summary>
        /// 書き込みレベル:DEBUG の場合
        /// </summary>
        /// <param name="format">フォーマット字句</param>
        /// <param name="args">パラメーター</param>
        public void Debug(string format, params object[] args)
        {
            // Verbose carries the DEBUG tag and passes only with the switch at Verbose or All.
            this.print(SourceLevels.Verbose, format, args);
        }

        /// <summary>
        /// 書き込みレベル:INFO の場合
        /// </summary>
        /// <param name="format">フォーマット字句</param>
        /// <param name="args">パラメーター</param>
        public void Info(string format, params object[] args)
        {
            // Only Info swallows failures. For example, "{1}" with a single argument throws
            // FormatException, which reaches the caller from the other level methods.
            try
            {
                this.print(SourceLevels.Information, format, args);
            }
            catch (Exception)
            {
                // ログ出力に失敗してもシステム全体の処理に影響を与えない
            }
        }

        /// <summary>
        /// 書き込みレベル:ERROR の場合
        /// </summary>
        /// <param name="format">フォーマット字句</param>
        /// <param name="args">パラメーター</param>
        public void Error(string format, params object[] args)
        {
            // Error passes the filter unless the switch is Off or Critical.
            this.print(SourceLevels.Error, format, args);
        }

        /// <summary>
        /// エラー詳細情報の出力を行う
        /// </summary>
        /// <param name="str">文字列</param>
        /// <param name="methodName">メソッド名</param>
        /// <param name="lineNumber">行番号</param>
        public void ErrorDetailed(string str,
                                [CallerMemberName] string methodName = "",
                                [CallerLineNumber] int lineNumber = -1,
                                [CallerFilePath] string fileName = "")
        {
            // str goes in as the argument of "{0}", not as a format, so braces in it print
            // literally, giving a line such as "C:\src\Run.cs(42) Main text".
            this.print(SourceLevels.Error, "{0}", string.Format("{0}({1}) {2} {3}", fileName, lineNumber, methodName, str));
        }

        /// <summary>
        /// 書き込みレベル:Writeの場合
        /// </summary>
        /// <param name="ex">Exception</param>
        public void Write(Exception ex,
                        [CallerMemberName] string methodName = "",
                        [CallerLineNumber] int lineNumber = -1,
                        [CallerFilePath] string fileName = "")
        {
            // Rendered like ErrorDetailed, with toMessage's multi-line exception text in place of
            // str.
            this.print(ExceptionLogLevel, "{0}", string.Format("{0}({1}) {2} {3}", fileName, lineNumber, methodName, toMessage(ex)));
        }

        /// <summary>
        /// 書き込みレベル:WARN の場合
        /// </summary>
        /// <param name="format">フォーマット字句</param>
        /// <param name="args">パラメーター</param>
        public void Warn(string format, params object[] args)
        {
            this.print(SourceLevels.Warning, format, args);
        }
        
        /// <summary>
        /// 例外情報の文字列化を行います。
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <returns>例外情報文字列</returns>
        private string toMessage(Exception ex)
        {
            string inner_ex_str = string.Empty;

            // Only the direct InnerException is rendered; causes nested deeper are not included.
            if (ex.InnerException != null)
            {
                Exception inner_ex = ex.InnerException;

                inner_ex_str = string.Format(
                                "\r\n" +
                                "    ({0}) {1}\r\n" +
                                "    {2}\r\n" +
                                "    {3}\r\n",
                                inner_ex.GetType().FullName,
                                inner_ex.Message,
                                inner_ex.Source,
                                inner_ex.StackTrace);
            }

            // The layout is type and message, then source, then stack trace, then the inner block
            // or nothing.
            return string.Format(
                            "\r\n" +
                            "({0}) {1}\r\n" +
                            "{2}\r\n" +
                            "{3}\r\n" +
                            "{4}",
                            ex.GetType().FullName,
                            ex.Message,
                            ex.Source,
                            ex.StackTrace,
                            inner_ex_str);
        }

        /// <summary>
        /// ログ出力レベルを考慮してログを出力します。
        /// </summary>
        /// <param name="level">ログレベル</param>
        /// <param name="format">フォーマット字句</param>
        /// <param name="args">パラメーター</param>
        private void print(SourceLevels level, string format, params object[] args)
        {
            // The SourceLevels values grow as filtering loosens (Error 3, Warning 7, Information
            // 15, Verbose 31), so a message passes when its level is not above the switch. With
            // the switch at Warning (7), Information (15) is dropped. All (-1) lets every level pass.
            if (TraceHandler.Switch.Level != SourceLevels.All && TraceHandler.Switch.Level < level)
            {
                return;
            }

            // Builds " [WARN] " followed by the caller's format, so its placeholders are filled in
            // the next step. The level must be a key of level_string_dic (Verbose, Information,
            // Warning or Error), or the lookup throws KeyNotFoundException.
            string c_format = string.Format("{0}[{1}]{0}{2}", SEPARATOR, level_string_dic[level], format);

            this.print(c_format, args);
        }

        /// <summary>
        /// ログを出力します。
        /// </summary>
        /// <param name="format">フォーマット字句</param>
        /// <param name="args">パラメーター</param>
        private void print(string format, params object[] args)
        {
            // The timestamp uses LogDateTimeFormat, which includes milliseconds.
            string format_datetime = DateTimeUtil.Now.ToString(DateTimeFormat.LogDateTimeFormat);

            StringBuilder sb = new StringBuilder();
            // With a tag, the line reads timestamp, two spaces, "[INFO]", a space and the text,
            // because both the separator here and the one before the tag are spaces.
            sb.Append(format_datetime).Append(SEPARATOR).AppendFormat(format, args);

            string message = sb.ToString();

            // Writes to each listener directly rather than through TraceSource.TraceEvent, so
            // listener filters and the TraceSource event header are not applied.
            foreach (TraceListener listener in TraceHandler.Listeners)
            {
                listener.WriteLine(message);
            }
        }

    }
}
