/*
 * Finds and refines ring calibration data from image profiles. init stores the image size, sector
 * count, pixel size and mask; setCalibrationTotal and then setTheoryData build theoretical circles
 * inside a clsCalibrationTotal. Peak pixels in per-ring profiles are found in one of two ways. The
 * gnuplot path (getPeakToGnuplot → saveDataFile → getGnuCommand → getFindPeak) writes profiles to
 * text files, pipes Gaussian fit commands into a gnuplot process and reads back its saved
 * variables. The in-process path (getCenterValueInfo → getVertex → getVertexInfo → setPointInfo →
 * calc → calcGaussElimination → getInfo) fits a parabola to ln(value) and passes its sums and
 * matrix through instance fields, so fits on one instance must not overlap. Other members average
 * calibration parameters weighted by reliability, score tilt values by squared gaps between survey
 * and theory positions, and, in clsCalibrationData, hold paired survey and theory lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace clsImgAggrPrj
{
    /// <summary>
    /// 校正値調整
    /// </summary>
    public class clsRefineCalibration
    {
        /// <summary>
        /// 理論値集合
        /// </summary>
        public List<clsCalibrationCycleInfo> ARR_THEORY = new List<clsCalibrationCycleInfo>();

        /// <summary>
        /// 実測値集合
        /// </summary>
        public List<clsCalibrationCycleInfo> ARR_SURVEY = new List<clsCalibrationCycleInfo>();

        public List<clsCalibrationData> ARR_DATA = new List<clsCalibrationData>();

        /// <summary>
        /// Null until setCalibrationTotal runs; setTheoryData and the circle accessor wrappers
        /// dereference it without a check, so they throw if it is still null.
        /// </summary>
        public clsCalibrationTotal CALI_TOTAL;

        /// <summary>
        /// Per-point terms (x, x², x³, x⁴, ln y and products) rebuilt by setPointInfo on every
        /// vertex fit; only the latest fit's points are kept.
        /// </summary>
        private List<stPointInfo> ARR_POINT_DATA = new List<stPointInfo>();


        /// <summary>
        /// 校正値算出に使用する1円あたりの方向分割数
        /// </summary>
        int REFINE_CALI_SECTOR;
        /// <summary>
        /// リング集計時の角度幅
        /// </summary>
        double AGGREGATE_ANGLE;
        /// <summary>
        /// ピクセルサイズ
        /// </summary>
        double PIX_LENGTH;

        /// <summary>
        /// ガウスフィッティング実施時の簡易コマンド
        /// 正負はGnuplotの打てばOK☆
        /// </summary>
        string[] m_arrFitCommand = new string[]
        {
            "f(x)=a*exp(-(x-b)**2/(2*c**2))+d"
        };
        /// <summary>
        /// プロット時の色
        /// </summary>
        string[] PLOT_COLOR = new string[] {
            "red","dark-green","orange","dark-turquoise","dark-magenta","forest-green","goldenrod","royalblue",
            "orange-red","green","dark-khaki","dark-cyan"
        };

        /// <summary>
        /// 画像横長さ
        /// </summary>
        int _iImgWidth = 0;
        /// <summary>
        /// 画像縦長さ
        /// </summary>
        int _iImgHeight = 0;
        /// <summary>
        /// マスクの情報
        /// </summary>
        bool[][] MASK_DATA = null;

        /// <summary>
        /// 係数行列
        /// </summary>
        private double[,] EXP_ITEM;
        /// <summary>
        /// 算出用パラメータの合計
        /// </summary>
        private stPointInfo SUM_POINT_DATA;
        /// <summary>
        /// データ数
        /// </summary>
        private int DATA_NUM;
        /// <summary>
        /// 連立方程式の次数
        /// </summary>
        private const int N = 3;
        /// <summary>
        /// デバッグ有無
        /// </summary>
        private bool m_bDebug;
        /// <summary>
        /// エラー情報
        /// </summary>
        public string ERR_MSG = "";


        /// <summary>
        /// Pixel size scaled by 10^7 and handed to clsCalibrationTotal as both pixel pitches; e.g.
        /// PIX_LENGTH 1.0e-5 gives 100. Before init runs, PIX_LENGTH is 0 and this returns 0.
        /// </summary>
        public double PIX_LENGTH_A
        {
            get { return PIX_LENGTH * Math.Pow(10, 7); }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="iWidth">画像横長</param>
        /// <param name="iHeight">画像縦長</param>
        /// <param name="sector">校正に使う1円あたりの方向分割数</param>
        /// <param name="pix">ピクセルサイズ</param>
        /// <param name="mask">マスクの情報</param>
        public void init(int iWidth, int iHeight, int sector, double pix, int[][] mask, 
            bool debug = false)
        {
            _iImgWidth = iWidth;
            _iImgHeight = iHeight;
            REFINE_CALI_SECTOR = sector;
            // Angular width of one sector in degrees, e.g. sector 12 gives 30.0; sector 0 gives
            // positive infinity because the division is in double.
            AGGREGATE_ANGLE = 360.0 / REFINE_CALI_SECTOR;
            PIX_LENGTH = pix;

            //マスクの内容を変換する
            //マスク内にある部分は、Trueで設定される
            MASK_DATA = new bool[mask.Length][];
            // Rows are copied one by one, so a jagged mask keeps each row's own length; any
            // nonzero entry becomes true and zero becomes false.
            for (int y = 0; y < mask.Length; y++)
            {
                MASK_DATA[y] = new bool[mask[y].Length];
                for (int x = 0; x < mask[y].Length; x++)
                {
                    bool b = false;
                    if (mask[y][x] != 0) { b = true; }
                    MASK_DATA[y][x] = b;
                }
            }

            // In debug mode getPeakToGnuplot keeps its temporary data and variable files and also
            // asks gnuplot to save its command script.
            m_bDebug = debug;
        }

        /// <summary>
        /// Must follow init, because PIX_LENGTH_A reads the pixel size stored there; calling this
        /// again replaces the whole total object, including every circle added earlier.
        /// </summary>
        public void setCalibrationTotal(double wavelength, double distance, double horizontal, double vertical, PointF center)
        {
            CALI_TOTAL = new clsCalibrationTotal(wavelength, distance, horizontal, vertical, center, PIX_LENGTH_A, PIX_LENGTH_A);
        }


        /// <summary>
        /// 理論値算出
        /// </summary>
        /// <param name="d">格子定数</param>
        public bool setTheoryData(double d)
        {

            // Finds the circle for lattice spacing d, or builds a new one from the current total's
            // center, wavelength, distance and pixel pitch plus the sector count and image size.
            // It then applies the total's tilts and either appends the circle or writes it back at
            // its index. It always returns true; failures surface only as exceptions.
            bool newTheoryCircle = false;
            clsCalibrationCircle cCircle = CALI_TOTAL.GetCircleData(d);
            if (cCircle == null)
            {
                cCircle = new clsCalibrationCircle(
                    CALI_TOTAL.Center,
                    CALI_TOTAL.Wavelength,
                    CALI_TOTAL.Distance,
                    CALI_TOTAL.PxDist,
                    CALI_TOTAL.PxDist,
                    d,
                    REFINE_CALI_SECTOR,
                    _iImgWidth,
                    _iImgHeight
                );
                newTheoryCircle = true;

            }
            // The tilts are applied to both new and existing circles, so a circle stored earlier
            // is brought up to the current Horizontal and Vertical values before being written
            // back.
            cCircle.SetTilts(CALI_TOTAL.Horizontal, CALI_TOTAL.Vertical);
            if (newTheoryCircle)
            {
                CALI_TOTAL.AddCircleData(cCircle);
            }
            else
            {
                int nCaliTotalIndex = CALI_TOTAL.GetCircleIndex(d);
                CALI_TOTAL.UpdateCircleData(nCaliTotalIndex, cCircle);
            }
            return true;
        }

        /// <summary>
        /// Reads MASK_DATA[x][y] with the first index taken from the x argument. An out-of-range
        /// pair is caught, its message and coordinates are stored in ERR_MSG, and the method
        /// returns false with bMask left false.
        /// </summary>
        private bool getMaskData(int x, int y, ref bool bMask)
        {
            bool ret = false;
            bMask = false;

            try
            {
                bMask = MASK_DATA[x][y];
                ret = true;
            }
            catch (Exception e)
            {
                string sErr = e.Message + "\r\n";
                sErr += "x=" + x.ToString() + " " + "y=" + y.ToString();
                ERR_MSG = sErr;
            }

            return ret;
        }

        /// <summary>
        /// List overload that copies into an array and reuses the array filter below.
        /// </summary>
        private List<stImageInfo> getArrImgDataEnable(List<stImageInfo> arrImg)
        {
            return getArrImgDataEnable(arrImg.ToArray());
        }

        /// <summary>
        /// Keeps only entries that are enabled and have a finite value (no NaN or infinity), in
        /// their original order; the result may be empty.
        /// </summary>
        private List<stImageInfo> getArrImgDataEnable(stImageInfo[] arrImg)
        {
            List<stImageInfo> retArr = new List<stImageInfo>();
            retArr.Clear();
            for (int i = 0; i < arrImg.Length; i++)
            {
                if (arrImg[i].bEnabled && !Double.IsNaN(arrImg[i].dValue) && !Double.IsInfinity(arrImg[i].dValue))
                {
                    retArr.Add(arrImg[i]);
                }
            }
            return retArr;
        }
        /// <summary>
        /// Reports the largest and smallest pixel index i, not list positions. The first entry
        /// seeds both bounds; e.g. i values 5, 3, 8 give min 3 and max 8. An empty list leaves the
        /// sentinels -999 and 999.
        /// </summary>
        private void getMinMaxIdxImgInfo(List<stImageInfo> arrImg, ref int retMaxIdx, ref int retMinIdx)
        {
            retMaxIdx = -999;
            retMinIdx = 999;
            for (int i = 0; i < arrImg.Count; i++)
            {
                if (i == 0)
                {
                    retMaxIdx = arrImg[i].i;
                    retMinIdx = arrImg[i].i;
                }
                // The else-if is enough once the first entry has seeded both bounds, because a
                // value above the max cannot also be below the min.
                if (retMaxIdx < arrImg[i].i)
                {
                    retMaxIdx = arrImg[i].i;
                }
                else if (retMinIdx > arrImg[i].i)
                {
                    retMinIdx = arrImg[i].i;
                }
            }
        }
        /// <summary>
        /// Returns the list position (not the pixel index) of the largest value among enabled
        /// entries, with the first of equal maxima winning. Because the search starts from 0, a
        /// list whose values are all zero or negative yields position 0 and value 0.
        /// </summary>
        private void getMaxValToListImg(List<stImageInfo> arrImg, ref double retIdx, ref double retValue)
        {
            retIdx = 0;
            retValue = 0;
            double maxVal = 0;
            double maxIdx = 0;
            for (int i = 0; i < arrImg.Count; i++)
            {
                if (arrImg[i].bEnabled)
                {
                    if (maxVal < arrImg[i].dValue)
                    {
                        maxVal = arrImg[i].dValue;
                        maxIdx = i;
                    }
                }
            }

            retIdx = maxIdx;
            retValue = maxVal;
        }
        /// <summary>
        /// ガウシアンフィッテング用の初期値を算出する
        /// </summary>
        /// <param name="arrImg">円情報</param>
        /// <param name="retPeak">ピークの強度</param>
        /// <param name="retPkIdx">ピークの位置</param>
        /// <param name="retHalfDist">半値位置</param>
        private void getDefaultValueToFit(List<stImageInfo> arrImg, ref double retPeak, ref double retPkIdx, ref double retHalfDist)
        {
            // Produces starting values for the gnuplot Gaussian. The peak value and its list
            // position come from getMaxValToListImg; clsSettingUtil.getHalfValueInfoSurvey is
            // given half the peak and that position and fills dHalfIdx.
            retPeak = 0;
            retPkIdx = 0;
            retHalfDist = 0;
            double dHalfIdx = 0.0;
            getMaxValToListImg(arrImg, ref retPkIdx, ref retPeak);
            clsSettingUtil.getHalfValueInfoSurvey(arrImg, retPeak / 2.0, (int)retPkIdx, ref dHalfIdx);
            // A positive half-value result is doubled into the width guess, e.g. 3.5 becomes 7;
            // otherwise the fixed guess 5 is used.
            if (dHalfIdx > 0)
            {
                retHalfDist = (dHalfIdx) * 2;
            }
            else
            {
                retHalfDist = 5;
            }
        }

        /// <summary>
        /// Converts usable entries into (pixel index, value) string pairs and computes the fit
        /// range and starting values. It returns null with the sentinel outputs when nothing passes
        /// the filter. The values use the current culture's number format.
        /// </summary>
        private string[,] setStrArrToImgInfo(List<stImageInfo> arrImg, ref int retMaxIdx, ref int retMinIdx, ref double retPeak, ref double retPkIdx, ref double retHalfDist)
        {
            string[,] retArr = null;
            retMaxIdx = -999;
            retMinIdx = 999;
            retPeak = 0;
            retPkIdx = 0;
            retHalfDist = 0;
            List<stImageInfo> arrImgCal = getArrImgDataEnable(arrImg);
            int dataLen = arrImgCal.Count;
            if (dataLen > 0)
            {
                retArr = new string[dataLen, 2];

                getMinMaxIdxImgInfo(arrImgCal, ref retMaxIdx, ref retMinIdx);
                getDefaultValueToFit(arrImgCal, ref retPeak, ref retPkIdx, ref retHalfDist);
                // getDefaultValueToFit returns a list position; this turns it into that entry's
                // pixel index, e.g. positions holding i = 10, 11, 12 with the maximum at position
                // 1 give 11.
                retPkIdx = arrImgCal[(int)retPkIdx].i;
                for (int i = 0; i < dataLen; i++)
                {
                    retArr[i, 0] = arrImgCal[i].i.ToString();
                    retArr[i, 1] = arrImgCal[i].dValue.ToString();
                }
            }
            return retArr;
        }
        /// <summary>
        /// Same conversion as the overload above, but it fills a stGnuFitDefInfo and marks it
        /// enabled only when at least one entry is usable. Values are written with the invariant
        /// culture so gnuplot always reads '.' as the decimal separator.
        /// </summary>
        private string[,] setStrArrToImgInfo(stImageInfo[] arrImg, ref stGnuFitDefInfo retGnuDef)
        {
            string[,] retArr = null;

            retGnuDef.bEnabled = false;
            retGnuDef.iMaxIdx = -999;
            retGnuDef.iMinIdx = 999;
            retGnuDef.dDefPeak = 0;
            retGnuDef.dDefPkIdx = 0;
            retGnuDef.dDefHalfDist = 0;

            List<stImageInfo> arrImgCal = getArrImgDataEnable(arrImg);
            int dataLen = arrImgCal.Count;
            if (dataLen > 0)
            {
                retArr = new string[dataLen, 2];

                getMinMaxIdxImgInfo(arrImgCal, ref retGnuDef.iMaxIdx, ref retGnuDef.iMinIdx);
                getDefaultValueToFit(arrImgCal, ref retGnuDef.dDefPeak, ref retGnuDef.dDefPkIdx, ref retGnuDef.dDefHalfDist);
                // Converts the peak's list position into its pixel index, which gnuplot needs as
                // the starting centre b.
                retGnuDef.dDefPkIdx = arrImgCal[(int)retGnuDef.dDefPkIdx].i;
                retGnuDef.bEnabled = true;
                for (int i = 0; i < dataLen; i++)
                {
                    retArr[i, 0] = arrImgCal[i].i.ToString();
                    retArr[i, 1] = arrImgCal[i].dValue.ToString(CultureInfo.InvariantCulture);
                }
            }
            return retArr;
        }

        /// <summary>
        /// データファイル保存
        ///   Gnuplot実施用テキスト保存
        /// </summary>
        /// <param name="arrImg">一時情報(保存するパス名がある)</param>
        /// <param name="arrFile">グラフデータ保存パス</param>
        /// <param name="retDefData">Gnuplotで運用する値</param>
        /// <param name="retCmdPath">出力ファイル名</param>
        /// <returns>true:成功 false:失敗</returns>
        public bool saveDataFile(clsSurveyCalData[] arrImg, string[] arrFile, ref stGnuFitDefInfo[] retDefData, ref string[] retCmdPath)
        {

            //-------------------
            // 事前処理
            //-------------------
            retDefData = new stGnuFitDefInfo[arrFile.Length];
            // Both outputs are sized to arrFile, and arrImg is indexed in parallel, so it must
            // have at least as many entries.
            retCmdPath = new string[arrFile.Length];

            bool ret = false;
            try
            {
                for (int i = 0; i < arrFile.Length; i++)
                {
                    // An empty path skips the entry: its stGnuFitDefInfo stays default (bEnabled
                    // false) and its command path stays null, so getGnuCommand emits nothing for
                    // it.
                    if (arrFile[i].Length == 0) { continue; }
                    string[,] arrData = setStrArrToImgInfo(arrImg[i].stArrData, ref retDefData[i]);
                    List<string> arrLine = new List<string>();
                    // A null result (no usable points) produces zero lines, so an empty file is
                    // still written for that path.
                    for (int j = 0; j < (arrData?.GetLength(0) ?? 0); j++)
                    {
                        arrLine.Add(arrData[j, 0] + "\t" + arrData[j, 1]);
                    }
                    // Each line is "pixelIndex<TAB>value", which the fit command reads as columns
                    // 1:2.
                    File.WriteAllLines(arrFile[i], arrLine);
                    // Backslashes are doubled because the path is embedded in a double-quoted
                    // gnuplot string, where a backslash starts an escape.
                    retCmdPath[i] = arrFile[i].Replace(@"\", @"\\");
                }
                ret = true;
            }
            catch (Exception e) { ERR_MSG = e.Message; ret = false; }
            return ret;
        }

        /// <summary>
        /// Gnuplot用のコマンドを作成
        /// </summary>
        /// <param name="arrDef"></param>
        /// <param name="arrGnuPath"></param>
        /// <param name="sCmdFile"></param>
        /// <param name="bPlot"></param>
        /// <param name="retCmd"></param>
        /// <param name="retParam"></param>
        public void getGnuCommand(stGnuFitDefInfo[] arrDef, string[] arrGnuPath, string sSaveFile, string sCmdFile, bool bPlot, ref List<string> retCmd, ref string[] retParam)
        {
            // Builds one Gaussian fit block per enabled entry, an optional plot command, and save
            // commands. retParam receives the parameter names in order, four per enabled entry.
            retCmd.Clear();
            string sLine = "";
            string sPlotFunc = "";
            string sPlotUsing = "";
            //----------------
            // パラメータのコードを作成する
            //----------------
            int dataLen = 0;
            // Four parameter names (a, b, c, d) are reserved for each enabled entry only.
            for (int i = 0; i < arrDef.Length; i++)
            {
                if (arrDef[i].bEnabled) { dataLen += 4; }
            }
            retParam = new string[dataLen];

            //-------------------
            // 事前処理
            //-------------------
            int nParIdx = 0;
            // i walks every entry and selects its data path and colours, while nParIdx counts
            // enabled entries only and names the parameters. Parameter names are therefore
            // contiguous even when some entries are disabled.
            for (int i = 0; i < arrDef.Length; i++)
            {
                if (arrDef[i].bEnabled)
                {
                    //-------------------
                    // ガウスフィッティング宣言
                    //-------------------
                    #region ガウスフィッティング宣言
                    string sParamA = "a" + nParIdx.ToString();
                    string sParamB = "b" + nParIdx.ToString();
                    string sParamC = "c" + nParIdx.ToString();
                    string sParamD = "d" + nParIdx.ToString();
                    // For the second enabled entry (nParIdx 1) the names a1, b1, c1, d1 land at
                    // retParam[4] to retParam[7]; getFindPeak relies on b being at offset 1.
                    retParam[nParIdx * 4 + 0] = sParamA;
                    retParam[nParIdx * 4 + 1] = sParamB;
                    retParam[nParIdx * 4 + 2] = sParamC;
                    retParam[nParIdx * 4 + 3] = sParamD;
                    //-------------------
                    // パラメータに初期値を代入する
                    //-------------------
                    sLine = sParamA + "=" + arrDef[i].dDefPeak.ToString(CultureInfo.InvariantCulture) + ";";
                    retCmd.Add(sLine);
                    sLine = sParamB + "=" + arrDef[i].dDefPkIdx.ToString(CultureInfo.InvariantCulture) + ";";
                    retCmd.Add(sLine);
                    sLine = sParamC + "=" + arrDef[i].dDefHalfDist.ToString(CultureInfo.InvariantCulture) + ";";
                    retCmd.Add(sLine);
                    sLine = sParamD + "=0;";
                    retCmd.Add(sLine);
                    //-------------------
                    // 関数内にパラメータを格納する
                    //-------------------
                    sLine = "F" + nParIdx.ToString() + "(x)=" + sParamA + "*exp(-(x-" + sParamB + ")**2/(2*" + sParamC + "**2))+" + sParamD + ";";
                    retCmd.Add(sLine);
                    //-------------------
                    // どのデータを使うかを設定する
                    //-------------------
                    sLine = "fit [" + arrDef[i].iMinIdx.ToString() + ":" + arrDef[i].iMaxIdx.ToString() + "] ";
                    sLine = sLine + " F" + nParIdx.ToString() + "(x) \"" + arrGnuPath[i] + "\" using 1:2 via " + sParamA + "," + sParamB + "," + sParamC + "," + sParamD + ";";
                    retCmd.Add(sLine);
                    #endregion

                    //-------------------
                    // 表示を設定（描画用）
                    //-------------------
                    #region 表示を設定
                    if (nParIdx > 0)
                    {
                        sPlotUsing += ", ";
                    }
                    // Colours cycle through the 12 names by entry index i; each entry's data
                    // points use the next colour after its fitted curve.
                    sPlotFunc = sPlotFunc + "F" + nParIdx.ToString() + "(x) lt 1 lc rgb \"" + PLOT_COLOR[i % PLOT_COLOR.Length] + "\" lw 1, ";
                    sPlotUsing = sPlotUsing + "\"" + arrGnuPath[i] + "\" lc rgb \"" + PLOT_COLOR[(i + 1) % PLOT_COLOR.Length] + "\" pt 1 ps 1 ";

                    #endregion
                    //-------------------
                    // 事後処理
                    //-------------------
                    nParIdx++;
                }
            }

            if (bPlot)
            {
                sLine = "unset key;";
                retCmd.Add(sLine);

                sLine = "plot " + sPlotFunc + sPlotUsing + ";";
                retCmd.Add(sLine);
            }
            //-------------------
            // 算出したパラメータを保存する
            //-------------------

            //-----                
            // \を\\に置き換える
            sSaveFile = sSaveFile.Replace(@"\", @"\\");
            sLine = "save variables \"" + sSaveFile + "\";";
            retCmd.Add(sLine);


            // The full command script is saved only when a path is given, which getPeakToGnuplot
            // does only in debug mode.
            if (sCmdFile.Length > 0)
            {
                //----                
                // \を\\に置き換える
                sCmdFile = sCmdFile.Replace(@"\", @"\\");
                sLine = "save \"" + sCmdFile + "\"";
                retCmd.Add(sLine);
            }
        }


        /// <summary>
        /// Reads the variable file that gnuplot wrote and, for each enabled entry, takes the fitted
        /// centre b, rounds it to a pixel index and looks up the survey entry with that index.
        /// </summary>
        private void getFindPeak(string[] arrParam, double[] d,
            clsSurveyCalData[] arrData, stGnuFitDefInfo[] arrDef,
            double dAngle, string sSaveFile,
            ref stSurveyPeak[] retPeak)
        {
            //---
            // Gnuplotが保存した変数(name = value)を読み込む
            Dictionary<string, double> dicVal = new Dictionary<string, double>();
            // Lines starting with '#', lines without exactly one '=', and non-numeric values are
            // skipped; a name seen twice keeps its last value. A missing file throws to the
            // caller.
            foreach (string sLine in File.ReadAllLines(sSaveFile))
            {
                string[] arrItem = sLine.Split('=');
                double dVal = 0;
                if (!sLine.StartsWith("#") && arrItem.Length == 2 &&
                    double.TryParse(arrItem[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out dVal))
                {
                    dicVal[arrItem[0].Trim()] = dVal;
                }
            }

            //---
            // フィッティングした中心位置のピクセルをピークとする
            int k = 0;
            // k counts enabled entries only, matching the parameter numbering in getGnuCommand, so
            // arrParam[k*4+1] is the fitted centre for entry i.
            for (int i = 0; i < arrDef.Length; i++)
            {
                if (!arrDef[i].bEnabled) { continue; }
                double dCenter = 0;
                if (dicVal.TryGetValue(arrParam[k * 4 + 1], out dCenter))
                {
                    // Math.Round rounds halves to even, e.g. 12.5 gives 12 and 13.5 gives 14.
                    int iCenter = (int)Math.Round(dCenter);
                    // The search covers every survey entry, including disabled ones; when no entry
                    // has that pixel index, bExist stays false for that ring.
                    foreach (stImageInfo stInfo in arrData[i].stArrData)
                    {
                        if (stInfo.i == iCenter)
                        {
                            retPeak[i].stPeak = stInfo;
                            retPeak[i].bExist = true;
                            break;
                        }
                    }
                }
                k++;
            }
        }

        /// <summary>
        /// 調整処理
        /// </summary>
        /// <param name="dAngle">角度</param>
        /// <param name="d">格子定数</param>
        /// <param name="arrSur">画像データ</param>
        /// <param name="retPeak">空配列</param>
        /// <returns></returns>
        public bool getPeakToGnuplot(double dAngle, bool bPlot, double[] d,
            clsSurveyCalData[] arrSur, ref stSurveyPeak[] retPeak)
        {
            // Runs one gnuplot pass for one angle: it writes a data file per enabled ring, builds
            // fit commands, pipes them to gnuplot and reads the fitted centres back into retPeak.
            // d and arrSur are parallel arrays. The result is true only when gnuplot ran and the
            // variable file was parsed.
            bool ret = false;

            string[] arrPath = new string[d.Length];

            string[] fitPath = new string[d.Length];
            retPeak = new stSurveyPeak[d.Length];
            stGnuFitDefInfo[] arrDef = new stGnuFitDefInfo[d.Length];

            List<string> arrCmd = new List<string>();
            List<string> arrGnuCmd = new List<string>();

            //---
            // 変数格納先
            string savePath = "sav_" + dAngle.ToString() + ".txt";
            //---
            // ファイル保存先
            string cmdPath = "";
            if (m_bDebug)
            {
                cmdPath = "cmd_" + dAngle.ToString() + ".txt";
            }

            arrCmd.Clear();
            for (int i = 0; i < d.Length; i++)
            {
                string strPath = "";

                // Only enabled surveys get a data path; the empty path makes saveDataFile skip
                // that ring.
                if (arrSur[i].bEnabled)
                {
                    strPath = "dat_" + dAngle.ToString() + "_" + d[i].ToString() + ".txt";
                }
                arrPath[i] = strPath;
                // Every ring starts as not found and carries its spacing and angle, so callers can
                // read retPeak even when this method returns false.
                retPeak[i].bExist = false;
                retPeak[i].d = d[i];
                retPeak[i].dAngle = dAngle;

                retPeak[i].stPeak = new stImageInfo();
            }
            //--------------------
            // テキストファイルを作る
            //--------------------
            if (!saveDataFile(arrSur, arrPath.ToArray(), ref arrDef, ref fitPath))
            {
                return ret;
            }

            // Collects the temporary files for deletion in the finally block; empty entries from
            // disabled rings are skipped there.
            arrCmd.AddRange(arrPath);
            arrCmd.Add(savePath);

            try
            {
                string[] arrParam = null;
                getGnuCommand(arrDef, fitPath, savePath, cmdPath, bPlot, ref arrGnuCmd, ref arrParam);

                // gnuplot is started by name without a shell or window, with stdin and stderr
                // redirected so commands can be piped in.
                ProcessStartInfo psi = new ProcessStartInfo("gnuplot");
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                psi.RedirectStandardInput = true;
                psi.RedirectStandardError = true;
                using (Process proc = Process.Start(psi))
                {
                    foreach (string sCmd in arrGnuCmd)
                    {
                        proc.StandardInput.WriteLine(sCmd);
                    }
                    // Closing stdin ends gnuplot's input so it can exit. stderr is read to the end
                    // before WaitForExit so a full error pipe cannot keep the process from
                    // finishing; its text is discarded.
                    proc.StandardInput.Close();
                    proc.StandardError.ReadToEnd();
                    proc.WaitForExit();
                }

                // Runs only after gnuplot has exited, so the variable file is complete when
                // parsed.
                getFindPeak(arrParam, d, arrSur, arrDef, dAngle, savePath, ref retPeak);
                ret = true;
            }
            catch (Exception e)
            {
                this.ERR_MSG = e.Message;
            }
            finally
            {
                //---
                // 一時ファイルを削除する
                if (!m_bDebug)
                {
                    foreach (string sFile in arrCmd)
                    {
                        if (sFile.Length > 0) { File.Delete(sFile); }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// 中心箇所の位置を見つける
        /// </summary>
        /// <param name="arrWidth">横長情報</param>
        /// <param name="retIdx">本来の中心点</param>
        /// <returns>本来の中心点があるとき(ある意味校正成功)</returns>
        public bool getCenterValueInfo(List<stImageInfo> arrWidth, int MaxIdx, ref int retIdx)
        {
            
            // Repeats the in-process vertex fit up to four times (cnt 0 to 3). Each pass centres
            // the window on the previous vertex, and the loop stops early once the vertex no
            // longer moves. MaxIdx and retIdx are list positions, while the fits work in pixel
            // indexes.
            bool ret = false;
            int iCycleCnt = 3;
            string sErrMsg = "";
            retIdx = 0;

            int iRetIdx = 0;            //上記で求めた中央値(1回目)
            // Converts the starting list position into that entry's pixel index.
            int nNewMaxPixIndex = arrWidth[MaxIdx].i;   // 見つけた最大箇所ピクセル

            //ガウスフィッティング範囲の狭めて3回くらい実施
            for (int cnt = 0; cnt <= iCycleCnt; cnt++)
            {
                //ピクセルポイントのガウスフィッティング結果を取得する
                if (!getVertex(nNewMaxPixIndex, arrWidth, ref iRetIdx, ref sErrMsg))
                {
                    // A failed fit returns false with retIdx 0.
                    return ret; 
                }

                if (nNewMaxPixIndex == iRetIdx) { break; }
                nNewMaxPixIndex = iRetIdx;
            }

            // Maps the final pixel index back to a list position; if no entry has it, the method
            // still returns true with retIdx 0.
            for (int i = 0; i < arrWidth.Count; i++)
            {
                if (arrWidth[i].i == iRetIdx)
                {
                    retIdx = i; break;
                }
            }


            ret = true;

            return ret;
        }
        #region 校正
        /// <summary>
        /// 最大強度箇所およびピーク位置の幅を取得したうえで中心点の位置を見つける
        /// </summary>
        /// <param name="iCenterIdx">最大強度箇所</param>
        /// <param name="arrWidth">(x,y)の配列</param>
        /// <param name="retIdx">中心点のIndex</param>
        /// <param name="retErr">エラー情報</param>
        /// <returns>true:正常 false:エラー(retErr)</returns>
        private bool getVertex(int iCenterIdx, List<stImageInfo> arrWidth, ref int retIdx, ref string retErr)
        {

            // Takes the widest window symmetric about iCenterIdx that stays between the pixel
            // indexes of the first and last entries, then fits only the points inside it.
            bool ret = false;
            retIdx = 0;
            retErr = "";

            // e.g. first i = 100, last i = 140 and centre 115 give distances 25 and 15, so the
            // half-width is 15 and the window is [100, 130].
            int iMaxIdx = Math.Abs(iCenterIdx - arrWidth[(arrWidth.Count - 1)].i);
            int iMinIdx = Math.Abs(arrWidth[0].i - iCenterIdx);
            int iDiffRange = iMaxIdx;
            if (iMaxIdx > iMinIdx)
            {
                iDiffRange = iMinIdx;
            }

            //取得するインデックスの最大と最小を出す
            int iMinimum = iCenterIdx - iDiffRange;
            int iMaximum = iCenterIdx + iDiffRange;

            ////対象とする範囲したいピクセル情報を取得する
            List<stImageInfo> retArr = new List<stImageInfo>();
            for (int j = 0; j < arrWidth.Count; j++)
            {
                stImageInfo obj = arrWidth[j];
                if ((iMinimum <= obj.i) && (obj.i <= iMaximum))
                {
                    retArr.Add(obj);
                }
            }

            Point objRetPos = new Point();
            getVertexInfo(retArr, ref retIdx, ref objRetPos,ref retErr);
            // getVertexInfo reports failure only through a non-empty retErr; on success retIdx
            // already holds the vertex pixel index.
            if (retErr.Length > 0) { return ret; }

            ret = true;
            return ret;
        }

        /// <summary>
        /// 該当の頂点情報を取得する
        /// </summary>
        /// <param name="arrWidth">横長配列</param>
        /// <param name="retIdx">該当のインデックス値</param>
        /// <param name="retPos">該当のXY座標</param>
        /// <param name="retErr">エラー情報</param>
        public void getVertexInfo(List<stImageInfo> arrWidth, ref int retIdx, ref Point retPos, ref string retErr)
        {
            // Fits ln(value) with a parabola, rounds the vertex to a pixel index and requires that
            // index to exist in arrWidth. retIdx is a pixel index, and retPos receives that
            // entry's coordinates.
            retErr = "";
            //---
            // ポイントを算出する
            setPointInfo(arrWidth);
            //---
            // 頂点位置を算出する
            double xc = 0.0;
            if (!calc(ref xc))
            {
                retErr = "Err: ";
                return;
            }

            // If the rounded index is absent, one step toward the exact vertex is tried: e.g. xc
            // 12.4 rounds to 12, and if 12 is missing, 13 is tried. An exactly integral xc that is
            // missing is an error.
            int iPos = (int)Math.Round(xc);
            if (!getPosToWidthArr(iPos, arrWidth, ref retPos))
            {
                if (iPos > xc) iPos--;
                else if (iPos < xc) iPos++;
                else
                {
                    retErr = "Err: ";
                    return;
                }
                if (!getPosToWidthArr(iPos, arrWidth, ref retPos))
                {
                    retErr = "Err: "; return;
                }
                
            }
            retIdx = iPos;
        }

        /// <summary>
        /// X,Xの2乗、Xの3乗、Xの4乗
        /// Yの対数{ln(Y)}、X2乗*ln(Y)、X*ln(Y)の算出を行う
        /// </summary>
        /// <param name="arrWidth">横長配列</param>
        private void setPointInfo(List<stImageInfo> arrWidth)
        {
            //---
            // 足し合わせる計算に使用する
            ARR_POINT_DATA.Clear();
            // Resets the shared sums and count, so each fit uses only the points passed in this
            // call.
            DATA_NUM = 0;
            SUM_POINT_DATA = new stPointInfo();

            for (int i = 0; i < arrWidth.Count; i++)
            {
                stImageInfo objChk = arrWidth[i];
                // Only positive finite values are used because ln y must be defined. Taking
                // logarithms turns y = N·exp(-(x-xc)²/(2σ²)) into the quadratic ln y = a·x² + b·x
                // + c.
                if (Double.IsNaN(objChk.dValue) ||
                    Double.IsInfinity(objChk.dValue) || objChk.dValue <= 0) { continue; }
                stPointInfo obj = new stPointInfo();
                //---
                // 2乗の設定
                obj.dValX = objChk.i;
                obj.dValX2 = Math.Pow(obj.dValX, 2);
                obj.dValX3 = Math.Pow(obj.dValX, 3);
                obj.dValX4 = Math.Pow(obj.dValX, 4);

                //---
                // Yの設定
                obj.dValY = objChk.dValue;
                double dLog = Double.NaN;
                if (obj.dValY > 0)
                {
                    dLog = Math.Log(obj.dValY);
                }
                obj.dValLogY = dLog;
                obj.dValX2LogY = obj.dValX2 * obj.dValLogY;
                obj.dValXLogY = obj.dValX * obj.dValLogY;

                //---
                // 座標の設定
                obj.pPos = new Point(objChk.pPos.X, objChk.pPos.Y);

                //---
                // 算出用のパラメータを足し合わせる
                SUM_POINT_DATA.dValX += obj.dValX;
                SUM_POINT_DATA.dValX2 += obj.dValX2;
                SUM_POINT_DATA.dValX3 += obj.dValX3;
                SUM_POINT_DATA.dValX4 += obj.dValX4;
                SUM_POINT_DATA.dValX2LogY += obj.dValX2LogY;
                SUM_POINT_DATA.dValXLogY += obj.dValXLogY;
                SUM_POINT_DATA.dValY += obj.dValY;
                SUM_POINT_DATA.dValLogY += obj.dValLogY;

                ARR_POINT_DATA.Add(obj);
            }

            // DATA_NUM is the count of points kept after filtering, which is the n term of the
            // third normal equation.
            DATA_NUM = ARR_POINT_DATA.Count;
        }
        /// <summary>
        /// 該当のインデックスの対象地点情報を取得する
        /// </summary>
        /// <param name="idx">該当のインデックス</param>
        /// <param name="arrWidth">横長配列</param>
        /// <param name="retPos">該当の座標</param>
        /// <returns>true:存在 false:なし</returns>
        private bool getPosToWidthArr(int idx, List<stImageInfo> arrWidth, ref Point retPos)
        {
            // Finds the first entry whose pixel index equals idx. nCnt reaches Count only when no
            // entry matches, and in that case retPos is left unchanged and false is returned.
            bool ret = true;
            int nCnt = 0;
            for (int i = 0; i < arrWidth.Count; i++)
            {
                if (idx == arrWidth[i].i)
                {
                    retPos = new Point(arrWidth[i].pPos.X, arrWidth[i].pPos.Y);
                    break;
                }
                nCnt++;
            }

            if (nCnt >= arrWidth.Count)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// 頂点位置を算出する
        /// </summary>
        /// <param name="retXc">頂点位置</param>
        /// <returns></returns>
        private bool calc(ref double retXc)
        {
            // Builds the augmented 3×4 normal-equation matrix for fitting ln y = a·x² + b·x + c.
            // The rows are [Σx⁴ Σx³ Σx² | Σx²lnY], [Σx³ Σx² Σx | Σx·lnY] and [Σx² Σx n | ΣlnY].
            // The solve then returns the vertex position through retXc.
            double dA = 0.0;
            double dB = 0.0;
            double dC = 0.0;
            double dD = 0.0;
            //---
            // 係数行列のデータを作成する
            EXP_ITEM = new double[N, N + 1];
            for (int i = 0; i < N; i++)
            {
                switch (i)
                {
                    case 0:
                        dA = SUM_POINT_DATA.dValX4;
                        dB = SUM_POINT_DATA.dValX3;
                        dC = SUM_POINT_DATA.dValX2;
                        dD = SUM_POINT_DATA.dValX2LogY;
                        break;
                    case 1:
                        dA = SUM_POINT_DATA.dValX3;
                        dB = SUM_POINT_DATA.dValX2;
                        dC = SUM_POINT_DATA.dValX;
                        dD = SUM_POINT_DATA.dValXLogY;
                        break;
                    case 2:
                        dA = SUM_POINT_DATA.dValX2;
                        dB = SUM_POINT_DATA.dValX;
                        // e.g. points x = -1, 0, 1 with ln y = 0, 1, 0 give rows [2 0 2 | 0], [0 2
                        // 0 | 0], [2 0 3 | 1], whose solution is a = -1, b = 0, c = 1.
                        dC = DATA_NUM;
                        dD = SUM_POINT_DATA.dValLogY;
                        break;
                }
                //---
                // データをセットする
                EXP_ITEM[i, 0] = dA;
                EXP_ITEM[i, 1] = dB;
                EXP_ITEM[i, 2] = dC;
                EXP_ITEM[i, 3] = dD;
            }
            retXc = 0.0;
            double retN = 0.0;
            double retSig2 = 0.0;

            return calcGaussElimination(ref retXc, ref retN, ref retSig2);
        }

        /// <summary>
        /// ガウスの消去法で計算を行うメイン処理
        /// </summary>
        /// <param name="dRetXc">頂点位置</param>
        /// <param name="dRetN">ピーク強度</param>
        /// <param name="dRetSig2">分散(σ^2)</param>
        private bool calcGaussElimination(ref double dRetXc, ref double dRetN, ref double dRetSig2)
        {
            // Solves EXP_ITEM in place by forward elimination and back substitution, using the
            // pivots in their given order without row swaps. Afterwards column N holds a, b and c,
            // which are converted to Gaussian parameters.
            double dRetRe = 0.0;

            //---
            // ガウスの消去法で前進消去を行う
            for (int i = 0; i <= (N - 2); i++)
            {
                for (int j = (i + 1); j <= (N - 1); j++)
                {
                    // Factor that clears column i in row j; subtracting row i times it leaves an
                    // upper-triangular matrix after the loops.
                    dRetRe = EXP_ITEM[j, i] / (EXP_ITEM[i, i]);
                    for (int k = (i + 1); k <= N; k++)
                    {
                        EXP_ITEM[j, k] = EXP_ITEM[j, k] - EXP_ITEM[i, k] * dRetRe;
                    }
                }
            }

            //---
            // 後退代入を行う
            for (int i = (N - 1); i >= 0; i--)
            {
                // Back substitution overwrites column N from the bottom row up, so EXP_ITEM[j, N]
                // for j > i already holds a solved coefficient.
                dRetRe = EXP_ITEM[i, N];
                for (int j = i + 1; j < N; j++)
                {
                    dRetRe -= EXP_ITEM[i, j] * EXP_ITEM[j, N];
                }
                EXP_ITEM[i, N] = dRetRe / (EXP_ITEM[i, i]);
            }

            return getInfo(EXP_ITEM[0, N], EXP_ITEM[1, N], EXP_ITEM[2, N], ref dRetXc, ref dRetN, ref dRetSig2);
        }

        /// <summary>
        /// ガウシアンフィッティングに使用するパラメータを設定する
        /// </summary>
        /// <param name="a">算出配列1</param>
        /// <param name="b">算出配列2</param>
        /// <param name="c">算出配列3</param>
        /// <param name="dRetXc"></param>
        /// <param name="dRetN"></param>
        /// <param name="dRetSig2"></param>
        /// <returns>true:正常 false:エラー</returns>
        private bool getInfo(double a, double b, double c, ref double dRetXc, ref double dRetN, ref double dRetSig2)
        {
            // Converts the quadratic coefficients into the vertex xc = -b/(2a), the variance σ² =
            // -1/(2a) and the peak height N = exp(c - b²/(4a)). With a = -1, b = 0, c = 1 these
            // give xc 0, σ² 0.5 and N e.
            bool ret = true;
            dRetXc = 0.0;
            dRetN = 0.0;
            dRetSig2 = 0.0;

            dRetXc = -(b / (2.0 * a));
            dRetN = Math.Exp(c - (Math.Pow(b, 2) / (4.0 * a)));
            dRetSig2 = -(1.0 / (2.0 * a));

            if (Double.IsInfinity(dRetN) || Double.IsInfinity(dRetXc) || Double.IsInfinity(dRetSig2))
            {
                ret = false;
            }
            // A negative σ² means a > 0, an upward-opening parabola with no maximum, so the fit is
            // rejected.
            if(dRetSig2 < 0)
            {
                ret = false;
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Thin wrappers over CALI_TOTAL; all of them require setCalibrationTotal to have run
        /// first.
        /// </summary>
        public clsCalibrationCircle getCalibrationCircle(int index)
        {
            return CALI_TOTAL.GetCircleData(index);
        }

        public int getCalibrationCircleIndex(int d)
        {
            return CALI_TOTAL.GetCircleIndex(d);
        }
        public void updateCalibrationCircle(int index, clsCalibrationCircle cCircle)
        {
            CALI_TOTAL.UpdateCircleData(index, cCircle);
        }
        public void addCalibrationCircle(clsCalibrationCircle cCircle)
        {
            CALI_TOTAL.AddCircleData(cCircle);
        }


        /// <summary>
        /// 自動補正
        /// </summary>
        public stCalibrationParam RefineCalibrationParam(int iMaxCnt, 
            stRefineCalibrationFlg stFlg, stCalibrationParam[] stArrParam, ref string retErr)
        {
            // Returns the reliability-weighted mean of distance, wavelength and centre, each
            // rounded to five decimals. An empty array gives NaN distance and wavelength with a
            // zero centre.
            stCalibrationParam stRet = new stCalibrationParam();

            retErr = "";

            double dHorCent = 0.0;
            double dVerCent = 0.0;
            double dWeightCnt = 0.0;
            double dDist = 0.0;
            double dWave = 0.0;

            try
            {
                if (stArrParam.Length == 0)
                {
                    stRet.Center = new PointF();
                    stRet.Distance = Double.NaN;
                    stRet.WaveLength = Double.NaN;
                }
                else
                {
                    dHorCent = 0.0; // 重み付き平均で集計する
                    dVerCent = 0.0; // 重み付き平均で集計する
                    dDist = 0.0;    // 重み付き平均で集計する
                    dWave = 0.0;    // 重み付き平均で集計する

                    #region 重み付き平均の算出
                    for (int i = 0; i < stArrParam.Length; i++)
                    {
                        // e.g. reliabilities 1 and 3 with distances 100 and 200 give (100·1 +
                        // 200·3) / 4 = 175.
                        dWeightCnt += stArrParam[i].Reliability; //重みを記録(分母)
                        dDist += stArrParam[i].Distance * stArrParam[i].Reliability; //距離情報を集める(分子)
                        dWave += stArrParam[i].WaveLength * stArrParam[i].Reliability; //波長情報を集める(分子)
                        dHorCent += stArrParam[i].Center.X * stArrParam[i].Reliability; // 重みでかける
                        dVerCent += stArrParam[i].Center.Y * stArrParam[i].Reliability; // 重みでかける
                    }
                    // A total weight of zero with a zero numerator gives 0/0 = NaN, which is
                    // replaced by 0. With a nonzero numerator the result is infinity, whose
                    // decimal conversion throws and lands in the catch.
                    dDist /= dWeightCnt;
                    if (Double.IsNaN(dDist))
                    {
                        dDist = 0;
                    }
                    // Rounding goes through decimal so that halves round away from zero on the
                    // decimal digits, e.g. 0.123455 becomes 0.12346.
                    stRet.Distance = (double)Math.Round((decimal)dDist, 5, MidpointRounding.AwayFromZero);
                    dWave /= dWeightCnt;
                    if (Double.IsNaN(dWave))
                    {
                        dWave = 0;
                    }
                    stRet.WaveLength = (double)Math.Round((decimal)dWave, 5, MidpointRounding.AwayFromZero);
                    dHorCent /= dWeightCnt;
                    if (Double.IsNaN(dHorCent))
                    {
                        dHorCent = 0;
                    }
                    dVerCent /= dWeightCnt;
                    if (Double.IsNaN(dVerCent))
                    {
                        dVerCent = 0;
                    }
                    stRet.Center.X = (float)Math.Round((decimal)dHorCent, 5, MidpointRounding.AwayFromZero);
                    stRet.Center.Y = (float)Math.Round((decimal)dVerCent, 5, MidpointRounding.AwayFromZero);
                    #endregion
                }
            }
            catch (Exception e)
            {
                // On any exception the result is reset to NaN distance and wavelength with a zero
                // centre, and the message is returned in retErr.
                stRet.Center = new PointF();
                stRet.Distance = Double.NaN;
                stRet.WaveLength = Double.NaN;
                retErr = e.Message;
            }

            return stRet;


        }

        /// <summary>
        /// 自動補正
        /// </summary>
        public stCalibrationParam RefineCalibrationParam(int iMaxCnt, 
            stRefineCalibrationFlg stFlg, stCalibrationParam[] stArrParam, double dParPx, 
            long lWidth, long lHeight, ref string retErr)
        {
            // Same weighted averaging as the overload above. This one also sets Horizontal and
            // Vertical to NaN when the array is empty or an exception occurs; on success they stay
            // as constructed.
            stCalibrationParam stRet = new stCalibrationParam();

            retErr = "";

            double dHorCent = 0.0;
            double dVerCent = 0.0;
            double dWeightCnt = 0.0;
            double dDist = 0.0;
            double dWave = 0.0;

            try
            {
                if (stArrParam.Length == 0)
                {
                    stRet.Center = new PointF();
                    stRet.Distance = Double.NaN;
                    stRet.WaveLength = Double.NaN;
                    stRet.Horizontal = Double.NaN;
                    stRet.Vertical = Double.NaN;
                }
                else
                {
                    dHorCent = 0.0; // 重み付き平均で集計する
                    dVerCent = 0.0; // 重み付き平均で集計する
                    dDist = 0.0;    // 重み付き平均で集計する
                    dWave = 0.0;    // 重み付き平均で集計する

                    #region 重み付き平均の算出
                    for (int i = 0; i < stArrParam.Length; i++)
                    {
                        dWeightCnt += stArrParam[i].Reliability; //重みを記録(分母)
                        dDist += stArrParam[i].Distance * stArrParam[i].Reliability; //距離情報を集める(分子)
                        dWave += stArrParam[i].WaveLength * stArrParam[i].Reliability; //波長情報を集める(分子)
                        dHorCent += stArrParam[i].Center.X * stArrParam[i].Reliability; // 重みでかける
                        dVerCent += stArrParam[i].Center.Y * stArrParam[i].Reliability; // 重みでかける
                    }
                    dDist /= dWeightCnt;
                    if (Double.IsNaN(dDist))
                    {
                        dDist = 0;
                    }
                    stRet.Distance = (double)Math.Round((decimal)dDist, 5, MidpointRounding.AwayFromZero);
                    dWave /= dWeightCnt;
                    if (Double.IsNaN(dWave))
                    {
                        dWave = 0;
                    }
                    stRet.WaveLength = (double)Math.Round((decimal)dWave, 5, MidpointRounding.AwayFromZero);
                    dHorCent /= dWeightCnt;
                    if (Double.IsNaN(dHorCent))
                    {
                        dHorCent = 0;
                    }
                    dVerCent /= dWeightCnt;
                    if (Double.IsNaN(dVerCent))
                    {
                        dVerCent = 0;
                    }
                    stRet.Center.X = (float)Math.Round((decimal)dHorCent, 5, MidpointRounding.AwayFromZero);
                    stRet.Center.Y = (float)Math.Round((decimal)dVerCent, 5, MidpointRounding.AwayFromZero);
                    #endregion
                }
            }
            catch (Exception e)
            {
                stRet.Center = new PointF();
                stRet.Distance = Double.NaN;
                stRet.WaveLength = Double.NaN;
                stRet.Horizontal = Double.NaN;
                stRet.Vertical = Double.NaN;
                retErr = e.Message;
            }

            return stRet;


        }




        /// <summary>
        /// リングごとのサブトータルが一番小さい配列番号を探して返す。複数はありえないので、見つからなければ、-1
        /// </summary>
        int GetIndexSmallestArrayValue(double[] dBefore)
        {
            // Sorts a copy so the caller's array keeps its order, then returns the first position
            // in the original array holding the minimum. An empty array throws at index 0. Since
            // NaN sorts before every number and compares equal to itself here, a NaN entry would
            // be the one returned.
            int nRet = -1;

            double[] arrCopySort = new double[dBefore.Length];

            Array.Copy(dBefore, arrCopySort, dBefore.Length);//コピー
            Array.Sort(arrCopySort);
            double dResultValue = arrCopySort[0];
            int nCheckIndex = Array.IndexOf(dBefore, dResultValue);
            if (nCheckIndex >= 0)
            {
                nRet = nCheckIndex;
            }

            return nRet;
        }

        public double GetSubTotalTheorySurvey(bool bHorizontal, 
            clsCalibrationCircle cCircle, double dTilts, long lImgWidth, long lImgHeight)
        {
            // Replaces one tilt of cCircle with dTilts and applies it to the circle itself, so the
            // circle keeps that tilt after the call. It then scores the match between survey and
            // theory points.
            double dRet = 0.0;
            double dSumUp = 0.0, dSumDown = 0.0;
            int nCountUp = 0, nCountDown = 0;

            double dCalH = cCircle.Horizontal;
            double dCalV = cCircle.Vertical;
            if (bHorizontal)
            {
                dCalH = dTilts;
            }
            else
            {
                dCalV = dTilts;
            }
            cCircle.SetTilts(dCalH, dCalV);

            // Only enabled survey points whose theory position lies inside the image contribute;
            // m_arrSurvey is indexed in parallel with m_arrTheory.
            for (int nNum = 0; nNum < cCircle.m_arrTheory.Length; nNum++)
            {

                if (cCircle.m_arrSurvey[nNum].bEnable)
                {
                    double dRad = clsSettingUtil.getRadianFromDegree(cCircle.m_arrTheory[nNum].dAngle);

                    //理論座標が画像内に入っているか
                    //入ってないときは絶対に交点にならないので比較から除外する
                    if (cCircle.m_arrTheory[nNum].pfPos.X < 0 || cCircle.m_arrTheory[nNum].pfPos.X >= lImgWidth || cCircle.m_arrTheory[nNum].pfPos.Y < 0 || cCircle.m_arrTheory[nNum].pfPos.Y >= lImgHeight)
                    {
                        continue;
                    }

                    // Radial gap at this sector between the survey and theory distance fields; it
                    // is squared below, so its sign does not matter.
                    double distScale = cCircle.m_arrSurvey[nNum].dDistance - cCircle.m_arrTheory[nNum].dDistance;

                    // Horizontal splits by angle into [0°, 90°) ∪ (270°, 360°] and (90°, 270°).
                    // Vertical splits into (0°, 180°) and (180°, 360°). Points exactly on a
                    // boundary, such as 90° or 180°, join neither group.
                    if (bHorizontal)
                    {
                        if ((dRad >= 0 && dRad < Math.PI/2.0) || (dRad > Math.PI*1.5 && dRad <= 2.0 * Math.PI))
                        {
                            dSumUp = dSumUp + Math.Pow(distScale, 2);
                            nCountUp++;
                        }
                        if((dRad > Math.PI/2.0) && (dRad < Math.PI*1.5))
                        {
                            dSumDown = dSumDown + Math.Pow(distScale, 2);
                            nCountDown++;
                        }
                    }
                    else // Vertical
                    {
                        if (dRad > 0 && dRad < Math.PI)
                        {
                            dSumUp = dSumUp + Math.Pow(distScale, 2);
                            nCountUp++;
                        }
                        if (dRad > Math.PI && dRad < 2.0*Math.PI)
                        {
                            dSumDown = dSumDown + Math.Pow(distScale, 2);
                            nCountDown++;
                        }
                    }
                }
            }

            double dAveUp = 0.0;
            double dAveDown= 0.0;

            if (nCountUp > 0)
            {
                dAveUp = dSumUp / nCountUp;
            }
            if (nCountDown > 0)
            {
                dAveDown = dSumDown / nCountDown;
            }
            // Sum of the two group means rather than one overall mean, so both halves weigh
            // equally whatever their point counts. e.g. gaps 1 and 3 on one side (mean 5) and 2 on
            // the other (4) give 9; an empty group contributes 0.
            dRet = dAveUp + dAveDown;

            return dRet;
        }

        public double GetSubTotalTheorySurveyAll(double dInHorizontal, double dInVertical,
            clsCalibrationCircle cCircle, long lImgWidth, long lImgHeight)
        {
            // Sets both tilts on cCircle, then collects for every enabled, in-image point the
            // squared difference between the centre-to-survey and centre-to-theory distances. It
            // returns the population variance of those squared differences.
            double dRet = 0.0;
            double sumdist = 0.0, aveAll = 0.0, dist = 0.0;

            List<double> aveAllBuff = new List<double>();
            aveAllBuff.Clear();

            cCircle.SetTilts(dInHorizontal,dInVertical);

            for (int nNum = 0; nNum < cCircle.m_arrTheory.Length; nNum++)
            {
                if (cCircle.m_arrSurvey[nNum].bEnable)
                {
                    //理論座標が画像内に入っているか
                    //入ってないときは絶対に交点にならないので比較から除外する
                    if (cCircle.m_arrTheory[nNum].pfPos.X < 0 || cCircle.m_arrTheory[nNum].pfPos.X >= lImgWidth || cCircle.m_arrTheory[nNum].pfPos.Y < 0 || cCircle.m_arrTheory[nNum].pfPos.Y >= lImgHeight)
                    {
                        continue;
                    }

                    // Distances are recomputed from the circle centre and point positions here
                    // instead of using the stored dDistance fields.
                    double dSurPointdist = clsSettingUtil.getDistance2Point(cCircle.Center, cCircle.m_arrSurvey[nNum].pfPos);
                    double dTheoPointdist = clsSettingUtil.getDistance2Point(cCircle.Center, cCircle.m_arrTheory[nNum].pfPos);

                    dist = Math.Pow((dSurPointdist - dTheoPointdist), 2);

                    sumdist = sumdist + dist;

                    aveAllBuff.Add(dist);
                }
            }

            if (aveAllBuff.Count > 0)
            {
                aveAll = sumdist / aveAllBuff.Count;
            }

            sumdist = 0;
            for (int nNum = 0; nNum < aveAllBuff.Count; nNum++)
            {
                // e.g. squared differences 1 and 9 have mean 5, deviations 16 and 16, and variance
                // 16; no contributing points gives 0.
                dist = Math.Pow((aveAllBuff[nNum] - aveAll), 2);
                sumdist = sumdist + dist;
            }
            if (aveAllBuff.Count > 0)
            {
                dRet = sumdist / aveAllBuff.Count;
            }

            return dRet;
        }

        /// <summary>
        /// ERR_MSG is overwritten by failures but not cleared on success, so it can still hold an
        /// earlier call's message.
        /// </summary>
        public string getErrMsg()
        {
            return ERR_MSG;
        }

    }


    /// <summary>
    /// Holds paired survey and theory cycle lists.
    /// </summary>
    public class clsCalibrationData : ICloneable
    {
        /// <summary>
        /// 実測値集合
        /// </summary>
        public List<clsCalibrationCycleInfo> arrSurvey = new List<clsCalibrationCycleInfo>();
        /// <summary>
        /// 理論値集合
        /// </summary>
        public List<clsCalibrationCycleInfo> arrTheory = new List<clsCalibrationCycleInfo>();

        /// <summary>
        /// Copies each list into a new list, so adding, removing or clearing entries on the clone
        /// leaves this instance's lists unchanged.
        /// </summary>
        public clsCalibrationData Clone()
        {
            return new clsCalibrationData()
            {
                arrSurvey = new List<clsCalibrationCycleInfo>(this.arrSurvey),
                arrTheory = new List<clsCalibrationCycleInfo>(this.arrTheory)
            };
        }
        /// <summary>
        /// The non-generic ICloneable member forwards to the typed Clone, so both return the same
        /// kind of copy.
        /// </summary>
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Empties only this instance's lists; clones made earlier keep their own lists.
        /// </summary>
        public void Clear()
        {
            this.arrSurvey.Clear();
            this.arrTheory.Clear();
        }
    }

}
