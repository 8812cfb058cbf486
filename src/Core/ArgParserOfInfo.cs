using EventUploader.Const;

namespace EventUploader.Core
{
    /// <summary>
    /// 起動引数 --info 用のパーサー.
    /// </summary>
    public class ArgParserOfInfo : ArgParserBase
    {
        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public ArgParserOfInfo() : base(CommandLineConst.INFO)
        {
            // A flag with no value; the token after it is parsed as an option of its own.
            this.IsSingleParameter = true;

        }
    }
}
