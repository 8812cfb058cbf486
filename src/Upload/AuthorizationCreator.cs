using EventUploader.Utils;

namespace EventUploader.Upload
{
    /// <summary>
    /// IotHubとのリクエスト用認証情報（SASトークン）生成クラス
    /// </summary>
    public class AuthorizationCreator
    {
        /// <summary>
        /// Result is the hex hash followed by the time, e.g. "&lt;hash&gt;&amp;se=1700000000" for
        /// unixTimeStr "1700000000".
        /// </summary>
        private const string FORMAT = "{0}&se={1}";

        /// <summary>
        /// 認証情報生成機能
        /// </summary>
        /// <param name="deviceId">デバイスID</param>
        /// <param name="macAddress">MACアドレス</param>
        /// <returns>生成後の認証情報</returns>
        public static string Create(string deviceId, string macAddress)
        {
            // 現在時刻を取得
            string unixTimeStr = DateTimeUtil.CurrentUnixTimeStr();

            // 認証情報を返却
            return Create(deviceId, macAddress, unixTimeStr);
        }
        
        /// <summary>
        /// 認証情報生成機能
        /// </summary>
        /// <param name="deviceId">デバイスID</param>
        /// <param name="macAddress">MACアドレス</param>
        /// <param name="unixTimeStr">UNIX TIME形式の現在時刻</param>

        public static string Create(string deviceId, string macAddress, string unixTimeStr)
        {
            // 認証情報の素となる文字列を作成
            string[] array = { deviceId, macAddress, unixTimeStr };
            // Joined with hyphens and lowercased before hashing, so input case does not change the
            // hash; e.g. "Dev1", "AA:BB", "1700000000" gives "dev1-aa:bb-1700000000". The same
            // unixTimeStr goes into both the hash and the se field.
            string temp = string.Join("-", array).ToLower();

            // ハッシュ化
            string hashStr = Cryptor.GenerateHash256(temp);

            // フォーマットを整えて返却
            return string.Format(FORMAT, hashStr, unixTimeStr);
        }
    }
}
