namespace EventUploader.Utils
{
    /// <summary>
    /// フォーマット文字列の定数管理用クラス
    /// </summary>
    public sealed class DateTimeFormat
    {
        /// <summary>
        /// ログ出力用のフォーマット文字列
        /// </summary>
        public const string LogDateTimeFormat = "yyyy/MM/dd HH:mm:ss.fff";

        /// <summary>
        /// リソースエントリー名用のフォーマット文字列
        /// </summary>
        public const string YyyyMmDd24hhMmSsSss = "yyyyMMddHHmmssfff";
    }
}
