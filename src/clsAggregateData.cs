/*
 * Computes the statistics for one ring of image pixels. SetAggregateDist reads each coordinate's
 * image value and divides it by the file count. It looks up the coordinate's mask state, where 0
 * is usable, 1 is dead and 2 is invalid. It then sums and averages the usable values, can mark
 * outliers as invalid and recompute, and builds a histogram, variance and standard deviation. The
 * statistics properties are written only when at least one usable value exists and the optional
 * count threshold passes; otherwise they keep the zeros set at the start of the call. SetAggrData
 * is a second entry point that stores totals computed elsewhere and derives the average from them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace clsImgAggrPrj
{
    /// <summary>
    /// 集計データクラス
    /// </summary>
    public class clsAggregateData
    {
        /// <summary>
        /// 距離
        /// </summary>
        public int Distance { get; private set; }

        /// <summary>
        /// Dead値数
        /// </summary>
        public int Dead { get; private set; }

        /// <summary>
        /// 不正値数
        /// </summary>
        public int Invalid { get; private set; }

        /// <summary>
        /// データ数
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// 総和
        /// </summary>
        public double Total { get; private set; }

        /// <summary>
        /// 平均値
        /// </summary>
        public double Average { get; private set; }

        /// <summary>
        /// 分散
        /// </summary>
        public double Variance { get; private set; }

        /// <summary>
        /// 標準偏差
        /// </summary>
        public double StdDev { get; private set; }

        /// <summary>
        /// ファイル数
        /// </summary>
        public int FileCount { get; private set; }


        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public string ErrMsg { get; private set; } = "";

        /// <summary>
        /// エラーSTrace
        /// </summary>
        public string ErrTrace { get; private set; } = "";

        /// <summary>
        /// コンストラクタ処理
        /// </summary>
        public clsAggregateData()
        {
            // Every counter and statistic starts at zero, so an instance that never received data
            // reports an empty result.
            this.Distance = 0;
            this.Dead = 0;
            this.Invalid = 0;
            this.Count = 0;
            this.Total = 0.0;
            this.Average = 0.0;
            this.Variance = 0.0;
            this.StdDev = 0.0;
            this.FileCount = 0;
        }

        /// <summary>
        /// 集計データセット
        /// </summary>
        /// <param name="iDistance">距離</param>
        /// <param name="iDead">Dead値数</param>
        /// <param name="iInvalid">不正値数</param>
        /// <param name="iCount">データ数</param>
        /// <param name="iTotal">総和</param>
        /// <param name="iFileCnt">ファイル数</param>
        public void SetAggrData(int iDistance, int iDead, int iInvalid, int iCount, double iTotal, int iFileCnt)
        {
            // Values are stored as given; Variance and StdDev are left untouched by this path.
            this.Distance = iDistance;
            this.Dead = iDead;
            this.Invalid = iInvalid;
            this.Count = iCount;
            this.Total = iTotal;
            this.FileCount = iFileCnt;

            // The average depends on Count, Dead, Invalid and Total, so it must run after all of
            // them are assigned.
            SetAverage();
        }

        /// <summary>
        /// 平均値算出
        /// </summary>
        private void SetAverage()
        {
            // Dead and invalid entries are excluded from the divisor; e.g. Count 100, Dead 5,
            // Invalid 3 and Total 460 give 460 / 92 = 5.0.
            double cnt = this.Count - (this.Dead + this.Invalid);
            double ave = this.Total / cnt;
            this.Average = ave;
        }

        /// <summary>
        /// 集計データ算出 (半径)
        /// </summary>
        /// <param name="cImgData"></param>
        /// <param name="arrCrd">集計座標Pointクラス配列</param>
        /// <param name="arrMaskData">マスクデータ</param>
        /// <param name="dist">距離(リングの半径)</param>
        /// <param name="iFileCnt">ファイル数</param>
        /// <param name="dCountThreshold">カウント数足切り閾値</param>
        /// <param name="dInvalidThreshold">不正値足切り閾値</param>
        /// <param name="bSubThreshold">不正値足切り閾値使用時、平均値からの差分値でしきい値判定する場合 true</param>
        /// <param name="retMask">不正値足切りでNaNになったPointをTAB区切りで返す</param>
        /// <param name="retHistData">ヒストグラムのデータをTAB区切りで返す</param>
        /// <param name="retHistNum">ヒストグラムの頻度をTAB区切りで返す</param>
        /// <returns>true=正常, false=異常</returns>
        public bool SetAggregateDist(clsImgData cImgData, Point[] arrCrd, int[][] arrMaskData, int dist, int iFileCnt , double dCountThreshold, double dInvalidThreshold, bool bSubThreshold, ref string retMask, ref string retHistData, ref string retHistNum)
        {
            // Error text is cleared first so a successful call never carries a message from an
            // earlier failure.
            ErrMsg = "";
            ErrTrace = "";
            bool bret = false;

            // The ref outputs are emptied up front, so a rejected ring or an exception returns
            // empty strings rather than the caller's old text.
            retMask = "";
            retHistData = "";
            retHistNum = "";

            try
            {
                // Results are reset before any work, so a rejected ring reports zeros together
                // with the new distance and file count.
                this.Dead = 0;
                this.Invalid = 0;
                this.Count = 0;
                this.FileCount = iFileCnt;
                this.Distance = dist;
                this.Total = 0.0;
                this.Average = 0.0;
                this.Variance = 0.0;
                this.StdDev = 0.0;

                double dtotal = 0.0;

                // 各座標の観測値取得
                double[] arrImgData = GetImgDataCrd(arrCrd, cImgData, iFileCnt); 

                // 各座標対象マスクデータ
                int[] arrState = GetStateCrd(arrCrd, arrMaskData);

                // 集計
                int dead;
                int invalid;
                int enable;
                // The first pass also turns usable slots with negative values into dead (state 1),
                // and the returned array replaces arrState so every later step sees that
                // reclassification.
                GetAggregate(arrImgData, arrState, out dead, out invalid, out enable, out dtotal,out arrState);

                double dave = 0.0;
                double dvariance = 0.0;
                double dstddev = 0.0;

                // 平均計算
                if (enable > 0)
                {
                    // The average covers only usable, non-negative values; with no such values the
                    // whole block is skipped and the ring is not accepted.
                    dave = dtotal / enable;

                    // 不正値判定
                    if(dInvalidThreshold > 0.0)
                    {

                        // Outlier testing compares each value either with the average directly or
                        // with the mean absolute deviation around it; both return a new state
                        // array with state 2 for rejected values.
                        if (bSubThreshold == true)
                        {
                            // しきい値判定 平均値からの差分値でしきい値判定する場合

                            arrState = GetStateInvalidThresholdSub(arrImgData, arrState, dInvalidThreshold, dave);
                        }
                        else
                        {
                            //しきい値判定

                            arrState = GetStateInvalidThreshold(arrImgData, arrState, dInvalidThreshold, dave);
                        }


                        //マスクステータスをフィルタ
                        GetAggregate(arrImgData, arrState, out dead, out invalid, out enable, out dtotal,out arrState);

                        //NANをTAB区切りで保存

                        string msg = "";
                        // Every coordinate in state 2 is written as "X Y", joined by tabs. This
                        // includes values the mask already marked invalid, not only those rejected
                        // here; e.g. two points give "10 20\t11 20".
                        int mask_cnt = 0;
                        for (int i = 0; i < arrCrd.Length; i++)
                        {
                            // Usable coordinates are skipped, and dead ones fall through without
                            // being written.
                            if (arrState[i] == 0)
                            {
                                continue;
                            }
                            if (arrState[i] == 2)
                            {
                                if(mask_cnt > 0)
                                {
                                    msg += "\t";
                                }
                                msg += string.Format("{0} {1}", arrCrd[i].X, arrCrd[i].Y);
                                mask_cnt++;
                            }
                        }
                        // retMask is set only when outlier filtering ran; otherwise it stays
                        // empty.
                        retMask = msg;

                        // 平均値の再計算
                        dave = dtotal / enable;
                    }

                    // ヒストグラム(平均値の算出対象データ)
                    stHistogram[] arrHist = GetHistogram(arrImgData.Where((dval, i) => arrState[i] == 0).ToArray());
                    // Data and frequency strings are parallel, sorted by value and built only from
                    // coordinates still in state 0, so position k in each describes the same bin.
                    retHistData = string.Join("\t", arrHist.Select(h => h.Data));
                    retHistNum = string.Join("\t", arrHist.Select(h => h.Num));

                    // 分散, 標準偏差
                    GetVarianceStdDev(arrImgData, arrState, dave, enable, out dvariance, out dstddev);
                }

                // 判定
                if (enable > 0)
                {
                    
                    // A count threshold of zero or less accepts the ring without checking the
                    // valid rate.
                    bool bCntThreshold = true;
                    if (dCountThreshold > 0.0)
                    {
                        // 足きり閾値判定
                        bCntThreshold = JudgeCountThreshold(arrState, dCountThreshold);
                    }

                    //足きり閾値以上の場合保存
                    if(bCntThreshold == true)
                    {
                        // Count is rebuilt as dead + invalid + enabled. Coordinates whose mask
                        // state is not 0, 1 or 2 are therefore left out of Count.
                        this.Dead = dead;
                        this.Invalid = invalid;
                        this.Count = dead + invalid + enable;
                        this.Total = dtotal;
                        this.Average = dave;
                        this.Variance = dvariance;
                        this.StdDev = dstddev;

                        bret = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // After an exception the properties may hold the zeros set at the start, and the
                // ref outputs keep whatever had been built so far.
                this.ErrMsg = ex.Message;
                this.ErrTrace = ex.StackTrace;
                return false;
            }

            // This is false when no usable value existed or the count threshold rejected the ring.
            return bret;
        }

        /// <summary>
        /// ヒストグラム算出
        /// </summary>
        /// <param name="arrData">集計対象データ配列</param>
        /// <returns>ヒストグラム</returns>
        private stHistogram[] GetHistogram(double[] arrData)
        {
            // Each input is matched against the existing bins by a linear search, so the cost
            // grows with the number of inputs times the number of distinct values.
            List<stHistogram> arrHistogram = new List<stHistogram>();


            //ヒストグラム作成

            for (int i = 0; i < arrData.Length; i++)
            {
                int idx = -1;
                // Bins are matched by exact double equality, so values that differ only in their
                // last bits get separate entries.
                var q = arrHistogram.Select((item, index) => new { Index = index, Value = item }).Where(item => item.Value.Data == arrData[i]).Select(item => item.Index).ToList();
                if(q.Count > 0)
                {
                    idx = q[0];
                }
                

                if (idx < 0)
                {
                    //新規
                    stHistogram hist = new stHistogram(arrData[i], 1);
                    arrHistogram.Add(hist);
                }
                else
                {
                    // データ更新
                    stHistogram hist = arrHistogram[idx];
                    // stHistogram is a struct, so the incremented copy must be written back.
                    // Removing and inserting at the same index keeps the list order unchanged.
                    hist.Num++;
                    arrHistogram.RemoveAt(idx);
                    arrHistogram.Insert(idx, hist);
                }
            }


            // データでソート
            arrHistogram = new List<stHistogram>(arrHistogram.OrderBy(x => x.Data));

            return arrHistogram.ToArray();
        }


        // カウント数足切り閾値判定
        private bool JudgeCountThreshold(int[] arrState, double dCountThreshold)
        {
            // The valid rate is the share of coordinates that are neither dead nor invalid; e.g.
            // 80 coordinates with 6 dead and 4 invalid give 70/80 = 0.875, which passes a
            // threshold of 0.8.
            bool bret = false;

            int ccnt = arrState.Length;
            int dcnt = 0;
            int icnt = 0;
            int ecnt = 0;

            for (int i = 0; i < arrState.Length; i++)
            {
                switch (arrState[i])
                {
                    case 0:
                        ecnt++;
                        break;
                    case 1:
                        dcnt++;
                        break;
                    case 2:
                        icnt++;
                        break;
                    default:
                        break;
                }
            }

            // The denominator is all coordinates, so states other than 0, 1 and 2 count as valid
            // in this ratio.
            double dValidRate = (double)(ccnt - (dcnt + icnt)) / ccnt;
            // The comparison is inclusive, so a rate exactly equal to the threshold is accepted.
            if(dCountThreshold <= dValidRate)
            {
                bret = true;
            }

            return bret;
        }

        // 不正値足切り判定 
        private int[] GetStateInvalidThreshold(double[] arrData, int[] arrState, double dInvalidThreshold, double dAverage)
        {
            // Work is done on a copy, so the caller's state array is left unchanged.
            int[] retState = new int[arrState.Length];
            Array.Copy(arrState, retState, arrState.Length);

            for (int i = 0; i < arrData.Length; i++)
            {
                int istate = arrState[i];
                if (istate == 0)
                {
                    // This is the deviation relative to the average; e.g. with average 50 a value
                    // of 65 gives |65 - 50| / 50 = 0.3, which is marked invalid for any threshold
                    // up to 0.3.
                    double dst = Math.Abs(arrData[i] - dAverage) / dAverage;
                    if (dInvalidThreshold <= dst)
                    {
                        istate = 2;
                    }
                }
                retState[i] = istate;
            }

            return retState;
        }

        // 不正値足切り判定 平均値からの差分値でしきい値判定する場合
        private int[] GetStateInvalidThresholdSub(double[] arrData, int[] arrState, double dInvalidThreshold, double dAverage)
        {
            // This takes two passes over the usable values: the first finds their mean absolute
            // deviation from dAverage, and the second rejects values whose own deviation differs
            // too much from that mean.
            int[] retState = new int[arrState.Length];
            Array.Copy(arrState, retState, arrState.Length);

            int ccnt = 0;
            double daverageAll = 0.0;
            double dst = 0.0;
            double ddst = 0.0;
            int istate = 0;

           //全データでの差分値と平均値取得
            for (int i = 0; i < arrData.Length; i++)
            {
                istate = arrState[i];
                if (istate == 0)
                {
                    // Only state-0 entries add to the mean absolute deviation, so dead and already
                    // invalid values do not widen it.
                    ddst = Math.Abs(arrData[i] - dAverage);
                    daverageAll += ddst;
                    ccnt++;
                }
            }

            //しきい値判定
            if(ccnt > 0)
            {
                daverageAll = daverageAll / ccnt; //平均値
                for (int i = 0; i < arrData.Length; i++)
                {
                    istate = arrState[i];
                    if (istate == 0)
                    {
                        ddst = Math.Abs(arrData[i] - dAverage);
                        // For example, with average 50 and mean absolute deviation 4, a value of
                        // 60 deviates by 10, giving |10 - 4| / 4 = 1.5, which is invalid for
                        // thresholds up to 1.5.
                        dst = Math.Abs(ddst - daverageAll) / daverageAll;
                        if (dInvalidThreshold <= dst)
                        {
                            istate = 2;
                        }
                    }
                    retState[i] = istate;
                }
            }

            // With no usable entries the copy is returned unchanged.
            return retState;
        }


        /// <summary>
        /// 座標配列のデータ観測値取得
        /// </summary>
        /// <param name="arrCrd">座標</param>
        /// <param name="cImgData"></param>
        /// <param name="iFileCount">ファイル数</param>
        /// <returns>イメージデータ座標配列</returns>
        private double[] GetImgDataCrd(Point[] arrCrd, clsImgData cImgData, int iFileCount)
        {
            double[] arrImgCrd = new double[arrCrd.Length];
            for (int i = 0; i < arrCrd.Length; i++)
            {
                // Each image value is divided by iFileCount before use; e.g. a reading of 300 with
                // 3 files becomes 100.
                double dval = cImgData.getImgData(arrCrd[i].X, arrCrd[i].Y);
                dval /= iFileCount;
                arrImgCrd[i] = dval;
            }
            return arrImgCrd;
        }

        /// <summary>
        /// 座標配列のマスクデータ取得
        /// </summary>
        /// <param name="arrCrd">座標</param>
        /// <param name="arrMaskData">マスクデータ</param>
        /// <returns>マスクデータ配列</returns>
        private int[] GetStateCrd(Point[] arrCrd, int[][] arrMaskData)
        {
            int[] arrState = new int[arrCrd.Length];
            for (int i = 0; i < arrCrd.Length; i++)
            {
                // The mask is indexed [X][Y], so the outer array runs along X. A coordinate
                // outside the mask throws, and SetAggregateDist catches this and returns false.
                int istate = arrMaskData[arrCrd[i].X][arrCrd[i].Y];
                arrState[i] = istate;
            }
            return arrState;
        }

        /// <summary>
        /// 分散・標準偏差算出
        /// </summary>
        /// <param name="arrData">分散・標準偏差算出対象データ配列</param>
        /// <param name="arrState">対象データのマスクデータ配列</param>
        /// <param name="dAverage">平均値</param>
        /// <param name="iCount">データ数</param>
        /// <param name="retVariance">分散</param>
        /// <param name="retStdDev">標準偏差</param>
        private void GetVarianceStdDev(double[] arrData,int[] arrState, double dAverage, int iCount, out double retVariance, out double retStdDev)
        {
            retVariance = 0.0;
            retStdDev = 0.0;

            double dvalVariance = 0.0;
            double dtemp = 0.0;
            double dtotal = 0.0;

            for (int i = 0; i < arrData.Length; i++)
            {
                // Only usable, non-negative entries contribute, matching the values GetAggregate
                // summed into the average.
                if(arrState[i] != 0)
                {
                    continue;
                }

                double dval = arrData[i];
                if (dval < 0) continue;

                dtemp = Math.Pow(dval - dAverage, 2.0);
                dtotal += dtemp;
            }

            // Squared deviations are divided by iCount, the enabled count, giving the population
            // variance.
            dvalVariance = dtotal / iCount;
            double dvalStdDev = Math.Sqrt(dvalVariance); // 平均二乗誤差
            // The stored StdDev is the square root of the variance divided again by the square
            // root of iCount; e.g. variance 16 over 4 values gives 4 / 2 = 2.
            dvalStdDev = dvalStdDev / Math.Sqrt(iCount); // 標準偏差

            retVariance = dvalVariance;
            retStdDev = dvalStdDev;
        }

        /// <summary>
        /// 平均,Dead数,不正値数,データ数取得 
        /// </summary>
        /// <param name="arrData">集計対象データ配列</param>
        /// <param name="arrState">状態配列 集計処理で状態が変わった場合はarrStateの配列データを更新する</param>
        /// <param name="retDead">Dead値数</param>
        /// <param name="retInvalid">不正値数</param>
        /// <param name="retEnable">データ数</param>
        /// <param name="retTotal">データ合計</param>
        /// <param name="retState">集計後のデータ配列状態</param>
        private void GetAggregate(double[] arrData, int[] arrState, out int retDead, out int retInvalid, out int retEnable, out double retTotal, out int[] retState)
        {
            retDead = 0;
            retInvalid = 0;
            retEnable = 0;
            retTotal = 0.0;

            // The state array is copied so the caller's array is only replaced through the out
            // parameter.
            retState = new int[arrState.Length];
            Array.Copy(arrState, retState, arrState.Length);

            double dval = 0.0;

            for (int i = 0; i < arrData.Length; i++)
            {
                // 状態で処理分け
                int state = arrState[i];
                // Nonzero states other than 1 and 2 are neither counted nor summed.
                if (state != 0)
                {
                    if (state == 1)
                    {
                        retDead++;
                    }
                    else if (state == 2)
                    {
                        retInvalid++;
                    }
                }
                else
                {
                    dval = arrData[i];
                    // Zero counts as a usable value; only strictly negative values are
                    // reclassified as dead.
                    if (dval >= 0)
                    {
                        retTotal += dval;
                        retEnable++;
                    }
                    else if (dval < 0) // 値がマイナスの場合、Dead値としても扱いデータ数等はカウントアップしない
                    {
                        retDead++;
                        state = 1;
                    }

                    // 変わっていることもあるのでデータ配列を再代入する
                    retState[i] = state;
                }
            }
        }



        /// <summary>
        /// ヒストグラムデータ用構造体
        /// </summary>
        private struct stHistogram
        {
            /// <summary>
            /// 値
            /// </summary>
            public double Data;

            /// <summary>
            /// 出現回数
            /// </summary>
            public int Num;


            /// <summary>
            /// ヒストグラム構造体コンストラクタ処理
            /// </summary>
            /// <param name="dData"></param>
            /// <param name="iNum"></param>
            public stHistogram(double dData = 0, int iNum = 0)
            {
                Data = dData;
                Num = iNum;
            }
        }
    }
}
