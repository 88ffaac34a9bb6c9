/*
 * Provides static math helpers for diffraction-image geometry. They relate wavelength, camera
 * distance, ring radius and lattice spacing through λ = 2d·sinθ and radius = distance·tan2θ, find
 * a circle center from three pixels, and sample pixel positions along a line. They also locate the
 * peak of those samples and its half-width, build Lorentzian and Gaussian model profiles, and
 * convert values among q, s, d, 2θ and radius. The profile helpers pass stImageInfo lists:
 * getCoordinate2Distance orders the samples, getMaxValueSurvey picks the peak index from dValue,
 * and that index is the maxIdx the width and model methods take. The class holds no state between
 * calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace clsImgAggrPrj
{
    public static class clsSettingUtil
    {
        #region Utils

        /// <summary>
        /// θ comes from Bragg's relation, and the ring radius is distance·tan2θ. Example: λ=1, d=1
        /// gives θ=asin(0.5)=30°, tan60°≈1.732, so distance 100 gives radius ≈173.2. When λ/(2d)
        /// exceeds 1, Asin returns NaN and so does the result.
        /// </summary>
        public static double getRadius(double wavelength, double distance, double d)
        {
            var theta = Math.Asin(wavelength / (2.0 * d));
            var x = Math.Tan(2.0 * theta);

            return distance * x;
        }

        /// <summary>
        /// d = λ / 2 * sinθ
        /// </summary>
        /// <param name="wavelength"></param>
        /// <param name="radius"></param>
        /// <param name="d"></param>
        /// <returns></returns>
        public static double getDistance(double wavelength, double radius, double d)
        {
            // Inverts getRadius by dividing the radius by tan2θ. Radius 173.2 with λ=1, d=1 gives
            // back about 100.
            var theta = Math.Asin(wavelength / (2.0 * d));
            var h = Math.Tan(2.0 * theta);

            return radius / h;
        }

        /// <summary>
        /// d = λ/ 2 * sinθ
        /// </summary>
        /// <param name="wavelength"></param>
        /// <param name="distance"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        public static double getD(double wavelength, double distance, double radius)
        {
            // Recovers 2θ as atan(radius/distance), then solves Bragg's relation for d using half
            // that angle. Example: radius equal to distance gives 2θ=45°, θ=22.5°, sin≈0.3827, so
            // λ=1 gives d≈1.307. A radius of 0 makes the sine 0 and d infinite.
            var x = Math.Atan(radius / distance);
            var retD = wavelength / (2.0 * Math.Sin(x /2.0));

            return retD;
        }

        #region getRefineDistance/getRefineWaveLength

        /// <summary>
        /// 精度向上したカメラ長を返す
        /// </summary>
        /// <param name="wavelength"></param>
        /// <param name="d"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        public static double getRefineDistance(double wavelength, double d, double radius)
        {
            // Performs the same steps as getDistance, only with the arguments in a different
            // order: radius divided by tan(2·asin(λ/(2d))).
            double ld = 0.0;
            ld = wavelength / (2.0 * d);
            var x = Math.Asin(ld);
            ld = Math.Tan(2 * x);
            var retValue = radius / ld;
            
            return retValue;
        }

        /// <summary>
        /// 精度向上したX線波長λを返す
        /// </summary>
        /// <param name="distance"></param>
        /// <param name="d"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        public static double getRefineWaveLength(double distance, double d, double radius)
        {
            // Solves the same relation for λ instead of d. With radius equal to distance and
            // d=1.307, θ=22.5° and λ≈2·1.307·0.3827≈1.0, matching the getD example.
            var twoTheta = 0.0;
            //λ=2 * d * sin{(1/2) * tan-１ (r/ a)}
            twoTheta = radius / distance;
            twoTheta = Math.Atan(twoTheta);

            var theta = 0.5 * twoTheta;

            return 2.0 * d * Math.Sin(theta);
        }
        #endregion
        #endregion

        #region Function

        #region getCenterPosition
        /// <summary>
        /// 3点の座標から中心点を取得。
        /// </summary>
        /// <param name="p1">示す座標1</param>
        /// <param name="p2">座標2</param>
        /// <param name="p3">座標3</param>
        /// <param name="retCenterX">中心X座標</param>
        /// <param name="retCenterY">中心Y座標</param>
        /// <returns>計算成功：true</returns>

        public static bool getCenterPosition(Point p1, Point p2, Point p3, ref double retCenterX, ref double retCenterY)
        {
            // Finds the circumcenter as the crossing of the perpendicular bisectors of p1–p3 and
            // p1–p2. Both bisector equations are solved for Y, so p1 must differ in Y from each of
            // the other two points. The two swaps recurse at most once, moving the point with the
            // distinct Y into first place. When all three share one Y, no swap applies and the
            // divisions below give no usable value.
            bool bRet = false;
            //式はp1と他の2点のY座標の差で割るため、Y座標が異なる点をp1にする
            if (p1.Y == p3.Y && p2.Y != p1.Y) { return getCenterPosition(p2, p1, p3, ref retCenterX, ref retCenterY); }
            if (p1.Y == p2.Y && p3.Y != p1.Y) { return getCenterPosition(p3, p1, p2, ref retCenterX, ref retCenterY); }
            // y1 and y2 are the intercepts of the two bisectors written as Y = y1 −
            // X·(p1.X−p3.X)/(p1.Y−p3.Y) and Y = y2 − X·(p1.X−p2.X)/(p1.Y−p2.Y). y3 is the
            // difference of their slopes.
            double y1 = ((Math.Pow(p1.X, 2) - Math.Pow(p3.X, 2) + Math.Pow(p1.Y, 2) - Math.Pow(p3.Y, 2)) / (2.0 * ((double)p1.Y - (double)p3.Y)));
            double y2 = ((Math.Pow(p1.X, 2) - Math.Pow(p2.X, 2) + Math.Pow(p1.Y, 2) - Math.Pow(p2.Y, 2)) / (2.0 * ((double)p1.Y - (double)p2.Y)));
            double y3 = (((double)p1.X - (double)p3.X) / ((double)p1.Y - (double)p3.Y) - ((double)p1.X - (double)p2.X) / ((double)p1.Y - (double)p2.Y));
            double y4 = (Math.Pow(p1.X, 2) - Math.Pow(p2.X, 2) + (Math.Pow(p1.Y, 2) - Math.Pow(p2.Y, 2)));
            double y5 = -2.0 * ((double)p1.X - (double)p2.X);
            double y6 = 2.0 * ((double)p1.Y - (double)p2.Y);

            // Setting the two bisector lines equal gives X = (y1−y2)/y3. Y then comes from the
            // p1–p2 bisector. Example: p1(0,1), p2(1,0), p3(−1,0) give y1=y2=0 and y3=2, so X=0,
            // then Y=(0+2·0)/2=0, the center (0,0).
            retCenterX = (y1 - y2) / y3;
            retCenterY = (y4 + (y5 * retCenterX)) / y6;

            // The out values are written before this check, so callers see them even when false is
            // returned. Only NaN is tested here.
            if (double.IsNaN(retCenterX) == false &&
                double.IsNaN(retCenterY) == false)
            {
                bRet = true;
            }
            return bRet;
        }
        #endregion

        /// <summary>
        /// 2点間の距離を返す
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns>2点間の距離</returns>
        public static double getDistance2Point(Point p1, Point p2)
        {
            return Math.Sqrt(Math.Pow(p2.X - p1.X, 2) + Math.Pow(p2.Y - p1.Y, 2));
        }

        /// <summary>
        /// 2点間の距離を返す
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static double getDistance2Point(PointF p1, PointF p2)
        {
            // Widens the float coordinates to double and reuses the double overload.
            return getDistance2Point(p1.X, p1.Y, p2.X, p2.Y);
        }

        public static double getDistance2Point(double p1_x, double p1_y, double p2_x, double p2_y)
        {
            return Math.Sqrt(Math.Pow(p2_x - p1_x, 2) + Math.Pow(p2_y - p1_y, 2));
        }

        /// <summary>
        /// angle is in radians, as Math.Cos and Math.Sin expect. The offset is added to the center,
        /// so center (10,10), radius 5, angle 0 gives (15,10).
        /// </summary>
        public static void getCoordinate2RadiusAngle(PointF center, double radius, double angle, ref double dRetPosX, ref double dRetPosY)
        {
            double x = 0.0;
            double y = 0.0;

            x = Math.Cos(angle);
            y = Math.Sin(angle);
            x = radius * x;
            y = radius * y;

            dRetPosX = center.X + x;
            dRetPosY = center.Y + y;
        }

        /// <summary>
        /// Moves Pos along the ray from Center by dDistance, so a negative distance moves it toward
        /// the center. If Pos equals Center, dLen is 0, x/dLen is NaN and the returned point is
        /// NaN.
        /// </summary>
        public static void getPos2Distance(PointF Pos, PointF Center, double dDistance, bool bInner, ref PointF retPos)
        {
            double dLen = getDistance2Point(Pos, Center);
            double x = (double)Pos.X - (double)Center.X;
            double y = (double)Pos.Y - (double)Center.Y;
            // Acos only yields 0..π, so the sign of y is needed to tell the upper and lower
            // half-planes apart.
            double ang = Math.Acos(x / dLen);

            if (y < 0)
            {
                // Mirrors the angle to 2π−ang for negative y. Example: Pos (0,−1) about (0,0)
                // gives Acos(0)=π/2, which becomes 3π/2; adding distance 1 yields (0,−2).
                ang = Math.PI + (Math.PI - ang);
            }

            dLen = dLen + dDistance;

            x = dLen * Math.Cos(ang);
            y = dLen * Math.Sin(ang);

            retPos = new PointF();
            retPos.X = (float)(Center.X + x);
            retPos.Y = (float)(Center.Y + y);
        }

        #region Coordinates
        /// <summary>
        /// 座標から任意の角度で距離を指定テーブルに作る
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="angle"></param>
        /// <param name="distance">-distance～distance</param>
        public static void getCoordinate2Distance(PointF pos, double angle, int distance, ref List<stImageInfo> retArr)
        {
            // Builds 2·distance+1 samples along a line through pos, with the angle given in
            // degrees. They are ordered by i from +distance down through 0 to −distance, so list
            // index k carries i = distance − k. Example: pos (5,5), angle 0, distance 2 gives
            // (7,5), (6,5), (5,5), (4,5), (3,5). Positions are rounded to whole pixels, so at some
            // angles neighbours can share a pixel. dValue is left at its default for a later fill.
            // retArr is cleared first, and distance ≤ 0 leaves only the origin.
            var retArrTemp_plus = new List<stImageInfo>();
            var retArrTemp_minus = new List<stImageInfo>();
            double rx = 0.0;
            double ry = 0.0;

            //-----------------------------------
            retArr.Clear();
            angle = getRadianFromDegree(angle);
            //-----------------------------------
            for (int i = 1; i <= distance; i++)
            {
                // Each step i goes one unit along the direction, and the same step negated is
                // taken on the opposite side.
                rx = pos.X + (i * Math.Cos(angle));
                ry = pos.Y + (i * Math.Sin(angle));

                var stItem = new stImageInfo();
                stItem.i = i;
                stItem.bEnabled = true;
                stItem.pPos.X = (int)Math.Round(rx);
                stItem.pPos.Y = (int)Math.Round(ry);

                addArrayListPos(stItem, ref retArrTemp_plus);
                //----------------------------------------------------
                rx = pos.X + (-i * Math.Cos(angle));
                ry = pos.Y + (-i * Math.Sin(angle));

                stItem = new stImageInfo();
                stItem.i = -i;
                stItem.bEnabled = true;
                stItem.pPos.X = (int)Math.Round(rx);
                stItem.pPos.Y = (int)Math.Round(ry);

                addArrayListPos(stItem, ref retArrTemp_minus);
                //----------------------------------------------------
            }

            // The plus-side list is walked backwards so the output starts at the far positive end.
            for (int j = retArrTemp_plus.Count - 1; j >= 0; j--)
            {
                var stItem = retArrTemp_plus[j];
                addArrayListPos(stItem, ref retArr);
            }

            //initial position
            var stOrigin = new stImageInfo();
            // The origin sits between the two sides, at index distance.
            stOrigin.i = 0;
            stOrigin.bEnabled = true;
            stOrigin.pPos.X = (int)Math.Round(pos.X);
            stOrigin.pPos.Y = (int)Math.Round(pos.Y);

            addArrayListPos(stOrigin, ref retArr);

            for (int j = 0; j < retArrTemp_minus.Count; j++)
            {
                var stItem = retArrTemp_minus[j];
                addArrayListPos(stItem, ref retArr);
            }
        }

        /// <summary>
        /// Every sample reaches the output lists through this append.
        /// </summary>
        private static void addArrayListPos(stImageInfo add, ref List<stImageInfo> retArr)
        {
            retArr.Add(add);
        }

        /// <summary>
        /// Linear search for the first entry whose i equals idx. When none matches, the loop runs
        /// to the end, false is returned and retPos keeps whatever value it had.
        /// </summary>
        private static bool getPosToWidthArr(int idx, List<stImageInfo> arrWidth, ref Point retPos)
        {
            bool bRet = true;
            int i = 0;

            for (i = 0; i < arrWidth.Count; i++)
            {
                if (idx == arrWidth[i].i)
                {
                    retPos = new Point(arrWidth[i].pPos.X, arrWidth[i].pPos.Y);
                    break;
                }
            }

            if (i >= arrWidth.Count)
            {
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Returns only the peak index from getMaxValueSurvey and discards the peak value and
        /// position.
        /// </summary>
        public static void getMaxValueInfo(List<stImageInfo> arrWidth, ref int iRetIdx)
        {
            double dX = 0.0;
            double dY = 0.0;
            int i = 0;
            double max = 0.0;

            getMaxValueSurvey(arrWidth, ref max, ref dX, ref dY, ref i);
            iRetIdx = i;
        }

        /// <summary>
        /// Scans for the largest dValue. Because the comparison is &lt;=, ties move retIdx to the
        /// last such entry. The search starts at 0, so a list with only negative values, or an
        /// empty list, returns index 0, value 0 and position (0,0). Zero-valued entries do update
        /// the result.
        /// </summary>
        public static void getMaxValueSurvey(List<stImageInfo> arrWidth, ref double retValue, ref double retX, ref double retY, ref int retIdx)
        {
            retX = 0.0;
            retY = 0.0;
            retIdx = 0;
            retValue = 0.0;

            for (int i = 0; i < arrWidth.Count; ++i)
            {
                var x = (double)arrWidth[i].pPos.X;
                var y = (double)arrWidth[i].pPos.Y;
                var value = 0.0;

                value = arrWidth[i].dValue;

                //値更新判定処理
                if (retValue <= value)
                {
                    // A position of (0,0) counts as not yet set, so the first qualifying entry
                    // takes its position outright, even on a tie.
                    if (retX == 0.0 && retY == 0.0)
                    {
                        retX = x;
                        retY = y;
                    }
                    else if (retValue == value)
                    {
                        // On a tie the stored position becomes the midpoint with the new one,
                        // which weights later ties more. Equal peaks at x=2, 6 and 10 give 2, then
                        // 4, then 7.
                        retX = (retX + x) / 2.0;
                        retY = (retY + y) / 2.0;
                    }
                    else
                    {
                        retX = x;
                        retY = y;
                    }
                    retValue = value;
                    retIdx = i;
                }
            }
        }

        /// <summary>
        /// 半値幅を取得する。
        /// </summary>
        /// <param name="arrWidth"></param>
        /// <param name="halfValue"></param>
        /// <param name="maxIdx"></param>
        /// <param name="retHalfWidth"></param>
        public static void getHalfValueInfoSurvey(List<stImageInfo> arrWidth, double halfValue, int maxIdx, ref double retHalfWidth)
        {
            // Estimates the half width at halfValue, measured in i units from the peak. On each
            // side of maxIdx it finds the bracketing pair of samples where the profile crosses
            // halfValue, then interpolates linearly. The result is one side's distance or the mean
            // of both sides. halfValue comes from the caller, and maxIdx must be a valid index.
            // 999 marks a slot not yet found.
            stImageInfo b;
            int[] idxArr = null;
            stImageInfo a;
            stImageInfo middlePos;
            ArrayList retXArr = new ArrayList();

            idxArr = new int[2];
            idxArr[0] = 999;
            idxArr[1] = 999;

            // Walks up to the peak: idxArr[0] keeps the last sample below half, and the first
            // sample above half after it closes the pair. A sample exactly at half fills both
            // slots.
            for (var i = 0; i < maxIdx; i++)
            {
                b = arrWidth[i];

                if (b.dValue < halfValue)
                {
                    idxArr[0] = i;
                }
                else if (b.dValue > halfValue)
                {
                    if (idxArr[0] != 999)
                    {
                        idxArr[1] = i;
                        break;
                    }
                }
                else
                {
                    idxArr[0] = i;
                    idxArr[1] = i;
                    break;
                }
            }

            // A side with no crossing is left out, so the result may rest on one side only or stay
            // 0.
            if (idxArr[0] != 999 && idxArr[1] != 999)
            {
                retXArr.Add(idxArr);
            }

            idxArr = new int[2];
            idxArr[0] = 999;
            idxArr[1] = 999;

            // Walks from the peak outward with the comparisons reversed: idxArr[0] keeps the last
            // sample above half, and the first one below half closes the pair.
            for (var i = maxIdx; i < arrWidth.Count; i++)
            {
                b = arrWidth[i];

                if (b.dValue > halfValue)
                {
                    idxArr[0] = i;
                }
                else if (b.dValue < halfValue)
                {
                    if (idxArr[0] != 999)
                    {
                        idxArr[1] = i;
                        break;
                    }
                }
                else
                {
                    idxArr[0] = i;
                    idxArr[1] = i;
                    break;
                }
            }

            if (idxArr[0] != 999 && idxArr[1] != 999)
            {
                retXArr.Add(idxArr);
            }

            double dValue = 0.0;
            double diffHalf = 0.0;
            double ret = 0.0;
            double tmp = 0.0;

            retHalfWidth = 0.0;
            middlePos = arrWidth[maxIdx];

            for (var i = 0; i < retXArr.Count; i++)
            {
                idxArr = (int[])retXArr[i];

                a = arrWidth[idxArr[0]];
                b = arrWidth[idxArr[1]];

                dValue = b.dValue - a.dValue;
                diffHalf = halfValue - a.dValue;

                tmp = diffHalf / dValue;
                ret = b.i - a.i;

                // The crossing lies at a.i plus the fraction (half−a)/(b−a) of the step to b.i,
                // measured from the peak's i. Example with i = 3−index, values [1,3,8,10,7,2],
                // peak index 3 and half 5: the left pair (i 2→1, values 3→8) gives 0.4 and |2−0.4|
                // = 1.6, and the right pair (i −1→−2, values 7→2) gives |−1−0.4| = 1.4.
                var dist = Math.Abs(a.i - middlePos.i + (ret * tmp));

                // The second side's distance is averaged with the first, so the example gives
                // (1.6+1.4)/2 = 1.5.
                if (retHalfWidth == 0.0)
                {
                    retHalfWidth = dist;
                }
                else
                {
                    retHalfWidth = retHalfWidth + dist;
                    retHalfWidth = retHalfWidth / 2;
                }
            }
        }

        /// <summary>
        /// ローレンツ関数（y=α*{σ/(x−r_2θ）^2+σ^2）項を示す
        /// </summary>
        /// <param name="arrWidth"></param>
        /// <param name="maxIdx"></param>
        /// <param name="halfWidth"></param>
        /// <returns></returns>
        public static double getLorentzFuncItem(List<stImageInfo> arrWidth, int maxIdx, double halfWidth)
        {
            // Estimates a Lorentzian amplitude α from the samples. For each sample it computes L =
            // (γ/(r²+γ²))/π, where γ is halfWidth and r is the pixel distance from the peak. Each
            // dValue/L is an α that would fit that sample, and the result is their mean. Example:
            // γ=2 at r=0 gives L=(2/4)/π≈0.159, so a peak value of 10 contributes about 62.8.
            double ret = 0.0;

            //中心のピクセル位置から定める
            var posOrigin = arrWidth[maxIdx];
            //正規化
            var powRsigma = Math.Pow(halfWidth, 2.0);

            for (var i = 0; i < arrWidth.Count; i++)
            {
                var posTarget = arrWidth[i];

                //2θ
                var powR2theta = getDistance2Point(posTarget.pPos.X, posTarget.pPos.Y, posOrigin.pPos.X, posOrigin.pPos.Y);
                powR2theta = Math.Pow(powR2theta, 2.0);
                //---
                var equ = halfWidth / (powR2theta + powRsigma);
                var Lx = equ / Math.PI;
                var Lfx = posTarget.dValue / Lx;

                ret = ret + Lfx;
            }

            // The mean runs over all samples, including those far from the peak.
            ret = ret / arrWidth.Count;

            return ret;
        }

        /// <summary>
        /// ローレンツ関数の結果配列
        /// </summary>
        /// <param name="arrWidth"></param>
        /// <param name="halfWidth"></param>
        /// <param name="alpha"></param>
        /// <param name="maxIdx"></param>
        /// <param name="arrRet"></param>
        public static void getApproximationData(List<stImageInfo> arrWidth, double halfWidth, double alpha, int maxIdx, ref List<stImageInfo> arrRet)
        {
            // Fills arrRet with the samples' positions and i values, each with dValue replaced by
            // α·(1/π)·√h/(r²+h), where h is halfWidth. This is a Lorentzian whose width is √h, so
            // h plays the part of the squared width. Example: α=62.8, h=4, r=0 gives
            // 62.8·(1/π)·2/4 ≈ 10.
            stImageInfo pos;
            var posOrigin = arrWidth[maxIdx];
            // arrRet is cleared before arrWidth is read in the loop, so the two must be different
            // lists.
            arrRet.Clear();

            double retVal = 0.0;
            //正規化
            var powRsigma = halfWidth;

            for (var i = 0; i < arrWidth.Count; i++)
            {
                pos = arrWidth[i];

                //2θ
                var powR2theta = getDistance2Point(pos.pPos.X, pos.pPos.Y, posOrigin.pPos.X, posOrigin.pPos.Y);

                //値の算出
                powR2theta = Math.Pow(powR2theta, 2.0);
                retVal = alpha * ((1.0 / Math.PI) * (Math.Sqrt(halfWidth) / (powR2theta + powRsigma)));

                pos.dValue = retVal;

                arrRet.Add(pos);
            }
        }

        /// <summary>
        /// ガウス関数（y＝baseItem*e^{（x-x0)^2+(y-y0)^2 / 2σ^2}を返す。
        /// </summary>
        /// <param name="arrWidth"></param>
        /// <param name="sigmaSqrt"></param>
        /// <param name="maxIdx"></param>
        /// <param name="arrRet"></param>
        public static void getGaussianData(List<stImageInfo> arrWidth, double sigmaSqrt, int maxIdx, ref List<stImageInfo> arrRet)
        {
            // Fills arrRet with a Gaussian scaled to the peak sample's dValue: value =
            // peak·exp(−r²/(2·sigmaSqrt)), where r is the pixel distance from the peak, so
            // sigmaSqrt acts as σ². Example: r=0 gives the peak value, and r² = 2·sigmaSqrt gives
            // peak·e⁻¹ ≈ 0.368·peak. As in getApproximationData, arrRet is cleared first and must
            // differ from arrWidth.
            stImageInfo pos;
            var posOrigin = arrWidth[maxIdx];
            double retVal = 0.0;

            arrRet.Clear();

            for (var i = 0; i < arrWidth.Count; i++)
            {
                pos = arrWidth[i];

                //----
                var power = -1.0 * ((Math.Pow(pos.pPos.X - posOrigin.pPos.X, 2.0) + Math.Pow(pos.pPos.Y - posOrigin.pPos.Y, 2.0)) / (2.0 * sigmaSqrt));
                //値の算出
                retVal = posOrigin.dValue * Math.Exp(power);

                pos.dValue = retVal;

                arrRet.Add(pos);
            }
        }

        /// <summary>
        /// Each row uses [0] as a coordinate and [3] as a value. Inverting value =
        /// peak·exp(−d²/(2σ²)) gives d = √(2σ²·ln(peak/value)), the offset of that coordinate from
        /// the peak. This offset is subtracted from [0] and the results are averaged. Example: peak
        /// 10, value 10/e and σ²=2 give ln=1 and d=2, so the row contributes [0]−2.
        /// </summary>
        public static void modAverageCoordinate(List<double[]> arrWidth, double sigmaSqr, int maxIdx, ref double[] refValue)
        {
            double[] pos = null;
            var posOrigin = arrWidth[maxIdx];
            double val = 0.0;

            for (var i = 0; i < arrWidth.Count; i++)
            {
                pos = arrWidth[i];

                double ffx = double.NaN;
                // A logarithm needs positive values, so ffx stays NaN otherwise and the NaN
                // carries into the sum.
                if (posOrigin[3] > 0 && pos[3] > 0)
                {
                    ffx = Math.Log(posOrigin[3]) - Math.Log(pos[3]);
                }

                var sqrt = Math.Sqrt(2.0 * sigmaSqr * ffx);
                var dPos = pos[0] - sqrt;

                val = val + dPos;
            }

            val = val / arrWidth.Count;
        }

        #endregion
        #endregion

        #region getS

        /// <summary>
        /// 実測点と理論点の差から回折角の差分Δθを求める
        /// </summary>
        /// <param name="x_ie"></param>
        /// <param name="y_ie"></param>
        /// <param name="x_it"></param>
        /// <param name="y_it"></param>
        /// <param name="center_x"></param>
        /// <param name="center_y"></param>
        /// <param name="two_theta_e"></param>
        /// <returns>Δθ</returns>
        public static double getDeltaTheta(double x_ie, double y_ie, double x_it, double y_it, double center_x, double center_y, double two_theta_e)
        {
            //(xit,yit)を求める
            //(xie,yie)→(xit,yit)のx軸y軸方向の距離「Δx」「Δy」
            var dist = getDistance2Point(x_ie, y_ie, x_it, y_it);

            //Δx＝(xie,yie)と(xot,yot)のx軸y軸方向の距離×cosδ
            var Hx = dist * Math.Cos(two_theta_e);

            //Δy＝(xie,yie)と(xot,yot)のx軸y軸方向の距離×sinδ
            var Hy = (getDistance2Point(x_ie, y_ie, center_x, center_y)) - (dist * Math.Sin(two_theta_e));//+マイナスは忘れずに※Y成分逆算

            //Δθ＝arctan[Δy／Δx]
            var dTheta = Math.Atan(Hx / Hy);

            // Splits the measured-to-theoretical distance into a part along cos2θe (Hx) and a part
            // of the measured point's radius from the center less dist·sin2θe (Hy). The angle is
            // atan(Hx/Hy). When the two points coincide, Hx is 0 and Δθ is 0, provided Hy is
            // nonzero.
            return dTheta;
        }

        /// <summary>
        /// 中心から実測点までの距離と2θから求めたカメラ長とL0の差ΔLを求める
        /// </summary>
        /// <param name="dSubDist"></param>
        /// <param name="dTwoTheta"></param>
        /// <param name="two_theta_t"></param>
        /// <param name="d_theta"></param>
        /// <param name="L0"></param>
        /// <returns></returns>
        public static double getDeltaL(double dSubDist, double dTwoTheta, double two_theta_t, double d_theta, double L0)
        {
            // The camera length implied by the measured radius dSubDist at angle dTwoTheta is
            // radius/tan2θ; L0 is subtracted from it. Example: radius 100 at 45° implies 100, so
            // L0=98 gives ΔL=2.
            var tanDTwoTheta = Math.Tan(dTwoTheta);

            return (dSubDist) / tanDTwoTheta - L0;
        }

        /// <summary>
        /// 理論半径と実測半径の差からカメラ長の補正値を求める
        /// </summary>
        /// <param name="theory_rad"></param>
        /// <param name="survey_rad"></param>
        /// <param name="d"></param>
        /// <param name="base_dist"></param>
        /// <returns>理論値と実測値の整合性を保つための実測値値補正値</returns>
        public static double getDeltaL_(double theory_rad, double survey_rad, double d, double base_dist)
        {
            //理論値を引いて見る。
            var deltaR = survey_rad - theory_rad;

            // At a fixed angle the radius scales linearly with the camera length, so the radius
            // error scales to a length error by base_dist/theory_rad. Example: base 100, theory
            // 50, survey 51 gives 2.
            return base_dist / theory_rad * deltaR;
        }

        /// <param name="flgX">X軸計算フラグ：falseでY軸判定</param>
        /// <param name="center">(x, y)のセンター値</param>
        /// <param name="two_theta_t"></param>
        /// <param name="deltaTheta"></param>
        /// <param name="sectorAngle"></param>
        /// <param name="L0"></param>
        /// <returns></returns>
        public static double getCenterCalculation(bool flgX, double x_ie, double y_ie, double center, double two_theta_t, double deltaTheta, double sectorAngle, double L0, double deltaL)
        {
            // Predicts the ring radius as (L0+ΔL)·tan(2θt+Δθ). It projects that radius onto the
            // chosen axis using sectorAngle, given in degrees, and subtracts the projection from
            // the measured coordinate to get that axis's center coordinate. Example: length 100 at
            // 45° gives 100; at sector 0° with x_ie=600 the center X is 500.
            var tanTwoTheta = Math.Tan(two_theta_t + deltaTheta);
            var angleMathTan = (L0 + deltaL) * tanTwoTheta;
            double newCenter;
            double answer;

            sectorAngle = getRadianFromDegree(sectorAngle);
            //============================
            ////Radian
            newCenter = 0.0;

            if (flgX == true)
            {
                //x軸
                newCenter = angleMathTan * Math.Cos(sectorAngle);
                answer = (x_ie) - (newCenter);
            }
            else
            {
                ////y軸
                newCenter = angleMathTan * Math.Sin(sectorAngle);
                answer = (y_ie) - (newCenter);
            }

            return answer;
        }

        /// <summary>
        /// ラジアンから角度を返す。
        /// </summary>
        /// <param name="radian"></param>
        /// <returns></returns>
        public static double getDegreeFromRadian(double radian)
        {
            // Example: π returns 180.
            return ((radian * 180.0) / (Math.PI));
        }

        /// <summary>
        /// 角度からラジアンを返す。
        /// </summary>
        /// <param name="degree"></param>
        /// <returns></returns>
        public static double getRadianFromDegree(double degree)
        {
            // Example: 180 returns π. Used wherever a degree input feeds Math trig functions.
            return ((degree * Math.PI) / (180.0));
        }

        /// <summary>
        /// ２つの座標からラジアンを求める
        /// </summary>
        /// <param name="posOwner"></param>
        /// <param name="posPartner"></param>
        /// <returns></returns>
        public static double getRadianFromPoint(Point posOwner, Point posPartner)
        {
            // Converts the integer points to PointF and reuses the float overload.
            var pO = new PointF(posOwner.X, posOwner.Y);
            var pP = new PointF(posPartner.X, posPartner.Y);

            return getRadianFromPoint(pO, pP);
        }

        public static double getRadianFromPoint(PointF posOwner, PointF posPartner)
        {
            //tanθ=oのY/oのX
            double dx = (posPartner.X - posOwner.X);
            // Atan of the slope only spans −π/2..π/2, so opposite directions give the same angle:
            // (0,0)→(1,1) and (0,0)→(−1,−1) both yield π/4. With dx of 0 the double division gives
            // ±infinity and Atan gives ±π/2; if dy is also 0, the result is NaN.
            var dTheta = Math.Atan((posPartner.Y - posOwner.Y) / dx);

            return dTheta;
        }

        /// <summary>
        /// 二次元の円からcosを算出する。
        /// </summary>
        /// <param name="radius"></param>
        /// <param name="dist"></param>
        /// <returns></returns>
        public static double getCircleSlope(double radius, double dist)
        {
            // acos(radius/dist) is the angle at the circle's center between the line to a point at
            // distance dist and the radius to that point's tangent. Example: radius 1, dist 2
            // gives π/3. The result is NaN when radius exceeds dist.
            return Math.Acos(radius / dist);
        }

        /// <summary>
        /// ２D楕円の距離
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="theta"></param>
        /// <returns></returns>
        public static double getEllipseDist(double x, double y, double theta)
        {
            // Polar radius of an axis-aligned ellipse with semi-axes x and y at angle theta:
            // 1/√(cos²/x² + sin²/y²). Example: theta 0 returns x, and x = y = 5 returns 5 at any
            // angle.
            double x1 = Math.Cos(theta) / x;
            double y1 = Math.Sin(theta) / y;

            x1 = Math.Pow(x1, 2.0);
            y1 = Math.Pow(y1, 2.0);

            x1 = 1.0 / (x1 + y1);

            x1 = Math.Sqrt(x1);
            return x1;
        }

        /// <summary>
        /// The point is relative to the origin, not to an ellipse center. Example: dist 5, theta
        /// π/2 gives about (0,5), cast to float.
        /// </summary>
        public static void getEllipsePoint(double dist, double theta, ref PointF retPoint)
        {
            retPoint = new PointF();
            var x = dist * Math.Cos(theta);
            var y = dist * Math.Sin(theta);

            retPoint.X = (float)x;
            retPoint.Y = (float)y;
        }

        /// <summary>
        /// Turns a value in emType units into a ring radius. Every branch except TwoTheta and r
        /// reduces the value to s. The s is turned into θ = asin(sλ/2) and doubled, and the radius
        /// is tan2θ·distance, with distance in units scaled by 10⁷. An emType not listed in the
        /// switch returns 0.
        /// </summary>
        public static double getR_AToOutputType(emOutputType emType, double dValue, double dDistance, double dWavelength)
        {
            double r = 0.0;
            // Both the distance and the r input are scaled by 10⁷, and getOutputTypeValueToR
            // divides by the same factor, so the two methods round-trip.
            var distance = dDistance * Math.Pow(10, 7);
            double twoTheta = 0.0;
            double s = 0.0;
            double q = 0.0;
            bool bCalcThetaS = false;
            bool bCalcTwoThetaR = false;

            // Q branches turn q into s by dividing by 2π; d branches take s as 1/d. The nm cases
            // rescale by 10 before that step.
            switch (emType)
            {
                case emOutputType.Q_A_1:
                case emOutputType.Q_nm_1:

                    q = dValue;
                    if (emType.Equals(emOutputType.Q_nm_1))
                    {
                        q = convInvAToInvNM(dValue);
                    }
                    s = convSToQ(q);
                    bCalcThetaS = true;
                    break;
                case emOutputType.S_A_1:
                    s = dValue;
                    bCalcThetaS = true;
                    break;
                case emOutputType.S_nm_1:
                    s = convInvAToInvNM(dValue);
                    bCalcThetaS = true;
                    break;
                case emOutputType.d_A:
                    s = convSToD(dValue);
                    bCalcThetaS = true;
                    break;
                case emOutputType.d_nm:
                    s = convSToD(convAToNM(dValue));
                    bCalcThetaS = true;
                    break;
                case emOutputType.TwoTheta:
                    twoTheta = getRadianFromDegree(dValue);
                    bCalcTwoThetaR = true;
                    break;
                case emOutputType.r:
                    r = dValue * Math.Pow(10, 7);
                    break;
            }

            #region KeyStone
            // The s path falls into the 2θ path: setting bCalcTwoThetaR makes the next block run.
            // Example: s=0.1, λ=1 gives θ≈0.05002, 2θ≈0.10004, and with dDistance 1 the radius ≈
            // 0.10038·10⁷.
            if (bCalcThetaS)
            {
                twoTheta = convThetaToS(s, dWavelength) * 2.0;
                bCalcTwoThetaR = true;
                bCalcThetaS = false;
            }

            if (bCalcTwoThetaR)
            {
                r = convRToTwoTheta(twoTheta, distance);
                bCalcTwoThetaR = false;
            }
            #endregion KeyStone

            return r;
        }

        /// <summary>
        /// Inverse of getR_AToOutputType: 2θ = atan(dR/(distance·10⁷)), then s, q and d are all
        /// derived from θ before the switch picks one. Example: dR = 0.10038·10⁷, distance 1 and
        /// λ=1 give θ≈0.05002, s=0.1, q≈0.628 and d=10. dR of 0 makes s 0 and d infinite.
        /// </summary>
        public static double getOutputTypeValueToR(emOutputType emType, double dR, double dDistance, double dWavelength)
        {
            double ret = 0.0;
            var tmp = dR / (dDistance * Math.Pow(10, 7));
            var twoTheta = Math.Atan(tmp);
            var theta = twoTheta / 2.0;

            // s = 2sinθ/λ, q = 4π·sinθ/λ (which is 2π·s), and d = 1/s.
            var s = convSToTheta(theta, dWavelength);
            var q = convQToTheta(theta, dWavelength);
            var d = convDtoS(s);

            switch (emType)
            {
                case emOutputType.Q_A_1:
                    ret = q;
                    break;
                case emOutputType.Q_nm_1:
                    ret = convInvNMToInvA(q);
                    break;
                case emOutputType.S_A_1:
                    ret = s;
                    break;
                case emOutputType.S_nm_1:
                    ret = convInvNMToInvA(s);
                    break;
                case emOutputType.d_A:
                    ret = d;
                    break;
                case emOutputType.d_nm:
                    ret = convNMToA(d);
                    break;
                case emOutputType.TwoTheta:
                    ret = getDegreeFromRadian(twoTheta);
                    break;
                case emOutputType.r:
                    ret = dR / Math.Pow(10, 7);
                    break;
            }

            return ret;
        }

        /// <summary>
        /// convInvAToInvNM and convNMToA divide by 10, while convInvNMToInvA and convAToNM multiply
        /// by 10, so each pair undoes the other.
        /// </summary>
        public static double convInvAToInvNM(double dValue)
        {
            return dValue / 10.0;
        }

        public static double convInvNMToInvA(double dValue)
        {
            return dValue * 10.0;
        }

        public static double convAToNM(double dValue)
        {
            return dValue * 10.0;
        }

        public static double convNMToA(double dValue)
        {
            return dValue / 10.0;
        }

        /// <summary>
        /// Multiplies by 2π. convSToQ divides by 2π and undoes it; together they relate q = 2π·s.
        /// </summary>
        public static double convQToS(double dS)
        {
            return dS * 2.0 * Math.PI;
        }

        public static double convSToQ(double dQ)
        {
            return dQ / (2.0 * Math.PI);
        }

        /// <summary>
        /// Computes 4π·sinθ/λ from a θ in radians.
        /// </summary>
        public static double convQToTheta(double dTheta, double dWavelength)
        {
            return 4.0 * Math.PI * Math.Sin(dTheta) / dWavelength;
        }

        /// <summary>
        /// convDtoS and convSToD both return the reciprocal, since d = 1/s in either direction. An
        /// input of 0 gives infinity.
        /// </summary>
        public static double convDtoS(double dS)
        {
            return 1.0 / dS;
        }

        public static double convSToD(double dD)
        {
            return 1.0 / dD;
        }

        //λS=2sinθなので、変換するとθ=sin-１(λS/2)
        public static double convThetaToS(double dS, double dWavelength)
        {
            // Computes the angle from s, returning NaN when sλ/2 lies outside −1..1.
            return Math.Asin(dS * dWavelength / 2.0);
        }

        /// <summary>
        /// Computes s from a θ in radians.
        /// </summary>
        public static double convSToTheta(double dTheta, double dWavelength)
        {
            return (2.0 * Math.Sin(dTheta)) / dWavelength;
        }

        /// <summary>
        /// Gives 2θ from a radius and a distance, using the same units for both.
        /// </summary>
        public static double convTwoThetaToR(double dR, double dDistance)
        {
            return Math.Atan(dR / dDistance);
        }

        /// <summary>
        /// Gives a radius from 2θ in radians and a distance.
        /// </summary>
        public static double convRToTwoTheta(double dTwoTheta, double dDistance)
        {
            return Math.Tan(dTwoTheta) * dDistance;
        }

        #endregion

        /// <summary>
        /// Each branch turns a value in emType units into the q scale used by Q_A_1: s becomes
        /// 2π·s, d becomes 2π/d, and 2θ or r go through θ to 4π·sinθ/λ. Both angle branches divide
        /// by dWavelength, so its default of 0 suits only the other cases. Unlisted types return 0.
        /// </summary>
        public static double convQ_A_1ToOutputType(double dValue, emOutputType emType, double dDistance = 0, double dWavelength = 0)
        {
            double dRetValue = 0.0;

            switch (emType)
            {
                case emOutputType.Q_A_1:
                    dRetValue = dValue;
                    break;
                case emOutputType.Q_nm_1:
                    dRetValue = convInvAToInvNM(dValue);
                    break;
                case emOutputType.S_A_1:
                    dRetValue = convQToS(dValue);
                    break;
                case emOutputType.S_nm_1:
                    dRetValue = convQToS(convInvAToInvNM(dValue));
                    break;
                case emOutputType.d_A:
                    dRetValue = convQToS(convSToD(dValue));
                    break;
                case emOutputType.d_nm:
                    dRetValue = convQToS(convSToD(convAToNM(dValue)));
                    break;
                case emOutputType.TwoTheta:
                    // Example: 2θ = 5.732° and λ=1 give θ≈0.05002, s=0.1 and q≈0.628.
                    dRetValue = convQToS(convSToTheta(getRadianFromDegree(dValue) / 2.0, dWavelength));
                    break;
                case emOutputType.r:
                    // Uses dValue and dDistance as given, with no 10⁷ scaling; the half of
                    // atan(r/distance) is θ.
                    dRetValue = convQToS(convSToTheta(convTwoThetaToR(dValue, dDistance) / 2.0,dWavelength));
                    break;
            }

            return dRetValue;
        }

        /// <summary>
        /// Reverse of convQ_A_1ToOutputType: turns dQ on the Q_A_1 scale into emType units. s is
        /// dQ/2π, d is 2π/dQ, and 2θ or r come from θ = asin(sλ/2). The nm cases rescale by 10 in
        /// the opposite direction from the forward method.
        /// </summary>
        public static double convOutputTypeValueToQ_A_1(double dQ, emOutputType emType, double dDistance, double dWavelength)
        {
            double dRetValue = 0.0;
            double tmp = 0.0;

            switch (emType)
            {
                case emOutputType.Q_A_1:
                    dRetValue = dQ;
                    break;
                case emOutputType.Q_nm_1:
                    dRetValue = convInvNMToInvA(dQ);
                    break;
                case emOutputType.S_A_1:
                    dRetValue = convSToQ(dQ);
                    break;
                case emOutputType.S_nm_1:
                    tmp = convSToQ(dQ);
                    dRetValue = convInvNMToInvA(tmp);
                    break;
                case emOutputType.d_A:
                    tmp = convSToQ(dQ);
                    dRetValue = convDtoS(tmp);
                    break;
                case emOutputType.d_nm:
                    tmp = convSToQ(dQ);
                    tmp = convDtoS(tmp);
                    dRetValue = convNMToA(tmp);
                    break;
                case emOutputType.TwoTheta:
                    // Example: dQ=0.628 and λ=1 give s=0.1, θ≈0.05002, and 2θ≈0.10004 rad,
                    // returned as about 5.732°. The r branch below multiplies tan2θ by dDistance
                    // with no scaling.
                    tmp = convSToQ(dQ);
                    tmp = convThetaToS(tmp, dWavelength);
                    tmp = 2d * tmp;
                    dRetValue = getDegreeFromRadian(tmp);
                    break;
                case emOutputType.r:
                    tmp = convSToQ(dQ);
                    tmp = convThetaToS(tmp, dWavelength);
                    tmp = 2d * tmp;
                    dRetValue = convRToTwoTheta(tmp, dDistance);
                    break;
            }

            return dRetValue;
        }
    }
}
