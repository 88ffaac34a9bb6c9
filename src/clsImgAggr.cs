/*
 * Holds the state used to aggregate a diffraction image. This state is the loaded image objects, a
 * mask indexed [X][Y] in which nonzero means excluded, and a result container that carries the
 * ring center. Geometry helpers find the farthest corner distance from a center and collect the
 * distinct in-bounds pixels on an ellipse or on a slope-based ring. GetMeanVariance reduces those
 * pixels to a mean and variance over the unmasked ones. The image reads all use
 * ImageObjectList[0], so that array must be filled before calling them, and header lines are taken
 * from the same first image according to its format. The coordinate and statistics methods catch
 * exceptions, return false and keep the message and trace in ErrMsg and ErrTrace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Drawing;

namespace clsImgAggrPrj
{
    /// <summary>
    /// 画像集計処理クラス
    /// </summary>
    public class clsImgAggr : IDisposable
    {

        //↓　マスクファイルの区切り文字定義

        /// <summary>
        /// マスク区切り文字
        /// </summary>
        private const char IMG_MASK_SPLIT = '\t';
        //↑　マスクファイルの区切り文字定義


        // 集計結果データ
        public clsResultData ResultData;

        //マスク配列データ
        public int[][] MaskData;

        public string MASK_NAME = "";

        /// <summary>
        /// 入力画像データ
        /// </summary>
        public object[] ImageObjectList;




        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public string ErrMsg { get; private set; } = "";

        /// <summary>
        /// エラーSTrace
        /// </summary>
        public string ErrTrace { get; private set; } = "";


        /// <summary>
        /// シミュレータ用カスタムマスクデータ
        /// </summary>
        public bool[][] bMaskArr;



        /// <summary>
        /// デバッグ情報出力有無
        /// </summary>
        private bool _bDebug;


        /// <summary>
        /// コンストラクタ処理
        /// </summary>
        /// <param name="cConfPrc">画像集計設定情報(マスクファイルパスで使用)</param>
        /// <param name="debug">デバッグ情報出力有無</param>
        /// <param name="mask_data">マスク配列データ</param>
        public clsImgAggr(clsConfigProcess cConfPrc = null,bool debug = false, bool[][] mask_data = null)
        {
            // 結果データ初期化
            ResultData = new clsResultData();

            // Each boolean becomes an int, with true as 1 (excluded) and false as 0 (used),
            // matching the state codes read elsewhere. Without an array, MaskData stays null until
            // SetMaskData is called.
            if (mask_data != null)
            {
                MaskData = new int[mask_data.Length][];
                for (int i = 0; i < mask_data.Length; i++)
                {
                    this.MaskData[i] = Array.ConvertAll(mask_data[i], b => b ? 1 : 0);
                }
            }
          
            _bDebug = debug;

            ErrMsg = "";
            ErrTrace = "";
        }



        /// <summary>
        /// 後処理
        /// </summary>
        public void Dispose()
        {
            // References are dropped so the image and result data can be reclaimed, and GC.Collect
            // forces an immediate collection.
            ImageObjectList = null;
            ResultData = null;
            MaskData = null;

            GC.Collect();
        }

        /// <summary>
        /// 自身のコピーを作成する
        /// </summary>
        /// <returns></returns>
        public clsImgAggr Clone()
        {
            // MemberwiseClone leaves the copy sharing ImageObjectList, bMaskArr and other
            // reference fields with this instance. ResultData and MaskData are then replaced so
            // that results added to, or mask changes made on, the copy do not touch this
            // instance's container or arrays.
            clsImgAggr copy = (clsImgAggr)this.MemberwiseClone();
            copy.ResultData = new clsResultData();
            copy.ResultData.Center = ResultData.Center;
            // The new container receives the same center and the entries returned by GetAggrData
            // for every index from 0 to GetAggrCnt() - 1, in order.
            copy.ResultData.AddrangeAggrData(Enumerable.Range(0, ResultData.GetAggrCnt()).Select(i => (clsAggregateData)ResultData.GetAggrData(i)).ToArray());
            if (MaskData != null)
            {
                // SetMaskData allocates new rows, so the copy's mask is independent of this
                // instance's arrays.
                copy.SetMaskData(MaskData);
            }
            return copy;
        }


        /// <summary>
        /// マスク読み込み
        /// </summary>
        /// <param name="mask_data">配列　マスク定義は画像ファイルの「#Mask」に準拠する</param>
        public void SetMaskData(int[][] mask_data)
        {
            // Each row is copied element by element, so later edits to the caller's array do not
            // change this mask.
            MaskData = new int[mask_data.Length][];
            for (int i = 0; i < mask_data.Length; i++)
            {
                this.MaskData[i] = new int[mask_data[i].Length];
                Array.Copy(mask_data[i], MaskData[i], mask_data[i].Length);
            }
        }

        /// <summary>
        /// 中心座標を記録するインスタンスフィールドのセッター
        /// </summary>
        /// <param name="center_x"></param>
        /// <param name="center_y"></param>
        public void SetCircleCenter(double center_x, double center_y)
        {
            // The center is narrowed from double to float when stored.
            this.ResultData.Center = new PointF((float)center_x, (float)center_y);
        }

        /// <summary>
        /// 中心座標を記録したインスタンスフィールドのゲッター
        /// </summary>
        /// <param name="center_x"></param>
        /// <param name="center_y"></param>
        public void GetCircleCenter(ref double center_x, ref double center_y)
        {
            center_x = ResultData.Center.X;
            center_y = ResultData.Center.Y;
        }



        /// <summary>
        /// 画像上のデータの最大最小値を取得
        /// </summary>
        /// <param name="retMax">画像上のデータの最大値</param>
        /// <param name="retMin">画像上のデータの最小値</param>
        public void GetImgMaxMin(ref double retMax, ref double retMin)
        {
            // Only the first image's range is reported, even when more images are loaded.
            retMin = ((clsImgData)ImageObjectList[0]).DataMin;
            retMax = ((clsImgData)ImageObjectList[0]).DataMax;
        }

        /// <summary>
        /// 画像最外周座標取得(左上原点座標を参照して算出する)
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns>画像最外周座標</returns>
        public long GetCenterEdge(double x, double y)
        {
            // The first image's size is used; ImageObjectList[0] must be a clsImgData.
            long width = ((clsImgData)ImageObjectList[0]).Width;
            long height = ((clsImgData)ImageObjectList[0]).Height;

            return GetCenterEdge(x, y, width, height);
        }

        /// <summary>
        /// 画像最外周座標取得
        /// </summary>
        /// <param name="x">画像データ上の中心X座標</param>
        /// <param name="y">画像データ上の中心Y座標</param>
        /// <param name="height">画像高さ</param>
        /// <param name="width">画像幅</param>
        /// <returns></returns>
        public long GetCenterEdge(double x, double y, long width, long height)
        {
            // The distance to each of the four corner pixels is rounded up, and the largest is
            // returned. For example, for a 100 x 80 image with center (30, 20), the corners give
            // 37, 67, 72 and 91, so 91 is returned.
            double[] dlen = new double[4];

            double dresult = 0.0;

            //左上
            dresult = Math.Sqrt(Math.Pow(x, 2.0) + Math.Pow(y, 2.0));
            dlen[0] = Math.Ceiling(dresult);

            //左下
            dresult = Math.Sqrt(Math.Pow(x, 2.0) + Math.Pow(height - 1 - y, 2.0));
            dlen[1] = Math.Ceiling(dresult);

            //右上
            dresult = Math.Sqrt(Math.Pow(width - 1 - x, 2.0) + Math.Pow(y, 2.0));
            dlen[2] = Math.Ceiling(dresult);

            //右下
            dresult = Math.Sqrt(Math.Pow(width - 1 - x, 2.0) + Math.Pow(height - 1 - y, 2.0));
            dlen[3] = Math.Ceiling(dresult);

            //一番大きい値を画像中心から一番遠い距離とする
            return (long)dlen.Max();
        }

        /// <summary>
        /// 動径平均(集計)
        /// </summary>
        /// <param name="crdArr">集計対象座標</param>
        /// <param name="retAve">動径平均</param>
        /// <param name="retVariance">分散</param>
        /// <param name="retStdDev">標準偏差</param>
        /// <returns></returns>
        public bool GetMeanVariance(List<Point> crdArr, ref double retAve, ref double retVariance, ref double retStdDev)
        {
            ErrMsg = "";
            ErrTrace = "";
            bool bret = false;

            try
            {
                int iCnt = 0;
                double dTotal = 0.0;

                retAve = 0.0;
                retVariance = 0.0;
                retStdDev = 0.0;


                // キャンセル作業（mask値判定
                for (int i = crdArr.Count - 1; i >= 0; i--)
                {
                    // MaskData must be set before this call; if it is null, the exception is
                    // caught and false is returned.
                    if (MaskData[crdArr[i].X][crdArr[i].Y] == 0)
                    {
                        double dval = ((clsImgData)ImageObjectList[0]).getImgData(crdArr[i].X, crdArr[i].Y);
                        dTotal += dval;
                        iCnt++;
                    }
                    else
                    {
                        crdArr.RemoveAt(i);
                    }
                }

                // When every coordinate is masked, false is returned with all outputs at zero.
                if (iCnt == 0) { return bret; }

                // 平均を算出
                retAve = dTotal / iCnt;

                // 分散を算出
                for (int i = 0; i < crdArr.Count; i++)
                {
                    double dval = ((clsImgData)ImageObjectList[0]).getImgData(crdArr[i].X, crdArr[i].Y);
                    retVariance = retVariance + Math.Pow((dval - retAve), 2.0);
                }
                // crdArr.Count now equals iCnt, so this is the population variance over the
                // unmasked pixels.
                retVariance = retVariance / crdArr.Count;
                // Here the standard deviation is the plain square root of the variance, with no
                // further division.
                retStdDev = Math.Sqrt(retVariance);
                bret = true;
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
                ErrTrace = ex.StackTrace;
                return false;
            }
            return bret;
        }

        /// <summary>
        /// 入力画像ファイル形式ごとにヘッダ情報を選択し、データ出力行を取り出して出力用文字列配列に追加する
        /// </summary>
        /// <param name="cPilatus"></param>
        /// <returns></returns>
        private string[] GetImageHeader(clsPilatusTif cPilatus)
        {
            List<string> slist = new List<string>();
            slist.Clear();
            string msg = "";

            for (int i = 0; i < cPilatus.IFDInfoDatas.Length; i++)
            {
                stIFDData cIfd = cPilatus.IFDInfoDatas[i];

                // Tags without a name are skipped entirely.
                if (cIfd.stTag.sTag != null)
                {
                    msg = "# " + cIfd.stTag.sTag + ": ";

                    if (cIfd.sData != null)
                    {
                        string sRecord = "";

                        // Multi-line data is normalised to \n with NULs removed and a trailing
                        // newline dropped. Each non-blank line is then written as "#" + line +
                        // CRLF after a leading CRLF, so the lines follow the "# Tag: " prefix on
                        // separate lines.
                        if (cIfd.sData.Contains("\r\n"))
                        {
                            sRecord = "\r\n";
                            string dataLine = cIfd.sData.Replace("\r\n", "\n");
                            dataLine = dataLine.Replace("\r", "\n");
                            dataLine = dataLine.Replace("\0", "");
                            if (dataLine.Substring(dataLine.Length - 1, 1).Equals("\n"))
                            {
                                dataLine = dataLine.Substring(0, dataLine.Length - 1);
                            }
                            string[] aryData = dataLine.Split('\n');

                            for (int j = 0; j < aryData.Length; j++)
                            {
                                if (!aryData[j].Trim().Length.Equals(0))
                                {
                                    sRecord = sRecord + "#" + aryData[j] + "\r\n";
                                }
                            }
                        }
                        else
                        {
                            sRecord += cIfd.sData;
                        }

                        msg += sRecord;
                    }
                    else
                    {
                        // Tags without string data fall back to their integer value.
                        msg += cIfd.iData.ToString();
                    }

                    // Identical lines are written once, keeping the order of first appearance.
                    if (slist.IndexOf(msg) < 0)
                    {
                        slist.Add(msg);
                    }
                }
            }

            return slist.ToArray();
        }

        /// <summary>
        /// 入力画像ファイル形式ごとにヘッダ情報を選択し、データ出力行を取り出して出力用文字列配列に追加する
        /// </summary>
        /// <param name="cRaxis"></param>
        /// <returns></returns>
        private string[] GetImageHeader(clsRaxisImg cRaxis)
        {
            List<string> slist = new List<string>();
            slist.Clear();
            string msg = "";


            // Only non-blank fields are emitted, each trimmed and placed after a fixed label.
            if (cRaxis.m_cHeaderData.Name.Trim().Length > 0)
            { 
                msg = "## Device: " + cRaxis.m_cHeaderData.Name.Trim();
                slist.Add(msg);
            }
            if (cRaxis.m_cHeaderData.Version.Trim().Length > 0)
            { 
                msg = "## Version: " + cRaxis.m_cHeaderData.Version.Trim();
                slist.Add(msg);
            }
            if (cRaxis.m_cHeaderData.Crnm.Trim().Length > 0)
            { 
                msg = "## Crystal name: " + cRaxis.m_cHeaderData.Crnm.Trim();
                slist.Add(msg);
            }
            if (cRaxis.m_cHeaderData.Crsys.Trim().Length > 0)
            { 
                msg = "## Crystal system: " + cRaxis.m_cHeaderData.Crsys.Trim();
                slist.Add(msg);
            }
            if (cRaxis.m_cHeaderData.Spgr.Trim().Length > 0)
            { 
                msg = "## Space group: " + cRaxis.m_cHeaderData.Spgr.Trim();
                slist.Add(msg);
            }
            if (cRaxis.m_cHeaderData.Date.Trim().Length > 0)
            { 
                msg = "## Measurement Date: " + cRaxis.m_cHeaderData.Date.Trim();
                slist.Add(msg);
            }
            if (cRaxis.m_cHeaderData.Measurer.Trim().Length > 0)
            {
                msg = "## Measurer: " + cRaxis.m_cHeaderData.Measurer.Trim();
                slist.Add(msg);
            }
            if (cRaxis.m_cHeaderData.Target.Trim().Length > 0)
            {
                msg = "## Target: " + cRaxis.m_cHeaderData.Target.Trim();
                slist.Add(msg);
            }
            return slist.ToArray();
        }

        /// <summary>
        /// 入力画像ファイル形式ごとにヘッダ情報を選択し、データ出力行を取り出して出力用文字列配列に追加する
        /// </summary>
        /// <param name="cPilCbf"></param>
        /// <returns></returns>
        private string[] GetImageHeader(clsPilatusCbf cPilCbf)
        {
            List<string> slist = new List<string>();
            slist.Clear();
            string msg = "";


            if (cPilCbf.HeaderData.Version.Trim().Length > 0)
            {
                msg = "## Version: " + cPilCbf.HeaderData.Version.Trim();
                slist.Add(msg);
            }
            if (cPilCbf.HeaderData.Detector.Trim().Length > 0)
            {
                msg = "## Detector: " + cPilCbf.HeaderData.Detector.Trim();
                slist.Add(msg);
            }
            if (cPilCbf.HeaderData.Date.Trim().Length > 0)
            {
                msg = "## Measurement Date: " + cPilCbf.HeaderData.Date.Trim();
                slist.Add(msg);
            }
            if (cPilCbf.HeaderData.PxSize.Trim().Length > 0)
            {
                msg = "## PixelSize: " + cPilCbf.HeaderData.PxSize.Trim();
                slist.Add(msg);
            }
            if (cPilCbf.HeaderData.Device.Trim().Length > 0)
            {
                msg = "## " + cPilCbf.HeaderData.Device.Trim();
                slist.Add(msg);
            }
            if (cPilCbf.HeaderData.ExposureTime.Trim().Length > 0)
            {
                msg = "## Exposure Time: " + cPilCbf.HeaderData.ExposureTime.Trim();
                slist.Add(msg);
            }
            if (cPilCbf.HeaderData.ExposurePeriod.Trim().Length > 0)
            {
                msg = "## Exposure Period: " + cPilCbf.HeaderData.ExposurePeriod.Trim();
                slist.Add(msg);
            }
            if (cPilCbf.HeaderData.Tau.Trim().Length > 0)
            {
                msg = "## Tau: " + cPilCbf.HeaderData.Tau.Trim();
                slist.Add(msg);
            }
            // Numeric fields are written when they are zero or more, and negative values are left
            // out.
            if (cPilCbf.HeaderData.CountCutOff >= 0)
            {
                msg = "## Count CutOff: " + cPilCbf.HeaderData.CountCutOff.ToString();
                slist.Add(msg);
            }

            if (cPilCbf.HeaderData.ThreshouldSetting.Trim().Length > 0)
            {
                msg = "## Threshold Setting: " + cPilCbf.HeaderData.ThreshouldSetting.Trim();
                slist.Add(msg);
            }
            if (cPilCbf.HeaderData.GainSetting.Trim().Length > 0)
            {
                msg = "## Gain Setting: " + cPilCbf.HeaderData.GainSetting.Trim();
                slist.Add(msg);
            }
            if (cPilCbf.HeaderData.N_excudedPixels >= 0)
            {
                msg = "## N Excluded Pixels: " + cPilCbf.HeaderData.N_excudedPixels.ToString();
                slist.Add(msg);
            }
            if (cPilCbf.HeaderData.ExcludedPixels.Trim().Length > 0)
            {
                msg = "## Excluded Pixels: " + cPilCbf.HeaderData.ExcludedPixels.Trim();
                slist.Add(msg);
            }
            if (cPilCbf.HeaderData.FlatField.Trim().Length > 0)
            {
                msg = "## Flat Field: " + cPilCbf.HeaderData.FlatField.Trim();
                slist.Add(msg);
            }
            if (cPilCbf.HeaderData.TrimFile.Trim().Length > 0)
            {
                msg = "## Trim File: " + cPilCbf.HeaderData.TrimFile.Trim();
                slist.Add(msg);
            }
            if (cPilCbf.HeaderData.RatecorrLutDirectory.Trim().Length > 0)
            {
                msg = "## Ratecorr Lut Directory: " + cPilCbf.HeaderData.RatecorrLutDirectory.Trim();
                slist.Add(msg);
            }

            return slist.ToArray();
        }

        /// <summary>
        /// 入力画像タイプを参照、各画像タイプに合わせて実行、出力用配列に入力画像ファイルのヘッダ情報を格納し、文字列配列で返却する
        /// </summary>
        /// <param name="emFlg"></param>
        /// <returns></returns>
        public string[] GetOutputHeaderLine(emDataImage emFlg)
        {
            List<string> hlist = new List<string>();
            List<string> hlistSrc = new List<string>();
            hlist.Clear();
            // ImageObjectList[0] must be the class matching emFlg, or the cast throws. Any other
            // flag value returns an empty array.
            switch (emFlg)
            {
                case emDataImage.PilatusTif:
                    clsPilatusTif cPilatus = (clsPilatusTif)ImageObjectList[0];
                    hlistSrc = new List<string>(GetImageHeader(cPilatus));
                    break;
                case emDataImage.Raxis4:
                    clsRaxisImg cRaxis = (clsRaxisImg)ImageObjectList[0];
                    hlistSrc = new List<string>(GetImageHeader(cRaxis));
                    break;
                case emDataImage.PilatusCbf:
                    clsPilatusCbf cPilCbf = (clsPilatusCbf)ImageObjectList[0];
                    hlistSrc = new List<string>(GetImageHeader(cPilCbf));
                    break;
            }
            if (hlistSrc.Count > 0)
            {
                hlist.AddRange(hlistSrc);
            }

            return hlist.ToArray();
        }



        /// <summary>
        /// 円の位置座標配列を返す
        /// </summary>
        /// <param name="center">中心点座標</param>
        /// <param name="width">対象画像の幅</param>
        /// <param name="height">対象画像の高さ</param>
        /// <param name="radius">中心点からの距離(=円の半径)</param>
        /// <param name="axisX">X軸方向半径</param>
        /// <param name="axisY">Y軸方向半径</param>
        /// <param name="retCrdArr">中心点から指定の距離の位置座標、結果を格納するリスト</param>
        /// <returns></returns>
        public bool GetAllCoordinatesCircle(PointF center, long width, long height, double radius, double axisX, double axisY, ref List<Point> retCrdArr)
        {
            ErrMsg = "";
            ErrTrace = "";
            bool bret = false;

            double dX = 0;
            double dY = 0;
            double dnowAngle, dlen;

            int i;

            try
            {
                // The angular step 2π / (8·radius) gives about 8·radius samples per turn; e.g.
                // radius 10 gives 80 samples, a step of about 0.0785 rad. A radius of 0 makes the
                // step infinite, so only angle 0 is sampled.
                double dNextAngle = Math.PI * 2.0 / (8.0 * radius); // n分割
                for (dnowAngle = 0; dnowAngle < Math.PI * 2.0; dnowAngle += dNextAngle)
                {
                    // The sampled position comes from getEllipseDist with the two axis radii, so
                    // radius only controls how densely the ellipse is sampled.
                    dlen = clsSettingUtil.getEllipseDist(axisX, axisY, dnowAngle);
                    //X座標
                    dX = (center.X + dlen * Math.Cos(dnowAngle));
                    //Y座標
                    dY = (center.Y + dlen * Math.Sin(dnowAngle));

                    Point pntPoint = new Point();
                    // Positions are rounded to the nearest pixel, which is why neighbouring angles
                    // can produce the same point.
                    pntPoint.X = (int)(Math.Round(dX));
                    pntPoint.Y = (int)(Math.Round(dY));

                    //追加条件判定 ①はみ出さない ②重複を入れない
                    if ((0 <= pntPoint.X && pntPoint.X < width) && (0 <= pntPoint.Y && pntPoint.Y < height))
                    {
                        // The search covers everything already in retCrdArr, including points the
                        // caller put there, because the list is appended to and never cleared.
                        for (i = 0; i < retCrdArr.Count; i++)
                        {
                            if ((pntPoint.X == retCrdArr[i].X) && (pntPoint.Y == retCrdArr[i].Y))
                            {
                                break;
                            }
                        }
                        if (i == retCrdArr.Count)
                        {
                            retCrdArr.Add(pntPoint);
                        }
                    }
                }
                bret = true;
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
                ErrTrace = ex.StackTrace;
                return false;
            }
            return bret;
        }

        /// <summary>
        /// 任意の回折円の座標一覧を返す
        /// </summary>
        /// <param name="cSlope">座標算出を行うSlopeクラスのインスタンス</param>
        /// <param name="width">対象画像の幅</param>
        /// <param name="height">対象画像の高さ</param>
        /// <param name="radius">回折円の径</param>
        /// <param name="retCrdArr">指定の回折円の座標一覧</param>
        /// <returns>true:成功 false:失敗</returns>
        public bool GetAllCoordinatesCircle(clsSlopeCoordinate cSlope, long width, long height, double radius, ref Point[] retCrdArr)
        {
            ErrMsg = "";
            ErrTrace = "";
            bool bret = false;

            // On failure retCrdArr is left null rather than holding a partial list.
            retCrdArr = null;

            List<Point> crdList = new List<Point>();
            // The pixel radius is scaled by PxDist times PxPitch before it goes to GetTwoTheta.
            double dRadiusLength = radius * (cSlope.PxDist * cSlope.PxPitch);

            try
            {
                double dTwoTheta = cSlope.GetTwoTheta(dRadiusLength);
                // Half of the two-theta value and a point count of 8·radius, truncated, go to
                // GetCoordinateArr; e.g. radius 10.7 requests 85 points.
                Point[] crdArr = cSlope.GetCoordinateArr(dRadiusLength, dTwoTheta / 2.0, (int)(8.0 * radius));

                for (int i = 0; i < crdArr.Length; i++)
                {
                    bool bInWidth = (0 <= crdArr[i].X && crdArr[i].X < width);
                    bool bInHeight = (0 <= crdArr[i].Y && crdArr[i].Y < height);
                    // Point compares by value, so IndexOf drops repeated pixels while keeping the
                    // first occurrence in order.
                    bool bNew = (crdList.IndexOf(crdArr[i]) < 0);
                    if (bInWidth && bInHeight && bNew)
                    {
                        crdList.Add( crdArr[i]);
                    }
                }

                retCrdArr = crdList.ToArray();
                bret = true;
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
                ErrTrace = ex.StackTrace;
                return false;
            }
            return bret;
        }

    }
}
