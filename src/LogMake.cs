/*
 * Writes one log line per LogMakeGo call, stamped with the local time, a tag and a text; each call
 * opens the file, writes, and closes it, either appending or starting the file over.
 */
using System;
using System.IO;
using System.Text;

namespace LogMake
{
    /// <summary>
    /// ログファイルの書き込み
    /// </summary>
    public class LogMake
    {
        // ログファイルのフルパス
        private string mFilePath;

        /// <param name="folder">ログを書き込むフォルダ名</param>
        /// <param name="fileName">ログファイル名</param>
        public LogMake(string folder, string fileName)
        {
            mFilePath = Path.Combine(folder, fileName);
        }

        /// <summary>
        /// 日時・タグ・内容を1行書き込む
        /// </summary>
        /// <param name="append">false：ログを新しく始める true：追記</param>
        public void LogMakeGo(bool append, string tag, string text)
        {
            using (StreamWriter sw = new StreamWriter(mFilePath, append, Encoding.UTF8))
            {
                // The "/" in the format is the current culture's date separator, so the stamp can
                // differ by machine setting.
                sw.WriteLine("{0:yyyy/MM/dd HH:mm:ss} {1} {2}", DateTime.Now, tag, text);
            }
        }
    }
}
