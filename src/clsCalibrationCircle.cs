/*
 * Models one calibration ring on a detector image. It derives a diffraction angle from D and
 * Wavelength, and from that an expected ring radius in pixels. For a given horizontal and vertical
 * tilt it builds a ring of theory points at evenly spaced angles, and compares them index by index
 * with measured survey points the caller stores. RefineParameter and RefineWavelengthDistance
 * chain the averaging helpers to re-estimate distance, center, radius and then wavelength or
 * distance, writing the new values back into this object. AdjustTilts and AdjustTiltsPoint search
 * for tilt angles by testing a 3×3 grid of neighbours and shrinking the step. Many methods call
 * SetTilts internally, so the theory array and the slope helper are rebuilt as a side effect, and
 * SetTilts must have run before AverageDistance or RefineRadius.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace clsImgAggrPrj
{
    /// <summary>
    /// Survey and theory points are held in two arrays of equal length. Entry i of each refers to
    /// the same ring position, and SetTilts gives theory entry i the angle i × 360 / Count degrees,
    /// so every comparison below pairs elements by index.
    /// </summary>
    public class clsCalibrationCircle
    {
        /// <summary>
        /// Slope-coordinate helper built by SetTilts from the current center, distance, pixel sizes
        /// and tilt. It stays null until SetTilts (or the copy constructor) sets it, and
        /// AverageDistance and RefineRadius dereference it.
        /// </summary>
        private clsSlopeCoordinate CLS_SLOPE = null;

        /// <summary>
        /// Spacing used as D in SetTwoTheta. Only the constructors assign it, so TwoTheta changes
        /// only when Wavelength changes.
        /// </summary>
        private double m_dD = 0;
        /// <summary>
        /// SetDefRadius divides a length in Distance units by the mean of these two, so they hold
        /// Distance units per pixel.
        /// </summary>
        private double m_dPxWidth = 0.0;    //pixel width
        private double m_dPxHeight = 0;     //pixel height
        /// <summary>
        /// Kept in the same unit as Wavelength. The debug log divides it by 10^7 and labels the
        /// result mm, and CreateTheoryCircle multiplies incoming values by 10^7 to store them.
        /// </summary>
        public double Distance { get; set; }
        public double Wavelength { get; set; }
        /// <summary>
        /// Expected ring radius in pixels. SetDefRadius writes it, and RefineWavelengthDistance
        /// overwrites it with the refined radius.
        /// </summary>
        public double DefRadius { get; set; }
        /// <summary>
        /// Image bounds used by SetTilts to mark theory points outside the picture as disabled.
        /// </summary>
        public int ImgWidth { get; private set; }
        public int ImgHeight { get; private set; }

        private PointF m_pfCenter = new PointF();
        /// <summary>
        /// The setter stores a fresh PointF built from the incoming coordinates.
        /// </summary>
        public PointF Center
        {
            get
            {
                return m_pfCenter;
            }
            set
            {
                m_pfCenter = new PointF(value.X, value.Y);
            }
        }
        /// <summary>
        /// Measured points, filled by the caller through SetSurveyData. Several refine methods
        /// overwrite their dDistance and dTwoTheta.
        /// </summary>
        public stCalibrationPoint[] m_arrSurvey;  //arr[線番号][実測データ]
        /// <summary>
        /// Computed points. SetTilts regenerates the whole array, and RefineParameter updates
        /// entries through SetTheoryData.
        /// </summary>
        public stCalibrationPoint[] m_arrTheory;  //arr[線番号][理論データ]
        public double D
        {
            get
            {
                return this.m_dD;
            }
        }
        /// <summary>
        /// Reads m_arrSurvey.Length, so it throws when the constructor was given count ≤ 0 and the
        /// arrays were never allocated. Every loop over Count relies on the theory array having the
        /// same length.
        /// </summary>
        public int Count
        {
            get
            {
                return m_arrSurvey.Length;
            }
        }
        /// <summary>
        /// Mean pixel size used wherever pixels are converted to Distance units. For example, width
        /// 100 and height 120 give 110.
        /// </summary>
        public double PxDist
        {
            get
            {
                return (m_dPxWidth + m_dPxHeight) / 2;
            }
        }
        public double Horizontal { get; set; }
        /// <summary>
        /// Same angle converted by clsSettingUtil into radians. Only RefineRadius passes the radian
        /// form on.
        /// </summary>
        public double RadHorizontal
        {
            get
            {
                return clsSettingUtil.getRadianFromDegree(Horizontal);
            }
        }
        public double Vertical { get; set; }
        public double RadVertical
        {
            get
            {
                return clsSettingUtil.getRadianFromDegree(Vertical);
            }
        }
        /// <summary>
        /// NaN until SetTwoTheta runs. The constructors call it, so a constructed object already
        /// holds a value, which is NaN when Wavelength / (2·D) lies outside [-1, 1].
        /// </summary>
        public double TwoTheta { get; private set; } = Double.NaN;

        /// <summary>
        /// Tilts start as NaN, so no theory ring exists until SetTilts is called with real angles.
        /// </summary>
        public clsCalibrationCircle(PointF center, double wavelength, double distance, double pxWidth, double pxHeight, double d, int count, int iImgWidth, int iImgHeight)
        {
            DefRadius = 0;
            Horizontal = double.NaN;
            Vertical = double.NaN;
            this.m_dD = d;
            ImgWidth = iImgWidth;
            ImgHeight = iImgHeight;
            this.Wavelength = wavelength;
            this.Distance = distance;
            this.m_dPxWidth = pxWidth;
            this.m_dPxHeight = pxHeight;
            this.m_pfCenter = new PointF(center.X, center.Y);
            // TwoTheta must be set first because SetDefRadius reads it; reversing these two calls
            // would compute the radius from NaN.
            SetTwoTheta();
            SetDefRadius();
            // With count ≤ 0 both arrays remain null, and Count, SetTilts and the copy constructor
            // would then throw on access.
            if (count > 0)
            {
                m_arrSurvey = new stCalibrationPoint[count];  //arr[線番号][実測データ]
                m_arrTheory = new stCalibrationPoint[count];  //arr[線番号][理論データ]
            }
        }

        /// <summary>
        /// Copies the scalar state and both point arrays, then recomputes TwoTheta and DefRadius
        /// from the copied D, Wavelength, Distance and pixel sizes rather than copying them. The
        /// source arrays must exist.
        /// </summary>
        public clsCalibrationCircle(clsCalibrationCircle src)
        {
            DefRadius = 0;
            this.m_dD = src.m_dD;
            ImgWidth = src.ImgWidth;
            ImgHeight = src.ImgHeight;
            this.Horizontal = src.Horizontal;
            this.Vertical = src.Vertical;
            this.m_pfCenter = new PointF(src.m_pfCenter.X, src.m_pfCenter.Y);
            this.Wavelength = src.Wavelength;
            this.Distance = src.Distance;
            this.m_dPxWidth = src.m_dPxWidth;
            this.m_dPxHeight = src.m_dPxHeight;
            SetTwoTheta();
            SetDefRadius();
            // The helper is copied only when the source already had one; otherwise this copy keeps
            // null until SetTilts runs.
            if (src.CLS_SLOPE != null)
            {
                this.CLS_SLOPE = new clsSlopeCoordinate(src.CLS_SLOPE);
            }
            // Fresh arrays of the source's length keep the two arrays independent of the source's
            // array instances.
            this.m_arrSurvey = new stCalibrationPoint[src.m_arrSurvey.Length];
            this.m_arrTheory = new stCalibrationPoint[src.m_arrTheory.Length];
            Array.Copy(src.m_arrSurvey, this.m_arrSurvey, src.m_arrSurvey.Length);
            Array.Copy(src.m_arrTheory, this.m_arrTheory, src.m_arrTheory.Length);
        }

        ~clsCalibrationCircle()
        {
            CLS_SLOPE = null;
            m_arrSurvey = null;
            m_arrTheory = null;
            GC.Collect();
        }

        /// <summary>
        /// Returns an independent instance through the copy constructor.
        /// </summary>
        public clsCalibrationCircle Clone()
        {
            clsCalibrationCircle ret = new clsCalibrationCircle(this);
            return ret;
        }

        /// <summary>
        /// Computes asin(Wavelength / (2·D)) because the 2π and 4π factors cancel (Bragg's law),
        /// and stores twice that angle. Example: D = 2, Wavelength = 1 gives asin(0.25) ≈ 0.2527
        /// rad, so TwoTheta ≈ 0.5054 rad.
        /// </summary>
        public void SetTwoTheta()
        {
            double dTheta = Math.Asin((2 * Math.PI / D) * Wavelength / (4 * Math.PI));
            TwoTheta = 2 * dTheta;
        }
        /// <summary>
        /// Projects the ring onto the detector as Distance·tan(TwoTheta), then converts it to
        /// pixels. Example: Distance = 1000, tan(TwoTheta) = 0.5 and PxDist = 5 give 500 / 5 = 100
        /// px.
        /// </summary>
        public void SetDefRadius()
        {
            double dRadius = Distance * Math.Tan(TwoTheta);
            DefRadius = dRadius / PxDist;
        }

        /// <summary>
        /// Both getters go through GetPointData, which returns a separate copy; editing the result
        /// does not change the stored arrays until it is written back with SetSurveyData or
        /// SetTheoryData.
        /// </summary>
        public stCalibrationPoint GetSurveyPoint(int index)
        {
            return GetPointData(index, true);
        }
        public stCalibrationPoint GetTheoryPoint(int index)
        {
            return GetPointData(index, false);
        }

        /// <summary>
        /// Builds the result field by field from the chosen array. An index outside 0..Count-1
        /// throws IndexOutOfRangeException from the array access.
        /// </summary>
        private stCalibrationPoint GetPointData(int index, bool bSurvey)
        {
            stCalibrationPoint stRet = new stCalibrationPoint();
            if (bSurvey)
            {
                stRet.bEnable = m_arrSurvey[index].bEnable;
                stRet.dAngle = m_arrSurvey[index].dAngle;
                stRet.dDistance = m_arrSurvey[index].dDistance;
                stRet.dTwoTheta = m_arrSurvey[index].dTwoTheta;
                stRet.dValue = m_arrSurvey[index].dValue;
                // The position is rebuilt from X and Y into a new PointF.
                stRet.pfPos = new PointF(m_arrSurvey[index].pfPos.X, m_arrSurvey[index].pfPos.Y);
            }
            else
            {
                stRet.bEnable = m_arrTheory[index].bEnable;
                stRet.dAngle = m_arrTheory[index].dAngle;
                stRet.dDistance = m_arrTheory[index].dDistance;
                stRet.dTwoTheta = m_arrTheory[index].dTwoTheta;
                stRet.dValue = m_arrTheory[index].dValue;
                stRet.pfPos = new PointF(m_arrTheory[index].pfPos.X, m_arrTheory[index].pfPos.Y);
            }
            return stRet;
        }

        /// <summary>
        /// 指定角度で理論リングを作成する
        /// </summary>
        /// <param name="horizontal"></param>
        /// <param name="vertical"></param>
        public void SetTilts(double horizontal, double vertical)
        {
            // The tilt values are stored even when the guard below skips rebuilding, in which case
            // the previous theory ring and helper remain.
            Horizontal = horizontal;
            Vertical = vertical;
            // A NaN distance, radius or pixel size would make every generated position
            // meaningless, so the ring is rebuilt only when all four are numbers. A NaN TwoTheta
            // reaches this check as a NaN DefRadius.
            if (!(Double.IsNaN(Distance) || Double.IsNaN(DefRadius) || Double.IsNaN(m_dPxWidth) || Double.IsNaN(m_dPxHeight)))
            {
                // A new helper replaces the old one on every rebuild, and AverageDistance and
                // RefineRadius later read this instance.
                CLS_SLOPE = new clsSlopeCoordinate(m_pfCenter, this.Distance, this.m_dPxWidth, this.m_dPxHeight, 1.0, this.Horizontal, this.Vertical);
                // The helper returns integer Point values, so theory positions always land on
                // whole pixel coordinates.
                Point[] ptRet = CLS_SLOPE.GetCoordinateArr(DefRadius, TwoTheta / 2.0, m_arrTheory.Length);
                // Points are spread evenly around the ring. For example, 36 entries give 10°
                // steps, so entry 9 sits at 90°.
                double dAngleStep = 360.0d / m_arrTheory.Length;
                for (int i = 0; i < m_arrTheory.Length; i++)
                {
                    m_arrTheory[i] = new stCalibrationPoint();
                    m_arrTheory[i].dAngle = dAngleStep * i;
                    // Stores each theory point's radial pixel distance from the current Center for
                    // later comparisons.
                    double distance = clsSettingUtil.getDistance2Point(m_pfCenter.X, m_pfCenter.Y, ptRet[i].X, ptRet[i].Y);
                    m_arrTheory[i].dDistance = distance;
                    m_arrTheory[i].pfPos = new PointF(ptRet[i].X, ptRet[i].Y);
                    m_arrTheory[i].dValue = 0;
                    // Points outside [0, ImgWidth) × [0, ImgHeight) are disabled, so every method
                    // that requires both entries enabled skips them.
                    if (m_arrTheory[i].pfPos.X < 0 || m_arrTheory[i].pfPos.Y < 0 || m_arrTheory[i].pfPos.X >= ImgWidth || m_arrTheory[i].pfPos.Y >= ImgHeight)
                    {
                        m_arrTheory[i].bEnable = false;
                    }
                    else
                    {
                        m_arrTheory[i].bEnable = true;
                    }
                    // Unlike AverageDeltaTheta, the angle here uses the arctangent of the physical
                    // radius over the distance. For example, 100 px × 5 / 1000 = 0.5 gives about
                    // 0.4636 rad.
                    m_arrTheory[i].dTwoTheta = Math.Atan(distance * PxDist / Distance);
                }
            }
        }

        /// <summary>
        /// 補正に使用する円の弧座標を設定する
        /// </summary>
        /// <param name="index"></param>
        /// <param name="data">補正に使用する円の弧座標及び関連データ</param>
        public void SetSurveyData(int index, stCalibrationPoint data)
        {
            // Replaces the whole entry with a new point copied from data, including the enable
            // flag, so it can also re-enable a point.
            m_arrSurvey[index] = new stCalibrationPoint();
            m_arrSurvey[index].bEnable = data.bEnable;
            m_arrSurvey[index].dAngle = data.dAngle;
            m_arrSurvey[index].dDistance = data.dDistance;
            m_arrSurvey[index].dValue = data.dValue;
            m_arrSurvey[index].pfPos = new PointF(data.pfPos.X, data.pfPos.Y);
            m_arrSurvey[index].dTwoTheta = data.dTwoTheta;
        }

        /// <summary>
        /// 比較対象の理論格子の弧座標を設定する
        /// </summary>
        /// <param name="index"></param>
        /// <param name="data">比較対象の理論格子の弧座標及び関連データ</param>
        public void SetTheoryData(int index, stCalibrationPoint data)
        {
            // Overwrites the existing entry's fields in place with data's values.
            m_arrTheory[index].bEnable = data.bEnable;
            m_arrTheory[index].dAngle = data.dAngle;
            m_arrTheory[index].dDistance = data.dDistance;
            m_arrTheory[index].dValue = data.dValue;
            m_arrTheory[index].pfPos = new PointF(data.pfPos.X, data.pfPos.Y);
            m_arrTheory[index].dTwoTheta = data.dTwoTheta;
        }

        /// <summary>
        /// 理論値との情報から外れたデータを除外する
        /// </summary>
        /// <param name="dJudgeDistance">理論点と実測点の比較対象距離</param>
        public void JudgeEnableData(double dJudgeDistance)
        {
            // Only clears flags and never sets them, so points disabled earlier stay disabled.
            for (int i = 0; i < this.Count; i++)
            {
                double dDistance = clsSettingUtil.getDistance2Point(m_arrSurvey[i].pfPos, m_arrTheory[i].pfPos);
                // The threshold is one less than the argument. With dJudgeDistance = 5, a survey
                // point more than 4 px from its theory partner is disabled, while one exactly 4 px
                // away stays enabled.
                if ((dJudgeDistance - 1.0) < dDistance)
                {
                    m_arrSurvey[i].bEnable = false;
                }
            }
        }

        /// <summary>
        /// つじつまを合わせ回転角を算出する
        /// </summary>
        /// <param name="retAveTheta">回転角度</param>
        /// <returns></returns>
        private bool AverageDeltaTheta(ref double retAveTheta)
        {
            // Side effect: every enabled survey point gets its dDistance and dTwoTheta rewritten
            // relative to the current Center before the average is taken.
            bool bRet = false;
            retAveTheta = Double.NaN;
            double dSum = 0;
            int iCnt = 0;

            for (int i = 0; i < this.Count; i++)
            {
                stCalibrationPoint stData = GetSurveyPoint(i);
                if (stData.bEnable)
                {
                    double dDis = clsSettingUtil.getDistance2Point(this.Center, stData.pfPos);
                    // A plain ratio with no arctangent. Example: 200 px × 50 / 100000 = 0.1 rad;
                    // with TwoTheta = 0.098 this point adds 0.002 to the sum.
                    double d2theta = (dDis * PxDist) / Distance;
                    stData.dDistance = dDis;        //画像中心から実測点までの画素上の距離
                    stData.dTwoTheta = d2theta;     //実測点への回折角
                    // Writing back through SetSurveyData is needed because stData is a separate
                    // copy from GetSurveyPoint.
                    SetSurveyData(i, stData);
                    dSum += stData.dTwoTheta - this.TwoTheta;
                    iCnt++;
                }
            }
            if (iCnt > 0)
            {
                // With no enabled points the method returns false and leaves the output as NaN,
                // which makes RefineParameter stop immediately.
                retAveTheta = dSum / iCnt;
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// 差分ΔLの平均を求める
        /// </summary>
        /// <param name="deltaTheta">回転角度</param>
        /// <param name="retAveL">返却用平均値</param>
        /// <returns>判定結果</returns>
        private bool AverageDeltaL(double deltaTheta, ref double retAveL)
        {
            bool bRet = false;
            double dDistancePx = this.Distance / PxDist;
            double dAverage = 0;
            int iCnt = 0;
            for (int i = 0; i < this.Count; i++)
            {
                stCalibrationPoint stSur = GetSurveyPoint(i);
                stCalibrationPoint stTheory = GetTheoryPoint(i);
                if (stSur.bEnable)
                {
                    double dDis = clsSettingUtil.getDistance2Point(this.Center, stSur.pfPos);
                    double dDeltaL = clsSettingUtil.getDeltaL(dDis, this.TwoTheta, stTheory.dTwoTheta, deltaTheta, dDistancePx);
                    dAverage += dDeltaL;
                    iCnt++;
                }
            }
            if (iCnt > 0)
            {
                retAveL = dAverage / iCnt;
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// Lの平均を求める
        /// </summary>
        /// <param name="deltaTheta">回転角度</param>
        /// <param name="retAveL">返却用平均値</param>
        /// <returns>判定結果</returns>
        private bool AverageL(double deltaTheta, ref double retAveL)
        {
            // Estimates the sample-to-detector distance in pixels as the mean of radius /
            // tan(TwoTheta) over enabled survey points, using the current Center. The output is
            // left untouched when no point is enabled.
            bool bRet = false;
            double dDistancePx = this.Distance / PxDist;
            double dAverage = 0;
            int iCnt = 0;
            double tan = Math.Tan(TwoTheta);
            for (int i = 0; i < this.Count; i++)
            {
                stCalibrationPoint stSur = GetSurveyPoint(i);
                if (stSur.bEnable)
                {
                    // Example: a point 200 px from Center with tan(TwoTheta) = 0.2 contributes
                    // 1000 px, and RefineParameter multiplies the mean by PxDist to get a
                    // Distance.
                    double dis = clsSettingUtil.getDistance2Point(this.Center, stSur.pfPos) / tan;
                    dAverage += dis;
                    iCnt++;
                }
            }
            if (iCnt > 0)
            {
                retAveL = dAverage / iCnt;
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// 平均距離を求める
        /// </summary>
        /// <param name="retDistance">返却用の平均距離</param>
        /// <returns>判定結果</returns>
        public bool AverageDistance(ref double retDistance)
        {
            // Averages the helper's distance estimate over pairs that are both enabled and whose
            // theory point lies inside the image. It returns false with 0 when no pair qualifies.
            bool bRet = false;
            retDistance = 0;
            double sum = 0;
            double dis = 0;
            double dAver = 0;
            int iCnt = 0;
            for (int i = 0; i < this.Count; i++)
            {
                stCalibrationPoint stSur = GetSurveyPoint(i);
                stCalibrationPoint stTheory = GetTheoryPoint(i);
                // These bounds are strict, so theory points on row 0 or column 0 are excluded here
                // even though SetTilts keeps them enabled.
                if (stSur.bEnable && stTheory.bEnable && (stTheory.pfPos.X > 0 && stTheory.pfPos.Y > 0 && stTheory.pfPos.X < ImgWidth && stTheory.pfPos.Y < ImgHeight))
                {
                    // CLS_SLOPE must already exist, so SetTilts has to have run with non-NaN
                    // inputs before this is called.
                    dis = CLS_SLOPE.GetDistanceToPoint(stSur.dAngle, stSur.pfPos);
                    sum += dis;
                    iCnt++;
                }
            }
            if (iCnt > 0)
            {
                dAver = sum / iCnt;
                retDistance = dAver;
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// 中心座標補正
        /// </summary>
        /// <param name="retCenter">補正した中心座標</param>
        /// <param name="retPercent">補正率</param>
        /// <returns></returns>
        public bool RefineCenter(ref PointF retCenter, ref double retPercent)
        {
            // Estimates a new center as the mean of per-point center estimates, without changing
            // Center itself; RefineParameter assigns the result afterwards.
            bool bRet = false;
            retCenter = new PointF();
            retPercent = 0;

            double dCenterX = 0;
            double dCenterY = 0;
            double dSumX = 0;
            double dSumY = 0;
            int iCnt = 0;

            PointF pfRetPoint = new PointF();

            // A temporary helper using PxDist for both pixel sizes, so its conversion differs from
            // CLS_SLOPE whenever pixel width and height differ.
            clsSlopeCoordinate tempCoor = new clsSlopeCoordinate(this.Center, this.Distance, this.PxDist, this.PxDist, 1.0, this.Horizontal, this.Vertical);

            for (int i = 0; i < this.Count; i++)
            {
                stCalibrationPoint stSur = GetSurveyPoint(i);
                stCalibrationPoint stTheory = GetTheoryPoint(i);

                pfRetPoint = tempCoor.GetCenterToConvPoint(TwoTheta / 2, stTheory.dAngle, stTheory.pfPos);
                dCenterX += pfRetPoint.X;
                dCenterY += pfRetPoint.Y;

                // Only pairs whose theory point lies strictly inside the image and whose two
                // entries are both enabled contribute to the center.
                if (stTheory.pfPos.X > 0 && stTheory.pfPos.Y > 0 && stTheory.pfPos.X < ImgWidth && stTheory.pfPos.Y < ImgHeight)
                {
                    if (stTheory.bEnable && stSur.bEnable)
                    {
                        // Each survey point is mapped back to a center estimate using half of
                        // TwoTheta and the point's own angle.
                        pfRetPoint = tempCoor.GetCenterToConvPoint(TwoTheta / 2, stSur.dAngle, stSur.pfPos);
                        dSumX += pfRetPoint.X;
                        dSumY += pfRetPoint.Y;
                        iCnt++;
                    }
                }
            }
            if (iCnt > 0)
            {
                double dCx = dSumX / iCnt;
                double dCy = dSumY / iCnt;
                retCenter.X = (float)dCx;
                retCenter.Y = (float)dCy;
                // Share of ring positions that contributed. For example, 27 of 36 gives 0.75,
                // which RefineParameter reports as Reliability.
                retPercent = (double)iCnt / Count;
                bRet = true;
            }
            if (tempCoor != null)
            {
                tempCoor = null;
            }
            return bRet;
        }

        /// <summary>
        /// カメラ定数補正
        /// </summary>
        /// <param name="retRadius"></param>
        /// <returns></returns>
        private bool RefineRadius(ref double retRadius)
        {
            // Averages the tilt-corrected radius over pairs with both entries enabled, then
            // converts pixels to Distance units. It returns false with NaN when none qualify.
            bool bRet = false;
            retRadius = Double.NaN;

            double dSumRadius = 0;
            double dRadiusAvg = 0;
            double dWorkRadius = 0;
            int iCnt = 0;

            for (int i = 0; i < this.Count; i++)
            {
                if (m_arrTheory[i].bEnable && m_arrSurvey[i].bEnable)
                {
                    double dDistance = clsSettingUtil.getDistance2Point(this.Center, m_arrSurvey[i].pfPos);
                    // Uses the CLS_SLOPE built by the last SetTilts, together with the radian tilt
                    // values.
                    double dRetRadius = CLS_SLOPE.GetRadiusToTilts(TwoTheta, dDistance, m_arrSurvey[i].dAngle
                                                                    , this.RadHorizontal, this.RadVertical);
                    dSumRadius += dRetRadius;
                    iCnt++;
                }
            }
            if (iCnt > 0)
            {
                retRadius = 0;
                dRadiusAvg = dSumRadius / iCnt;
                // Example: a mean of 100 px with PxDist = 5 gives a radius of 500 in Distance
                // units.
                dWorkRadius = dRadiusAvg * PxDist;

                retRadius = dWorkRadius;

                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// 距離の補正量から距離を変更する
        /// </summary>
        /// <param name="wavelength">波長</param>
        /// <param name="distance">カメラ長</param>
        /// <param name="radius">有効半径に対する補正量</param>
        /// <returns></returns>
        private double RefineDistance(double wavelength, double distance, double radius)
        {
            return RefineDistanceWavelength(false, wavelength, distance, radius);
        }

        /// <summary>
        /// 波長から有効半径補正量から波長を算出する
        /// </summary>
        /// <param name="wavelength">波長</param>
        /// <param name="distance">カメラ長</param>
        /// <param name="radius">半径の補正量</param>
        /// <returns></returns>
        private double RefineWavelength(double wavelength, double distance, double radius)
        {
            return RefineDistanceWavelength(true, wavelength, distance, radius);
        }

        /// <summary>
        /// Selects between the two clsSettingUtil refinements. The wavelength result is returned
        /// unchanged, while the distance result is divided by 10^7 into the scale the debug log
        /// labels mm.
        /// </summary>
        private double RefineDistanceWavelength(bool bWavelength, double wavelength, double distance, double radius)
        {
            double rdRet = double.NaN;
            if (bWavelength)
            {
                rdRet = 0;
                rdRet = clsSettingUtil.getRefineWaveLength(distance, this.D, radius);
            }
            else
            {
                rdRet = 0;
                double dRet = clsSettingUtil.getRefineDistance(wavelength, this.D, radius);
                // Example: a raw result of 1.5×10^9 is returned as 150.
                rdRet = dRet / Math.Pow(10, 7);
            }
            return rdRet;
        }

        /// <summary>
        /// カメラ定数補正
        /// </summary>
        /// <param name="stRefineFlg"></param>
        /// <param name="dHorizontal"></param>
        /// <param name="dVertical"></param>
        /// <param name="retWavelength">波長の補正量</param>
        /// <param name="retDistance">カメラ長の補正量</param>
        /// <returns></returns>
        public bool RefineWavelengthDistance(stRefineCalibrationFlg stRefineFlg, double dHorizontal, double dVertical,
            ref double retWavelength, ref double retDistance)
        {
            // Flow: average the distance through CLS_SLOPE, choose which distance to keep, rebuild
            // the theory ring at the given tilt, refine the radius, then derive the new wavelength
            // or distance. SetTilts must have run beforehand, because AverageDistance uses
            // CLS_SLOPE.
            bool bRet = false;
            double dAveDistance = 0;
            double dOrgDistance = this.Distance;
            double dAveReal = 0;
            double dAveL = 0;
            double dDistancePx = 0;
            double dRadius = 0;
            if (AverageDistance(ref dAveDistance))
            {
                dAveReal = dAveDistance;
                dAveL = dAveDistance / this.PxDist;
                dRadius = 0;
                // When both flags are set, this block follows bDistance, while the block further
                // down follows bWaveLength.
                if (stRefineFlg.bDistance)
                {
                    this.Distance = dAveReal;
                    dDistancePx = dAveL;
                }
                else if (stRefineFlg.bWaveLength)
                {
                    this.Distance = dOrgDistance;
                    dDistancePx = dOrgDistance / this.PxDist;
                }
                // Neither D nor Wavelength changes here, so SetTwoTheta yields the same angle, and
                // SetDefRadius already uses the correct TwoTheta.
                this.SetDefRadius();
                this.SetTwoTheta();
                dRadius = dDistancePx * Math.Tan(this.TwoTheta);
                // The ring is rebuilt with the possibly changed Distance, and CLS_SLOPE is
                // replaced for RefineRadius.
                this.SetTilts(dHorizontal, dVertical);
                // RefineRadius overwrites dRadius, setting NaN first and then the averaged radius
                // in Distance units.
                if (RefineRadius(ref dRadius))
                {
                    // DefRadius is stored back in pixels so that later SetTilts calls use the
                    // refined radius.
                    DefRadius = dRadius / PxDist;
                    if (stRefineFlg.bWaveLength)
                    {
                        // The wavelength branch reports the kept Distance divided by 10^7, the
                        // same scale RefineDistance returns.
                        retWavelength = RefineWavelength(this.Wavelength, this.Distance, dRadius);
                        retDistance = Distance / Math.Pow(10, 7);
                    }
                    else if (stRefineFlg.bDistance)
                    {
                        retDistance = RefineDistance(this.Wavelength, this.Distance, dRadius);
                        retWavelength = this.Wavelength;
                    }
                    // If neither flag is set, true is still returned but both ref outputs keep the
                    // caller's values.
                    bRet = true;
                }
            }
            return bRet;
        }

        /// <summary>
        /// パラメター補正
        /// </summary>
        /// <param name="refineFlg"></param>
        /// <param name="lImgWidth"></param>
        /// <param name="lImgHeight"></param>
        /// <param name="d"></param>
        /// <param name="dHorizontal"></param>
        /// <param name="dVertical"></param>
        /// <param name="retParam"></param>
        /// <returns></returns>
        public bool RefineParameter(stRefineCalibrationFlg refineFlg, long lImgWidth, long lImgHeight, double d, 
            double dHorizontal, double dVertical,
            ref stCalibrationParam retParam)
        {
            // Pipeline: mean angle offset, then mean pixel distance L, new Distance, ring rebuild
            // and center refinement, per-point re-measurement about the new center, and finally a
            // radius-based wavelength or distance. Distance and Center on this object change even
            // when false is returned.
            bool bRet = false;
            double deltaTheta = 0;
            double dAveL = 0;
            // Captures the incoming Distance in pixels, so the wavelength branch can report the
            // original distance after Distance has been overwritten.
            double dOrgDistancePx = Distance / this.PxDist;
            double dRadius = Double.NaN;
            double dAveDistance = Double.NaN;
            PointF retCenter = new PointF();
            double retPercent = 0;
            // D, tilts and image size are filled in before any step can fail, so a caller receives
            // them even when false is returned.
            retParam = new stCalibrationParam();
            retParam.D = d;
            retParam.Horizontal = dHorizontal;
            retParam.Vertical = dVertical;
            retParam.ImgWidth = (int)lImgWidth;
            retParam.ImgHeight = (int)lImgHeight;
            // The offset itself is not used afterwards; this call mainly refreshes the survey
            // angles and rejects the case with no enabled survey point.
            if (AverageDeltaTheta(ref deltaTheta))
            {
                if (AverageL(deltaTheta, ref dAveL))
                {
                    // Example: L = 1000 px with PxDist = 5 makes Distance = 5000.
                    dAveDistance = dAveL * this.PxDist;
                    dRadius = dAveL * Math.Tan(this.TwoTheta);
                    Distance = dAveDistance;
                    SetDefRadius();
                    // The ring is rebuilt at the requested tilt with the new Distance and
                    // DefRadius before the center is estimated from it.
                    SetTilts(dHorizontal, dVertical);
                    if (RefineCenter(ref retCenter, ref retPercent))
                    {
                        //中心補正の保存
                        if (refineFlg.bCenter)
                        {
                            retParam.Center = new PointF(retCenter.X, retCenter.Y);
                        }
                        // Center is updated even when bCenter is off; the flag only controls
                        // whether the new center is reported in retParam.
                        this.Center = new PointF(retCenter.X, retCenter.Y);
                        retParam.Reliability = retPercent;
                        // Distances and arctangent angles of enabled entries in both arrays are
                        // recomputed against the new center, while their positions stay unchanged.
                        for (int i = 0; i < m_arrSurvey.Length; i++)
                        {
                            double dDis = 0;
                            double dTheta = 0;
                            stCalibrationPoint stTemp = m_arrSurvey[i];
                            if (stTemp.bEnable)
                            {
                                dDis = clsSettingUtil.getDistance2Point(this.Center, stTemp.pfPos);
                                dTheta = Math.Atan(dDis * this.PxDist / Distance);
                                stTemp.dTwoTheta = dTheta;
                                stTemp.dDistance = dDis;
                                SetSurveyData(i, stTemp);
                            }
                            stTemp = m_arrTheory[i];
                            if (stTemp.bEnable)
                            {
                                dDis = clsSettingUtil.getDistance2Point(this.Center, stTemp.pfPos);
                                dTheta = Math.Atan(dDis * this.PxDist / Distance);
                                stTemp.dTwoTheta = dTheta;
                                stTemp.dDistance = dDis;
                                SetTheoryData(i, stTemp);
                            }
                        }
                        //カメラ補正
                        if (RefineRadius(ref dRadius))
                        {
                            // When both flags are set, the wavelength branch wins here. When
                            // neither is set, WaveLength and Distance in retParam keep their
                            // defaults.
                            if (refineFlg.bWaveLength)
                            {
                                retParam.WaveLength = RefineWavelength(this.Wavelength, this.Distance, dRadius);
                                // Equals the Distance held on entry, divided by 10^7.
                                retParam.Distance = dOrgDistancePx * this.PxDist / Math.Pow(10, 7);
                            }
                            else if (refineFlg.bDistance)
                            {
                                retParam.Distance = RefineDistance(this.Wavelength, this.Distance, dRadius);
                                retParam.WaveLength = this.Wavelength;
                            }
                            bRet = true;
                        }
                    }
                    // Reliability is written again here, so it is also filled when RefineCenter or
                    // RefineRadius fails.
                    retParam.Reliability = retPercent;
                }
            }
            return bRet;
        }

        /// <summary>
        /// 円の中心に対する実測点と理論点の距離差の分散
        /// </summary>
        /// <returns></returns>
        public double GetCircleCenterDispersion()
        {
            // Dispersion measured around the current Center.
            return GetCirclePosDispersion(this.Center);
        }

        /// <summary>
        /// 指定座標に対する実測点と理論点の距離差の分散
        /// </summary>
        /// <param name="pfPos"></param>
        /// <returns></returns>
        public double GetCirclePosDispersion(PointF pfPos)
        {
            // Measures how uneven the survey-versus-theory radial errors are around pfPos. It
            // returns -1 when fewer than 10 pairs are usable or when every stored error is exactly
            // zero.
            double ret = -1;
            double dAve = -1;
            double dTemp = 0;
            double dSum = 0;
            int iCount = 0;
            double dTheoryDist = 0;
            // Slots of unusable pairs stay 0 in this array and are skipped by the second pass.
            double[] dAry = new double[Count];

            for (int i = 0; i < Count; i++)
            {
                if (m_arrSurvey[i].bEnable && m_arrTheory[i].bEnable)
                {
                    double dSurveyDist = clsSettingUtil.getDistance2Point(pfPos, m_arrSurvey[i].pfPos);
                    dTheoryDist = clsSettingUtil.getDistance2Point(pfPos, m_arrTheory[i].pfPos);
                    // Squared radial error. For example, survey 205 px and theory 200 px give 25.
                    dTemp = Math.Pow(dSurveyDist - dTheoryDist, 2);
                    dSum += dTemp;
                    dAry[i] = dTemp;
                    iCount++;
                }
            }
            //平均値との違いを出す。
            if (iCount > 0 && iCount >= 10)
            {
                // With fewer than 10 usable pairs dAve stays -1 and the method returns -1.
                dAve = dSum / iCount;
            }

            if (dAve >= 0)
            {
                dSum = 0;
                iCount = 0;
                for (int i = 0; i < Count; i++)
                {
                    // Pairs with an exactly zero error are excluded here along with the unused
                    // slots. Example: errors 1 and 9 give a mean of 5 and a result of ((1−5)² +
                    // (9−5)²) / 2 = 16.
                    if ((dAry[i] > 0))
                    {
                        dTemp = Math.Pow((dAry[i] - dAve), 2);
                        dSum += dTemp;
                        iCount++;
                    }
                }
                if (iCount > 0)
                {
                    ret = dSum / iCount;
                }
            }
            return ret;
        }

        public int GetEnableDataNum()
        {
            // Counts positions where both the survey and theory entries are enabled.
            int iRet = 0;
            for (int i = 0; i < Count; i++)
            {
                if ((m_arrSurvey[i].bEnable && m_arrTheory[i].bEnable))
                {
                    iRet++;
                }
            }
            return iRet;
        }

        /// <summary>
        /// 指定したパラメータで仮想的な円を作成する
        /// </summary>
        /// <param name="stCondition">条件格納構造体</param>
        public void CreateTheoryCircle(stCalibrationParam stCondition)
        {
            // Recreates the ring from a parameter set whose Distance is on the /10^7 scale the
            // refine methods return.
            this.Center = new PointF(stCondition.Center.X, stCondition.Center.Y);
            // Example: 150 becomes 1.5×10^9.
            this.Distance = stCondition.Distance * Math.Pow(10, 7);
            this.Wavelength = stCondition.WaveLength;
            // SetTilts builds the ring from the TwoTheta and DefRadius held at this moment; the
            // two calls after it refresh those fields for later use.
            SetTilts(stCondition.Horizontal, stCondition.Vertical);
            SetTwoTheta();
            SetDefRadius();
        }

        public void RefineTiltsOne(long lImgWidth, long lImgHeight, double dInHorizontal, double dInVertical,
            ref double retHorizontal, ref double retVertical)
        {
            // Rebuilds the survey entries around the input tilt, searches for a better tilt, and
            // leaves the ring built at the result.
            retHorizontal = dInHorizontal;
            retVertical = dInVertical;
            SetTilts(dInHorizontal, dInVertical);
            for (int i = 0; i < Count; i++)
            {
                stCalibrationPoint stTemp;
                // A fresh entry keeps only the flag and angle. Disabled entries are written back
                // with a zero position and zero values.
                stTemp = new stCalibrationPoint();
                stTemp.bEnable = m_arrSurvey[i].bEnable;
                stTemp.dAngle = m_arrSurvey[i].dAngle;
                if ((stTemp.bEnable))
                {
                    //tilt
                    stTemp.pfPos = new PointF(m_arrSurvey[i].pfPos.X, m_arrSurvey[i].pfPos.Y);
                    stTemp.dDistance = clsSettingUtil.getDistance2Point(this.Center, m_arrSurvey[i].pfPos);
                    double dDis2px = stTemp.dDistance;
                    // Arctangent of the pixel radius over the distance in pixels. Example: 100 /
                    // (1000 / 5) = 0.5 gives about 0.4636 rad.
                    stTemp.dTwoTheta = Math.Atan(dDis2px / (Distance / PxDist));
                    stTemp.dValue = m_arrSurvey[i].dValue;
                }
                SetSurveyData(i, stTemp);
            }

            // The search calls SetTilts for every candidate, so the ring afterwards reflects the
            // last candidate evaluated.
            AdjustTilts(dInHorizontal, dInVertical, lImgWidth, lImgHeight, ref retHorizontal, ref retVertical);
            // Rebuilds the ring at the chosen tilt so the theory array matches the returned
            // values.
            SetTilts(retHorizontal, retVertical);
        }

        private void AdjustTilts(double dInHorizontal, double dInVertical, long lImgWidth, long lImgHeight,
            ref double retHorizontal, ref double retVertical)
        {
            // Pattern search that minimises GetSubTotalTheorySurveyAll over the tilt. The step
            // starts at 1 in the units of Horizontal and Vertical and shrinks to 10^-k when no
            // neighbour improves.
            retHorizontal = dInHorizontal;
            retVertical = dInVertical;
            // Candidate layout: 0 is the current tilt, 1 is V+, 2 is V−, 3 is H+, 4 is H+V+, 5 is
            // H+V−, 6 is H−, 7 is H−V+ and 8 is H−V−.
            double[] dSubs = { 0, 0, 0, 0, 0, 0, 0, 0, 0 }; //取得誤差格納配列
            double dDeltaH = 1;   //deltaμrad
            double dDeltaV = 1;   //deltaμrad
            bool bLoop = true;
            int iCnt = 0;
            // Caps the number of step reductions, so a step of 1 shrinks through 0.1, 0.01 and
            // further.
            int iLoop = 5;
            double dMinVal = double.NaN;

            double[] dHAry = new double[dSubs.Length];
            double[] dVAry = new double[dSubs.Length];

            double dHori = dInHorizontal;
            double dVert = dInVertical;
            //リストの用意
            dSubs[0] = GetSubTotalTheorySurveyAll(dInHorizontal, dInVertical, lImgWidth, lImgHeight);
            // The starting cost is the best value found so far.
            dMinVal = dSubs[0];
            dHAry[0] = dHori;
            dHAry[1] = dHori;
            dHAry[2] = dHori;
            dHAry[3] = dHori;
            dHAry[4] = dHori;
            dHAry[5] = dHori;
            dHAry[6] = dHori;
            dHAry[7] = dHori;
            dHAry[8] = dHori;
            dVAry[0] = dVert;
            dVAry[1] = dVert;
            dVAry[2] = dVert;
            dVAry[3] = dVert;
            dVAry[4] = dVert;
            dVAry[5] = dVert;
            dVAry[6] = dVert;
            dVAry[7] = dVert;
            dVAry[8] = dVert;

            while (bLoop)
            {
                // Every candidate is reset to the current centre before the offsets for this step
                // are applied.
                for (int j = 0; j < dSubs.Length; j++)
                {
                    dHAry[j] = dHori;
                    dVAry[j] = dVert;
                }
                dHAry[3] = dHAry[3] + dDeltaH;
                dHAry[4] = dHAry[4] + dDeltaH;
                dHAry[5] = dHAry[5] + dDeltaH;
                dHAry[6] = dHAry[6] - dDeltaH;
                dHAry[7] = dHAry[7] - dDeltaH;
                dHAry[8] = dHAry[8] - dDeltaH;
                dVAry[1] = dVAry[1] + dDeltaV;
                dVAry[2] = dVAry[2] - dDeltaV;
                dVAry[4] = dVAry[4] + dDeltaV;
                dVAry[5] = dVAry[5] - dDeltaV;
                dVAry[7] = dVAry[7] + dDeltaV;
                dVAry[8] = dVAry[8] - dDeltaV;

                // Index 0 is not re-evaluated here, so after a move dSubs[0] still holds the cost
                // of the previous centre.
                dSubs[1] = GetSubTotalTheorySurveyAll(dHAry[1], dVAry[1], lImgWidth, lImgHeight);
                dSubs[2] = GetSubTotalTheorySurveyAll(dHAry[2], dVAry[2], lImgWidth, lImgHeight);
                dSubs[3] = GetSubTotalTheorySurveyAll(dHAry[3], dVAry[3], lImgWidth, lImgHeight);
                dSubs[4] = GetSubTotalTheorySurveyAll(dHAry[4], dVAry[4], lImgWidth, lImgHeight);
                dSubs[5] = GetSubTotalTheorySurveyAll(dHAry[5], dVAry[5], lImgWidth, lImgHeight);
                dSubs[6] = GetSubTotalTheorySurveyAll(dHAry[6], dVAry[6], lImgWidth, lImgHeight);
                dSubs[7] = GetSubTotalTheorySurveyAll(dHAry[7], dVAry[7], lImgWidth, lImgHeight);
                dSubs[8] = GetSubTotalTheorySurveyAll(dHAry[8], dVAry[8], lImgWidth, lImgHeight);

                // Ties go to the lowest index, so the current tilt wins when a neighbour is merely
                // equal.
                int iMinIdx = GetIndexSmallestArrayValue(dSubs);
                if (iMinIdx > 0 && iMinIdx < dSubs.Length)
                {
                    // A strictly lower cost moves the centre to that neighbour and keeps the same
                    // step size.
                    if (dMinVal > dSubs[iMinIdx])
                    {
                        dMinVal = dSubs[iMinIdx];
                        retHorizontal = dHAry[iMinIdx];
                        retVertical = dVAry[iMinIdx];
                        dHori = dHAry[iMinIdx];
                        dVert = dVAry[iMinIdx];
                        dHAry[0] = dHori;
                        dHAry[1] = dHori;
                        dHAry[2] = dHori;
                        dHAry[3] = dHori;
                        dHAry[4] = dHori;
                        dHAry[5] = dHori;
                        dHAry[6] = dHori;
                        dHAry[7] = dHori;
                        dHAry[8] = dHori;
                        dVAry[0] = dVert;
                        dVAry[1] = dVert;
                        dVAry[2] = dVert;
                        dVAry[3] = dVert;
                        dVAry[4] = dVert;
                        dVAry[5] = dVert;
                        dVAry[6] = dVert;
                        dVAry[7] = dVert;
                        dVAry[8] = dVert;
                    }
                    else
                    {
                        // dSubs[0] is stale after a move, so the current centre is re-evaluated
                        // here to refresh it before the step shrinks.
                        if (dMinVal != dSubs[0])
                        {
                            dHori = retHorizontal;
                            dVert = retVertical;
                            dSubs[0] = GetSubTotalTheorySurveyAll(dHori, dVert, lImgWidth, lImgHeight);
                            dMinVal = dSubs[0];
                            dHAry[0] = dHori;
                            dHAry[1] = dHori;
                            dHAry[2] = dHori;
                            dHAry[3] = dHori;
                            dHAry[4] = dHori;
                            dHAry[5] = dHori;
                            dHAry[6] = dHori;
                            dHAry[7] = dHori;
                            dHAry[8] = dHori;
                            dVAry[0] = dVert;
                            dVAry[1] = dVert;
                            dVAry[2] = dVert;
                            dVAry[3] = dVert;
                            dVAry[4] = dVert;
                            dVAry[5] = dVert;
                            dVAry[6] = dVert;
                            dVAry[7] = dVert;
                            dVAry[8] = dVert;
                        }
                        iCnt++;
                        if (iCnt >= iLoop)
                        {
                            bLoop = false;
                        }
                        else
                        {
                            // Example: after the first reduction iCnt = 1 and the step becomes
                            // 0.1; once iCnt reaches 5 the loop ends.
                            dDeltaH = Math.Pow(10, -1 * iCnt);
                            dDeltaV = Math.Pow(10, -1 * iCnt);
                        }
                    }
                }
                else if (iMinIdx == 0)
                {
                    // When the centre itself is smallest, the step shrinks. This branch stops only
                    // when iCnt exceeds iLoop, which allows one more pass than the branch above.
                    iCnt++;
                    if (iCnt > iLoop)
                    {
                        bLoop = false;
                    }
                    else
                    {
                        dDeltaH = Math.Pow(10, -1 * iCnt);
                        dDeltaV = Math.Pow(10, -1 * iCnt);
                    }
                }
                else if (iMinIdx < 0)
                {
                    // A negative index means GetIndexSmallestArrayValue found no value other than
                    // -1, so the search stops.
                    bLoop = false;
                }
            }
        }

        public bool AdjustTiltsPoint(double dInHorizontal, double dInVertical, int iIndex,
            ref double retHorizontal, ref double retVertical)
        {
            // Same grid search as AdjustTilts, but the cost is the squared radial error of the
            // single point iIndex. It returns false when that point cannot be evaluated at the
            // input tilt.
            bool bRet = false;
            retHorizontal = dInHorizontal;
            retVertical = dInVertical;
            double[] dSubs = { 0, 0, 0, 0, 0, 0, 0, 0, 0 }; //取得誤差格納配列
            // The search starts at 5, but the first reduction sets 10^-1 = 0.1, so the step falls
            // from 5 straight to 0.1.
            double dDeltaH = 5;   //deltaμrad
            double dDeltaV = 5;   //deltaμrad
            bool bLoop = true;
            int iCnt = 0;
            int iLoop = 10;
            double dMinVal = double.NaN;

            //リストの用意
            double[] dHAry = new double[dSubs.Length];
            double[] dVAry = new double[dSubs.Length];

            double dHori = dInHorizontal;
            double dVert = dInVertical;
            //リストの用意
            if (GetSubTheorySurvey(dInHorizontal, dInVertical, iIndex, ref dSubs[0]))
            {
                // The starting cost is the best value found so far.
                dMinVal = dSubs[0];
                dHAry[0] = dHori;
                dHAry[1] = dHori;
                dHAry[2] = dHori;
                dHAry[3] = dHori;
                dHAry[4] = dHori;
                dHAry[5] = dHori;
                dHAry[6] = dHori;
                dHAry[7] = dHori;
                dHAry[8] = dHori;
                dVAry[0] = dVert;
                dVAry[1] = dVert;
                dVAry[2] = dVert;
                dVAry[3] = dVert;
                dVAry[4] = dVert;
                dVAry[5] = dVert;
                dVAry[6] = dVert;
                dVAry[7] = dVert;
                dVAry[8] = dVert;

                while (bLoop)
                {
                    for (int j = 0; j < dSubs.Length; j++)
                    {
                        dHAry[j] = dHori;
                        dVAry[j] = dVert;
                    }
                    dHAry[3] = dHAry[3] + dDeltaH;
                    dHAry[4] = dHAry[4] + dDeltaH;
                    dHAry[5] = dHAry[5] + dDeltaH;
                    dHAry[6] = dHAry[6] - dDeltaH;
                    dHAry[7] = dHAry[7] - dDeltaH;
                    dHAry[8] = dHAry[8] - dDeltaH;
                    dVAry[1] = dVAry[1] + dDeltaV;
                    dVAry[2] = dVAry[2] - dDeltaV;
                    dVAry[4] = dVAry[4] + dDeltaV;
                    dVAry[5] = dVAry[5] - dDeltaV;
                    dVAry[7] = dVAry[7] + dDeltaV;
                    dVAry[8] = dVAry[8] - dDeltaV;

                    // A candidate whose point cannot be evaluated keeps -1, which the minimum
                    // search skips.
                    GetSubTheorySurvey(dHAry[1], dVAry[1], iIndex, ref dSubs[1]);
                    GetSubTheorySurvey(dHAry[2], dVAry[2], iIndex, ref dSubs[2]);
                    GetSubTheorySurvey(dHAry[3], dVAry[3], iIndex, ref dSubs[3]);
                    GetSubTheorySurvey(dHAry[4], dVAry[4], iIndex, ref dSubs[4]);
                    GetSubTheorySurvey(dHAry[5], dVAry[5], iIndex, ref dSubs[5]);
                    GetSubTheorySurvey(dHAry[6], dVAry[6], iIndex, ref dSubs[6]);
                    GetSubTheorySurvey(dHAry[7], dVAry[7], iIndex, ref dSubs[7]);
                    GetSubTheorySurvey(dHAry[8], dVAry[8], iIndex, ref dSubs[8]);

                    int iMinIdx = GetIndexSmallestArrayValue(dSubs);

                    if (iMinIdx > 0 && iMinIdx < dSubs.Length)
                    {
                        if (dMinVal > dSubs[iMinIdx])
                        {
                            dMinVal = dSubs[iMinIdx];
                            retHorizontal = dHAry[iMinIdx];
                            retVertical = dVAry[iMinIdx];
                            dHori = dHAry[iMinIdx];
                            dVert = dVAry[iMinIdx];
                            dHAry[0] = dHori;
                            dHAry[1] = dHori;
                            dHAry[2] = dHori;
                            dHAry[3] = dHori;
                            dHAry[4] = dHori;
                            dHAry[5] = dHori;
                            dHAry[6] = dHori;
                            dHAry[7] = dHori;
                            dHAry[8] = dHori;
                            dVAry[0] = dVert;
                            dVAry[1] = dVert;
                            dVAry[2] = dVert;
                            dVAry[3] = dVert;
                            dVAry[4] = dVert;
                            dVAry[5] = dVert;
                            dVAry[6] = dVert;
                            dVAry[7] = dVert;
                            dVAry[8] = dVert;
                        }
                        else
                        {
                            if (dMinVal != dSubs[0])
                            {
                                dHori = retHorizontal;
                                dVert = retVertical;
                                GetSubTheorySurvey(dHori, dVert, iIndex, ref dSubs[0]);
                                dMinVal = dSubs[0];
                                dHAry[0] = dHori;
                                dHAry[1] = dHori;
                                dHAry[2] = dHori;
                                dHAry[3] = dHori;
                                dHAry[4] = dHori;
                                dHAry[5] = dHori;
                                dHAry[6] = dHori;
                                dHAry[7] = dHori;
                                dHAry[8] = dHori;
                                dVAry[0] = dVert;
                                dVAry[1] = dVert;
                                dVAry[2] = dVert;
                                dVAry[3] = dVert;
                                dVAry[4] = dVert;
                                dVAry[5] = dVert;
                                dVAry[6] = dVert;
                                dVAry[7] = dVert;
                                dVAry[8] = dVert;
                            }
                            iCnt++;
                            if (iCnt >= iLoop)
                            {
                                bLoop = false;
                            }
                            else
                            {
                                // Up to 10 reductions take the step down to 10^-9 before the loop
                                // ends.
                                dDeltaH = Math.Pow(10, -1 * iCnt);
                                dDeltaV = Math.Pow(10, -1 * iCnt);
                            }
                        }
                    }
                    else if (iMinIdx == 0)
                    {
                        iCnt++;
                        if (iCnt > iLoop)
                        {
                            bLoop = false;
                        }
                        else
                        {
                            dDeltaH = Math.Pow(10, -1 * iCnt);
                            dDeltaV = Math.Pow(10, -1 * iCnt);
                        }
                    }
                    else if (iMinIdx < 0)
                    {
                        bLoop = false;
                    }
                }
                // true is returned whenever the starting point was evaluable, whether or not the
                // tilt moved.
                bRet = true;
            }
            return bRet;
        }

        public double[] GetSubtractFrontBackTilts(int iIndex, clsFrontBackTilts cTilts)
        {
            // Entries left at -1 mark tilt candidates whose point could not be evaluated.
            double[] dSubs = { -1, -1, -1, -1, -1, -1, -1, -1, -1 };
            double dHAry = 0;
            double dVAry = 0;
            cTilts.GetHorizontal(0, ref dHAry);
            cTilts.GetVertical(0, ref dVAry);
            // If the first pair fails, all nine results stay -1. Each evaluation calls SetTilts,
            // so the ring ends at the last tilt tried.
            if (GetSubTheorySurvey(dHAry, dVAry, iIndex, ref dSubs[0]))
            {
                cTilts.GetHorizontal(1, ref dHAry);
                cTilts.GetVertical(1, ref dVAry);
                GetSubTheorySurvey(dHAry, dVAry, iIndex, ref dSubs[1]);
                cTilts.GetHorizontal(2, ref dHAry);
                cTilts.GetVertical(2, ref dVAry);
                GetSubTheorySurvey(dHAry, dVAry, iIndex, ref dSubs[2]);
                cTilts.GetHorizontal(3, ref dHAry);
                cTilts.GetVertical(3, ref dVAry);
                GetSubTheorySurvey(dHAry, dVAry, iIndex, ref dSubs[3]);
                cTilts.GetHorizontal(4, ref dHAry);
                cTilts.GetVertical(4, ref dVAry);
                GetSubTheorySurvey(dHAry, dVAry, iIndex, ref dSubs[4]);
                cTilts.GetHorizontal(5, ref dHAry);
                cTilts.GetVertical(5, ref dVAry);
                GetSubTheorySurvey(dHAry, dVAry, iIndex, ref dSubs[5]);
                cTilts.GetHorizontal(6, ref dHAry);
                cTilts.GetVertical(6, ref dVAry);
                GetSubTheorySurvey(dHAry, dVAry, iIndex, ref dSubs[6]);
                cTilts.GetHorizontal(7, ref dHAry);
                cTilts.GetVertical(7, ref dVAry);
                GetSubTheorySurvey(dHAry, dVAry, iIndex, ref dSubs[7]);
                cTilts.GetHorizontal(8, ref dHAry);
                cTilts.GetVertical(8, ref dVAry);
                GetSubTheorySurvey(dHAry, dVAry, iIndex, ref dSubs[8]);
            }
            return dSubs;
        }

        private bool GetSubTheorySurvey(double dHorizontal, double dVertical, int iIndex,
            ref double retSub)
        {
            // Rebuilds the ring at the given tilt, then compares the radial distances from Center
            // of point iIndex in both arrays.
            retSub = -1;
            bool bRet = false;
            this.SetTilts(dHorizontal, dVertical);

            stCalibrationPoint stSurvey = GetPointData(iIndex, true);
            stCalibrationPoint stTheory = GetPointData(iIndex, false);

            if (stTheory.bEnable)
            {
                // Both points must be enabled and lie within [0, width) × [0, height); otherwise
                // the result stays -1 and false is returned.
                if (stTheory.pfPos.X >= 0 && stTheory.pfPos.X < ImgWidth && stTheory.pfPos.Y >= 0 && stTheory.pfPos.Y < ImgHeight)
                {
                    if (stSurvey.bEnable)
                    {
                        if ((stSurvey.pfPos.X >= 0 && stSurvey.pfPos.X < ImgWidth && stSurvey.pfPos.Y >= 0 && stSurvey.pfPos.Y < ImgHeight))
                        {
                            double dTheo = clsSettingUtil.getDistance2Point(Center, stTheory.pfPos);
                            double dSurv = clsSettingUtil.getDistance2Point(Center, stSurvey.pfPos);
                            // Example: survey 205 px and theory 200 px from Center give 25.
                            retSub = Math.Pow(dSurv - dTheo, 2);
                            bRet = true;
                        }
                    }
                }
            }
            return bRet;
        }

        /// <summary>
        /// 差分データの総合値を出す
        /// </summary>
        /// <param name="dInHorizontal">水平回転角度を入力</param>
        /// <param name="dInVertical">垂直回転角度を入力</param>
        /// <param name="lImgWidth">画像の幅</param>
        /// <param name="lImgHeight">画像の高さ</param>
        /// <returns></returns>
        private double GetSubTotalTheorySurveyAll(double dInHorizontal, double dInVertical, long lImgWidth, long lImgHeight)
        {
            // Rebuilds the ring at the given tilt and returns the variance of the squared
            // survey-to-theory distances, so uniform offsets score lower than uneven ones. It
            // returns 0 when no pair qualifies.
            double retVal = 0;
            double dAveDis = 0;
            double dSum = 0;
            double dDis = 0;
            List<double> lstRet = new List<double>();

            lstRet.Clear();
            //傾き
            this.SetTilts(dInHorizontal, dInVertical);

            // Pairs must both be enabled, and the theory point must lie inside the width and
            // height passed in rather than ImgWidth and ImgHeight.
            for (int i = 0; i < m_arrTheory.Length; i++)
            {
                if (m_arrSurvey[i].bEnable && m_arrTheory[i].bEnable)
                {
                    if (m_arrTheory[i].pfPos.X >= 0 && m_arrTheory[i].pfPos.X < lImgWidth && m_arrTheory[i].pfPos.Y >= 0 && m_arrTheory[i].pfPos.Y < lImgHeight)
                    {
                        // Squared straight-line distance between the paired points. For example, a
                        // 2 px gap gives 4.
                        dDis = Math.Pow(clsSettingUtil.getDistance2Point(m_arrSurvey[i].pfPos, m_arrTheory[i].pfPos), 2);
                        dSum += dDis;
                        lstRet.Add(dDis);
                    }
                }
            }
            if (lstRet.Count > 0)
            {
                dAveDis = dSum / lstRet.Count;
            }

            // Second pass: mean squared deviation from the average. Example: values 4, 4, 4 give
            // 0, while 1 and 9 give 16.
            dSum = 0;
            for (int i = 0; i < lstRet.Count; i++)
            {
                dDis = Math.Pow((lstRet[i] - dAveDis), 2);
                dSum += dDis;
            }
            if (lstRet.Count > 0)
            {
                retVal = dSum / lstRet.Count;
            }
            return retVal;
        }

        /// <summary>
        /// 配列の中で最小値のインデックスを取得する
        /// </summary>
        /// <param name="dBefore">計算前データ</param>
        /// <returns>計算前データのインデックス</returns>
        private int GetIndexSmallestArrayValue(double[] dBefore)
        {
            // Finds the index of the smallest entry, ignoring entries equal to -1, and returns -1
            // if every entry is -1.
            int iRet = -1;
            double[] dAfter = new double[dBefore.Length];
            Array.Copy(dBefore, dAfter, dBefore.Length); //コピーを作成

            // Sorting a copy puts any -1 values in front, so the loop below skips them to reach
            // the smallest real cost.
            Array.Sort<double>(dAfter);

            double dVal = -1;
            for (int i = 0; i < dAfter.Length; i++)
            {
                if (dAfter[i] != -1)
                {
                    dVal = dAfter[i];
                    break;
                }
            }

            if (dVal != -1)
            {
                // IndexOf returns the first match in the original order, so among equal minima the
                // lowest index wins.
                int iMinIdx = Array.IndexOf<double>(dBefore, dVal);
                if (iMinIdx >= 0)
                {
                    iRet = iMinIdx;
                }
            }
            return iRet;
        }

        public List<string> DebugLogDifferencePosition(string sState)
        {
            // Builds a text report of the current parameters and of each usable pair's radial
            // difference, for logging.
            List<string> rlstLog = new List<string>();

            rlstLog.Clear();
            string sLog = "";
            try
            {
                sLog = "################################################################################";
                rlstLog.Add(sLog);
                sLog = "[(D=" + D.ToString("0.0####") + ")] " + sState;
                rlstLog.Add(sLog);
                sLog = "Center: X=" + Center.X.ToString() + ", Y=" + Center.Y.ToString() + " [px]";
                rlstLog.Add(sLog);
                // Distance is divided by 10^7 to print it on the mm scale.
                double dDist = Distance / Math.Pow(10, 7);
                sLog = "Distance=" + dDist.ToString("0.0####") + "[mm] Wavelength=" + Wavelength.ToString("0.0####") + "[A]" ;
                rlstLog.Add(sLog);
                sLog = "Tilts: H=" + Horizontal.ToString("0.0####") + ", V=" + Vertical.ToString("0.0####") + " [degree]";
                rlstLog.Add(sLog);
                sLog = "No\tAngle\tTheory_X\tTheory_Y\tSurvey_X\tSurvey_Y\tDistance";
                rlstLog.Add(sLog);

                // Rows are numbered consecutively over usable pairs only, so the row number can
                // differ from the array index.
                int num = 0;
                for (int i = 0; i < Count; i++)
                {
                    if (m_arrSurvey[i].bEnable && m_arrTheory[i].bEnable)
                    {
                        double dDis1 = clsSettingUtil.getDistance2Point(Center, m_arrSurvey[i].pfPos);
                        double dDis2 = clsSettingUtil.getDistance2Point(Center, m_arrTheory[i].pfPos);
                        // Positive values mean the survey point lies farther from Center than its
                        // theory partner.
                        double dVal = dDis1 - dDis2;

                        sLog = num.ToString() + "\t";
                        sLog += m_arrSurvey[i].dAngle.ToString() + "\t";
                        sLog += m_arrTheory[i].pfPos.X.ToString() + "\t" + m_arrTheory[i].pfPos.Y.ToString() + "\t";
                        sLog += m_arrSurvey[i].pfPos.X.ToString() + "\t" + m_arrSurvey[i].pfPos.Y.ToString() + "\t";
                        sLog += dVal.ToString() + "";
                        rlstLog.Add(sLog);
                        num++;
                    }
                }
                sLog = "################################################################################";
                rlstLog.Add(sLog);
                rlstLog.Add("");
            }
            catch (Exception)
            {

            }
            // If any step throws, the lines gathered up to that point are returned.
            return rlstLog;
        }
    }
}
