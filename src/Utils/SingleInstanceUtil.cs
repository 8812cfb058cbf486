using System;
using System.ComponentModel;
using System.Linq;

using System.Reflection;
using System.Threading;
using System.Diagnostics;

namespace EventUploader.Utils
{
    /// <summary>
    /// 単一起動のためのクラスです。
    /// </summary>
    public class SingleInstanceUtil : IDisposable
    {
        /// <summary>
        /// セマフォ
        /// </summary>
        private readonly Semaphore _semaphore;

        /// <summary>
        /// Disposeメソッドが一度でも呼ばれたかどうか.
        /// </summary>
        protected bool disposed;

        /// <summary>
        /// 初回起動と判定した起動制御（プロセス終了までセマフォを保持する）
        /// </summary>
        private static SingleInstanceUtil _firstInstance;

        /// <summary>
        /// 初回起動フラグ.
        /// </summary>
        public bool IsFirstInstance
        {
            get;
            set;
        }

        /// <summary>
        /// 同フォルダ内の同一プロセスの存在フラグ.
        /// </summary>
        public bool IsExistsSameFolderProcess
        {
            get;
            set;
        }

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public SingleInstanceUtil()
            : this(Assembly.GetExecutingAssembly())
        {
        }

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="asm">アセンブリ</param>
        public SingleInstanceUtil(Assembly asm)
        {
            IsFirstInstance = true;
            IsExistsSameFolderProcess = false;

            bool createdNew = false;

            // The named semaphore is shared across the machine under the assembly's simple name;
            // createdNew is true only in the process that created it. The semaphore is never
            // waited on or released; only its existence is used.
            _semaphore = new Semaphore(0, 1, asm.GetName().Name, out createdNew);

            IsFirstInstance = createdNew;

            if (!createdNew)
            {
                ///////////////////////////////////
                // 単一起動アプリであった場合
                Process current_process = Process.GetCurrentProcess();
                Process[] current_processes = Process.GetProcessesByName(current_process.ProcessName);

                // Set only when a process with the same name runs from the same executable path.
                // The count includes the current process, so more than 1 means at least one other.
                if (current_processes.Any()
                    && current_processes.Count(x => getFileName(x) == current_process.MainModule.FileName) > 1
                    && current_processes.FirstOrDefault(p => p.Id != current_process.Id) != null)
                {
                    IsExistsSameFolderProcess = true;
                }

                foreach (Process p in current_processes)
                {
                    p.Dispose();
                }
                current_process.Dispose();
            }

        }

        /// <summary>
        /// プロセスの実行ファイルパスを取得します。（別ユーザーや別ビット数で参照できない場合はnull）
        /// </summary>
        /// <param name="process">プロセス</param>
        /// <returns>実行ファイルパス</returns>
        private static string getFileName(Process process)
        {
            try
            {
                return process.MainModule.FileName;
            }
            catch (Win32Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// デストラクタ.
        /// </summary>
        ~SingleInstanceUtil()
        {
            // The finalizer path does not touch _semaphore, which is a managed object that is
            // finalized on its own.
            Dispose(false);
        }

        /// <summary>
        /// スレッドリソースのスロットを解放.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // GCがFinalizeを呼びだすのを抑制させる。
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 以下、本格的なDispose実処理
        /// </summary>
        /// <param name="disposing">マネージドリソースを解放するかどうか</param>
        protected virtual void Dispose(bool disposing)
        {
            // disposed is set after the check, so repeated Dispose calls release the semaphore
            // only once.
            if (!this.disposed)
            {
                if (disposing)
                {
                    // 管理対象のリソースを開放する
                    this._semaphore.Dispose();
                }
            }
            this.disposed = true;
        }

        /// <summary>
        /// アプリケーション二重起動ﾁｪｯｸ(を行った結果を返す)
        /// </summary>
        /// <returns>true=二重起動、false=正常操作</returns>
        public static bool IsExistsProcess()
        {
            // 結果作業領域（初期値は「false：正常操作」を設定）
            bool result = false;

            // 二重起動防止オブジェクト生成
            SingleInstanceUtil util = new SingleInstanceUtil();

            // 正常な単一起動ではない場合
            if (util.IsFirstInstance == false)
            {
                result = true;
            }

            // リソース開放（初回起動の場合は、二重起動を検出できるようにプロセス終了までセマフォを保持する）
            if (result)
            {
                util.Dispose();
            }
            else
            {
                _firstInstance = util;
            }

            // 結果返却
            return result;
        }
    }
}
