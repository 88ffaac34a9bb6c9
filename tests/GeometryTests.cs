/*
 * Checks the detector geometry and peak helpers of clsSettingUtil and clsSlopeCoordinate against
 * closed-form Bragg values for λ = 1.54 Å, a 200 mm distance and 0.1 mm pixels. Ring positions are
 * predicted as L·tan(2θ)/pixel with θ = asin(λ/2d) and compared with what the classes compute,
 * with and without tilt. Output-type conversions are round-tripped and spot-checked. The peak,
 * half-width, Lorentz and Gaussian helpers get small hand-made profiles whose answers can be
 * worked out by hand.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Xunit;

namespace clsImgAggrPrj.Tests
{
    public class GeometryTests
    {
        private const double LAMBDA = 1.54;     // Å
        private const double DIST = 200.0;      // mm
        private const double PIX = 0.1;         // mm

        /// <summary>
        /// For d = 3, λ/2d ≈ 0.2567, so θ ≈ 0.2596 rad.
        /// </summary>
        private static double thetaOf(double d) { return Math.Asin(LAMBDA / (2 * d)); }

        [Fact]
        public void SlopeCoordinateRingWithAndWithoutTilt()
        {
            double dTheta = thetaOf(3.0);
            // tan(2θ) = tan(0.5192) ≈ 0.5715, so the radius is 200 × 0.5715 / 0.1 ≈ 1143 px.
            double dBragg = DIST * Math.Tan(2 * dTheta) / PIX;
            clsSlopeCoordinate cFlat = new clsSlopeCoordinate(new PointF(500, 400), DIST, PIX, PIX, 1.0, 0, 0);
            // At each angle the point must lie at the Bragg radius, map back to DIST, and convert
            // back to the centre (500, 400).
            foreach (double dAngle in new[] { 0.0, 90.0, 225.0 })
            {
                PointF pf = cFlat.GetPointToAngle(dTheta, dAngle);
                Assert.Equal(dBragg, clsSettingUtil.getDistance2Point(cFlat.Center, pf), 2);
                Assert.Equal(DIST, cFlat.GetDistanceToPoint(dAngle, pf), 3);
                PointF pfCenter = cFlat.GetCenterToConvPoint(dTheta, dAngle, pf);
                Assert.Equal(500, pfCenter.X, 2);
                Assert.Equal(400, pfCenter.Y, 2);
            }
            // With zero tilts the radius is the same at any angle.
            Assert.Equal(DIST / PIX, cFlat.GetRadiusToTilts(2 * dTheta, DIST / PIX, 30, 0, 0), 6);
            Point[] arrPt = cFlat.GetCoordinateArr(0, dTheta, 4);
            Assert.Equal(new Point(500 + (int)Math.Round(dBragg), 400), arrPt[0]);
            // Index 0 lies at +x and index 1 at +y, rounded to whole pixels, so angles run from +x
            // towards +y.
            Assert.Equal(new Point(500, 400 + (int)Math.Round(dBragg)), arrPt[1]);

            clsSlopeCoordinate cTilt = new clsSlopeCoordinate(new PointF(500, 400), DIST, PIX, PIX, 1.0, 0, 5);
            double dRight = clsSettingUtil.getDistance2Point(cTilt.Center, cTilt.GetPointToAngle(dTheta, 0));
            double dLeft = clsSettingUtil.getDistance2Point(cTilt.Center, cTilt.GetPointToAngle(dTheta, 180));
            // A 5 in the last argument makes the 0° and 180° radii straddle dBragg, one larger and
            // one smaller, so the product of their deviations is negative.
            Assert.True((dRight - dBragg) * (dLeft - dBragg) < 0, dRight + " " + dLeft);
            Assert.NotEqual(DIST / PIX, cFlat.GetRadiusToTilts(2 * dTheta, DIST / PIX, 90, 0, clsSettingUtil.getRadianFromDegree(5)), 3);

            // no tilts given, and no ring computed before the distance
            clsSlopeCoordinate cNoTilt = new clsSlopeCoordinate(new PointF(500, 400), DIST, PIX, PIX, 1.0);
            Assert.Equal(DIST, cNoTilt.GetDistanceToPoint(0, new PointF(500 + (float)dBragg, 400)), 3);
            Assert.Equal(dBragg, clsSettingUtil.getDistance2Point(cNoTilt.Center, cNoTilt.GetPointToAngle(dTheta, 90)), 2);

            Point[] arrRing = null;
            // The centre is 5 px from the left edge with a 20 px radius, so part of the ring falls
            // outside the 100 x 100 image. The points kept must be inside it, unique, within 0.8
            // px of the radius, and between 40 and 8·20/2 = 80 in number.
            clsSlopeCoordinate cEdge = new clsSlopeCoordinate(new PointF(5, 50), DIST, PIX, PIX, 1.0, 0, 0);
            Assert.True(new clsImgAggr().GetAllCoordinatesCircle(cEdge, 100, 100, 20, ref arrRing));
            Assert.All(arrRing, p => Assert.True(p.X >= 0 && p.X < 100 && p.Y >= 0 && p.Y < 100));
            Assert.Equal(arrRing.Length, arrRing.Distinct().Count());
            Assert.InRange(arrRing.Length, 40, 8 * 20 / 2);
            Assert.All(arrRing, p => Assert.InRange(clsSettingUtil.getDistance2Point(new Point(5, 50), p), 19.2, 20.8));
        }

        [Fact]
        public void OutputTypesRoundTripAndKnownValues()
        {
            double dR = clsSettingUtil.getR_AToOutputType(emOutputType.d_A, 3.0, DIST, LAMBDA);
            // The expected r is DIST·tan(2θ)·1e7, the distance in Å.
            Assert.Equal(DIST * Math.Tan(2 * thetaOf(3.0)) * 1e7, dR, 0);
            // For each type from Q_A_1 up to Count, r → value → r round-trips. Going through Q
            // always gives 2π/d = 2π/3 ≈ 2.094.
            for (emOutputType emType = emOutputType.Q_A_1; emType < emOutputType.Count; emType++)
            {
                double dValue = clsSettingUtil.getOutputTypeValueToR(emType, dR, DIST, LAMBDA);
                Assert.Equal(dR, clsSettingUtil.getR_AToOutputType(emType, dValue, DIST, LAMBDA), 0);
                double dQ = clsSettingUtil.convQ_A_1ToOutputType(dValue, emType, DIST, LAMBDA);
                Assert.Equal(2 * Math.PI / 3.0, dQ, 9);
                Assert.Equal(dValue, clsSettingUtil.convOutputTypeValueToQ_A_1(dQ, emType, DIST, LAMBDA), 6);
            }
            Assert.Equal(2 * Math.PI / 3.0, clsSettingUtil.getOutputTypeValueToR(emOutputType.Q_A_1, dR, DIST, LAMBDA), 9);
            // Q in nm⁻¹ is ten times Q in Å⁻¹, S is 1/d, d in nm is 0.3, and r comes back divided
            // by 1e7.
            Assert.Equal(20 * Math.PI / 3.0, clsSettingUtil.getOutputTypeValueToR(emOutputType.Q_nm_1, dR, DIST, LAMBDA), 9);
            Assert.Equal(1 / 3.0, clsSettingUtil.getOutputTypeValueToR(emOutputType.S_A_1, dR, DIST, LAMBDA), 9);
            Assert.Equal(0.3, clsSettingUtil.getOutputTypeValueToR(emOutputType.d_nm, dR, DIST, LAMBDA), 9);
            Assert.Equal(2 * thetaOf(3.0) * 180 / Math.PI, clsSettingUtil.getOutputTypeValueToR(emOutputType.TwoTheta, dR, DIST, LAMBDA), 9);
            Assert.Equal(dR / 1e7, clsSettingUtil.getOutputTypeValueToR(emOutputType.r, dR, DIST, LAMBDA), 9);
            // d in Å from Q needs neither distance nor wavelength, so both are passed as 0.
            Assert.Equal(3.0, clsSettingUtil.convOutputTypeValueToQ_A_1(2 * Math.PI / 3.0, emOutputType.d_A, 0, 0), 9);
            Assert.Equal(30.0, clsSettingUtil.convNMToA(clsSettingUtil.convAToNM(30.0)));
        }

        [Fact]
        public void BraggGeometryAndCircleCentre()
        {
            // These helpers invert one relation, r = L·tan(2·asin(λ/2d)), and each one recovers
            // the quantity left out.
            double dRadius = clsSettingUtil.getRadius(LAMBDA, DIST, 3.0);
            Assert.Equal(DIST * Math.Tan(2 * thetaOf(3.0)), dRadius, 9);
            Assert.Equal(3.0, clsSettingUtil.getD(LAMBDA, DIST, dRadius), 9);
            Assert.Equal(DIST, clsSettingUtil.getDistance(LAMBDA, dRadius, 3.0), 9);
            Assert.Equal(DIST, clsSettingUtil.getRefineDistance(LAMBDA, 3.0, dRadius), 9);
            Assert.Equal(LAMBDA, clsSettingUtil.getRefineWaveLength(DIST, 3.0, dRadius), 9);

            double dX = 0, dY = 0;
            // All three points are 25 px from (50, 40). Collinear points have no circle, so that
            // call returns false.
            Assert.True(clsSettingUtil.getCenterPosition(new Point(75, 40), new Point(50, 65), new Point(35, 60), ref dX, ref dY));
            Assert.Equal(50, dX, 9);
            Assert.Equal(40, dY, 9);
            Assert.False(clsSettingUtil.getCenterPosition(new Point(0, 0), new Point(10, 0), new Point(20, 0), ref dX, ref dY));
            // two of the points on one row
            Assert.True(clsSettingUtil.getCenterPosition(new Point(25, 40), new Point(50, 65), new Point(75, 40), ref dX, ref dY));
            Assert.Equal(new[] { 50.0, 40.0 }, new[] { Math.Round(dX, 9), Math.Round(dY, 9) });
            // The first two points share a row, and the third lies above between them.
            Assert.True(clsSettingUtil.getCenterPosition(new Point(25, 40), new Point(75, 40), new Point(50, 15), ref dX, ref dY));
            Assert.Equal(new[] { 50.0, 40.0 }, new[] { Math.Round(dX, 9), Math.Round(dY, 9) });

            // At angle 0 the ellipse distance is the first semi-axis, and at π/2 it is the second.
            Assert.Equal(30.0, clsSettingUtil.getEllipseDist(30, 20, 0), 9);
            Assert.Equal(20.0, clsSettingUtil.getEllipseDist(30, 20, Math.PI / 2), 9);

            double dTwoTheta = 2 * thetaOf(3.0);
            double dRingPx = DIST * Math.Tan(dTwoTheta);
            // The ring point is offset from 12 by dRingPx·cos 30° in x, and from -7 by dRingPx·sin
            // 30° in y. Each call recovers that centre coordinate.
            Assert.Equal(12.0, clsSettingUtil.getCenterCalculation(true, 12.0 + dRingPx * Math.Cos(Math.PI / 6), 0, 0, dTwoTheta, 0, 30, DIST, 0), 9);
            Assert.Equal(-7.0, clsSettingUtil.getCenterCalculation(false, 0, -7.0 + dRingPx * Math.Sin(Math.PI / 6), 0, dTwoTheta, 0, 30, DIST, 0), 9);
            Assert.Equal(0.0, clsSettingUtil.getDeltaTheta(80, 0, 80, 0, 0, 0, dTwoTheta), 9);
            // Identical points give zero, and moving the second x from 80 to 82 gives a positive
            // result.
            Assert.True(clsSettingUtil.getDeltaTheta(80, 0, 82, 0, 0, 0, dTwoTheta) > 0);
        }

        private static List<stImageInfo> profile(params double[] arrValue)
        {
            // Sample i sits at pixel (10 + i, 20).
            return arrValue.Select((d, i) => new stImageInfo { i = i, bEnabled = true, pPos = new Point(10 + i, 20), dValue = d }).ToList();
        }

        [Fact]
        public void PeakHelpersOnKnownProfiles()
        {
            double dMax = 0, dX = 0, dY = 0;
            int iIdx = 0;
            clsSettingUtil.getMaxValueSurvey(profile(0, 10, 20, 30, 40, 20, 0, 0, 0), ref dMax, ref dX, ref dY, ref iIdx);
            // The maximum 40 is at index 4, so x = 14. On a plateau at indexes 1 and 2, x is the
            // midpoint 11.5 while the index is 2.
            Assert.Equal(new[] { 40.0, 14, 20, 4 }, new[] { dMax, dX, dY, iIdx });
            clsSettingUtil.getMaxValueSurvey(profile(0, 40, 40, 0), ref dMax, ref dX, ref dY, ref iIdx);
            Assert.Equal(new[] { 40.0, 11.5, 20, 2 }, new[] { dMax, dX, dY, iIdx });

            double dHalf = 0;
            // The symmetric profile crosses 15 at 1.5 and 6.5, each 2.5 from the peak. In the
            // lopsided one the right crossing is at 5.25, 1.25 from the peak, so the result is the
            // mean 1.875.
            clsSettingUtil.getHalfValueInfoSurvey(profile(0, 10, 20, 30, 40, 30, 20, 10, 0), 15, 4, ref dHalf);
            Assert.Equal(2.5, dHalf, 9);
            clsSettingUtil.getHalfValueInfoSurvey(profile(0, 10, 20, 30, 40, 20, 0, 0, 0), 15, 4, ref dHalf);
            Assert.Equal((2.5 + 1.25) / 2, dHalf, 9);

            double dHw = 2.0;
            // A Lorentzian of area 7 and half width 2 centred at index 4, and getLorentzFuncItem
            // recovers the 7.
            List<stImageInfo> arrLorentz = profile(Enumerable.Range(0, 9).Select(i => 7.0 * dHw / (Math.Pow(i - 4, 2) + dHw * dHw) / Math.PI).ToArray());
            Assert.Equal(7.0, clsSettingUtil.getLorentzFuncItem(arrLorentz, 4, dHw), 9);
            List<stImageInfo> arrRet = new List<stImageInfo>();
            clsSettingUtil.getApproximationData(arrLorentz, 4.0, 3.0, 4, ref arrRet);
            // At index 1, (1 - 4)² = 9, so the value is 3/π · 2/(9 + 2²).
            Assert.Equal(3.0 / Math.PI * 2.0 / (9 + 4.0), arrRet[1].dValue, 9);
            clsSettingUtil.getGaussianData(profile(0, 0, 50, 0), 4.0, 2, ref arrRet);
            // The profile peaks at 50 at index 2, and each value is 50·exp(-(i - 2)²/8), where 8 =
            // 2 × 4.0.
            Assert.Equal(new[] { 50 * Math.Exp(-4 / 8.0), 50 * Math.Exp(-1 / 8.0), 50, 50 * Math.Exp(-1 / 8.0) }, arrRet.Select(st => st.dValue));
        }
    }
}
