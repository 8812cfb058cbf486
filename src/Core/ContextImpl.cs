using EventUploader.Config;

namespace EventUploader.Core
{
    /// <summary>
    /// アプリケーションの起動引数と定数を管理
    /// </summary>
    public class ContextImpl : IContext
    {
        /// <summary>
        /// イベント情報ファイルが置かれているフォルダパス.
        /// </summary>
        public string EventPoolPath
        {
            get;
            set;
        }

        /// <summary>
        /// リトライ回数.
        /// </summary>
        public int SendRetryCount
        {
            // From --rcount, which is checked to be non-negative, or else from DefaultRCount,
            // which is not checked.
            get;
            set;
        }

        /// <summary>
        /// リトライ間隔.
        /// </summary>
        public int SendRetryInterval
        {
            // From --rseconds, which is checked to be non-negative, or else from DefaultRSeconds,
            // which is not checked.
            get;
            set;
        }

        /// <summary>
        /// 送信済み処理タイプ.
        /// </summary>
        public string ActionType
        {
            get;
            set;
        }

        /// <summary>
        /// エージェント生成設定ファイルの内容
        /// </summary>
        public AgentConfig AgentConfig
        {
            get;
            set;
        }

        /// <summary>
        /// アップローダー独自設定ファイルの内容
        /// </summary>
        public UploaderConfig UploaderConfig
        {
            // Stays null when the uploader settings file exists but fails to load.
            get;
            set;
        }
    }
}
