namespace EventUploader.Const
{
    /// <summary>
    /// EventUploaderの定数を管理する。
    /// </summary>
    public class ProductConstants
    {
        /// <summary>
        /// API用ホスト名
        /// アプリケーション署名にも利用するためProductに依存
        /// </summary>
        public const string HOSTNAME_AUTH = "https://api.service.example";
    }
}
