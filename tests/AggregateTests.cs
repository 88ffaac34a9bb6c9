/*
 * Builds a 21 x 21 image with one ring of pixels, writes it to a CBF file, and checks ring
 * statistics, mean and variance, centre and clone handling, and circle clipping against it. The
 * constructor fills the shared ring, image and mask once for each test instance. The aggregate
 * helper feeds that ring with fixed parameters to clsAggregateData.SetAggregateDist, so the
 * statistics cases differ only in the count threshold, the invalid threshold and the subtraction
 * flag. The mask is handed to clsImgAggr and read back as MaskData, so a mask change inside one
 * test affects only that test's later calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Xunit;

namespace clsImgAggrPrj.Tests
{
    public class AggregateTests
    {
        private const int SIZE = 21;
        /// <summary>
        /// Ring points in the order the circle routine returns them. That order drives the 100 + i
        /// % 3 value pattern and decides which three points become special.
        /// </summary>
        private readonly List<Point> m_arrRing = new List<Point>();
        private readonly clsImgAggr m_cAggr;
        private readonly clsPilatusCbf m_cImg = new clsPilatusCbf();

        // A ring of radius 5 around (10, 9): values 100, 101, 102 in turn; the first point masked,
        // the second negative (dead), the third an outlier.
        public AggregateTests()
        {
            // The ring is collected first because the image and mask are built from it.
            Assert.True(new clsImgAggr().GetAllCoordinatesCircle(new PointF(10, 9), SIZE, SIZE, 5, 5, 5, ref m_arrRing));
            int[,] arrPix = new int[SIZE, SIZE];
            // The mask is jagged and indexed [x][y], while the pixel array is rectangular and
            // indexed [x, y].
            bool[][] arrMask = Enumerable.Range(0, SIZE).Select(i => new bool[SIZE]).ToArray();
            // i % 3 cycles the values, so index 4 gets 101. Points 0 to 2 are masked or
            // overwritten below.
            for (int i = 0; i < m_arrRing.Count; i++) { arrPix[m_arrRing[i].X, m_arrRing[i].Y] = 100 + i % 3; }
            arrMask[m_arrRing[0].X][m_arrRing[0].Y] = true;
            arrPix[m_arrRing[1].X, m_arrRing[1].Y] = -5;
            arrPix[m_arrRing[2].X, m_arrRing[2].Y] = 1000;
            // The pixels are read back from a file, so the aggregation sees them through the image
            // loader.
            Assert.True(m_cImg.SetImageFile(TestFiles.WriteCbf(TestFiles.NewDir(), "ring.cbf", arrPix)));

            m_cAggr = new clsImgAggr(null, false, arrMask);
            m_cAggr.ImageObjectList = new object[] { m_cImg };
        }

        /// <summary>
        /// Every call uses the whole ring and the fixed arguments 5 and 1, and asserts the return
        /// value against bExpected. The three ref strings are overwritten on each call.
        /// </summary>
        private clsAggregateData aggregate(double dCount, double dInvalid, bool bSub, ref string retMask, ref string retHistData, ref string retHistNum, bool bExpected = true)
        {
            clsAggregateData cData = new clsAggregateData();
            Assert.Equal(bExpected, cData.SetAggregateDist(m_cImg, m_arrRing.ToArray(), m_cAggr.MaskData, 5, 1, dCount, dInvalid, bSub, ref retMask, ref retHistData, ref retHistNum));
            return cData;
        }

        [Fact]
        public void RingAggregationCountsDeadInvalidAndHistogram()
        {
            int n = m_arrRing.Count;
            // Values of ring points 3 to n - 1, which are neither masked, dead nor the outlier.
            // For example, index 3 gives 100 and index 5 gives 102.
            List<double> arrNormal = Enumerable.Range(3, n - 3).Select(i => 100.0 + i % 3).ToList();
            string sMask = "", sHistData = "", sHistNum = "";

            // With both thresholds at 0 nothing is cut. The masked and negative points count as 2
            // dead, Count is still the whole ring, and the average runs over n - 2 values
            // including the 1000.
            clsAggregateData cAll = aggregate(0, 0, false, ref sMask, ref sHistData, ref sHistNum);
            Assert.Equal(2, cAll.Dead);
            Assert.Equal(0, cAll.Invalid);
            Assert.Equal(n, cAll.Count);
            Assert.Equal((arrNormal.Sum() + 1000) / (n - 2), cAll.Average, 9);
            Assert.Equal("", sMask);
            Assert.Equal("100\t101\t102\t1000", sHistData);
            // The counts follow the sorted distinct values, and the single 1000 pixel is appended
            // last.
            Assert.Equal(string.Join("\t", arrNormal.GroupBy(d => d).OrderBy(g => g.Key).Select(g => g.Count())) + "\t1", sHistNum);

            // An invalid threshold of 0.5 drops the 1000 pixel. Its coordinates come back in sMask
            // as "x y", and its histogram bin disappears.
            clsAggregateData cCut = aggregate(0, 0.5, false, ref sMask, ref sHistData, ref sHistNum);
            Assert.Equal(1, cCut.Invalid);
            Assert.Equal(2, cCut.Dead);
            Assert.Equal(n, cCut.Count);
            Assert.Equal(arrNormal.Average(), cCut.Average, 9);
            // The variance divides by n - 3, the number of values left. StdDev is expected to be
            // sqrt(variance) / sqrt(n - 3).
            double dVariance = arrNormal.Select(d => Math.Pow(d - arrNormal.Average(), 2)).Sum() / (n - 3);
            Assert.Equal(dVariance, cCut.Variance, 9);
            Assert.Equal(Math.Sqrt(dVariance) / Math.Sqrt(n - 3), cCut.StdDev, 9);
            Assert.Equal(m_arrRing[2].X + " " + m_arrRing[2].Y, sMask);
            Assert.Equal("100\t101\t102", sHistData);

            clsAggregateData cSub = aggregate(0, 2.0, true, ref sMask, ref sHistData, ref sHistNum);
            Assert.Equal(1, cSub.Invalid);
            Assert.Equal(arrNormal.Average(), cSub.Average, 9);
            Assert.Equal(1, aggregate(0, 0.3, false, ref sMask, ref sHistData, ref sHistNum).Invalid);
            // With subtraction on and a threshold of 0.3 the call returns false. sMask then holds
            // n - 2 tab-separated entries, one for each point that is neither masked nor dead.
            aggregate(0, 0.3, true, ref sMask, ref sHistData, ref sHistNum, false);
            Assert.Equal(n - 2, sMask.Split('\t').Length);

            // A count threshold of 0.8 still keeps points, while 0.99 makes the call fail with
            // Count 0.
            Assert.True(aggregate(0.8, 0, false, ref sMask, ref sHistData, ref sHistNum).Count > 0);
            clsAggregateData cRejected = aggregate(0.99, 0, false, ref sMask, ref sHistData, ref sHistNum, false);
            Assert.Equal(0, cRejected.Count);
        }

        [Fact]
        public void MeanVarianceEdgeCentreAndMaxMin()
        {
            // GetMeanVariance removes masked points from the list it is given, so it works on a
            // copy and m_arrRing stays intact.
            List<Point> arrCrd = new List<Point>(m_arrRing);
            double dAve = 0, dVariance = 0, dStdDev = 0;
            Assert.True(m_cAggr.GetMeanVariance(arrCrd, ref dAve, ref dVariance, ref dStdDev));
            // Only point 0, the masked one, is skipped; the -5 and 1000 values stay in. This
            // variance divides by the count, unlike the n - 3 divisor above.
            List<double> arrVal = m_arrRing.Skip(1).Select(p => m_cImg.getImgData(p.X, p.Y)).ToList();
            Assert.Equal(m_arrRing.Count - 1, arrCrd.Count);
            Assert.Equal(arrVal.Average(), dAve, 9);
            Assert.Equal(arrVal.Select(d => Math.Pow(d - arrVal.Average(), 2)).Average(), dVariance, 9);
            Assert.Equal(Math.Sqrt(dVariance), dStdDev, 9);
            // only masked points: no mean
            Assert.False(m_cAggr.GetMeanVariance(new List<Point> { m_arrRing[0] }, ref dAve, ref dVariance, ref dStdDev));
            // On failure the mean and standard deviation are reset to zero.
            Assert.Equal(new[] { 0.0, 0.0 }, new[] { dAve, dStdDev });

            // An all-zero integer mask removes nothing, so the list keeps its full length.
            m_cAggr.SetMaskData(Enumerable.Range(0, SIZE).Select(i => new int[SIZE]).ToArray());
            arrCrd = new List<Point>(m_arrRing);
            Assert.True(m_cAggr.GetMeanVariance(arrCrd, ref dAve, ref dVariance, ref dStdDev));
            Assert.Equal(m_arrRing.Count, arrCrd.Count);

            Assert.Equal(24, m_cAggr.GetCenterEdge(3, 4));
            Assert.Equal(15, m_cAggr.GetCenterEdge(10, 10));
            m_cAggr.SetCircleCenter(10.5, 9.25);
            double dX = 0, dY = 0;
            m_cAggr.GetCircleCenter(ref dX, ref dY);
            Assert.Equal(new[] { 10.5, 9.25 }, new[] { dX, dY });
            // The clone must be deep: changing its centre and mask leaves the original's values in
            // place.
            clsImgAggr cCopy = m_cAggr.Clone();
            cCopy.SetCircleCenter(1, 2);
            cCopy.MaskData[0][0] = 1;
            m_cAggr.GetCircleCenter(ref dX, ref dY);
            Assert.Equal(new[] { 10.5, 9.25, 0 }, new[] { dX, dY, m_cAggr.MaskData[0][0] });
            double dMax = 0, dMin = 0;
            // The expected minimum is 100, not the zero background or the -5 pixel.
            m_cAggr.GetImgMaxMin(ref dMax, ref dMin);
            Assert.Equal(new[] { 1000.0, 100.0 }, new[] { dMax, dMin });

            // Every ring point lies within 5 ± 0.71 of (10, 9), and no point repeats.
            Assert.All(m_arrRing, p => Assert.InRange(Math.Sqrt(Math.Pow(p.X - 10, 2) + Math.Pow(p.Y - 9, 2)), 4.29, 5.71));
            Assert.Equal(m_arrRing.Count, m_arrRing.Distinct().Count());
            List<Point> arrClipped = new List<Point>();
            // With the centre at the corner only non-negative coordinates survive. That leaves at
            // least 5 points and at most a third of the full ring.
            Assert.True(m_cAggr.GetAllCoordinatesCircle(new PointF(0, 0), SIZE, SIZE, 5, 5, 5, ref arrClipped));
            Assert.All(arrClipped, p => Assert.True(p.X >= 0 && p.Y >= 0));
            Assert.InRange(arrClipped.Count, 5, m_arrRing.Count / 3);

            clsAggregateData cData = new clsAggregateData();
            // SetAggrData fills the result directly, with no image involved.
            cData.SetAggrData(5, 1, 1, 10, 80.0, 2);
            Assert.Equal(10.0, cData.Average);
        }
    }
}
