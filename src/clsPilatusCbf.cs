/*
 * Loads one CBF image in three stages. The whole file is read, the text before the binary start
 * marker is parsed line by line into a clsPilatusCbfHeader, and the packed payload is expanded
 * into the inherited pixel array using the header's dimensions. SetImageFile runs the full load
 * (header, then pixels, then recording the file name). SetHeaderInfo parses only the header and
 * copies its size into Width and Height. Each pixel is stored as a difference from the previous
 * one, with escape values switching to wider fields. SumImgData accumulates several loaded images
 * into one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace clsImgAggrPrj
{
    public class clsPilatusCbf : clsImgData
    {

        /// <summary>
        /// Filled by SetHeaderData and read by SetImgData for the size and element type; SumImgData
        /// replaces it with a copy of the first image's header. Parsed fields persist between loads
        /// until a later header line overwrites them.
        /// </summary>
        public clsPilatusCbfHeader HeaderData { get; private set; } = new clsPilatusCbfHeader();

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// コンストラクタ
        /// </summary>
        //---------------------------------------------------------------------------------------------
        public clsPilatusCbf() { }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// ヘッダー情報を設定（byte[]を引数とする）
        /// </summary>
        /// <returns>成功：TRUE，失敗：FALSE</returns>
        //---------------------------------------------------------------------------------------------
        private bool SetHeaderData(byte[] byData)
        {
            bool bRet = false;

            // Decoded as Shift_JIS and split on '\n'; Trim then strips the '\r' of CRLF endings so
            // the anchored prefixes in GetHeaderItem match. When called from SetImageFile the
            // array is the whole file, so the binary bytes become text too, but lines that match
            // no known prefix are ignored.
            string sText = Encoding.GetEncoding("shift_jis").GetString(byData);
            string[] arrLines = sText.Split('\n');

            // string.Split never returns null, so the result is true unless decoding or parsing
            // throws.
            if (arrLines != null)
            {
                // Lines are handed to GetHeaderItem on several threads, and each call writes only
                // the property its prefix selects.
                Parallel.For(0, arrLines.Length, i =>
                {
                    HeaderData.GetHeaderItem(arrLines[i].Trim());
                });

                bRet = true;
            }

            return bRet;
        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// ヘッダー情報を設定（ファイルを引数にとる。
        /// </summary>
        /// <returns>成功：TRUE，失敗：FALSE</returns>
        //---------------------------------------------------------------------------------------------
        public bool SetHeaderData(string sFile, ref string retErr)
        {
            // Header-only wrapper: parses through SetHeaderInfo and hands the error text back
            // through retErr.
            bool bRet = SetHeaderInfo(sFile);
            retErr = ErrMsg;
            return bRet;
        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// BinaryElementType文字列からenum型のDataTypeを返す
        /// </summary>
        //---------------------------------------------------------------------------------------------
        private emDataType GetBinaryElementType(string sText)
        {
            //Shortは16Bit整数、Intは32Bit整数
            emDataType retType = emDataType.None;

            // Substring test on the header value. Any other element type maps to None, which
            // SetImgData still accepts because it only checks that the text is non-empty.
            if (sText.Contains("signed 16-bit integer"))
            {
                retType = emDataType.Short;
            }
            else if (sText.Contains("signed 32-bit integer"))
            {
                retType = emDataType.Int;
            }

            return retType;
        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// 画素値保存用２次元配列を作成して、画素値をセット
        /// </summary>
        //---------------------------------------------------------------------------------------------
        public bool SetImgData(byte[] byArr ,emDataType emType)
        {
            bool bRet = false;            
            // Size records the length of the whole file buffer, not only the pixel payload.
            this.Size = (ulong)byArr.Length;
            ErrMsg = "";
            ErrTrace = "";

            try
            {
                // All three header values must be present. The message lists each missing one, and
                // the method returns false without touching the pixel array.
                if ((this.HeaderData.Width <= 0) || (this.HeaderData.Height <= 0) || this.HeaderData.BinaryElementType.Length == 0)
                {
                    ErrMsg = "It was not possible to get the set value from image data.\r\n\r\n";
                    if (this.HeaderData.Width <= 0)
                    {
                        ErrMsg = ErrMsg + "- ImageWidth\r\n";
                    }
                    if (this.HeaderData.Height <= 0)
                    {
                        ErrMsg = ErrMsg + "- ImageLength\r\n";
                    }
                    if (this.HeaderData.BinaryElementType.Length == 0)
                    {
                        ErrMsg = ErrMsg + "- BinaryElementType\r\n";
                    }
                    return bRet;
                }
                else
                {
                    this.Width = (int)this.HeaderData.Width;
                    this.Height = (int)this.HeaderData.Height;
                    this.DataType = GetBinaryElementType(this.HeaderData.BinaryElementType);
                    // DataByte is set to 4 whatever element type the header names.
                    this.DataByte = 4;
                }

                // Extraction problems show up as exceptions rather than false, because
                // GetImageBinary returns true on every path that does not throw.
                byte[] bArr = null;

                //バイナリ部分だけ抜き出す
                if (!GetImageBinary(byArr, ref bArr))
                {
                    return bRet;
                }

                //各画素は最低1バイトで符号化されるため、画素数はバイナリ長を超えない
                if (this.HeaderData.Width > bArr.Length || this.HeaderData.Height > bArr.Length / this.HeaderData.Width)
                {
                    // Example: a 5000-byte payload with Width 100 allows Height up to 50, and
                    // Height 51 is rejected. Dividing instead of multiplying keeps the test free
                    // of overflow for large header values. Width is already known to be positive,
                    // so the division is safe from zero.
                    ErrMsg = "Image size in header exceeds the binary data size.\r\n";
                    return bRet;
                }

                m_arrData = new double[Width][];

                for (int x = 0; x < Width; x++)
                {
                    m_arrData[x] = new double[Height];
                }

                // lValue is the running total and is not reset at row ends, so each row's first
                // delta is relative to the last pixel of the row above.
                int iPos = 0;
                long lDelta = 0;
                long lValue = 0;
                double dPixel = 0;

                // The payload is read with x varying fastest, which matches Width being the
                // fastest dimension, and is stored as [x][y].
                for (int iy = 0; iy < Height; iy++)
                {
                    for (int ix = 0; ix < Width; ix++)
                    {
                        dPixel = 0;
                        // Running out of payload ends only the current row. Every later row hits
                        // this test at once, so the remaining pixels stay 0.
                        if (iPos >= bArr.Length)
                        {
                            break;
                        }
                        // A byte from -127 to 127 is the delta itself. Example: bytes 0x05 then
                        // 0xFE give deltas 5 and -2, so the pixels are 5 and 3.
                        lDelta = (sbyte)bArr[iPos];
                        if (lDelta > -128) //-127 ～ 127
                        {
                            lValue += lDelta;
                            dPixel += lValue;
                            iPos++;
                        }
                        else if (lDelta == -128)
                        {
                            // The -128 escape means a two-byte delta follows, and -32768 in that
                            // field escapes again to four bytes. Example on a little-endian
                            // machine: bytes 0x80, 0xE8, 0x03 after a pixel of 3 give a delta of
                            // 1000 and a pixel of 1003, and iPos advances by 3. These reads are
                            // not bounds-checked, so an escape too close to the end of the payload
                            // throws and the method returns false.
                            iPos++;
                            byte[] byTmpArr = new byte[2] { bArr[iPos], bArr[iPos + 1] };
                            lDelta = this.Conv2Byte(byTmpArr);

                            if (lDelta > -32768) //-32767 ～ 32767
                            {
                                lValue += lDelta;
                                dPixel += lValue;
                                iPos = iPos + 2;
                            }
                            else if (lDelta == -32768)
                            {
                                iPos = iPos + 2;
                                byTmpArr = new byte[4] { bArr[iPos], bArr[iPos + 1], bArr[iPos + 2], bArr[iPos + 3] };
                                lDelta = this.Conv4Byte(byTmpArr, emType);

                                // Every 32-bit value except the minimum is taken as the delta
                                // here; the minimum escapes to the eight-byte field read below.
                                if (Math.Abs((double)lDelta) < 2147483648) //-2147483647 ～ 2147483647
                                {
                                    lValue += lDelta;
                                    dPixel += lValue;
                                    iPos = iPos + 4;
                                }
                                else if (lDelta > -2147483648)
                                {
                                    lValue += lDelta;
                                    dPixel += lValue;
                                    iPos = iPos + 4;
                                }
                                else if (lDelta == -2147483648)
                                {
                                    iPos = iPos + 4;
                                    byTmpArr = new byte[] { bArr[iPos], bArr[iPos + 1], bArr[iPos + 2], bArr[iPos + 3], bArr[iPos + 4], bArr[iPos + 5], bArr[iPos + 6], bArr[iPos + 7] };
                                    lDelta = this.Conv8Byte(byTmpArr, emType);
                                    lValue += lDelta;
                                    dPixel += lValue;
                                    iPos = iPos + 8;
                                }
                            }
                        }

                        // Values that clsCommonUtil.checkDoubleValueEnable rejects are not stored,
                        // which leaves the pixel at 0. The += acts as an assignment because the
                        // rows were just allocated.
                        if (clsCommonUtil.checkDoubleValueEnable(dPixel))
                        {
                            m_arrData[ix][iy] += dPixel;
                        }
                    }
                }

                // ShowType records the type the caller asked for, while DataType comes from the
                // header.
                this.ShowType = emType;

                //Maxの最大値を算出
                int i = 0;
                double[] dWorkTmp = new double[Width];

                // Same max/min pass as setDataMaxMin, except that Min has no DefaultIfEmpty. With
                // no positive pixel it throws, the empty catch swallows the exception, DataMin
                // keeps its previous value, and the load still succeeds.
                try
                {
                    //Max
                    for (i = 0; i < Width; i++)
                    {
                        dWorkTmp[i] = m_arrData[i].Max();
                    }
                    DataMax = dWorkTmp.Max();

                    //Min（０を除く２行に分けて記載
                    dWorkTmp = new double[Width];
                    for (i = 0; i < Width; i++)
                    {
                        double dWkVal = 0;

                        if (m_arrData[i].Where(n => n > 0).Count() > 0)
                        {
                            dWkVal = m_arrData[i].Where(n => n > 0).Min();
                        }

                        dWorkTmp[i] = dWkVal;
                    }
                    DataMin = dWorkTmp.Where(n => n > 0).Min();
                }
                catch(Exception)
                {
                    //何もしない
                }

                bRet = true;
            }
            catch (Exception e)
            {
                ErrMsg = e.Message;
                ErrTrace = e.StackTrace;
            }

            return bRet;

        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// 2バイトをlong型整数に変換
        /// </summary>
        /// <param name="byArr"></param>
        /// <returns></returns>
        //---------------------------------------------------------------------------------------------
        private long Conv2Byte(byte[] byArr)
        {
            // BitConverter reads the bytes in the machine's byte order, little-endian on common
            // platforms; the same holds for the four- and eight-byte conversions.
            return BitConverter.ToInt16(byArr, 0);
        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// 4バイトをlong型整数に変換
        /// </summary>
        /// <param name="byArr"></param>
        /// <returns></returns>
        //---------------------------------------------------------------------------------------------
        private long Conv4Byte(byte[] byArr, emDataType emType)
        {
            return BitConverter.ToInt32(byArr, 0);
        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// 8バイトをlong型整数に変換
        /// </summary>
        /// <param name="byArr"></param>
        /// <returns></returns>
        //---------------------------------------------------------------------------------------------
        private long Conv8Byte(byte[] byArr, emDataType emType)
        {
            // Reads the eight bytes as an unsigned value and casts it to long. In the default
            // unchecked context the bit pattern is kept as a signed 64-bit delta.
            return (Int64)BitConverter.ToUInt64(byArr, 0);
        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// バイナリーの先頭から4バイトが「0x0C1A04D5」であり、 そのすぐ後ろから始まるバイナリから、バイナリデータのサイズが決定できるので、 
        /// その時点からMarkerのDelimiterである「--CIF-BINARY-FORMAT-SECTION--」が出現するまでの領域
        /// </summary>
        /// <param name="byDataArr"></param>
        /// <param name="retTextArr"></param>
        /// <returns></returns>
        //---------------------------------------------------------------------------------------------

        private bool GetImageText(byte[] byDataArr, ref byte[] retTextArr)
        {
            bool bRet = false;

            byte[] byMarkerArr = new byte[4] { 0x0C, 0x1A, 0x04, 0xD5 };
            // Matches the marker with a count of bytes matched so far, reset on a mismatch. Once
            // all four bytes match, the next pass records its index, just past the marker, as the
            // cut point, so the returned text includes the marker. Example: a marker at bytes 100
            // to 103 gives iMarkerPos 104 and a 104-byte result.
            int iMarkerIdx = 0;
            bool bMarkerExist = false;
            int iMarkerPos = -1;

            ErrMsg = "";
            ErrTrace = "";

            try
            {
                //１バイトづつ判定
                for (int i = 0; i < byDataArr.Length; i++)
                {
                    //既にMarker位置が判明なら、検索終了
                    if (bMarkerExist)
                    {
                        iMarkerPos = i;
                        break;
                    }

                    if (byDataArr[i] == byMarkerArr[iMarkerIdx])
                    {
                        iMarkerIdx += 1;

                        if (iMarkerIdx == byMarkerArr.Length)
                        {
                            iMarkerIdx = i + 1;
                            bMarkerExist = true;
                        }
                    }
                    else if (iMarkerIdx > 0)
                    {
                        iMarkerIdx = 0;

                    }
                }

                // False when the marker is missing or ends on the last byte, since the cut point
                // is recorded only on the following pass; ErrMsg stays empty in that case.
                if (iMarkerPos > 0)
                {
                    retTextArr = new byte[iMarkerPos];

                    int iTxtIdx = 0;

                    for (int i = 0; i < iMarkerPos; i++)
                    {
                        retTextArr[iTxtIdx] = byDataArr[i];
                        iTxtIdx++;
                    }

                    bRet = true;
                }
            }
            catch (Exception e)
            {
                ErrMsg = e.Message;
                ErrTrace = e.StackTrace;
                bRet = false;
            }

            return bRet;
        }

        private bool GetImageBinary(byte[] byDataArr, ref byte[] retByArr)
        {
            bool bRet = false;

            byte[] byBegin = new byte[4] { 0x0C, 0x1A, 0x04, 0xD5 };
            // The start is the first byte after the first begin marker, and the end is the first
            // end delimiter. The code treats -1 from ArrayEx.IndexOf as not found.
            byte[] byEnd = new byte[] { 0x2D, 0x2D, 0x43, 0x49, 0x46, 0x2D, 0x42, 0x49, 0x4E, 0x41, 0x52, 0x59 };

            //開始位置は、一番早く出てきた0x0C1A04D5の開始位置
            int iStart = ArrayEx.IndexOf<byte>(byDataArr, byBegin) + byBegin.Length;
            //終了位置は、MarkerのDelimiterである「--CIF-BINARY」の箇所
            int iEnd = ArrayEx.IndexOf<byte>(byDataArr, byEnd);

            bRet = true;

            // Without a delimiter the range runs to the last byte. If a delimiter lies before the
            // start, the search continues in a copy of the bytes after it, and the end moves to
            // one byte before the next delimiter. This repeats until the end is at or after the
            // start.
            while (bRet)
            {
                if (iEnd == -1)
                {
                    //endが取れない場合、最終行まで読み込む
                    iEnd = byDataArr.Length - 1;
                    bRet = false;
                }
                else if (iEnd < iStart)
                {
                    //開始位置より後に終了が来ているか。来ていない場合は、別の終了を取得し何度でもやりなおす
                    byte[] byArr = new byte[byDataArr.Length - (iEnd + byEnd.Length)];

                    Array.Copy(byDataArr, iEnd + byEnd.Length, byArr, 0, ((byDataArr.Length - (iEnd + byEnd.Length))));

                    int iNext = ArrayEx.IndexOf<byte>(byArr, byEnd);
                    iEnd = (iNext == -1) ? -1 : iEnd + byEnd.Length + iNext - 1;

                }
                else
                {
                    bRet = false;
                }
            }

            //開始位置から終了位置の長さで配列作成
            retByArr = new byte[iEnd - iStart + 1];

            //開始位置から終了位置までを配列へコピー
            Array.Copy(byDataArr, iStart, retByArr, 0, (iEnd - iStart + 1));

            // Returns true on every path that does not throw. Bytes past the last pixel do no harm
            // because the decoder stops after Width × Height pixels.
            return true;
        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// CBF画像ファイルのヘッダーを読み込む
        /// </summary> 
        //---------------------------------------------------------------------------------------------
        public bool SetHeaderInfo(string sFile)
        {
            //CBFデータ読み込み
            bool bRet = true;
            byte[] byData;

            ErrMsg = "";
            ErrTrace = "";

            
            try
            {
                // The whole file is read even though only the text before the marker is parsed.
                byData = readAllByte(sFile);
                byte[] byArr = null;

                if (!GetImageText(byData, ref byArr))
                {
                    // A missing marker returns false at once, leaving Width and Height as they
                    // were.
                    return false;
                }

                //ヘッダーのみ
                if (!SetHeaderData(byArr))
                {
                    bRet = false;
                }

                // Copied even when parsing reported false, so Width and Height mirror the header,
                // which is 0 for dimensions it never saw.
                Width = (int)HeaderData.Width;
                Height = (int)HeaderData.Height;
            }
            catch (Exception e)
            {
                ErrMsg = e.Message;
                ErrTrace = e.StackTrace;
                bRet = false;
            }

            return bRet;
        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// イメージファイルを読み込む
        /// </summary>
        /// <param name=sFile(入力イメージファイル名)></param>
        //---------------------------------------------------------------------------------------------
        public bool SetImageFile(string sFile, emDataType emType = emDataType.None)
        {
            //CBFデータ読み込み
            bool bRet = true;            
            string sErr = "";
            byte[] byData;

            ErrMsg = "";
            ErrTrace = "";
            try
            {
                byData = readAllByte(sFile);

                // Header parsing here sees the whole file. A false result only adds a line break
                // to the message, and loading continues to the pixel stage.
                if (!SetHeaderData(byData))
                {
                    sErr = "\r\n";
                    bRet = false;
                }

                //実際のデータ設定
                if (!SetImgData(byData, emType))
                {
                    bRet = false;
                    // SetImgData's message is collected here because ErrMsg is overwritten with
                    // sErr at the end.
                    sErr = sErr + ErrMsg + "\r\n";
                }
                else
                {
                    //ここで、初めてファイル名を追加するように変更
                    this.m_arrFileName.Add(sFile);
                }
            }
            catch (Exception e)
            {
                sErr = e.Message;
                ErrTrace = e.StackTrace;
                bRet = false;
            }

            // ErrMsg is empty after a full success and holds the collected text otherwise;
            // ErrTrace keeps the trace set by SetImgData.
            ErrMsg = sErr;
            return bRet;
        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// 画像の足し算
        /// </summary>
        /// <param name="cImgData"></param>
        //---------------------------------------------------------------------------------------------
        public bool SumImgData(clsPilatusCbf cImgData)
        {
            bool bRet = false;
            
            ErrMsg = "";
            ErrTrace = "";
            try
            {
                // On the first call this image takes its size, file list, byte count and a copy of
                // the header from cImgData. The addition that follows then starts from zeros and
                // yields an exact copy. Later calls append only cImgData's first file name.
                if (this.isNullDataArr())
                {
                    this.createDataArr(cImgData.Width, cImgData.Height);
                    this.Height = cImgData.Height;
                    this.Width = cImgData.Width;
                    this.Size = cImgData.Size;
                    this.m_arrFileName = new List<string>(cImgData.m_arrFileName.ToArray());
                    this.DataByte = cImgData.DataByte;
                    this.HeaderData = cImgData.HeaderData.Clone();
                }
                else
                {
                    //一番最初のファイルはarrdataに格納していないので、
                    //arrdataがNullの時、最初のファイルなのでファイルを１個のみ追加するようにする。
                    this.m_arrFileName.Add(cImgData.m_arrFileName[0]);
                }

                // Each iteration owns one row y and writes distinct elements of the column arrays.
                // getImgData returns 0 outside cImgData, so a smaller image adds nothing beyond
                // its edges and a larger one is cut to this image's size.
                Parallel.For(0, Height, y =>
                {
                    for (int x = 0; x < Width; x++)
                    {
                        double dThis = this.getImgData(x, y);
                        double dAdd = cImgData.getImgData(x, y);
                        double dSum = dThis + dAdd;

                        this.setImgData(x, y, dSum);
                    }
                });

                // A false result from the max/min pass is not passed on; bRet depends only on the
                // addition finishing.
                setDataMaxMin();

                bRet = true;
            }
            catch(Exception e)
            {
                ErrMsg = e.Message;
                ErrTrace = e.StackTrace;
            }

            return bRet;
        }
    }
}
