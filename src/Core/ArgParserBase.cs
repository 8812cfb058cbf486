using EventUploader.Const;

namespace EventUploader.Core
{
    /// <summary>
    /// 起動引数パーサーの基底クラス.
    /// </summary>
    public class ArgParserBase
    {
        /// <summary>
        /// パラメーター名.
        /// </summary>
        public string ParameterName
        {
            get;
            protected set;
        }

        /// <summary>
        /// 実行中に利用する値存在フラグ.
        /// </summary>
        public bool IsSingleParameter
        {
            // True for flags that take no value; ArgParser then stores an empty string and does
            // not consume the next token.
            get;
            protected set;
        }

        /// <summary>
        /// エラー終了コード.
        /// </summary>
        public EExitCode ExitCode;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="parameterName">パラメーター名</param>
        protected ArgParserBase(string parameterName)
        {
            // Subclasses keep the name exactly as the dictionary key source; ArgParserHolder
            // lowercases it.
            this.ParameterName = parameterName;
            IsSingleParameter = false;
        }

        /// <summary>
        /// 引数のパラメーター名がこのクラスが処理するパラメーター名と同一であるかどうかの判定を行います。
        /// </summary>
        /// <param name="parameterName">パラメーター名</param>
        /// <returns>判定結果 true:一致  false:不一致</returns>
        public virtual bool IsMatch(string parameterName)
        {
            // Case-insensitive comparison, so "--RCount" matches "--rcount".
            return string.Compare(this.ParameterName, parameterName, true) == 0;
        }

        /// <summary>
        /// 起動引数の値の検証を行います。
        /// </summary>
        /// <param name="arg">起動引数の値</param>
        /// <returns>検証結果 true:成功  false:失敗</returns>
        public virtual bool Validate(string arg)
        {
            // The parse check runs before the existence check, and the first failure's ExitCode is
            // the one reported.
            if (!this.ValidateParse(arg))
            {
                return false;
            }

            if (!this.ValidateExists(arg))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 値のValidateを行います。
        /// </summary>
        /// <param name="arg">起動引数の値</param>
        /// <returns>検証結果 true:成功  false:失敗</returns>
        protected virtual bool ValidateParse(string arg)
        {
            // By default every value passes, including an empty one.
            return true;
        }

        /// <summary>
        /// 値の存在有無のValidateを行います。
        /// </summary>
        /// <param name="arg">起動引数の値</param>
        /// <returns>検証結果 true:成功  false:失敗</returns>
        protected virtual bool ValidateExists(string arg)
        {
            return true;
        }
    }
}
