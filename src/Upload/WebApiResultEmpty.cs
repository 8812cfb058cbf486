/*
 * Response type with only the shared error fields, for calls that return no data; Parse delegates
 * to the generic base helper.
 */
using System.Runtime.Serialization;

namespace EventUploader.Upload
{
    /// <summary>
    /// API呼出し結果クラス（結果情報を保持しない）
    /// </summary>
    [DataContract]
    public class WebApiResultEmpty : WebApiResult
    {
        public static WebApiResultEmpty Parse(string json)
        {
            return Parse<WebApiResultEmpty>(json);
        }
    }
}
