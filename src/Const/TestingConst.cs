namespace EventUploader.Const
{
    /// <summary>
    /// テスト用の定数
    /// </summary>
    public class TestingConst
    {
        /// <summary>
        /// エラー再現発生用のアップローダー設定ファイルパスの起動パラメーター名.
        /// </summary>
        public const string UPLOADERCONFIGPATH = "uploaderConfigPath";
    }
}
