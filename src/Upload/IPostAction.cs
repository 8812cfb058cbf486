namespace EventUploader.Upload
{
    /// <summary>
    /// アップロード結果タイプ
    /// </summary>
    public interface IPostAction
    {
        /// <summary>
        /// アップロードファイルパス
        /// </summary>
        string SentFilePath { set; }

        /// <summary>
        /// 後処理を実行
        /// </summary>
        void DoAction();
    }
}
