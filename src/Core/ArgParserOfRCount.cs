/*
 * Checks that the --rcount value is a whole number of zero or more. Each failure sets ExitCode to
 * CD_16 before returning false, which ArgParser turns into a CommandLineException.
 */
using System;

using EventUploader.Const;


namespace EventUploader.Core
{
    /// <summary>
    /// 起動引数 --rcount 用のパーサー.
    /// </summary>
    public class ArgParserOfRCount : ArgParserBase
    {
        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public ArgParserOfRCount() : base(CommandLineConst.RCOUNT)
        {
        }

        /// <summary>
        /// 値のValidateを行います。
        /// </summary>
        /// <param name="arg">起動引数の値</param>
        /// <returns>検証結果 true:成功  false:失敗</returns>
        protected override bool ValidateParse(string arg)
        {
            int rcount = 0;

            try
            {
                // An empty value (option given last) or text like "abc" throws FormatException,
                // and "3000000000" throws OverflowException.
                rcount = Convert.ToInt32(arg);
            }
            catch (FormatException)
            {
                this.ExitCode = EExitCode.CD_16;
                return false;
            }
            catch (OverflowException)
            {
                this.ExitCode = EExitCode.CD_16;
                return false;
            }
            
            // Parsed negatives such as "-1" are rejected here.
            if (rcount < 0 || rcount > int.MaxValue)
            {
                this.ExitCode = EExitCode.CD_16;
                return false;
            }
            return true;
        }

    }
}
