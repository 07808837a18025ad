using System;
using System.Collections.Generic;

namespace QuameLor.Core
{
    /// <summary>
    /// POCO モデル
    /// </summary>
    public class NewVersionInfo
    {
        /// <summary>
        /// バージョン番号
        /// </summary>
        public string Version;

        /// <summary>
        /// 変更点キーと文字列
        /// </summary>
        public Dictionary<string, string> Changes;

        /// <summary>
        /// ファイルサイズ
        /// </summary>
        public long InstallerSize;

        /// <summary>
        /// ダウンロード元URL
        /// </summary>
        public string DownloadUrl;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NewVersionInfo()
        {
            // Version and Changes start empty and InstallerSize starts at zero, so a fresh
            // instance can be read without null checks. DownloadUrl is left null.
            Version = "";
            Changes = new Dictionary<string, string>();
            InstallerSize = 0;
        }

        /// <summary>
        /// メソッド
        /// </summary>
        public void Clear()
        {
            Version = "";
            // Changes is a public field and may have been set to null from outside, so it is
            // cleared only when present. DownloadUrl is not reset here.
            if ( Changes != null )
            {
                Changes.Clear();
            }
            InstallerSize = 0;
        }
    }
}
