using EventUploader.Const;

using System.IO;

namespace EventUploader.Core
{
    /// <summary>
    /// 起動引数 --configpath 用のパーサー.
    /// </summary>
    public class ArgParserOfConfigPath : ArgParserBase
    {
        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public ArgParserOfConfigPath() : base(CommandLineConst.CONFIGPATH)
        {

        }

        /// <summary>
        /// 値の存在有無のValidateを行います。
        /// </summary>
        /// <param name="arg">起動引数の値(パス）</param>
        /// <returns>検証結果 true:成功  false:失敗</returns>
        protected override bool ValidateExists(string arg)
        {
            // File.Exists is false for an empty or invalid path, a directory, or an inaccessible
            // file, and every one of these gives CD_20.
            if (File.Exists(arg))
            {
                return true;
            }
            else
            {
                this.ExitCode = EExitCode.CD_20;
                return false;
            }
        }

    }
}
