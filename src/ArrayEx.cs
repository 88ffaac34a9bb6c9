/*
 * Finds the first index where one array appears as a contiguous run inside another, using a Quick
 * Search style scan. IndexOf builds a shift table from the pattern, then QuickSearch compares each
 * window from its front and, on a mismatch, jumps ahead by the table value for the element just
 * past the window.
 */
using System;
using System.Collections.Generic;

namespace clsImgAggrPrj
{
    /// <summary>
    /// 配列の途中に目的の配列が存在するかを返す。
    /// 存在位置はインデックスで返す
    /// </summary>
    public static class ArrayEx
    {
        /// <summary>
        /// 配列内のパターンを検索する
        /// データ型に依存しない
        /// パターンが見つからないと -1 を返却
        /// </summary>
        /// <typeparam name="T">配列の型</typeparam>
        /// <param name="source">検索対象の配列</param>
        /// <param name="pattern">パターンとなる配列</param>
        /// <returns>見つかった場合は位置、見つからない場合は、-1</returns>
        public static int IndexOf<T>(this T[] source, T[] pattern)
        {
            return QuickSearch<T>(MakeTable(pattern), source, pattern);
        }


        private static Dictionary<T, int> MakeTable<T>(T[] pattern)
        {
            Dictionary<T, int> table = new Dictionary<T, int>(pattern.Length);
            for (int i = 0; i < pattern.Length; i++)
            {
                // A later duplicate overwrites an earlier entry, so the rightmost occurrence sets
                // the shift; for example, pattern {1,2,1} gives 1→1 and 2→2.
                table[pattern[i]] = pattern.Length - i; // 配列末尾までの「ずらし量」
            }
            return table;
        }

        private static int QuickSearch<T>(Dictionary<T, int> table, T[] source, T[] pattern)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            int length = source.Length;
            int patLength = pattern.Length;

            // The step reads source[sourcePos + patLength], the element right after the window. An
            // empty pattern matches at 0, and a pattern longer than the source skips the loop and
            // returns -1.
            for (int sourcePos = 0; sourcePos <= length - patLength; sourcePos += Shift<T>(table, patLength, source[sourcePos + patLength]))
            {
                int patPos = 0;
                // パターンの先頭から比較していく。
                for (; patPos < patLength; patPos++)
                {
                    if (!comparer.Equals(source[sourcePos + patPos], pattern[patPos]))
                        break; // ここで不一致が見つかったら終わる。
                }
                if (patPos == patLength) // 最終文字まで等しかったらパターン発見
                {
                    return sourcePos;
                }

                // Stopping at the last window keeps the increment from reading one past the end of
                // source.
                if (sourcePos == length - patLength) // 次の位置が配列の末尾を超えていたら終わる
                {
                    break;
                }
            }
            return -1;
        }


        private static int Shift<T>(Dictionary<T, int> table, int patternLength, T next)
        {
            int shift;
            if (!table.TryGetValue(next, out shift))
            {
                return patternLength + 1; // パターン中に見つからなかったら「パターン全体＋１」分ずらす
            }
            return shift;
        }
    }
}
