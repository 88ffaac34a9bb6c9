/*
 * Writes small detector image files in three formats into temp folders, so the image tests can
 * read back pixels they chose themselves. Each writer lays out its bytes in memory and hands them
 * to write, which saves them under sDir and returns the full path. WriteTif produces a
 * single-strip TIFF in either byte order, and WriteCbf a CBF with byte-offset compressed pixels.
 * WriteRaxis produces a big-endian R-AXIS image with a space-filled text header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace clsImgAggrPrj.Tests
{
    /// <summary>
    /// Small detector image files written by the tests into a temp folder.
    /// </summary>
    public static class TestFiles
    {
        public static string NewDir()
        {
            // A new GUID under one shared parent folder gives each call its own empty folder.
            string sDir = Path.Combine(Path.GetTempPath(), "clsImgAggrPrjTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sDir);
            return sDir;
        }

        /// <summary>Pilatus TIFF: 32-bit signed pixels (row by row), with an ImageDescription and a Copyright; iGap bytes before the IFD.</summary>
        public static string WriteTif(string sDir, string sName, int[,] arrPix, string sDescription, int iGap = 0, bool bBigEndian = false)
        {
            int iWidth = arrPix.GetLength(0);
            int iHeight = arrPix.GetLength(1);
            byte[] byDesc = Encoding.ASCII.GetBytes(sDescription);
            byte[] byCopy = Encoding.ASCII.GetBytes("(c) test");
            int iDescPos = 200 + iGap;
            int iOffset = iDescPos + byDesc.Length + byCopy.Length;
            // Each row is a tag and its type, paired by index with arrValue. Type 2 entries are
            // text whose value is an offset into the text block, type 3 entries hold a 16-bit
            // value and type 4 entries a 32-bit one.
            ushort[,] arrEntry = { { 256, 4 }, { 257, 4 }, { 258, 3 }, { 259, 3 }, { 262, 3 }, { 270, 2 }, { 273, 4 }, { 278, 4 }, { 279, 4 }, { 339, 3 }, { 33432, 2 } };
            int[] arrValue = { iWidth, iHeight, 32, 1, 1, iDescPos, iOffset, iHeight, iWidth * iHeight * 4, 2, iDescPos + byDesc.Length };

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            // Takes the low iLen bytes of the value in the machine's order, which is little-endian
            // on a little-endian machine, and reverses them for an MM file.
            Action<long, int> put = (lVal, iLen) =>
            {
                byte[] by = BitConverter.GetBytes(lVal).Take(iLen).ToArray();
                if (bBigEndian) { Array.Reverse(by); }
                bw.Write(by);
            };
            bw.Write(Encoding.ASCII.GetBytes(bBigEndian ? "MM" : "II"));
            put(42, 2);
            // The IFD offset counts the 8-byte file header plus the gap that follows it.
            put(8 + iGap, 4);
            bw.Write(new byte[iGap]);
            put(arrValue.Length, 2);
            for (int i = 0; i < arrValue.Length; i++)
            {
                put(arrEntry[i, 0], 2);
                put(arrEntry[i, 1], 2);
                put(arrEntry[i, 1] != 2 ? 1 : arrEntry[i, 0] == 270 ? byDesc.Length : byCopy.Length, 4);
                // a SHORT value stands in the first two bytes of the value field
                if (arrEntry[i, 1] == 3) { put(arrValue[i], 2); put(0, 2); } else { put(arrValue[i], 4); }
            }
            // A zero next-IFD offset ends the chain after one IFD, and because it is zero its byte
            // order does not matter.
            bw.Write(0);
            // Pads up to iDescPos, the offset the entries already point to.
            bw.Write(new byte[iDescPos - ms.Position]);
            bw.Write(byDesc);
            bw.Write(byCopy);
            for (int y = 0; y < iHeight; y++)
            {
                // Pixels are written row by row with x fastest, the order a single strip holds
                // them in.
                for (int x = 0; x < iWidth; x++) { put(arrPix[x, y], 4); }
            }
            return write(sDir, sName, ms.ToArray());
        }

        /// <summary>Pilatus CBF: header lines and byte-offset compressed signed 32-bit pixels.</summary>
        public static string WriteCbf(string sDir, string sName, int[,] arrPix)
        {
            int iWidth = arrPix.GetLength(0);
            int iHeight = arrPix.GetLength(1);
            MemoryStream msBin = new MemoryStream();
            BinaryWriter bwBin = new BinaryWriter(msBin);
            // Each pixel is stored as its difference from the previous one, carried across row
            // ends and starting from 0.
            int iPrev = 0;
            for (int y = 0; y < iHeight; y++)
            {
                for (int x = 0; x < iWidth; x++)
                {
                    int iDelta = arrPix[x, y] - iPrev;
                    iPrev = arrPix[x, y];
                    // Differences of magnitude below 128 take 1 byte. Otherwise 0x80 escapes to 16
                    // bits, and the 16-bit value -32768 escapes in turn to 32 bits, so a delta of
                    // 297 takes 3 bytes and 100000 takes 7.
                    if (Math.Abs(iDelta) < 128) { bwBin.Write((sbyte)iDelta); continue; }
                    bwBin.Write((byte)0x80);
                    if (Math.Abs(iDelta) < 32768) { bwBin.Write((short)iDelta); continue; }
                    bwBin.Write((short)-32768);
                    bwBin.Write(iDelta);
                }
            }
            byte[] byBin = msBin.ToArray();

            string sHead = "###CBF: VERSION 1.5\r\ndata_test\r\n_array_data.header_convention \"PILATUS_1.2\"\r\n_array_data.header_contents\r\n;\r\n"
                + "# Detector: PILATUS 100K, S/N 1-0001\r\n# 2026-12-10T10:00:00.000\r\n# Pixel_size 172e-6 m x 172e-6 m\r\n"
                + "# Silicon sensor, thickness 0.000320 m\r\n# Exposure_time 1.000000 s\r\n# Count_cutoff 1048575 counts\r\n;\r\n"
                + "_array_data.data\r\n;\r\n--CIF-BINARY-FORMAT-SECTION--\r\nContent-Type: application/octet-stream;\r\n     conversions=\"x-CBF_BYTE_OFFSET\"\r\n"
                + "Content-Transfer-Encoding: BINARY\r\nX-Binary-Size: " + byBin.Length + "\r\nX-Binary-ID: 1\r\n"
                + "X-Binary-Element-Type: \"signed 32-bit integer\"\r\nX-Binary-Element-Byte-Order: LITTLE_ENDIAN\r\n"
                + "X-Binary-Number-of-Elements: " + (iWidth * iHeight) + "\r\nX-Binary-Size-Fastest-Dimension: " + iWidth
                + "\r\nX-Binary-Size-Second-Dimension: " + iHeight + "\r\n\r\n";
            List<byte> arrByte = new List<byte>(Encoding.ASCII.GetBytes(sHead));
            arrByte.AddRange(new byte[] { 0x0C, 0x1A, 0x04, 0xD5 });
            arrByte.AddRange(byBin);
            // This closing boundary after the data is what the no-end test strips off.
            arrByte.AddRange(Encoding.ASCII.GetBytes("\r\n--CIF-BINARY-FORMAT-SECTION----\r\n;\r\n"));
            return write(sDir, sName, arrByte.ToArray());
        }

        /// <summary>R-AXIS IV: 1500x1500 pixels, big-endian 16 bit, a value above 32767 stored as (value / 32) | 0x8000.</summary>
        public static string WriteRaxis(string sDir, string sName, Dictionary<Tuple<int, int>, int> dicPix, int iSize = 1500)
        {
            // iSize × 2 bytes of header are followed by iSize × iSize 16-bit pixels, which for
            // 1500 is 3000 + 4,500,000 bytes.
            byte[] byArr = new byte[iSize * iSize * 2 + iSize * 2];
            // Spaces fill the first 1036 bytes, so a text field shorter than its slot reads back
            // followed by spaces.
            for (int i = 0; i < 1036; i++) { byArr[i] = 0x20; }
            string[,] arrText = { { "0", "R-AXIS4" }, { "10", "IV++" }, { "256", "2026-12-10" }, { "268", "tester" }, { "288", "Cu" } };
            for (int i = 0; i < arrText.GetLength(0); i++)
            {
                Encoding.ASCII.GetBytes(arrText[i, 1]).CopyTo(byArr, int.Parse(arrText[i, 0]));
            }
            foreach (KeyValuePair<Tuple<int, int>, int> kv in dicPix)
            {
                // Above 32767 a value is stored divided by 32 with the top bit set: 40000 gives
                // 1250 | 0x8000 = 33018. The low 5 bits are lost, so only multiples of 32 come
                // back exactly.
                int iStored = kv.Value > 32767 ? (kv.Value >> 5) | 0x8000 : kv.Value;
                // Pixel (x, y) sits at iSize × 2 + (y × iSize + x) × 2, high byte first. For
                // example, (700, 2) sits at 3000 + 3700 × 2 = 10400.
                int iPos = iSize * 2 + (kv.Key.Item2 * iSize + kv.Key.Item1) * 2;
                byArr[iPos] = (byte)(iStored >> 8);
                byArr[iPos + 1] = (byte)iStored;
            }
            return write(sDir, sName, byArr);
        }

        private static string write(string sDir, string sName, byte[] byArr)
        {
            string sFile = Path.Combine(sDir, sName);
            File.WriteAllBytes(sFile, byArr);
            return sFile;
        }
    }
}
