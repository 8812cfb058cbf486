/*
 * Builds a single shared map from lower-cased option name to the validator that handles it, and
 * ArgParser looks options up in this map. The static field initializer creates the instance, so
 * the map is built once and every Instance call returns the same validators.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EventUploader.Core
{
    /// <summary>
    /// 起動引数とそのパーサーのコレクション.
    /// </summary>
    public class ArgParserHolder
    {
        /// <summary>
        /// シングルトンのインスタンス.
        /// </summary>
        private static ArgParserHolder instance = new ArgParserHolder();

        /// <summary>
        /// インスタンス.
        /// </summary>
        public static ArgParserHolder Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// 起動引数とそのパーサーのコレクション.
        /// </summary>
        public Dictionary<string, ArgParserBase> ValidatorMap
        {
            get;
            protected set;
        }

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        private ArgParserHolder()
        {
            this.initValidatorMap();
        }

        /// <summary>
        /// パーサーコレクションのの初期化を行います。
        /// </summary>
        private void initValidatorMap()
        {

            var list = new List<ArgParserBase>()
            {
                new ArgParserOfConfigPath(),
                new ArgParserOfPoolPath(),
                new ArgParserOfRCount(),
                new ArgParserOfRSeconds(),
                new ArgParserOfType(),
                new ArgParserOfInfo(),                                   // Information
                new ArgParserOfMessageHide(),
            };

            // ToDictionary throws if two validators share a ParameterName ignoring case, so each
            // option name must be unique. The validators are shared objects, and an ExitCode set
            // by a failed validation stays on them.
            ValidatorMap = list.ToDictionary(x=> x.ParameterName.ToLower(),x=>x);
        }
    }
}
