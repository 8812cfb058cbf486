/*
 * Time helpers: the local current time read under a lock, a wait that lines up with the next whole
 * second, and whole seconds since the Unix epoch in UTC as a number or a string.
 */
using System;
using System.Threading;

namespace EventUploader.Utils
{
    /// <summary>
    /// 日付扱い処理のユーティリティクラス
    /// </summary>
    public sealed class DateTimeUtil
    {
        /// <summary>
        /// UNIX時間表現のエポック
        /// </summary>
        private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static object dateTimeLock = new object();

        /// <summary>
        /// 現在時刻の取得プロパティ
        /// </summary>
        public static DateTime Now
        {
            get
            {
                lock (dateTimeLock)
                {
                    return DateTime.Now;
                }
            }
        }

        /// <summary>
        /// 秒の区切りを合わせた現在時刻を返却する
        /// </summary>
        /// <returns>秒を丸めた後の現在時刻</returns>
        public static DateTime CurrentAdjustDateTime()
        {
            var now = Now;
            // Sleeps for the rest of the current second. At 10:00:00.250 it waits 750 ms, so the
            // returned time falls just after 10:00:01.
            Thread.Sleep(1000 - now.Millisecond);
            return  Now;
        }

        /// <summary>
        /// 現在時刻のUNIX時間表現を算出して返却する
        /// </summary>
        /// <returns>現在時間のUNIX表記数値</returns>
        public static Int64 CurrentUnixTime()
        {
            // The cast drops fractional seconds, so 1.9 seconds past the epoch gives 1.
            return (Int64)(DateTime.UtcNow.ToUniversalTime() - UNIX_EPOCH).TotalSeconds;
        }

        /// <summary>
        /// 現在時刻のUNIX時間表現を算出して文字列型で返却する
        /// </summary>
        /// <returns>現在時間の時刻表現文字列</returns>
        public static string CurrentUnixTimeStr()
        {
            return Convert.ToString(CurrentUnixTime());
        }
    }
}
