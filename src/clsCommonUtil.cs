/*
 * Independent static helpers: checking that doubles are finite, ordering a max/min pair, file,
 * folder and extension checks, and small string formatting. They keep no state, so they can be
 * called in any order.
 */
using System;
using System.IO;

namespace clsImgAggrPrj
{
    /// <summary>
    /// 共通ユーティリティ
    /// </summary>
    public static class clsCommonUtil
    {
        /// <summary>
        /// 値が使用可能か(NaN,無限大以外)
        /// </summary>
        public static bool checkDoubleValueEnable(double dVal)
        {
            // Rejects NaN and both infinities, e.g. the result of 0.0/0.0 or 1.0/0.0.
            return !double.IsNaN(dVal) && !double.IsInfinity(dVal);
        }

        /// <summary>
        /// minがmaxより大きい時、入れ替える
        /// </summary>
        public static void checkMaxMin(ref double max, ref double min)
        {
            // Equal values are left as they are; max=2, min=5 becomes max=5, min=2.
            if (min > max)
            {
                double dWork = max;
                max = min;
                min = dWork;
            }
        }

        /// <summary>
        /// ファイル存在チェック
        /// </summary>
        public static bool chkFileExists(string file)
        {
            return File.Exists(file);
        }

        /// <summary>
        /// ファイル数の表示文字列
        /// </summary>
        public static string getFileNumStr(int iFileNum)
        {
            // Gives "1 file", but "0 files" and "3 files".
            return iFileNum.ToString() + (iFileNum == 1 ? " file" : " files");
        }

        /// <summary>
        /// パスからファイル名を取得する
        /// </summary>
        public static string getFileName(string path)
        {
            return Path.GetFileName(path);
        }

        /// <summary>
        /// 桁数に満たない場合、左をsPadで埋める
        /// </summary>
        public static string getDisitNumPadding(string sNum, string sPad, int iDigits)
        {
            string sRet = sNum;
            // The whole sPad is prepended each pass, so a multi-character pad can overshoot: "7",
            // "ab", 4 gives "abab7". A string already at least iDigits long is returned unchanged.
            while (sRet.Length < iDigits)
            {
                sRet = sPad + sRet;
            }
            return sRet;
        }

        /// <summary>
        /// 拡張子チェック(大文字小文字を区別しない)
        /// </summary>
        public static bool checkFileExtension(string file, string ext)
        {
            // Accepts "tif" or ".tif", because Path.GetExtension includes the dot.
            string sExt = ext.StartsWith(".") ? ext : "." + ext;
            return string.Equals(Path.GetExtension(file), sExt, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// フォルダ存在チェック
        /// </summary>
        public static bool checkEntryPath(string path, ref string retMsg)
        {
            bool bRet = Directory.Exists(path);
            // The message ends with CRLF so several messages can be appended one after another.
            retMsg = bRet ? "" : "- Folder does not exist.[" + path + "]\r\n";
            return bRet;
        }

        /// <summary>
        /// パスの最後をディレクトリ区切り文字にする
        /// </summary>
        public static string chkPathEnd(string path)
        {
            // Either separator counts; otherwise the primary separator is appended, e.g. "data"
            // becomes "data\" on Windows.
            if (path.EndsWith(Path.DirectorySeparatorChar.ToString()) || path.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                return path;
            }
            return path + Path.DirectorySeparatorChar;
        }
    }
}
