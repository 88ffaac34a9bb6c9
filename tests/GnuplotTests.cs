/*
 * Checks the peak fitting and gnuplot scripting of clsRefineCalibration against synthetic survey
 * profiles built by getProfile. The first test fits peaks in three profiles, one of them disabled,
 * and then builds a gnuplot command list. The second writes a fit data file and its commands while
 * the thread culture uses a decimal comma, then checks that a write into a missing folder fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace clsImgAggrPrj.Tests
{
    public class GnuplotTests
    {
        /// <summary>
        /// Builds 31 points at i = -15..15 that follow a Gaussian with sigma 2 (2·σ² = 8 in the
        /// exponent), height 100 over a base of 10 and centred at dCenter. Pixel X = 100 + i, so a
        /// fitted peak's position can be checked through X.
        /// </summary>
        private static clsSurveyCalData getProfile(double dCenter, bool bEnabled)
        {
            clsSurveyCalData cSur = new clsSurveyCalData();
            cSur.bEnabled = bEnabled;
            cSur.stArrData = Enumerable.Range(-15, 31).Select(i => new stImageInfo
            {
                i = i,
                bEnabled = true,
                pPos = new System.Drawing.Point(100 + i, 50),
                dValue = 10 + 100 * Math.Exp(-Math.Pow(i - dCenter, 2) / (2 * 2.0 * 2.0))
            }).ToArray();
            return cSur;
        }

        [Fact]
        public void PeakToGnuplotFindsFittedCentres()
        {
            clsRefineCalibration cRefine = new clsRefineCalibration();
            // new int[200][] holds 200 null rows, and the Select replaces each one with a
            // 100-element array, giving a 200 by 100 grid of zeros.
            cRefine.init(200, 100, 36, 0.000172, new int[200][].Select(a => new int[100]).ToArray());
            clsSurveyCalData[] arrSur = { getProfile(2.3, true), getProfile(-4.0, true), getProfile(0, false) };
            stSurveyPeak[] arrPeak = null;

            Assert.True(cRefine.getPeakToGnuplot(30, false, new double[] { 3.1, 2.5, 1.9 }, arrSur, ref arrPeak), cRefine.ERR_MSG);

            // The centre 2.3 lies between points, and the expected peak is the nearest point, i =
            // 2, whose X is 100 + 2 = 102.
            Assert.True(arrPeak[0].bExist);
            Assert.Equal(2, arrPeak[0].stPeak.i);
            Assert.Equal(102, arrPeak[0].stPeak.pPos.X);
            Assert.True(arrPeak[1].bExist);
            Assert.Equal(-4, arrPeak[1].stPeak.i);
            // The third profile was built with bEnabled false, so no peak is expected for it even
            // though its points hold a clean curve centred at 0.
            Assert.False(arrPeak[2].bExist);
            // Neither pattern may match any file in the working folder once the fit has returned.
            Assert.Empty(Directory.GetFiles(".", "dat_30_*").Concat(Directory.GetFiles(".", "sav_30*")));

            // the first profile left out: the plot line still lists its items once each
            List<string> arrCmd = new List<string>();
            string[] arrParam = null;
            stGnuFitDefInfo[] arrDef = { new stGnuFitDefInfo { bEnabled = false }, new stGnuFitDefInfo { bEnabled = true, iMaxIdx = 5 } };
            cRefine.getGnuCommand(arrDef, new[] { "a.txt", "b.txt" }, "sav.txt", "", true, ref arrCmd, ref arrParam);
            Assert.DoesNotContain(", ,", arrCmd.Single(s => s.StartsWith("plot ")));
        }

        [Fact]
        public void FitInputUnderDecimalCommaAndWriteError()
        {
            clsRefineCalibration cRefine = new clsRefineCalibration();
            string sDir = TestFiles.NewDir();
            string sDat = Path.Combine(sDir, "dat.txt");
            stGnuFitDefInfo[] arrDef = null;
            string[] arrPath = null;
            List<string> arrCmd = new List<string>();
            string[] arrParam = null;
            CultureInfo cCulture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes 1.5 as "1,5", so this shows whether the data file and the commands are
            // formatted independently of the thread culture. The finally block restores the old
            // culture so later tests on this thread are unaffected.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.True(cRefine.saveDataFile(new[] { getProfile(2.3, true) }, new[] { sDat }, ref arrDef, ref arrPath));
                cRefine.getGnuCommand(arrDef, arrPath, "sav.txt", "", false, ref arrCmd, ref arrParam);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cCulture;
            }
            // gnuplot reads numbers with a decimal point, and each fit parameter has a start value
            Assert.All(File.ReadAllLines(sDat), s => Assert.Matches(@"^-?\d+\t[-0-9.E]+$", s));
            Assert.Equal(new[] { "a0", "b0", "c0", "d0" }, arrCmd.Take(4).Select(s => s.Split('=')[0]));
            Assert.All(arrCmd.Take(4), s => Assert.Matches(@"^[abcd]0=[-0-9.E]+;$", s));

            // The folder "none" is never created, so the write fails and the message is expected
            // to name the path.
            Assert.False(cRefine.saveDataFile(new[] { getProfile(0, true) }, new[] { Path.Combine(sDir, "none", "dat.txt") }, ref arrDef, ref arrPath));
            Assert.Contains("none", cRefine.ERR_MSG);
            // A clone of a fresh object keeps a null point array and does not create an empty one.
            Assert.Null(new clsSurveyCalData().Clone().stArrData);
        }
    }
}
