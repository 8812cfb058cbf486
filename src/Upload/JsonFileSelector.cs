/*
 * Lists the event files in a pool directory and hands them out one at a time in a fixed order. The
 * constructor collects files matching R*.json whose base name is RE[id] or RL[id], with an id of
 * one to eight digits or capital letters, maps a sort key to each path and sorts the keys.
 * SearchNext then moves a cursor along that sorted list and sets CurrentTargetPath, so it must be
 * called once before CurrentTargetPath is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace EventUploader.Upload
{
    public class JsonFileSelector
    {
        /// <summary>
        /// 送信対象JSONに付与されているプレフィックスの正規表現
        /// </summary>
        private readonly Regex JSON_REGEX = new Regex(@"^(R[EL])\[([0-9A-Z]{1,8})\]$");

        /// <summary>
        /// 送信対象検索処理の中で使用するファイル名（R*.json）
        /// </summary>
        private const string SEARCH_PATTERN = "R*.json";


        /// <summary>
        /// イベントプール格納パス
        /// コンストラクタでのみ受付ける
        /// </summary>
        public string EventPoolPath { get; protected set; }

        /// <summary>
        /// 投稿する対象パス
        /// 検索時に都度更新される
        /// </summary>
        public string CurrentTargetPath { get; protected set; }


        /// <summary>
        /// 送信対象ファイル名
        /// 
        /// 投稿実行順に昇順で格納されている
        /// [ABCDEFGH][CH]の形式で格納することで、昇順ソートで自動で並ぶようになる
        /// </summary>
        private List<string> idList = new List<string>();

        /// <summary>
        /// ファイルIdをキーとしたファイルパスの配列
        /// </summary>
        private Dictionary<string, string> filePathIdMap = null;

        /// <summary>
        /// コンストラクタ
        /// イベントプールのパスを受け付ける
        /// </summary>
        /// <param name="eventPoolPath"></param>
        public JsonFileSelector(string eventPoolPath)
        {
            this.EventPoolPath = eventPoolPath;
            this.initFileList();
        }

        /// <summary>
        /// 送信対象ファイルリスト初期化処理
        /// ID文字列とファイルパスの配列、送信対象IDの文字列配列を作成する
        /// </summary>
        private void initFileList()
        {
            // An empty path leaves idList empty and filePathIdMap null, so SearchNext returns
            // false at once without touching the map.
            if (string.IsNullOrEmpty(this.EventPoolPath))
            {
                return;
            }

            this.filePathIdMap = new Dictionary<string, string>();
            this.idList = new List<string>();

            // A missing directory makes Directory.GetFiles throw from the constructor.
            foreach (var filepath in Directory.GetFiles(this.EventPoolPath, SEARCH_PATTERN))
            {
                var filename = Path.GetFileNameWithoutExtension(filepath);
                var matcher = this.JSON_REGEX.Match(filename);
                if (!matcher.Success)
                {
                    // Names that fail the pattern, such as lowercase ids, are skipped; files
                    // renamed to a C prefix by RenameAction no longer match R*.json at all.
                    continue;
                }

                var eventChar = matcher.Result("$1");
                // The key is the id right-aligned to eight characters plus the prefix: RE[1A]
                // gives "      1ARE", so ids sort first and the RE/RL prefix only separates equal
                // ids.
                var eventId = matcher.Result("$2").PadLeft(8) + eventChar;

                this.filePathIdMap.Add(eventId, filepath);
                this.idList.Add(eventId);
            }

            // Sorted with the default string comparison of List.Sort; this order is the send
            // order.
            this.idList.Sort();
        }
        /// <summary>
        /// Idリストの中から次の送信対象ファイルを取得する
        /// </summary>
        /// <returns></returns>
        public bool SearchNext()
        {
            var isExists = false;
            // The cursor starts at -1, so the first call selects index 0; past the end it returns
            // false and leaves CurrentTargetPath at the last file.
            int targetIndex = this._currentIndex;
            targetIndex++;
            if (targetIndex < this.idList.Count())
            {
                // リストに次のIDが存在する場合は、ID文字列とファイルパスを更新。
                var targetId = this.idList[targetIndex];
                this.CurrentTargetPath = this.filePathIdMap[targetId];
                this._currentIndex = targetIndex;
                isExists = true;
            }

            return isExists;
        }

        private int _currentIndex = -1;
    }
}
