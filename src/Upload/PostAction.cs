/*
 * Decides what happens to an event file once it has been sent: PostActionFactory maps the type
 * string to RenameAction for TYPE_REN and to DeleteAction for TYPE_DEL or anything else. The
 * caller sets SentFilePath and then calls DoAction. Each action logs the underlying exception and
 * reports failure by throwing JsonFileException, CD_193 for delete and CD_194 for rename.
 */
using System;
using System.IO;
using EventUploader.Const;
using EventUploader.Exceptions;
using EventUploader.Utils;

namespace EventUploader.Upload
{
    public class PostActionFactory
    {
        /// <summary>
        /// アップロード後のアクションを返却する
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static IPostAction CreatePostAction(string type)
        {
            IPostAction action = null;

            switch (type)
            {
                case CommandLineConst.TYPE_DEL:
                    action = new DeleteAction();
                    break;
                case CommandLineConst.TYPE_REN:
                    action = new RenameAction();
                    break;
                // Any other value, including null, falls back to deletion.
                default:
                    action = new DeleteAction();
                    break;
            }

            return action;
        }

    }

    /// <summary>
    /// アップロード後に、ファイルを削除するクラス
    /// </summary>
    public class DeleteAction : IPostAction
    {
        public string SentFilePath { get; set; }

        public void DoAction()
        {
            // File.Delete does not fail for a missing file, so this check is what turns a vanished
            // file into CD_193.
            if (File.Exists(this.SentFilePath) == false)
            {
                throw new JsonFileException(EExitCode.CD_193);
            }

            try
            {
                SimpleLog.Instance.Info("ファイルの削除を実行します。ファイル名=[{0}]", this.SentFilePath);

                File.Delete(this.SentFilePath);

                SimpleLog.Instance.Info("ファイルの削除が完了しました。ファイル名=[{0}]", this.SentFilePath);
            }
            catch (Exception e)
            {
                SimpleLog.Instance.Info("ファイルの削除に失敗しました。ファイル名=[{0}]", this.SentFilePath);
                SimpleLog.Instance.Write(e);

                throw new JsonFileException(EExitCode.CD_193);
            }
        }
    }

    /// <summary>
    /// アップロード後に、ファイル名を変更するクラス
    /// </summary>
    public class RenameAction : IPostAction
    {
        private const string PREFIX_TARGET = "R";
        private const string PREFIX_SENT = "C";

        public string SentFilePath { get; set; }

        /// <summary>
        /// Replaces only the leading R of the file name with C and keeps the directory:
        /// pool\RE[1A].json becomes pool\CE[1A].json, which the selector's R*.json search no longer
        /// finds.
        /// </summary>
        public string DestFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(this.SentFilePath))
                {
                    return string.Empty;
                }

                var fileName = Path.GetFileName(this.SentFilePath);
                // The ordinal check means a lowercase r prefix is not renamed; such a name is
                // returned unchanged as the destination.
                if (!fileName.StartsWith(RenameAction.PREFIX_TARGET, StringComparison.Ordinal))
                {
                    return this.SentFilePath;
                }

                // GetDirectoryName returns null for a root path, and the empty-string fallback
                // makes Combine yield the bare new name.
                return Path.Combine(Path.GetDirectoryName(this.SentFilePath) ?? string.Empty,
                    RenameAction.PREFIX_SENT + fileName.Substring(RenameAction.PREFIX_TARGET.Length));
            }
        }

        public void DoAction()
        {
            try
            {
                SimpleLog.Instance.Info("ファイルのリネームを実行します。変更前=[{0}], 変更後=[{1}]", this.SentFilePath, this.DestFilePath);

                // File.Move fails if the destination already exists, and that failure becomes
                // CD_194 below.
                File.Move(this.SentFilePath, this.DestFilePath);

                SimpleLog.Instance.Info("ファイルのリネームが完了しました。変更前=[{0}], 変更後=[{1}]", this.SentFilePath, this.DestFilePath);
            }
            catch (Exception e)
            {
                SimpleLog.Instance.Info("ファイルのリネームに失敗しました。変更前=[{0}], 変更後=[{1}]", this.SentFilePath, this.DestFilePath);
                SimpleLog.Instance.Write(e);

                throw new JsonFileException(EExitCode.CD_194);
            }
        }
    }

}
