namespace EventUploader.Const
{
    /// <summary>
    /// HTTPヘッダ用の定数
    /// </summary>
    public class RequestHeaderConst
    {
        /// <summary>
        /// 認証ヘッダの名前．
        /// </summary>
        public const string AUTHORIZATION = "Authorization";

    }
}
