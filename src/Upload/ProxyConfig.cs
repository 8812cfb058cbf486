namespace EventUploader.Upload
{
    /// <summary>
    /// HTTPプロキシの接続情報
    /// </summary>
    public class ProxyConfig
    {
        /// <summary>
        /// ホスト名
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// ポート番号
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// ユーザー名
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// パスワード
        /// </summary>
        public string Password { get; set; }


        /// <summary>
        /// 文字列出力処理
        /// </summary>
        /// <returns>本インスタンスの文字列表現</returns>
        public override string ToString()
            => $"\r\n"
             + $"    -----------------------------------\r\n"
             + $"    Proxyホスト名    ：[{this.Host}]\r\n"
             + $"    Proxyポート番号  ：[{this.Port}]\r\n"
             + $"    Proxyユーザー名  ：[{this.User}]\r\n"
             + $"    Proxyパスワード  ：[{(string.IsNullOrEmpty(this.Password) ? string.Empty : "********")}]\r\n"
             + $"    -----------------------------------";
    }
}
