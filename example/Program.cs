/*
 * Reads one detector image chosen by its file extension, prints the aggregator's header lines for
 * that image type, then prints one tab-separated row per radius from 1 up to the value returned by
 * GetCenterEdge for the given centre. The image object is handed to clsImgAggr before the header
 * is requested. One mask and the three ref strings are created once and reused for every radius.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

namespace clsImgAggrPrj.Example
{
    /// <summary>
    /// Radial profile of one detector image: the header lines, then "r, average, std. deviation, count" for each ring around the beam centre.
    /// </summary>
    public class clsExample
    {
        public static int Main(string[] args)
        {
            // Exit code 1 means too few arguments, 2 means the image failed to load, and 0 means
            // success.
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: clsImgAggrExample <image .tif|.cbf|.osc|.stl> <centre x> <centre y>");
                return 1;
            }

            // Invariant culture means the centre must use "." as decimal separator, e.g. "512.5";
            // other text makes Parse throw.
            double dX = double.Parse(args[1], CultureInfo.InvariantCulture);
            double dY = double.Parse(args[2], CultureInfo.InvariantCulture);
            // Lowercasing lets ".CBF" match; any other extension, or none, falls through to the
            // Tif reader.
            string sExt = Path.GetExtension(args[0]).ToLowerInvariant();
            clsImgData cImg = null;
            // The PilatusTif default is what the else branch relies on, since that branch never
            // assigns it.
            emDataImage emImage = emDataImage.PilatusTif;
            bool bRet = false;
            if (sExt == ".cbf")
            {
                clsPilatusCbf cCbf = new clsPilatusCbf();
                bRet = cCbf.SetImageFile(args[0]);
                cImg = cCbf;
                emImage = emDataImage.PilatusCbf;
            }
            else if (sExt == ".osc" || sExt == ".stl")
            {
                clsRaxisImg cRaxis = new clsRaxisImg();
                bRet = cRaxis.SetImageFile(args[0]);
                cImg = cRaxis;
                emImage = emDataImage.Raxis4;
            }
            else
            {
                clsPilatusTif cTif = new clsPilatusTif();
                bRet = cTif.SetImageFile(args[0]);
                cImg = cTif;
            }
            if (!bRet)
            {
                Console.Error.WriteLine(cImg.ErrMsg);
                return 2;
            }

            clsImgAggr cAggr = new clsImgAggr();
            cAggr.ImageObjectList = new object[] { cImg };
            foreach (string sLine in cAggr.GetOutputHeaderLine(emImage))
            {
                Console.WriteLine(sLine);
            }

            // Jagged array of Width outer arrays, each Height long, allocated once and passed to
            // every radius.
            int[][] arrMask = Enumerable.Range(0, cImg.Width).Select(i => new int[cImg.Height]).ToArray();
            clsAggregateData cData = new clsAggregateData();
            string sMask = "", sHistData = "", sHistNum = "";
            // Radius 0 is skipped, and the upper limit is inclusive.
            for (int iR = 1; iR <= cAggr.GetCenterEdge(dX, dY); iR++)
            {
                List<Point> arrCrd = new List<Point>();
                cAggr.GetAllCoordinatesCircle(new PointF((float)dX, (float)dY), cImg.Width, cImg.Height, iR, iR, iR, ref arrCrd);
                // A radius whose call returns false prints no row, so the output can have gaps.
                if (cData.SetAggregateDist(cImg, arrCrd.ToArray(), arrMask, iR, cImg.FileCount, 0, 0, false, ref sMask, ref sHistData, ref sHistNum))
                {
                    Console.WriteLine(iR + "\t" + cData.Average.ToString(CultureInfo.InvariantCulture) + "\t"
                        + cData.StdDev.ToString(CultureInfo.InvariantCulture) + "\t" + cData.Count);
                }
            }
            return 0;
        }
    }
}
