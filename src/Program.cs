/*
 * Entry point: runs one EventUploader with the command-line arguments and turns any exception
 * escaping Execute into exit code CD_255, written only to Trace output.
 */
using System;
using EventUploader;

namespace EventUploader
{
    /// <summary>
    /// 本アプリケーションのメインクラス
    /// </summary>
    public class Program
    {

        /// <summary>
        /// アプリケーション起動時の処理（エントリポイント）
        /// </summary>
        /// <param name="args">コマンドライン引数</param>
        public static void Main(string[] args)
        {
            try
            {
                new EventUploader {Args = args}.Execute();
            }
            catch (Exception e)
            {
                Environment.ExitCode = (int)Const.EExitCode.CD_255;
                System.Diagnostics.Trace.WriteLine(e);
            }
        }
    }
}
