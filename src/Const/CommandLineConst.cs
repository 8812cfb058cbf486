namespace EventUploader.Const
{
    /// <summary>
    /// EventUploader用のコマンドライン定数を管理.
    /// </summary>
    public class CommandLineConst
    {
        /// <summary>
        /// バージョン情報表示
        /// </summary>
        public const string INFO = "--info";

        /// <summary>
        /// イベント情報ファイルが保存されているフォルダのパス
        /// </summary>
        public const string POOLPATH = "--poolpath";

        /// <summary>
        /// リトライ回数
        /// </summary>
        public const string RCOUNT = "--rcount";

        /// <summary>
        /// リトライ間隔
        /// </summary>
        public const string RSECONDS = "--rseconds";

        /// <summary>
        /// メッセージ非表示
        /// </summary>
        public const string MESSAGEHIDE = "--messagehide";

        /// <summary>
        /// 送信済み処理タイプ
        /// </summary>
        public const string TYPE = "--type";

        /// <summary>
        /// エージェント生成設定ファイルのパス
        /// </summary>
        public const string CONFIGPATH = "--configpath";

        /// <summary>
        /// 処理タイプ DEL
        /// </summary>
        public const string TYPE_DEL = "DEL";

        /// <summary>
        /// 処理タイプ REN
        /// </summary>
        public const string TYPE_REN = "REN";

    }
}
