/*
 * Builds an HttpClientWrapper in debug mode whose requests send nothing and return the given
 * status code and body; with the defaults they return status 200 and an empty body.
 */
namespace EventUploader.Upload
{
    /// <summary>
    /// ダミーHTTPレスポンスを返却するHttpClientの生成クラス
    /// </summary>
    public class DummyHttpClientFactory
    {
        /// <summary>
        /// HttpClientインスタンス生成メソッド
        /// </summary>
        /// <param name="statusCode">HTTPステータスコード</param>
        /// <param name="content">HTTPレスポンスボディ</param>
        /// <returns>HttpClientインスタンス</returns>
        public static HttpClientWrapper Create(
            System.Net.HttpStatusCode statusCode = System.Net.HttpStatusCode.OK, 
            string content = "")
        {

            return new HttpClientWrapper
            {
                IsDebug = true,
                ResponseDummy = new HttpResponseMessageWrapper
                {
                    StatusCode = statusCode,
                    Content = content
                }
            };
        }
    }
}
