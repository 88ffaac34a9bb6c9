/*
 * Synthesises a detector image with Gaussian rings at the Bragg radii of two d-spacings, then
 * drives clsRefineCalibration through its survey and refinement steps. The constructor sets up the
 * refiner with an all-zero mask and an off-centre start, and creates theory points for each ring.
 * It samples the image along each theory point's angle, finds the peak and stores it as that
 * point's survey data. The tests then refine centre, distance, wavelength and tilts from those
 * survey points and expect values near the generating geometry. They also check weighted
 * averaging, empty input, dispersion and the tilt bookkeeping helpers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Xunit;

namespace clsImgAggrPrj.Tests
{
    /// <summary>
    /// A 300 x 300 image with two rings (d = 2 and 3 Å, λ = 1 Å, L = 20 mm, pixel 0.1 mm) around (150, 150);
    /// the calibration starts from the centre (147, 152).
    /// </summary>
    public class CalibrationTests
    {
        private const int SIZE = 300;
        private const double LAMBDA = 1.0;
        private const double DIST_MM = 20.0;
        private const double PIX_MM = 0.1;
        private static readonly PointF TRUE_CENTER = new PointF(150, 150);
        private static readonly PointF START_CENTER = new PointF(147, 152);
        private static readonly double[] D = { 2.0, 3.0 };

        private readonly clsRefineCalibration m_cRefine = new clsRefineCalibration();

        public CalibrationTests()
        {
            // Ring radius in pixels is r = L·tan(2·asin(λ/2d)) / pixel. For d = 2: asin(0.25) ≈
            // 0.2527, tan(0.5054) ≈ 0.553, so r ≈ 20 × 0.553 / 0.1 ≈ 110.6 px. For d = 3, r ≈ 69.6
            // px.
            double[] arrRing = D.Select(d => DIST_MM * Math.Tan(2 * Math.Asin(LAMBDA / (2 * d))) / PIX_MM).ToArray();
            double[][] arrImg = new double[SIZE][];
            for (int x = 0; x < SIZE; x++)
            {
                arrImg[x] = new double[SIZE];
                for (int y = 0; y < SIZE; y++)
                {
                    double dRho = clsSettingUtil.getDistance2Point(x, y, TRUE_CENTER.X, TRUE_CENTER.Y);
                    // Each pixel is a background of 10 plus, for each ring, a Gaussian of height
                    // 1000 and sigma 1.5 px. The value depends only on the distance to the true
                    // centre, so both rings are untilted circles.
                    arrImg[x][y] = 10 + arrRing.Sum(r => 1000 * Math.Exp(-Math.Pow(dRho - r, 2) / (2 * 1.5 * 1.5)));
                }
            }

            // The all-zero mask excludes no pixel.
            m_cRefine.init(SIZE, SIZE, 36, PIX_MM, Enumerable.Range(0, SIZE).Select(i => new int[SIZE]).ToArray());
            // DIST_MM × 1e7 is the distance in Å, since 1 mm = 1e7 Å. Tilts start at zero, and the
            // centre starts at START_CENTER, about 3.61 px from the true one.
            m_cRefine.setCalibrationTotal(LAMBDA, DIST_MM * 1e7, 0, 0, START_CENTER);
            foreach (double d in D)
            {
                // setTheoryData has to run first, because it creates the ring's theory points that
                // GetCircleData returns.
                Assert.True(m_cRefine.setTheoryData(d));
                clsCalibrationCircle cCircle = m_cRefine.CALI_TOTAL.GetCircleData(d);
                for (int i = 0; i < cCircle.Count; i++)
                {
                    stCalibrationPoint stTheory = cCircle.GetTheoryPoint(i);
                    List<stImageInfo> arrLine = new List<stImageInfo>();
                    clsSettingUtil.getCoordinate2Distance(stTheory.pfPos, stTheory.dAngle, 15, ref arrLine);
                    // stImageInfo is a struct, so the lambda changes a copy and returns it, and
                    // Select rebuilds the list with the image values.
                    arrLine = arrLine.Select(st => { st.dValue = arrImg[st.pPos.X][st.pPos.Y]; return st; }).ToList();
                    int iMax = 0, iPeak = 0;
                    clsSettingUtil.getMaxValueInfo(arrLine, ref iMax);
                    // getMaxValueInfo gives the raw maximum's index, and getCenterValueInfo
                    // refines it into the peak index used as the survey position.
                    Assert.True(m_cRefine.getCenterValueInfo(arrLine, iMax, ref iPeak));
                    // The survey point keeps the theory angle and takes the whole-pixel position
                    // of the peak.
                    cCircle.SetSurveyData(i, new stCalibrationPoint { bEnable = true, dAngle = stTheory.dAngle, pfPos = arrLine[iPeak].pPos });
                }
            }
        }

        private static double offCentre(PointF pf) { return clsSettingUtil.getDistance2Point(pf, TRUE_CENTER); }

        [Fact]
        public void RingsRefineCentreAndDistanceAndAverageByReliability()
        {
            stRefineCalibrationFlg stFlg = new stRefineCalibrationFlg { bCenter = true, bDistance = true };
            List<stCalibrationParam> arrParam = new List<stCalibrationParam>();
            foreach (double d in D)
            {
                stCalibrationParam stParam = new stCalibrationParam();
                Assert.True(m_cRefine.getCalibrationCircle(m_cRefine.CALI_TOTAL.GetCircleIndex(d)).RefineParameter(stFlg, SIZE, SIZE, d, 0, 0, ref stParam));
                // The refined centre must be within 60% of the starting offset, so under about
                // 2.16 px from (150, 150).
                Assert.InRange(offCentre(stParam.Center), 0, 0.6 * offCentre(START_CENTER));
                Assert.Equal(DIST_MM, stParam.Distance, 1);
                Assert.Equal(1.0, stParam.Reliability);
                arrParam.Add(stParam);
            }
            stCalibrationParam stWave = new stCalibrationParam();
            // Refining only the wavelength on ring 0 still reports a distance of 20 and recovers λ
            // = 1 to two places.
            Assert.True(m_cRefine.getCalibrationCircle(0).RefineParameter(new stRefineCalibrationFlg { bWaveLength = true }, SIZE, SIZE, D[0], 0, 0, ref stWave));
            Assert.Equal(new[] { DIST_MM, LAMBDA }, new[] { Math.Round(stWave.Distance, 1), Math.Round(stWave.WaveLength, 2) });

            // a profile in ascending order peaks at i = 3
            List<stImageInfo> arrUp = Enumerable.Range(-10, 21).Select(i => new stImageInfo { i = i, bEnabled = true, pPos = new Point(i, 0), dValue = 10 + 1000 * Math.Exp(-Math.Pow(i - 3, 2) / 8) }).ToList();
            int iPeak = 0;
            // In arrUp, list index 13 holds i = 3, so the peak index is expected to stay 13.
            Assert.True(m_cRefine.getCenterValueInfo(arrUp, 13, ref iPeak));
            Assert.Equal(13, iPeak);
            // a zero sample is left out of the logarithmic fit
            List<stImageInfo> arrZero = Enumerable.Range(-6, 13).Select(i => new stImageInfo { i = i, bEnabled = true, pPos = new Point(i, 0), dValue = i == -6 ? 0 : 1000 * Math.Exp(-Math.Pow(i - 2, 2) / 8) }).ToList();
            Point pVertex = new Point();
            string sVertexErr = "";
            // No error is expected, and the vertex X is 2, the Gaussian's centre.
            m_cRefine.getVertexInfo(arrZero, ref iPeak, ref pVertex, ref sVertexErr);
            Assert.Equal(new object[] { "", 2 }, new object[] { sVertexErr, pVertex.X });

            string sErr = "";
            // Combines the two per-ring results into one parameter set.
            stCalibrationParam stTotal = m_cRefine.RefineCalibrationParam(5, stFlg, arrParam.ToArray(), ref sErr);
            Assert.Equal(DIST_MM, stTotal.Distance, 1);
            Assert.InRange(offCentre(stTotal.Center), 0, 0.6 * offCentre(START_CENTER));

            // Reliability weights of 1 and 3 give a distance of (10 + 3·20) / 4 = 17.5, a
            // wavelength of 1.75, a centre x of (100 + 600) / 4 = 175 and a centre y of (0 + 120)
            // / 4 = 30.
            stCalibrationParam[] arrWeighted = {
                new stCalibrationParam(dReliability: 1, dDistance: 10, dWavelength: 1, pfCenter: new PointF(100, 0)),
                new stCalibrationParam(dReliability: 3, dDistance: 20, dWavelength: 2, pfCenter: new PointF(200, 40)) };
            stTotal = m_cRefine.RefineCalibrationParam(5, stFlg, arrWeighted, SIZE, SIZE, SIZE, ref sErr);
            Assert.Equal(new[] { 17.5, 1.75, 175, 30 }, new[] { stTotal.Distance, stTotal.WaveLength, stTotal.Center.X, stTotal.Center.Y });
            // An empty parameter array gives NaN rather than an exception, in both overloads. The
            // second overload also leaves Horizontal as NaN.
            Assert.True(double.IsNaN(m_cRefine.RefineCalibrationParam(5, stFlg, new stCalibrationParam[0], ref sErr).Distance));
            stTotal = m_cRefine.RefineCalibrationParam(5, stFlg, new stCalibrationParam[0], SIZE, SIZE, SIZE, ref sErr);
            Assert.True(double.IsNaN(stTotal.Distance) && double.IsNaN(stTotal.Horizontal));
        }

        [Fact]
        public void TiltsWavelengthAndDispersionOnUntiltedRings()
        {
            double dH = double.NaN, dV = double.NaN;
            // Starting from the true centre and zero tilts, both refined tilts stay below 1 in
            // magnitude because the rings are untilted.
            Assert.True(m_cRefine.CALI_TOTAL.RefineTiltsTotal(TRUE_CENTER, LAMBDA, DIST_MM, 0, 0, ref dH, ref dV));
            Assert.InRange(Math.Abs(dH), 0, 1);
            Assert.InRange(Math.Abs(dV), 0, 1);

            clsCalibrationCircle cCircle = m_cRefine.getCalibrationCircle(0);
            // At the true geometry the theory points sit on the d = 2 radius of about 110.6 px,
            // hence the range 110 to 111.5.
            cCircle.CreateTheoryCircle(new stCalibrationParam(dWavelength: LAMBDA, dDistance: DIST_MM, pfCenter: TRUE_CENTER));
            Assert.InRange(cCircle.GetTheoryPoint(0).dDistance, 110, 111.5);
            Assert.InRange(cCircle.DefRadius, 110, 111.5);
            // A shift of 10 or -10, or of (10, 10) in the combined version, raises the
            // theory-survey total above the unshifted total.
            Assert.True(m_cRefine.GetSubTotalTheorySurvey(true, cCircle, 0, SIZE, SIZE) < m_cRefine.GetSubTotalTheorySurvey(true, cCircle, 10, SIZE, SIZE));
            Assert.True(m_cRefine.GetSubTotalTheorySurvey(false, cCircle, 0, SIZE, SIZE) < m_cRefine.GetSubTotalTheorySurvey(false, cCircle, -10, SIZE, SIZE));
            Assert.True(m_cRefine.GetSubTotalTheorySurveyAll(0, 0, cCircle, SIZE, SIZE) < m_cRefine.GetSubTotalTheorySurveyAll(10, 10, cCircle, SIZE, SIZE));

            cCircle.RefineTiltsOne(SIZE, SIZE, 0, 0, ref dH, ref dV);
            Assert.InRange(Math.Abs(dH) + Math.Abs(dV), 0, 0.5);
            // RefineTiltsOne also stores its result in the circle, so Horizontal and Vertical must
            // equal its outputs.
            Assert.Equal(new[] { dH, dV }, new[] { cCircle.Horizontal, cCircle.Vertical });
            Assert.True(cCircle.AdjustTiltsPoint(0, 0, 3, ref dH, ref dV));
            Assert.InRange(Math.Abs(dH) + Math.Abs(dV), 0, 1);
            Assert.True(cCircle.AdjustTiltsPoint(1, 1, 7, ref dH, ref dV));
            // After adjustment, the first entry subtracted against front/back tilts built from the
            // same values is expected to stay below 0.1.
            Assert.InRange(cCircle.GetSubtractFrontBackTilts(7, new clsFrontBackTilts(dH, dV, 0, 0))[0], 0, 0.1);

            double dWave = 0, dDist = 0;
            cCircle.SetTilts(0, 0);
            // Tilts are reset before cloning, and the clone is expected to carry the zero
            // horizontal tilt.
            clsCalibrationCircle cClone = cCircle.Clone();
            Assert.Equal(0, cClone.Horizontal);
            Assert.True(cClone.RefineWavelengthDistance(new stRefineCalibrationFlg { bDistance = true }, 0, 0, ref dWave, ref dDist));
            // The distance refinement runs on the clone only. Refining the wavelength on the
            // original recovers λ to two places, keeps the distance at 20 to six places and leaves
            // the radius in range.
            Assert.True(cCircle.RefineWavelengthDistance(new stRefineCalibrationFlg { bWaveLength = true }, 0, 0, ref dWave, ref dDist));
            Assert.Equal(LAMBDA, dWave, 2);
            Assert.Equal(DIST_MM, dDist, 6);
            Assert.InRange(cCircle.DefRadius, 110, 111.5);

            // Survey points scatter little around the true centre and more around START_CENTER.
            Assert.InRange(cCircle.GetCirclePosDispersion(TRUE_CENTER), 0, 1);
            Assert.True(cCircle.GetCirclePosDispersion(START_CENTER) > cCircle.GetCirclePosDispersion(TRUE_CENTER));
            List<string> arrLog = cCircle.DebugLogDifferencePosition("test");
            // The log holds 6 lines, one line per enabled survey point, and then 2 more.
            Assert.Equal(6 + cCircle.GetEnableDataNum() + 2, arrLog.Count);
            // Every point from index 9 on is overwritten with a default point, and dispersion then
            // reports -1.
            for (int i = 9; i < cCircle.Count; i++) { cCircle.SetSurveyData(i, new stCalibrationPoint()); }
            Assert.Equal(-1, cCircle.GetCirclePosDispersion(TRUE_CENTER));
        }

        [Fact]
        public void FrontBackTiltsAndTiltDirection()
        {
            clsFrontBackTilts cTilts = new clsFrontBackTilts(1, 2, 0.5, 0.25);
            // For nine indexes, horizontal is 1 for indexes 0 to 2, 1 + 0.5 for 3 to 5 and 1 - 0.5
            // for 6 to 8. Vertical cycles 2, 2 + 0.25 and 2 - 0.25 with index mod 3.
            double[] arrH = Enumerable.Range(0, 9).Select(i => { double d = 0; cTilts.GetHorizontal(i, ref d); return d; }).ToArray();
            double[] arrV = Enumerable.Range(0, 9).Select(i => { double d = 0; cTilts.GetVertical(i, ref d); return d; }).ToArray();
            Assert.Equal(new[] { 1, 1, 1, 1.5, 1.5, 1.5, 0.5, 0.5, 0.5 }, arrH);
            Assert.Equal(new[] { 2, 2.25, 1.75, 2, 2.25, 1.75, 2, 2.25, 1.75 }, arrV);
            double dOut = 0;
            // Index 9 is outside the nine entries, so the call returns false.
            Assert.False(cTilts.GetHorizontal(9, ref dOut));

            clsCalibrationTotal cTotal = m_cRefine.CALI_TOTAL;
            clsCalibrationCircle[] arrCircle = { m_cRefine.getCalibrationCircle(0), m_cRefine.getCalibrationCircle(1) };
            // Both circles get the same centre, wavelength, distance and zero tilts before the
            // multi-circle adjustment.
            cTotal.SetCircleParamAll(TRUE_CENTER, LAMBDA, DIST_MM, 0, 0, ref arrCircle);
            double dH = 0, dV = 0;
            Assert.True(cTotal.AdjustTiltsPoints(4, arrCircle, 2, -3, ref dH, ref dV));
            // The result follows where the value 5 sits among the nine entries. Index 0 alone
            // gives 0, indexes 3 to 5 give 1, indexes 1, 4 and 7 give 2, and indexes 0 and 4
            // together give -1.
            Assert.Equal(0, cTotal.CheckTiltsAdd(new double[] { 5, 1, 2, 3, 4, 6, 7, 8, 9 }, 5));
            Assert.Equal(1, cTotal.CheckTiltsAdd(new double[] { 1, 1, 2, 5, 5, 5, 7, 8, 9 }, 5));
            Assert.Equal(2, cTotal.CheckTiltsAdd(new double[] { 1, 5, 2, 3, 5, 6, 7, 5, 9 }, 5));
            Assert.Equal(-1, cTotal.CheckTiltsAdd(new double[] { 5, 1, 2, 3, 5, 6, 7, 8, 9 }, 5));
        }
    }
}
