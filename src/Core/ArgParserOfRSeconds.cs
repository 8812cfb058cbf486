/*
 * Checks that the --rseconds value is a whole number of zero or more. Each failure sets ExitCode
 * to CD_17 before returning false, so ArgParser throws a CommandLineException with that code.
 */
using System;

using EventUploader.Const;


namespace EventUploader.Core
{
    /// <summary>
    /// 起動引数 --rseconds 用のパーサー.
    /// </summary>
    public class ArgParserOfRSeconds : ArgParserBase
    {
        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public ArgParserOfRSeconds() : base(CommandLineConst.RSECONDS)
        {
        }

        /// <summary>
        /// 値のValidateを行います。
        /// </summary>
        /// <param name="arg">起動引数の値</param>
        /// <returns>検証結果 true:成功  false:失敗</returns>
        protected override bool ValidateParse(string arg)
        {
            int rseconds = 0;

            try
            {
                // An empty value or text like "x5" throws FormatException, and a number beyond int
                // range throws OverflowException.
                rseconds = Convert.ToInt32(arg);
            }
            catch (FormatException)
            {
                this.ExitCode = EExitCode.CD_17;
                return false;
            }
            catch (OverflowException)
            {
                this.ExitCode = EExitCode.CD_17;
                return false;
            }
            
            // Parsed negatives such as "-3" are rejected here.
            if (rseconds < 0 || rseconds > int.MaxValue)
            {
                this.ExitCode = EExitCode.CD_17;
                return false;
            }
            return true;
        }

    }
}
