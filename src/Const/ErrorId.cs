namespace EventUploader.Const
{
    /// <summary>
    /// エラーID管理用のクラス.
    /// </summary>
    public class ErrorId
    {

        /// <summary>
        /// クライアントからの送信を確認できなかった場合のエラーID ．
        /// </summary>
        public const string ERRORID_4000 = "4000";

        /// <summary>
        /// ストレージの容量制限を超えてる場合のエラーID .
        /// </summary>
        public const string ERRORID_4001 = "4001";

        /// <summary>
        /// ファイルサイズの上限を超えてる場合のエラーID .
        /// </summary>
        public const string ERRORID_4002 = "4002";

        /// <summary>
        /// 単位時間あたりのリクエスト実行回数の制限を超えてる場合のエラーID .
        /// </summary>
        public const string ERRORID_4004 = "4004";

        /// <summary>
        /// クライアント署名の検証に失敗した場合のエラーID .
        /// </summary>
        public const string ERRORID_4012 = "4012";

        /// <summary>
        /// クライアント署名が設定されていない場合のエラーID .
        /// </summary>
        public const string ERRORID_4014 = "4014";

        /// <summary>
        /// クライアント署名のフォーマットが不正な場合のエラーID .
        /// </summary>
        public const string ERRORID_4015 = "4015";

        /// <summary>
        /// クライアント署名の設定されている機器IDが不正な場合のエラーID .
        /// </summary>
        public const string ERRORID_4016 = "4016";

        /// <summary>
        /// クライアント署名の署名情報が対象外の場合のエラーID .
        /// </summary>
        public const string ERRORID_4017 = "4017";

        /// <summary>
        /// ファイルが存在しない場合のエラーID .
        /// </summary>
        public const string ERRORID_404 = "404";

        /// <summary>
        /// ファイルの削除処理でメソッドが対象外の場合のエラーID .
        /// </summary>
        public const string ERRORID_405 = "405";

        /// <summary>
        /// サーバ側で処理に失敗した場合のエラーID .
        /// </summary>
        public const string ERRORID_5000 = "5000";

        /// <summary>
        /// サーバ側で対象ファイルの削除に失敗した場合のエラーID .
        /// </summary>
        public const string ERRORID_5001 = "5001";

        /// <summary>
        /// ファイルの格納に失敗した場合のエラーID .
        /// </summary>
        public const string ERRORID_5002 = "5002";
    }
}
