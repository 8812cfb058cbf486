/*
 * Turns raw arguments into a map from lower-cased option name to value, using the validators
 * registered in ArgParserHolder. Unknown tokens are skipped, and flag options map to an empty
 * string. Any other option consumes the next token as its value, which must pass its validator or
 * a CommandLineException with that validator's exit code is thrown.
 */
using System;
using System.Collections.Generic;

namespace EventUploader.Core
{
    /// <summary>
    /// 起動引数パーサー.
    /// </summary>
    public class ArgParser
    {

        /// <summary>
        /// 起動引数を解析します。
        /// </summary>
        /// <param name="args">起動引数</param>
        /// <returns>パラメーターと値のセット</returns>
        public static Dictionary<string, object> Parse(string[] args)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            Dictionary<string, ArgParserBase> map = ArgParserHolder.Instance.ValidatorMap;

            int max =  args.Length;
            for (int i = 0; i < max; i++)
            {
                // Surrounding double quotes are stripped and the name is lower-cased, so
                // "\"--PoolPath\"" matches --poolpath.
                string str_arg = args[i].Trim(new char[] { '"' });

                if (!map.ContainsKey(str_arg.ToLower()))
                {
                    continue;
                }

                var validator = map[str_arg.ToLower()];

                if (validator.IsSingleParameter)
                {
                    // Dictionary.Add throws ArgumentException when the same option appears twice.
                    result.Add(str_arg.ToLower(), String.Empty);
                    continue;
                }

                // 次の要素はここで取出してしまう
                i++;

                string str_param = string.Empty;

                // An option given as the last token gets an empty value, which its validator then
                // judges.
                if (i < max)
                {
                    str_param = args[i].Trim(new char[] { '"' });
                }

                if (!validator.Validate(str_param))
                {
                    throw new Exceptions.CommandLineException(validator.ExitCode);
                }

                result.Add(str_arg.ToLower(), str_param);

            }

            return result;
        }
    }
}
