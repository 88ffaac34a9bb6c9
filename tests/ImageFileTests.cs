/*
 * Reads, writes, sums and adjusts Pilatus TIFF, Pilatus CBF and R-AXIS detector images that
 * TestFiles makes on the fly, and compares every pixel with the array it was built from. Pixel
 * arrays are indexed [x, y] with x along the width, matching getImgData(x, y). getHeader turns an
 * image into the output header lines of clsImgAggr, and assertPixels turns it into per-pixel
 * checks. Each test object gets its own fresh temp folder through m_sDir, so file names can repeat
 * across tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace clsImgAggrPrj.Tests
{
    public class ImageFileTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test writes into a folder of its
        /// own.
        /// </summary>
        private readonly string m_sDir = TestFiles.NewDir();

        // 4 x 3 pixels; deltas need 1, 2 and 4 bytes in byte-offset compression
        private static readonly int[,] PIX = { { 0, 5, 300 }, { 100000, 99990, 70000 }, { -1, 7, 40000 }, { 2, 3, 4 } };

        /// <summary>
        /// Wraps one image in a clsImgAggr and returns the header lines it would write for that
        /// kind of image.
        /// </summary>
        private static string[] getHeader(object cImg, emDataImage emType)
        {
            clsImgAggr cAggr = new clsImgAggr();
            cAggr.ImageObjectList = new object[] { cImg };
            return cAggr.GetOutputHeaderLine(emType);
        }

        /// <summary>
        /// Checks the size and then every pixel scaled by dScale, so a sum of n copies of the same
        /// image can be checked with dScale = n.
        /// </summary>
        private static void assertPixels(clsImgData cImg, int[,] arrPix, double dScale = 1)
        {
            Assert.Equal(arrPix.GetLength(0), cImg.Width);
            Assert.Equal(arrPix.GetLength(1), cImg.Height);
            for (int x = 0; x < cImg.Width; x++)
            {
                for (int y = 0; y < cImg.Height; y++) { Assert.Equal(arrPix[x, y] * dScale, cImg.getImgData(x, y)); }
            }
        }

        [Fact]
        public void PilatusTifReadsHeaderPixelsAndOutputLines()
        {
            string sFile = TestFiles.WriteTif(m_sDir, "a.tif", PIX, "# Pixel_size 172e-6 m x 172e-6 m\r\n# Exposure_time 1.0 s\r\n");
            clsPilatusTif cTif = new clsPilatusTif();

            Assert.True(cTif.SetImageFile(sFile), cTif.ErrMsg);

            assertPixels(cTif, PIX);
            Assert.Equal(100000, cTif.DataMax);
            // The expected minimum is 2, not 0 or -1, even though PIX holds both.
            Assert.Equal(2, cTif.DataMin);
            Assert.Equal(emDataType.Int, cTif.DataType);
            string[] arrLine = getHeader(cTif, emDataImage.PilatusTif);
            Assert.Contains("# ImageWidth: 4", arrLine);
            // Each line of the description comes back with one more '#' in front, after a line
            // break that follows the item name.
            Assert.Contains("# ImageDescription: \r\n## Pixel_size 172e-6 m x 172e-6 m\r\n## Exposure_time 1.0 s\r\n", arrLine);
            Assert.Contains("# Copyright: (c) test", arrLine);
            // a second file read into the same object replaces the first one's entries
            Assert.True(cTif.SetImageFile(TestFiles.WriteTif(m_sDir, "b.tif", new[,] { { 1 }, { 2 } }, "b")));
            Assert.Equal(new[] { "# ImageWidth: 2" }, getHeader(cTif, emDataImage.PilatusTif).Where(s => s.StartsWith("# ImageWidth")));

            clsPilatusTif cHead = new clsPilatusTif();
            Assert.True(cHead.SetHeaderInfo(sFile));
            // Only the header is read here, so the size is known but no pixel array exists.
            Assert.Equal(3, cHead.Height);
            Assert.True(cHead.isNullDataArr());

            // the IFD behind 40000 bytes
            clsPilatusTif cFar = new clsPilatusTif();
            // With iGap 40000 the file header points to an IFD at 40008 and the description starts
            // at 40200, yet the pixels are still expected to read back unchanged.
            Assert.True(cFar.SetImageFile(TestFiles.WriteTif(m_sDir, "far.tif", PIX, "# far\r\n", 40000)), cFar.ErrMsg);
            assertPixels(cFar, PIX);
        }

        /// <summary>The TIFF with its pixel block (at the end of the file) replaced by byPix.</summary>
        private string withPixels(string sFile, string sName, byte[] byPix)
        {
            // PIX.Length counts all 12 elements, so the last 48 bytes, the 32-bit pixel block
            // written by WriteTif, are dropped. The header entries stay as written for 32-bit data
            // whatever the length of byPix.
            byte[] byArr = File.ReadAllBytes(sFile);
            string sNew = Path.Combine(m_sDir, sName);
            File.WriteAllBytes(sNew, byArr.Take(byArr.Length - PIX.Length * 4).Concat(byPix).ToArray());
            return sNew;
        }

        [Fact]
        public void PilatusTifByteOrderAndSampleSizes()
        {
            clsPilatusTif cBig = new clsPilatusTif();
            Assert.True(cBig.SetImageFile(TestFiles.WriteTif(m_sDir, "mm.tif", PIX, "d", 0, true)), cBig.ErrMsg);
            Assert.Equal("Motorola", cBig.BiteOrder);
            Assert.Equal(emDataType.Int, cBig.DataType);
            assertPixels(cBig, PIX);

            // pixels row by row, 16-bit and 64-bit
            int[,] arrSmall = { { 0, 5, 300 }, { 1000, 999, 700 }, { -1, 7, 400 }, { 2, 3, 4 } };
            string sFile = TestFiles.WriteTif(m_sDir, "ii.tif", PIX, "d");
            clsPilatusTif cShort = new clsPilatusTif();
            // i runs over the 12 pixels row by row with x = i % 4 and y = i / 4, so i = 5 gives
            // (1, 1) = 999. Each value becomes 2 bytes in the machine's byte order.
            byte[] byShort = Enumerable.Range(0, 12).SelectMany(i => BitConverter.GetBytes((short)arrSmall[i % 4, i / 4])).ToArray();
            // The header still describes 32-bit pixels, and only the emDataType argument names the
            // 16-bit size of this 24-byte block.
            Assert.True(cShort.SetImageFile(withPixels(sFile, "16.tif", byShort), emDataType.Short), cShort.ErrMsg);
            assertPixels(cShort, arrSmall);
            clsPilatusTif cDouble = new clsPilatusTif();
            // Same order with 8 bytes per pixel, 96 bytes in all.
            byte[] byDouble = Enumerable.Range(0, 12).SelectMany(i => BitConverter.GetBytes((double)PIX[i % 4, i / 4])).ToArray();
            Assert.True(cDouble.SetImageFile(withPixels(sFile, "64.tif", byDouble), emDataType.Double), cDouble.ErrMsg);
            assertPixels(cDouble, PIX);

            clsPilatusTif cZero = new clsPilatusTif();
            Assert.True(cZero.SetImageFile(TestFiles.WriteTif(m_sDir, "zero.tif", new int[4, 3], "d")), cZero.ErrMsg);
            // An all-zero image is expected to report a minimum of 0.
            Assert.Equal(0, cZero.DataMin);
        }

        [Fact]
        public void PilatusTifWrittenBytesReadBackAndCopyOfAnotherImage()
        {
            // arrData is indexed [x][y] as 4 columns of 3 values, the same layout as PIX.
            double[][] arrData = Enumerable.Range(0, 4).Select(x => Enumerable.Range(0, 3).Select(y => (double)PIX[x, y]).ToArray()).ToArray();
            // The description holds non-ASCII text, and it is expected to come back unchanged from
            // the ImageDescription entry.
            byte[] byArr = new clsPilatusTif().SetImgByteData(4, 3, 1024, "# Exposure_time 2.0 s 試料\r\n", arrData);
            string sFile = Path.Combine(m_sDir, "w.tif");
            File.WriteAllBytes(sFile, byArr);

            clsPilatusTif cTif = new clsPilatusTif();
            Assert.True(cTif.SetImageFile(sFile, emDataType.Int), cTif.ErrMsg);
            assertPixels(cTif, PIX);
            // Data type 4 is the TIFF LONG type. The strip byte count is width × height × 4 = 48
            // for 32-bit pixels.
            Assert.Equal(4, cTif.IFDInfoDatas.Single(st => st.stTag.sTag == "ImageLength").iDataType);
            Assert.Equal("# Exposure_time 2.0 s 試料\r\n", cTif.IFDInfoDatas.Single(st => st.stTag.sTag == "ImageDescription").sData);
            Assert.Equal(4 * 3 * 4, cTif.IFDInfoDatas.Single(st => st.stTag.sTag == "StripByteCounts").iData);

            clsPilatusCbf cCbf = new clsPilatusCbf();
            Assert.True(cCbf.SetImageFile(TestFiles.WriteCbf(m_sDir, "c.cbf", PIX)));
            // Builds a TIFF object from a CBF image, and the pixels, the width entry and the
            // source file list are expected to carry over.
            clsPilatusTif cCopy = new clsPilatusTif(cCbf);
            assertPixels(cCopy, PIX);
            Assert.Equal(4, cCopy.IFDInfoDatas.Single(st => st.stTag.sTag == "ImageWidth").iData);
            Assert.Equal(cCbf.FileList, cCopy.FileList);
        }

        [Fact]
        public void PilatusCbfReadsHeaderAndByteOffsetPixels()
        {
            string sFile = TestFiles.WriteCbf(m_sDir, "a.cbf", PIX);
            clsPilatusCbf cCbf = new clsPilatusCbf();

            Assert.True(cCbf.SetImageFile(sFile), cCbf.ErrMsg);

            assertPixels(cCbf, PIX);
            Assert.Equal(100000, cCbf.DataMax);
            Assert.Equal(2, cCbf.DataMin);
            Assert.Equal(emDataType.Int, cCbf.DataType);
            string[] arrLine = getHeader(cCbf, emDataImage.PilatusCbf);
            // The lines come from the file's own header. The '###CBF:' version line comes first,
            // the detector, date and pixel-size lines follow under new names, and 'Count_cutoff …
            // counts' becomes a Count CutOff line.
            Assert.Equal("## Version: VERSION 1.5", arrLine[0]);
            Assert.Contains("## Detector: PILATUS 100K, S/N 1-0001", arrLine);
            Assert.Contains("## Measurement Date: 2026-12-10T10:00:00.000", arrLine);
            Assert.Contains("## PixelSize: 172e-6 m x 172e-6 m", arrLine);
            Assert.Contains("## Silicon sensor, thickness 0.000320 m", arrLine);
            Assert.Contains("## Count CutOff: 1048575", arrLine);
        }

        [Fact]
        public void PilatusCbfWithoutClosingMarkerOrCutShort()
        {
            Encoding enc = Encoding.GetEncoding("ISO-8859-1");
            string sCbf = enc.GetString(File.ReadAllBytes(TestFiles.WriteCbf(m_sDir, "m.cbf", PIX)));
            // Keeping only what comes before the closing boundary drops the boundary and the
            // trailing lines, so the binary block is left as the last bytes of the file.
            sCbf = sCbf.Substring(0, sCbf.IndexOf("\r\n--CIF-BINARY-FORMAT-SECTION----"));
            string sNoEnd = Path.Combine(m_sDir, "noend.cbf");
            File.WriteAllBytes(sNoEnd, enc.GetBytes(sCbf));
            clsPilatusCbf cCbf = new clsPilatusCbf();
            Assert.True(cCbf.SetImageFile(sNoEnd), cCbf.ErrMsg);
            assertPixels(cCbf, PIX);

            // the last pixel (7 bytes) cut off: it stays 0
            string sCut = Path.Combine(m_sDir, "cut.cbf");
            // These 7 bytes are the whole encoding of -39996, the delta of pixel (3, 2), so pixel
            // (2, 2) is still decoded in full.
            File.WriteAllBytes(sCut, enc.GetBytes(sCbf.Substring(0, sCbf.Length - 7)));
            clsPilatusCbf cCut = new clsPilatusCbf();
            Assert.True(cCut.SetImageFile(sCut), cCut.ErrMsg);
            Assert.Equal(new double[] { 40000, 0 }, new[] { cCut.getImgData(2, 2), cCut.getImgData(3, 2) });
        }

        [Fact]
        public void PilatusCbfHeaderFromFileAndNonCbfRejected()
        {
            string sCbf = TestFiles.WriteCbf(m_sDir, "h.cbf", PIX);
            string sTif = TestFiles.WriteTif(m_sDir, "h.tif", PIX, "x");
            string sErr = "x";

            clsPilatusCbf cCbf = new clsPilatusCbf();
            // On success, sErr, which was set to "x" beforehand, is expected to be cleared to an
            // empty string.
            Assert.True(cCbf.SetHeaderData(sCbf, ref sErr));
            Assert.Equal("", sErr);
            Assert.Equal(4, cCbf.Width);
            Assert.Equal(3, cCbf.Height);
            Assert.Equal("\"signed 32-bit integer\"", cCbf.HeaderData.BinaryElementType);
            Assert.True(new clsPilatusCbf().SetHeaderInfo(sCbf));

            // Both header readers refuse a TIFF file, and a missing file leaves a non-empty error
            // text.
            Assert.False(new clsPilatusCbf().SetHeaderInfo(sTif));
            Assert.False(new clsPilatusCbf().SetHeaderData(sTif, ref sErr));
            Assert.False(new clsPilatusCbf().SetHeaderData(Path.Combine(m_sDir, "none.cbf"), ref sErr));
            Assert.NotEqual("", sErr);
            clsPilatusCbf cBad = new clsPilatusCbf();
            Assert.False(cBad.SetImageFile(sTif));
            Assert.Contains("- ImageWidth", cBad.ErrMsg);
            Assert.False(cBad.SetImageFile(Path.Combine(m_sDir, "none.cbf")));
            Assert.Contains("none.cbf", cBad.ErrMsg);

            clsPilatusCbfHeader cHead = new clsPilatusCbfHeader();
            // Single header lines can be parsed on their own. BIG_ENDIAN is expected to give
            // ByteOrder 1, and the number after '=' is expected to land in N_excudedPixels.
            cHead.GetHeaderItem("X-Binary-Element-Byte-Order: BIG_ENDIAN");
            cHead.GetHeaderItem("# N_excluded_pixels = 3");
            Assert.Equal(1, cHead.ByteOrder);
            Assert.Equal(3, cHead.N_excudedPixels);
        }

        /// <summary>
        /// Four pixels at corners and edges of the 1500 × 1500 image. With iScale 1 the value 40000
        /// is above 32767, so it is stored in the overflow form.
        /// </summary>
        private Dictionary<Tuple<int, int>, int> raxisPix(int iScale)
        {
            return new Dictionary<Tuple<int, int>, int>
            {
                { Tuple.Create(0, 0), 10 * iScale }, { Tuple.Create(1499, 0), 20 * iScale },
                { Tuple.Create(3, 1499), 30000 * iScale }, { Tuple.Create(700, 2), 40000 * iScale }
            };
        }

        [Fact]
        public void RaxisReadsHeaderAndOverflowPixels()
        {
            string sFile = TestFiles.WriteRaxis(m_sDir, "a.osc", raxisPix(1));
            clsRaxisImg cRaxis = new clsRaxisImg();

            Assert.True(cRaxis.SetImageFile(sFile), cRaxis.ErrMsg);

            Assert.Equal(1500, cRaxis.Width);
            Assert.Equal(10, cRaxis.getImgData(0, 0));
            Assert.Equal(20, cRaxis.getImgData(1499, 0));
            Assert.Equal(30000, cRaxis.getImgData(3, 1499));
            // 40000 is stored as 1250 (40000 >> 5) with the top bit set, and 1250 × 32 gives back
            // exactly 40000, the value expected here.
            Assert.Equal(40000, cRaxis.getImgData(700, 2));
            Assert.Equal(40000, cRaxis.DataMax);
            // The minimum is 10 even though almost every pixel is 0.
            Assert.Equal(10, cRaxis.DataMin);
            Assert.Equal(new[] { "## Device: R-AXIS4", "## Version: IV++", "## Measurement Date: 2026-12-10", "## Measurer: tester", "## Target: Cu" },
                getHeader(cRaxis, emDataImage.Raxis4));

            clsRaxisImgHeader cHead = new clsRaxisImgHeader();
            cHead.SetHeaderData(File.ReadAllBytes(sFile), 0);
            // The measurer field reads back with the space padding that WriteRaxis lays over the
            // header area, 20 characters in all.
            Assert.Equal("tester              ", cHead.Measurer);
            clsRaxisImg cOnlyHead = new clsRaxisImg();
            Assert.True(cOnlyHead.SetHeaderInfo(sFile));
            Assert.True(cOnlyHead.isNullDataArr());

            clsRaxisImg cBad = new clsRaxisImg();
            // With iSize 100 the file has 100·100·2 + 200 = 20200 bytes, far short of a 1500 ×
            // 1500 image, and the read is expected to fail with a message.
            Assert.False(cBad.SetImageFile(TestFiles.WriteRaxis(m_sDir, "b.osc", new Dictionary<Tuple<int, int>, int>(), 100)));
            Assert.NotEqual("", cBad.ErrMsg);
        }

        [Fact]
        public void SumAndAverageOfEachKind()
        {
            int[,] arrDouble = new int[4, 3];
            for (int x = 0; x < 4; x++) { for (int y = 0; y < 3; y++) { arrDouble[x, y] = PIX[x, y] * 2; } }

            clsPilatusTif cTif = new clsPilatusTif();
            foreach (string sName in new[] { "1.tif", "2.tif" })
            {
                clsPilatusTif cOne = new clsPilatusTif();
                Assert.True(cOne.SetImageFile(TestFiles.WriteTif(m_sDir, sName, PIX, "d")));
                // cTif starts with no pixels, so the first sum is expected to take the image as it
                // is and the second to add to it.
                Assert.True(cTif.SumImgData(cOne));
            }
            assertPixels(cTif, arrDouble);
            Assert.Equal(2, cTif.FileCount);
            // Dividing by 2 brings the sum back to PIX, and DataMax is recomputed from the
            // averaged pixels.
            cTif.AveImgData(2);
            assertPixels(cTif, PIX);
            Assert.Equal(100000, cTif.DataMax);

            clsPilatusCbf cCbf = new clsPilatusCbf();
            foreach (string sName in new[] { "1.cbf", "2.cbf" })
            {
                clsPilatusCbf cOne = new clsPilatusCbf();
                Assert.True(cOne.SetImageFile(TestFiles.WriteCbf(m_sDir, sName, PIX)));
                Assert.True(cCbf.SumImgData(cOne));
            }
            assertPixels(cCbf, arrDouble);
            Assert.Equal(2, cCbf.FileCount);
            Assert.Equal(200000, cCbf.DataMax);

            clsRaxisImg cRaxis = new clsRaxisImg();
            clsRaxisImg cRaxisOne = new clsRaxisImg();
            Assert.True(cRaxisOne.SetImageFile(TestFiles.WriteRaxis(m_sDir, "1.osc", raxisPix(1))));
            Assert.True(cRaxis.SumImgData(cRaxisOne));
            Assert.True(cRaxis.SumImgData(cRaxisOne));
            // Two sums of the same image: 40000 + 40000 and 30000 + 30000.
            Assert.Equal(80000, cRaxis.getImgData(700, 2));
            Assert.Equal(60000, cRaxis.getImgData(3, 1499));
            // maximum and minimum of the sum, not the sums of each image's
            clsRaxisImg cRaxisTwo = new clsRaxisImg();
            Dictionary<Tuple<int, int>, int> dicTwo = new Dictionary<Tuple<int, int>, int> { { Tuple.Create(0, 0), 1000 }, { Tuple.Create(1499, 0), 5 } };
            Assert.True(cRaxisTwo.SetImageFile(TestFiles.WriteRaxis(m_sDir, "2.osc", dicTwo)));
            Assert.True(cRaxis.SumImgData(cRaxisTwo));
            // Adding dicTwo gives (0, 0) = 10 + 10 + 1000 = 1020 and (1499, 0) = 20 + 20 + 5 = 45.
            // So 45 is the smallest non-zero sum, although dicTwo alone has 5.
            Assert.Equal(new double[] { 80000, 45 }, new[] { cRaxis.DataMax, cRaxis.DataMin });
            clsPilatusCbf cCbfSum = new clsPilatusCbf();
            foreach (int[,] arrOne in new[] { new int[,] { { 10 }, { 100 } }, new int[,] { { 100 }, { 10 } } })
            {
                clsPilatusCbf cOne = new clsPilatusCbf();
                Assert.True(cOne.SetImageFile(TestFiles.WriteCbf(m_sDir, "s" + arrOne[0, 0] + ".cbf", arrOne)));
                Assert.True(cCbfSum.SumImgData(cOne));
            }
            // Each image alone has a maximum of 100 and a minimum of 10, but both summed pixels
            // are 110.
            Assert.Equal(new double[] { 110, 110 }, new[] { cCbfSum.DataMax, cCbfSum.DataMin });

            // cCbf holds 2 × PIX from two files. Adding cTif, which holds PIX and counts two
            // files, gives 3 × PIX and four files.
            clsImgData cAdd = cCbf.Clone();
            Assert.True(cAdd.addImgData(cTif));
            assertPixels(cAdd, PIX, 3);
            Assert.Equal(4, cAdd.FileCount);
            // This averages the current data with cTif: (3 × PIX + PIX) / 2 = 2 × PIX, so the
            // maximum is 200000 and the minimum 2 × 2 = 4.
            Assert.True(cAdd.aveImgData(cTif));
            assertPixels(cAdd, PIX, 2);
            Assert.Equal(200000, cAdd.DataMax);
            Assert.Equal(4, cAdd.DataMin);
            // The clone was changed while cCbf kept its own pixels.
            assertPixels(cCbf, arrDouble);

            clsPilatusCbf cZero = new clsPilatusCbf();
            Assert.True(cZero.SetImageFile(TestFiles.WriteCbf(m_sDir, "zero.cbf", new int[4, 3])));
            clsImgData cZeroSum = cZero.Clone();
            Assert.True(cZeroSum.addImgData(cZero), cZeroSum.ErrMsg);
            cZeroSum.setImgData(0, 0, -4);
            // (-4 + 0) / 2 = -2, so the average is taken over the two operands.
            Assert.True(cZeroSum.aveImgData(cZero), cZeroSum.ErrMsg);
            Assert.Equal(-2, cZeroSum.getImgData(0, 0));
        }

        [Fact]
        public void AdjustStdDataSubtractsDarkAndDivides()
        {
            clsPilatusCbf cImg = new clsPilatusCbf();
            Assert.True(cImg.SetImageFile(TestFiles.WriteCbf(m_sDir, "i.cbf", PIX)));
            // The clone plus addImgData gives a dark image counted as two files, and its pixels
            // are then set to 2 × (x + y).
            clsImgData cDark = cImg.Clone();
            Assert.Equal(emDataType.Int, cDark.DataType);
            Assert.True(cDark.addImgData(cImg));
            for (int x = 0; x < 4; x++) { for (int y = 0; y < 3; y++) { cDark.setImgData(x, y, 2 * (x + y)); } }

            // The expected result subtracts half of the dark, x + y, and divides by 4. For (1, 0)
            // that is (100000 - 1) / 4 = 24999.75.
            Assert.True(cImg.adjustStdData(cDark, 4));

            for (int x = 0; x < 4; x++)
            {
                for (int y = 0; y < 3; y++) { Assert.Equal((PIX[x, y] - (x + y)) / 4.0, cImg.getImgData(x, y)); }
            }
            // With no dark image only the division applies: 24999.75 / 0.5 = 49999.5, the same as
            // (100000 - 1) / 2.
            Assert.True(cImg.adjustStdData(null, 0.5));
            Assert.Equal((PIX[1, 0] - 1) / 2.0, cImg.getImgData(1, 0));

            // no pixels read (header only): nothing adjusted, and it says so
            clsPilatusTif cHead = new clsPilatusTif();
            Assert.True(cHead.SetHeaderInfo(TestFiles.WriteTif(m_sDir, "h.tif", PIX, "d")));
            Assert.False(cHead.adjustStdData(null, 2));
            Assert.NotEqual("", cHead.ErrMsg);
            clsPilatusTif cShown = new clsPilatusTif();
            Assert.True(cShown.SetImageFile(TestFiles.WriteTif(m_sDir, "t.tif", PIX, "d"), emDataType.Int));
            // A clone keeps the show type that was given when the image was read.
            Assert.Equal(emDataType.Int, cShown.Clone().ShowType);
        }
    }
}
