using EventUploader.Config;

namespace EventUploader.Core
{
    /// <summary>
    /// 処理で使用する定数と起動引数を管理
    /// </summary>
    public interface IContext
    {
        /// <summary>
        /// イベント情報ファイルが置かれているフォルダパス.
        /// </summary>
        string EventPoolPath { get; }

        /// <summary>
        /// リトライ回数.
        /// </summary>
        int SendRetryCount { get; }

        /// <summary>
        /// リトライ間隔.
        /// </summary>
        int SendRetryInterval { get; }

        /// <summary>
        /// 送信済み処理タイプ.
        /// </summary>
        string ActionType { get; }

        /// <summary>
        /// エージェント生成設定ファイル.
        /// </summary>
        AgentConfig AgentConfig { get; }

        /// <summary>
        /// アップローダー独自設定ファイル.
        /// </summary>
        UploaderConfig UploaderConfig { get; }
    }
}
