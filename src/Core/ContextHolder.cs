/*
 * Keeps the process-wide parameters and the context built from them. Callers set Parameters first;
 * CreateInitContext then hands them to a new ContextFactory, stores the result in Context and
 * returns it. Until then Context is null.
 */
using System.Collections.Generic;

namespace EventUploader.Core
{
    /// <summary>
    /// 実行時の設定情報のContextを保持する
    /// </summary>
    public class ContextHolder
    {
        /// <summary>
        /// シングルトンのインスタンス.
        /// </summary>
        private static ContextHolder instance = new ContextHolder();

        /// <summary>
        /// 起動引数を正常にパースしたコンテキストのリスト
        /// </summary>
        public IContext Context { get; set; }

        /// <summary>
        /// インスタンスを取得。
        /// </summary>
        public static ContextHolder Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// 起動引数リストを格納したプロパティ．
        /// </summary>
        public Dictionary<string, object> Parameters
        {
            get;
            set;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private ContextHolder()
        {
        }

        /// <summary>
        /// コンテキストの初期化を行います。
        /// </summary>
        /// <returns>実行時コンテキスト</returns>
        public IContext CreateInitContext()
        {
            var factory = new ContextFactory();
            factory.Parameters = this.Parameters;

            // The assignment happens only after CreateContext returns, so a failure leaves any
            // earlier Context in place.
            this.Context = factory.CreateContext();

            return this.Context;
        }
    }
}
