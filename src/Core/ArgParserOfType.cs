using System;
using System.Collections.Generic;
using System.Linq;

using EventUploader.Const;


namespace EventUploader.Core
{
    /// <summary>
    /// 起動引数 --type 用のパーサー.
    /// </summary>
    public class ArgParserOfType : ArgParserBase
    {
        /// <summary>
        /// 許容する値のコレクション
        /// </summary>
        private static readonly HashSet<string> TYPE_LIST = new HashSet<string>()
        { CommandLineConst.TYPE_DEL, CommandLineConst.TYPE_REN };

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public ArgParserOfType() : base(CommandLineConst.TYPE)
        {
        }

        /// <summary>
        /// 値のValidateを行います。
        /// </summary>
        /// <param name="arg">起動引数の値</param>
        /// <returns>検証結果 true:成功  false:失敗</returns>
        protected override bool ValidateParse(string arg)
        {
            // The match is case-sensitive; only "DEL" and "REN" pass, and "del" fails with CD_18.
            if (TYPE_LIST.Contains(arg))
            {
                return true;
            }
            else
            {
                this.ExitCode = EExitCode.CD_18;
                return false;
            }
        }

    }
}
