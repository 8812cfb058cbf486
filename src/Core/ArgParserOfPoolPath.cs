using EventUploader.Const;
using System.IO;

namespace EventUploader.Core
{
    /// <summary>
    /// 起動引数 --poolpath 用のパーサー.
    /// </summary>
    public class ArgParserOfPoolPath : ArgParserBase
    {
        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public ArgParserOfPoolPath() : base(CommandLineConst.POOLPATH)
        {
        }

        /// <summary>
        /// 値の存在有無のValidateを行います。
        /// </summary>
        /// <param name="arg">起動引数の値(ディレクトリパス)</param>
        /// <returns>検証結果 true:成功  false:失敗</returns>
        protected override bool ValidateExists(string arg)
        {
            // Directory.Exists is false for an empty or invalid path, a path to a file, or an
            // inaccessible directory, and every one of these gives CD_19.
            if (Directory.Exists(arg))
            {
                return true;
            }
            else
            {
                this.ExitCode = EExitCode.CD_19;
                return false;
            }

        }
    }
}
