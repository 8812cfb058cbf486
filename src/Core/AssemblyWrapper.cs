using System;
using System.Linq;
using System.Text;

using System.Reflection;

namespace EventUploader.Core
{
    /// <summary>
    /// アセンブリの情報のラッパークラス
    /// シングルトン実装
    /// </summary>
    public class AssemblyWrapper
    {
        /// <summary>
        /// アセンブリ情報のAccessor（キャッシュ）
        /// </summary>
        private Assembly _assembly;

        /// <summary>
        /// アセンブリの名前情報の取得
        /// </summary>
        private AssemblyName _assemblyName;


        /// <summary>
        /// インスタンスアクセサ
        /// </summary>
        private static AssemblyWrapper _instance = new AssemblyWrapper();

        /// <summary>
        /// インスタンスの取得
        /// </summary>
        public static AssemblyWrapper Instance
        {
            get
            {
                return _instance ;
            }
        }

        /// <summary>
        /// 題名
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// バージョン
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 著作権
        /// </summary>
        public string Copyright { get; set; }

        /// <summary>
        /// アセンブリ名
        /// </summary>
        public string Name
        {
            get;
            internal set;
        }
        
        /// <summary>
        /// プライベートコンストラクタ
        /// </summary>
        private AssemblyWrapper()
        {
            // Always the uploader's own assembly, whichever assembly calls Instance.
            _assembly = Assembly.GetExecutingAssembly();
            _assemblyName = _assembly.GetName();

            this.Name = _assemblyName.Name;

            var titleAttribute = GetCustomAttributeFirst<AssemblyTitleAttribute>(_assembly);
            Title = titleAttribute != null ? titleAttribute.Title : string.Empty;

            Version = ToVersionStr(_assemblyName.Version);

            var copyrightAttribute = GetCustomAttributeFirst<AssemblyCopyrightAttribute>(_assembly);
            Copyright = copyrightAttribute != null ? copyrightAttribute.Copyright : string.Empty;
            
        }

        /// <summary>
        /// 指定したアセンブリの指定したCustomAttributeの最初の情報を取得します。
        /// </summary>
        /// <typeparam name="T">CustomAttribute継承クラス</typeparam>
        /// <param name="asm">アセンブリ</param>
        /// <returns>先頭インスタンス</returns>
        private T GetCustomAttributeFirst<T>(Assembly asm)
        {
            // Null when the assembly carries no attribute T; T must be the attribute type or the
            // cast throws.
            return (T)asm.GetCustomAttributes(typeof(T), false).FirstOrDefault();
        }

        /// <summary>
        /// バージョンをバージョン文字列に変換します。
        /// </summary>
        /// <param name="version">バージョン</param>
        /// <returns>バージョン文字列</returns>
        private string ToVersionStr(Version version)
        {
            StringBuilder sb = new StringBuilder();
            var minorPadded = version.Minor.ToString().PadLeft(2, '0');
            sb.Append(version.Major).Append(".").Append(minorPadded);

            return sb.ToString();
        }

        /// <summary>
        /// Testingで呼び出される目的で作ったよ。
        /// </summary>
        public void PrintTest()
        {
        }
    }
}
