using EventUploader.Const;

namespace EventUploader.Core
{
    /// <summary>
    /// 起動引数 --messagehide 用のパーサー.
    /// </summary>
    public class ArgParserOfMessageHide : ArgParserBase
    {
        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public ArgParserOfMessageHide() : base(CommandLineConst.MESSAGEHIDE)
        {
            // A flag with no value; the token after it is parsed as an option of its own.
            this.IsSingleParameter = true;

        }
    }
}
