/*
 * Reads TIFF image files into a grid of doubles, one per pixel, and writes such grids back as
 * single-strip TIFF bytes, extending clsImgData. Loading runs SetImageFile or SetHeaderInfo, then
 * SetImgData, then SetImgHeaderData. That step parses the header and one directory through
 * GetHeaderInfo and GetIFDInfo into m_arrIFDInfo, and takes width, height, pixel offset and sample
 * format from it. SetImgValueData then decodes each pixel with GetPixelData according to
 * ByteOrder. SetIFDTag must fill IFD_TAG before any parse, because entries get their names from
 * it. SetImgByteData rebuilds m_arrIFDInfo through SetIFDInfo and serializes it, while SumImgData
 * and AveImgData accumulate and average frames in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading.Tasks;

namespace clsImgAggrPrj
{
    public class clsPilatusTif: clsImgData
    {
        /// <summary>
        /// Directory entries for the current image. GetIFDInfo fills it in file order when reading,
        /// and SetIFDInfo replaces it with a fixed nine-entry set before writing. SetImgHeaderData
        /// reads it and SetImgByteData serializes it.
        /// </summary>
        private List<stIFDData> m_arrIFDInfo = new List<stIFDData>();
        /// <summary>
        /// Lookup table of 34 tag id and name pairs, filled by SetIFDTag. The IFD_TAG_INDEX_
        /// constants below are positions in it and must stay in step with the case numbers there.
        /// </summary>
        private stIFDTag[] IFD_TAG = new stIFDTag[34];

        /// <summary>
        /// Positions in IFD_TAG as assigned in SetIFDTag. For example, index 5 holds id 273
        /// "StripOffset" and index 12 holds id 254 "NewSubfileType". Index 3 has no constant
        /// because SetIFDInfo emits no Compression entry.
        /// </summary>
        private const int IFD_TAG_INDEX_IMGWIDTH = 0;
        private const int IFD_TAG_INDEX_IMGHEIGHT = 1;
        private const int IFD_TAG_INDEX_BITSPERSAMPLE = 2;
        private const int IFD_TAG_INDEX_PHOTOMETRICINTERPRETATION = 4;
        private const int IFD_TAG_INDEX_OFFSET = 5;
        private const int IFD_TAG_INDEX_ROWSPERSTRIP = 6;
        private const int IFD_TAG_INDEX_STRIPBYTECOUNTS = 7;
        private const int IFD_TAG_INDEX_NEWSUBFILETYPE = 12;
        private const int IFD_TAG_INDEX_IMAGEDESCRIPTION = 17;
        private const int IFD_TAG_INDEX_ARTIST = 29;


        /// <summary>
        /// The getter builds a new array from the list, so resizing that array leaves m_arrIFDInfo
        /// unchanged. Assigning null empties the list, which SumImgData uses to drop directory
        /// entries when it adopts another image's size.
        /// </summary>
        public stIFDData[] IFDInfoDatas
        {
            get { return m_arrIFDInfo.ToArray(); }
            set
            {
                if (value == null)
                {
                    m_arrIFDInfo.Clear();
                    return;
                }
                m_arrIFDInfo = new List<stIFDData>(value);
            }
        }

        /// <summary>
        /// 0 after an "II" header and 1 after "MM". GetPixelData and ToByteOrder reverse bytes only
        /// when it is 1. A header with any other mark keeps the previous value, which is 0 on a new
        /// instance.
        /// </summary>
        public int ByteOrder { get; private set; }
        /// <summary>
        /// Readable name of the same byte order, "Intel" or "Motorola", set together with
        /// ByteOrder.
        /// </summary>
        public string BiteOrder { get; private set; } = "";
        /// <summary>
        /// Header bytes 2–3 as a decimal string, e.g. "42" for a standard TIFF.
        /// </summary>
        public string Version { get; private set; } = "";

        public clsPilatusTif() 
        {
            // IFD_TAG is filled here, before any parse, because GetIFDInfo looks up names in it.
            m_arrIFDInfo.Clear();
            SetIFDTag();
        }

        /// <summary>
        /// Copies the image fields from an existing clsImgData so the image can be written as TIFF.
        /// It then builds a directory from that width, height and offset, with an empty description
        /// of length 0; Offset is cast to int for the StripOffset entry.
        /// </summary>
        public clsPilatusTif(clsImgData cBase)
        {                 
            setFiles(cBase.FileList);

            Width = cBase.Width;
            Height = cBase.Height;            
            Size = cBase.Size;            
            DataMax = cBase.DataMax;
            DataMin = cBase.DataMin;
            Offset = cBase.Offset;
            DataByte = cBase.DataByte;
            DataType = cBase.DataType;
            ShowType = cBase.ShowType;
            arrData = cBase.arrData;
            
            m_arrIFDInfo.Clear();
            SetIFDTag();
            SetIFDInfo(this.Width, Height, (int)Offset, "", 0);
        }

        /// <summary>
        /// Parses only the header and directory and leaves pixel data untouched. The file name is
        /// recorded only on success; on failure the reason is left in ErrMsg and ErrTrace.
        /// </summary>
        public bool SetHeaderInfo(string sFile) 
        {
            byte[] byArr;
            bool bReturn = false;                
            try
            {
                byArr = readAllByte(sFile);
                if (SetImgData(byArr, true)) 
                {
                    m_arrFileName.Add(sFile);
                    bReturn = true;
                }
                
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
                ErrTrace = ex.StackTrace;
            }
            return bReturn;
        }

        /// <summary>
        /// Loads header and pixels. With emType None, pixels are decoded with the type taken from
        /// the SampleFormat tag; any other emType overrides it, so forcing Int on a file tagged
        /// Float reads the same bytes as integers.
        /// </summary>
        public bool SetImageFile(string sFile, emDataType emType = emDataType.None)
        {
            byte[] byArr;
            bool bReturn = false;

            // Cleared first so a success does not carry a message from an earlier call.
            ErrMsg = "";
            ErrTrace = "";
            
            try
            {
                byArr = readAllByte(sFile);
                if (emType.Equals(emDataType.None))
                {
                    if (SetImgData(byArr, false)) 
                    {
                        m_arrFileName.Add(sFile);
                        bReturn = true;
                    }                    
                }
                else if (SetImgData(byArr, emType, false)) 
                {
                    m_arrFileName.Add(sFile);
                    bReturn = true;
                }               
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
                ErrTrace = ex.StackTrace;
            }
            return bReturn;
        }

        /// <summary>
        /// Parses the header and then, unless bOnlyHeader is set, decodes pixels as DataType, which
        /// was set from SampleFormat; if the header fails, pixels are not decoded. Without a
        /// SampleFormat entry, DataType keeps its earlier value, and None is decoded as 32-bit
        /// signed in GetPixelData.
        /// </summary>
        public bool SetImgData(byte[] byArr, bool bOnlyHeader)
        {
            bool bReturn = false;

            ErrMsg = "";
            ErrTrace = "";            

            try
            {
                bReturn = SetImgHeaderData(byArr);

                if (bReturn && !bOnlyHeader)
                {
                    bReturn = SetImgValueData(byArr, DataType);
                }                
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
                ErrTrace = ex.StackTrace;
                bReturn = false;
            }
            return bReturn;
        }

        /// <summary>
        /// Same steps as the overload above, except that the caller's emType drives pixel decoding
        /// while DataType still holds the mapping from the file's SampleFormat.
        /// </summary>
        public bool SetImgData(byte[] byArr, emDataType emType, bool bOnlyHeader)
        {
            bool bReturn = false;

            ErrMsg = "";
            ErrTrace = "";
           
            try
            {
                bReturn = SetImgHeaderData(byArr);
                if (bReturn && !bOnlyHeader)
                {
                    bReturn = SetImgValueData(byArr, emType);
                }
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
                ErrTrace = ex.StackTrace;
                bReturn = false;
            }
            return bReturn;
        }

        /// <summary>
        /// Width, Height, Offset and DataType are not reset before the directory is scanned. A tag
        /// missing from this file therefore leaves the value from an earlier load on the same
        /// instance.
        /// </summary>
        private bool SetImgHeaderData(byte[] byArr)
        {            
            bool bReturn = false;
            // Size becomes the byte count of the whole file, which SetImgValueData later uses to
            // derive bytes per pixel.
            ulong ulFileSize = (ulong)byArr.Length;
            Size = ulFileSize;

            ErrMsg = "";
            ErrTrace = "";

            try
            {
                if (!GetHeaderInfo(byArr))
                {
                    return bReturn;
                }

                // Entries whose tag ids are absent from IFD_TAG carry a null name and are skipped.
                // Matching uses the exact name strings set in SetIFDTag, so renaming one there
                // stops the field here from being filled.
                for (int i = 0; i < m_arrIFDInfo.Count; i++)
                {
                    stIFDData dataVal = m_arrIFDInfo[i];
                    if (dataVal.stTag.sTag == null) { continue; }
                    switch (dataVal.stTag.sTag)
                    {
                        case "ImageWidth":
                            Width = dataVal.iData;
                            break;
                        case "ImageLength":
                            Height = dataVal.iData;
                            break;
                        case "StripOffset":
                            Offset = dataVal.iData;
                            break;
                        case "SampleFormat":
                            DataType = GetDataType(dataVal.iData);
                            break;
                    }
                }

                // Any zero among the three values fails the load with a message naming each
                // missing field; a file without StripOffset, for example, yields the heading plus
                // "- StripOffset".
                if (Width == 0 || Height == 0 || Offset == 0)
                {
                    ErrMsg = "It was not possible to get the set value from image data.\r\n\r\n";
                    if (Width == 0) { ErrMsg += "- ImageWidth\r\n"; }
                    if (Height == 0) { ErrMsg += "- ImageLength\r\n"; }
                    if (Offset == 0) { ErrMsg += "- StripOffset\r\n"; }
                }
                else
                {
                    bReturn = true;
                }
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
                ErrTrace = ex.StackTrace;
                bReturn = false;
            }            
            return bReturn;
        }

        private bool SetImgValueData(byte[] byArr, emDataType emType)
        {
            int i = 0;
            bool bReturn = false;
                        
            // Bytes per pixel are derived from what follows the pixel offset. For a 4,200-byte
            // file with Offset 200 and a 100×10 image, (4200 − 200) / 1000 = 4. Integer division
            // drops the remainder, so up to 999 trailing bytes in that example still give 4.
            DataByte = (int)(((long)Size - Offset) / (Width*Height));

            // The grid is indexed [x][y], column first, while the file stores rows one after
            // another; GetPixelData maps between the two layouts.
            m_arrData = new double[Width][];
            for (int x = 0; x < Width; x++)
            {
                m_arrData[x] = new double[Height];
                for (int y = 0; y < Height; y++)
                {
                    m_arrData[x][y] = 0;
                }
            }

            for (int x = 0; x < Width; x++)
            {
                for (int y = 0; y < Height; y++)
                {
                    // A value that clsCommonUtil.checkDoubleValueEnable rejects is not stored, so
                    // that pixel stays 0.
                    double val = GetPixelData(emType, x, y, byArr);

                    if (clsCommonUtil.checkDoubleValueEnable(val))
                    {
                        m_arrData[x][y] = val;
                    }
                }
            }

            // ShowType records the type actually used for decoding, which differs from DataType
            // when the caller forced one.
            ShowType = emType;
            
            try
            {
                // DataMax is the largest of the column maxima, i.e. the largest pixel overall.
                double[] arrMaxCol = new double[Width];
                i = 0;
                while (i < Width)
                {
                    arrMaxCol[i] = m_arrData[i].Max();
                    i++;
                }
                DataMax = arrMaxCol.Max();

                // DataMin is the smallest strictly positive pixel. Each column gives its smallest
                // positive value, or 0 when it has none, and zeros are then filtered out. Columns
                // {0,5,3}, {0,0,0} and {2,7,1} give 3, 0 and 1, so DataMin becomes 1; if no pixel
                // is positive, DefaultIfEmpty makes it 0.
                arrMaxCol = new double[Width];
                i = 0;
                while (i < Width)
                {
                    double dColMin = 0;
                    if (m_arrData[i].Where(n => n > 0).Count() > 0)
                    {
                        dColMin = m_arrData[i].Where(n => n > 0).Min();
                    }
                    arrMaxCol[i] = dColMin;
                    i++;
                }
                DataMin = arrMaxCol.Where(n => n > 0).DefaultIfEmpty().Min();
               
                bReturn = true;
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
                ErrTrace = ex.StackTrace;
                bReturn = false;
            }
                                  
            return bReturn;
        }

        /// <summary>
        /// Each case number fixes a slot's position, and the ids follow TIFF tag numbering: 256
        /// width, 257 length, 273 strip offsets, 339 sample format. Only "ImageWidth",
        /// "ImageLength", "StripOffset" and "SampleFormat" are matched by text in this class, so
        /// those four strings must not change.
        /// </summary>
        private void SetIFDTag()
        {
            for (int i = 0; i < IFD_TAG.Length; i++)
            {
                IFD_TAG[i] = new stIFDTag();
                switch (i)
                {
                    case 0:
                        IFD_TAG[i].iId = 256;
                        IFD_TAG[i].sTag = "ImageWidth";
                        break;
                    case 1:
                        IFD_TAG[i].iId = 257;
                        IFD_TAG[i].sTag = "ImageLength";
                        break;
                    case 2:
                        IFD_TAG[i].iId = 258;
                        IFD_TAG[i].sTag = "BitsPerSample";
                        break;
                    case 3:
                        IFD_TAG[i].iId = 259;
                        IFD_TAG[i].sTag = "Compression";
                        break;
                    case 4:
                        IFD_TAG[i].iId = 262;
                        IFD_TAG[i].sTag = "PhotometricInterpretation";
                        break;
                    case 5:
                        IFD_TAG[i].iId = 273;
                        IFD_TAG[i].sTag = "StripOffset";
                        break;
                    case 6:
                        IFD_TAG[i].iId = 278;
                        IFD_TAG[i].sTag = "RowsPerStrip";
                        break;
                    case 7:
                        IFD_TAG[i].iId = 279;
                        IFD_TAG[i].sTag = "StripByteCounts";
                        break;
                    case 8:
                        IFD_TAG[i].iId = 282;
                        IFD_TAG[i].sTag = "XResolusion";
                        break;
                    case 9:
                        IFD_TAG[i].iId = 283;
                        IFD_TAG[i].sTag = "YResolusion";
                        break;
                    case 10:
                        IFD_TAG[i].iId = 296;
                        IFD_TAG[i].sTag = "ResolutionUnit";
                        break;
                    case 11:
                        IFD_TAG[i].iId = 320;
                        IFD_TAG[i].sTag = "ColorMap";
                        break;
                    case 12:
                        IFD_TAG[i].iId = 254;
                        IFD_TAG[i].sTag = "NewSubfileType";
                        break;
                    case 13:
                        IFD_TAG[i].iId = 263;
                        IFD_TAG[i].sTag = "Thresholding";
                        break;
                    case 14:
                        IFD_TAG[i].iId = 264;
                        IFD_TAG[i].sTag = "CellWidth";
                        break;
                    case 15:
                        IFD_TAG[i].iId = 265;
                        IFD_TAG[i].sTag = "CellLength";
                        break;
                    case 16:
                        IFD_TAG[i].iId = 266;
                        IFD_TAG[i].sTag = "FillOrder";
                        break;
                    case 17:
                        IFD_TAG[i].iId = 270;
                        IFD_TAG[i].sTag = "ImageDescription";
                        break;
                    case 18:
                        IFD_TAG[i].iId = 271;
                        IFD_TAG[i].sTag = "Make";
                        break;
                    case 19:
                        IFD_TAG[i].iId = 272;
                        IFD_TAG[i].sTag = "Model";
                        break;
                    case 20:
                        IFD_TAG[i].iId = 274;
                        IFD_TAG[i].sTag = "Orientation";
                        break;
                    case 21:
                        IFD_TAG[i].iId = 277;
                        IFD_TAG[i].sTag = "SamplePerPixel";
                        break;
                    case 22:
                        IFD_TAG[i].iId = 280;
                        IFD_TAG[i].sTag = "MinSampleValue";
                        break;
                    case 23:
                        IFD_TAG[i].iId = 281;
                        IFD_TAG[i].sTag = "MaxSampleValue";
                        break;
                    case 24:
                        IFD_TAG[i].iId = 284;
                        IFD_TAG[i].sTag = "PlanarConfiguration";
                        break;
                    case 25:
                        IFD_TAG[i].iId = 290;
                        IFD_TAG[i].sTag = "GrayResponseUnit";
                        break;
                    case 26:
                        IFD_TAG[i].iId = 291;
                        IFD_TAG[i].sTag = "GrayResponseCurve";
                        break;
                    case 27:
                        IFD_TAG[i].iId = 305;
                        IFD_TAG[i].sTag = "Software";
                        break;
                    case 28:
                        IFD_TAG[i].iId = 306;
                        IFD_TAG[i].sTag = "DateTime";
                        break;
                    case 29:
                        IFD_TAG[i].iId = 315;
                        IFD_TAG[i].sTag = "Artist";
                        break;
                    case 30:
                        IFD_TAG[i].iId = 316;
                        IFD_TAG[i].sTag = "HostComputer";
                        break;
                    case 31:
                        IFD_TAG[i].iId = 338;
                        IFD_TAG[i].sTag = "ExtraSamples";
                        break;
                    case 32:
                        IFD_TAG[i].iId = 339;
                        IFD_TAG[i].sTag = "SampleFormat";
                        break;
                    case 33:
                        IFD_TAG[i].iId = 33432;
                        IFD_TAG[i].sTag = "Copyright";
                        break;
                }
            }
        }

        /// <summary>
        /// Replaces the directory with nine entries describing one uncompressed strip of 32-bit
        /// samples, for SetImgByteData to serialize. The type codes follow TIFF: 4 is LONG, 3 is
        /// SHORT and 2 is ASCII. The list is cleared first, so entries parsed from a file are
        /// discarded.
        /// </summary>
        public void SetIFDInfo(int iWidth, int iHeight, int iOffset, string sImgDescription, int iImgDescriptionLen)
        {
            m_arrIFDInfo.Clear();
            
            stIFDData dataVal;             
            dataVal = new stIFDData();
            dataVal.stTag = new stIFDTag();
            dataVal.stTag.iId = IFD_TAG[IFD_TAG_INDEX_NEWSUBFILETYPE].iId;
            dataVal.stTag.sTag = IFD_TAG[IFD_TAG_INDEX_NEWSUBFILETYPE].sTag;
            // NewSubfileType 0 marks an ordinary full-resolution image.
            dataVal.iDataType = 4;
            dataVal.iDataNum = 1;
            dataVal.iData = 0;
            m_arrIFDInfo.Add(dataVal);
            
            dataVal = new stIFDData();
            dataVal.stTag = new stIFDTag();
            dataVal.stTag.iId = IFD_TAG[IFD_TAG_INDEX_IMGWIDTH].iId;
            dataVal.stTag.sTag = IFD_TAG[IFD_TAG_INDEX_IMGWIDTH].sTag;
            dataVal.iDataType = 4;
            dataVal.iDataNum = 1;
            dataVal.iData = iWidth;
            m_arrIFDInfo.Add(dataVal);

            dataVal = new stIFDData();
            dataVal.stTag = new stIFDTag();
            dataVal.stTag.iId = IFD_TAG[IFD_TAG_INDEX_IMGHEIGHT].iId;
            dataVal.stTag.sTag = IFD_TAG[IFD_TAG_INDEX_IMGHEIGHT].sTag;
            dataVal.iDataType = 4;
            dataVal.iDataNum = 1;
            dataVal.iData = iHeight;
            m_arrIFDInfo.Add(dataVal);

            dataVal = new stIFDData();
            dataVal.stTag = new stIFDTag();
            dataVal.stTag.iId = IFD_TAG[IFD_TAG_INDEX_BITSPERSAMPLE].iId;
            dataVal.stTag.sTag = IFD_TAG[IFD_TAG_INDEX_BITSPERSAMPLE].sTag;
            dataVal.iDataType = 3;
            dataVal.iDataNum = 1;
            // 32 bits per sample matches the four bytes per pixel that SetImgByteData writes.
            dataVal.iData = 32;
            m_arrIFDInfo.Add(dataVal);

            dataVal = new stIFDData();
            dataVal.stTag = new stIFDTag();
            dataVal.stTag.iId = IFD_TAG[IFD_TAG_INDEX_PHOTOMETRICINTERPRETATION].iId;
            dataVal.stTag.sTag = IFD_TAG[IFD_TAG_INDEX_PHOTOMETRICINTERPRETATION].sTag;
            dataVal.iDataType = 3;
            dataVal.iDataNum = 1;
            // PhotometricInterpretation 1 means grayscale with zero as black.
            dataVal.iData = 1;
            m_arrIFDInfo.Add(dataVal);

            dataVal = new stIFDData();
            dataVal.stTag = new stIFDTag();
            dataVal.stTag.iId = IFD_TAG[IFD_TAG_INDEX_OFFSET].iId;
            dataVal.stTag.sTag = IFD_TAG[IFD_TAG_INDEX_OFFSET].sTag;
            dataVal.iDataType = 4;
            dataVal.iDataNum = 1;
            dataVal.iData = iOffset;
            m_arrIFDInfo.Add(dataVal);

            dataVal = new stIFDData();
            dataVal.stTag = new stIFDTag();
            dataVal.stTag.iId = IFD_TAG[IFD_TAG_INDEX_ROWSPERSTRIP].iId;
            dataVal.stTag.sTag = IFD_TAG[IFD_TAG_INDEX_ROWSPERSTRIP].sTag;
            dataVal.iDataType = 4;
            dataVal.iDataNum = 1;
            // RowsPerStrip equals the height, so the whole image forms a single strip.
            dataVal.iData = iHeight;
            m_arrIFDInfo.Add(dataVal);

            dataVal = new stIFDData();
            dataVal.stTag = new stIFDTag();
            dataVal.stTag.iId = IFD_TAG[IFD_TAG_INDEX_STRIPBYTECOUNTS].iId;
            dataVal.stTag.sTag = IFD_TAG[IFD_TAG_INDEX_STRIPBYTECOUNTS].sTag;
            dataVal.iDataType = 4;
            dataVal.iDataNum = 1;
            // One strip of 4 bytes per pixel, e.g. 100×10 pixels give 4,000 bytes.
            dataVal.iData = iWidth * iHeight * 4;
            m_arrIFDInfo.Add(dataVal);

            dataVal = new stIFDData();
            dataVal.stTag = new stIFDTag();
            dataVal.stTag.iId = IFD_TAG[IFD_TAG_INDEX_IMAGEDESCRIPTION].iId;
            dataVal.stTag.sTag = IFD_TAG[IFD_TAG_INDEX_IMAGEDESCRIPTION].sTag;
            // This ASCII entry's count is the encoded byte length the caller passes in. Its value
            // is the file position 580, where SetImgByteData places the text, and sData carries
            // the text itself.
            dataVal.iDataType = 2;
            dataVal.iDataNum = iImgDescriptionLen;
            dataVal.iData = 580;
            dataVal.sData = sImgDescription;
            m_arrIFDInfo.Add(dataVal);
        }

        /// <summary>
        /// Builds a complete TIFF in memory: an 8-byte header, the directory at position 50, the
        /// description at position 580, and pixels from iOffset as 32-bit integers. The buffer
        /// holds iOffset plus 4 bytes per pixel. iOffset must therefore lie past the directory end
        /// (160 for nine entries) and past 580 plus the description length; otherwise pixels
        /// overwrite the text, and text reaching past the buffer throws.
        /// </summary>
        public byte[] SetImgByteData(int iWidth, int iHeight, int iOffset, string sImgDescription, double[][] dData)
        {
            byte[] byArr = new byte[iOffset + (iWidth * iHeight * 4)];
            int iCnt = 0;
            int iByteArrCnt = 0;
            byte[] byArrData = null;

            // The description length is counted in the same shift_jis encoding used to write its
            // bytes below, so the stored count matches the bytes written.
            SetIFDInfo(iWidth, iHeight, iOffset, sImgDescription, Encoding.GetEncoding("shift_jis").GetByteCount(sImgDescription));

            // "II" marks little-endian byte order.
            byArr[0] = 0x49; //II
            byArr[1] = 0x49; //II

            // 42 is the TIFF signature that follows the byte-order mark.
            byArrData = BitConverter.GetBytes((short)42);
            byArr[2] = byArrData[0];
            byArr[3] = byArrData[1];

            // iCnt is the directory position. It is first written into header bytes 4–7 as the
            // offset of the first directory, then serves as the write cursor while the directory
            // is laid out.
            iCnt = 50;
            byArrData = BitConverter.GetBytes(iCnt);
            iByteArrCnt = 4;
            for (int i = 0; i < byArrData.Length; i++)
            {
                byArr[iByteArrCnt++] = byArrData[i];
            }

            // The entry count comes first, then 12 bytes per entry: id (2), type (2), count (4)
            // and value (4). With nine entries the directory spans positions 50–159.
            byArrData = BitConverter.GetBytes((short)m_arrIFDInfo.Count);
            byArr[iCnt++] = byArrData[0];
            byArr[iCnt++] = byArrData[1];

            for (int i = 0; i < m_arrIFDInfo.Count; i++)
            {
                byArrData = BitConverter.GetBytes((short)m_arrIFDInfo[i].stTag.iId);
                byArr[iCnt++] = byArrData[0];
                byArr[iCnt++] = byArrData[1];
                byArrData = BitConverter.GetBytes((short)m_arrIFDInfo[i].iDataType);
                byArr[iCnt++] = byArrData[0];
                byArr[iCnt++] = byArrData[1];
                byArrData = BitConverter.GetBytes(m_arrIFDInfo[i].iDataNum);
                byArr[iCnt++] = byArrData[0];
                byArr[iCnt++] = byArrData[1];
                byArr[iCnt++] = byArrData[2];
                byArr[iCnt++] = byArrData[3];
                byArrData = BitConverter.GetBytes(m_arrIFDInfo[i].iData);
                byArr[iCnt++] = byArrData[0];
                byArr[iCnt++] = byArrData[1];
                byArr[iCnt++] = byArrData[2];
                byArr[iCnt++] = byArrData[3];

                // Only the description entry has text. Its bytes go at the position held in iData
                // (580), outside the directory, and iByteArrCnt is reused as the cursor for them.
                if (m_arrIFDInfo[i].sData != null)
                {
                    iByteArrCnt = m_arrIFDInfo[i].iData;
                    byArrData = Encoding.GetEncoding("shift_jis").GetBytes(m_arrIFDInfo[i].sData);
                    for (int j = 0; j < byArrData.Length; j++)
                    {
                        byArr[iByteArrCnt++] = byArrData[j];
                    }
                }
            }

            // Pixels are written row by row with x varying fastest, the layout GetPixelData reads.
            // Each value is truncated to Int32, so 12.7 becomes 12; dData must hold at least
            // iWidth columns of iHeight values.
            iByteArrCnt = iOffset;
            for (int y = 0; y < iHeight; y++)
            {
                for (int x = 0; x < iWidth; x++)
                {
                    byArrData = BitConverter.GetBytes((Int32)dData[x][y]);

                    for (int i = 0; i < byArrData.Length; i++)
                    {
                        byArr[iByteArrCnt++] = byArrData[i];
                    }
                }
            }

            return byArr;
        }
        /// <summary>
        /// A pixel's byte position is Offset + (y×Width + x)×DataByte: with Width 4, DataByte 4 and
        /// Offset 100, pixel (2,1) is at 100 + 6×4 = 124. Up to 8 bytes are copied into a fresh
        /// zeroed buffer and reversed for big-endian files, so a narrower pixel read as a wider
        /// type gets zero high bytes.
        /// </summary>
        private double GetPixelData(emDataType emType, int x, int y, byte[] byArr)
        {            
            double dVal = 0;
            Int64 offset = 0;
            byte[] by = new byte[8];
            int iLen = Math.Min(DataByte, by.Length);

            offset = ((long)y * Width * DataByte) + ((long)x * DataByte) + Offset;

            Array.Copy(byArr, offset, by, 0, iLen);
            if (ByteOrder == 1) { Array.Reverse(by, 0, iLen); }

            switch (emType)
            {
                case emDataType.Double:
                    dVal = BitConverter.ToDouble(by, 0);
                    break;
                case emDataType.Float: 
                    dVal = BitConverter.ToSingle(by, 0); 
                    break;
                case emDataType.Int: 
                    dVal = BitConverter.ToInt32(by, 0); 
                    break;
                case emDataType.Long: 
                    dVal = BitConverter.ToInt64(by, 0); 
                    break;
                case emDataType.Short: 
                    dVal = BitConverter.ToInt16(by, 0); 
                    break;
                case emDataType.UnsignedInt: 
                    dVal = BitConverter.ToUInt32(by, 0); 
                    break;
                case emDataType.UnsignedLong: 
                    dVal = BitConverter.ToUInt64(by, 0); 
                    break;
                case emDataType.UnsignedShort: 
                    dVal = BitConverter.ToUInt16(by, 0);
                    break;
                // None, and any type not listed above, is read as 32-bit signed.
                default:
                    dVal = BitConverter.ToInt32(by, 0);
                    break;
            }
            return dVal;
        }
        /// <summary>
        /// Maps the SampleFormat tag value: 1 gives unsigned, 2 signed and 3 floating point. Any
        /// other value gives None, which GetPixelData reads as 32-bit signed.
        /// </summary>
        private emDataType GetDataType(int iSampleFormat)
        {
            emDataType emReturn = emDataType.None;

            switch (iSampleFormat)
            {
                case 1: emReturn = emDataType.UnsignedInt; break;
                case 2: emReturn = emDataType.Int; break;
                case 3: emReturn = emDataType.Float; break;
            }
            return emReturn;
        }

        /// <summary>
        /// ファイルのバイトオーダー(Motorola)の値をBitConverterの読む順に並べ替える
        /// </summary>
        private byte[] ToByteOrder(byte[] by)
        {
            // The caller's array is reversed in place and the same array is returned, so each
            // caller passes a freshly built array.
            if (ByteOrder == 1)
            {
                Array.Reverse(by);
            }
            return by;
        }

        /// <summary>
        /// Reads the 8-byte header and the entries of the directory it points to into m_arrIFDInfo,
        /// which is cleared first. Running off the end of the bytes, or any failing entry, returns
        /// false with the reason in ErrMsg.
        /// </summary>
        private bool GetHeaderInfo(byte[] byArr)
        {
            bool bReturn = false;
            byte[] by = null;
            string s = "";
            int iVersion = 0;
            Int64 iOffset = 0;
            int iEntryCount = 0;
            
            ErrMsg = "";
            ErrTrace = "";

            try
            {
                by = new byte[] { byArr[0], byArr[1] };
                s = Encoding.ASCII.GetString(by);
                // Only "II" and "MM" are recognized. Any other mark leaves ByteOrder and BiteOrder
                // as they were, and parsing goes on.
                switch (s)
                {
                    case "II":
                        ByteOrder = 0;
                        BiteOrder = "Intel";
                        break;
                    case "MM":
                        ByteOrder = 1;
                        BiteOrder = "Motorola";
                        break;
                }

                by = new byte[] { byArr[2], byArr[3] };
                // The version is decoded with the byte order just chosen, because ToByteOrder
                // reads ByteOrder.
                iVersion = BitConverter.ToInt16(ToByteOrder(by), 0);
                s = iVersion.ToString();
                Version = s;

                m_arrIFDInfo.Clear();
                by = new byte[] { byArr[4], byArr[5], byArr[6], byArr[7] };
                // Bytes 4–7 hold the directory position, and the first two bytes there give the
                // entry count.
                iOffset = BitConverter.ToUInt32(ToByteOrder(by), 0);
                by = new byte[] { byArr[iOffset],byArr[iOffset+ 1]};
                iEntryCount = BitConverter.ToInt16(ToByteOrder(by), 0);

                // Entries follow the count in 12-byte steps. GetIFDInfo returns the next start
                // through iNextOffset, and one failing entry aborts the whole header.
                Int64 iCntPos = iOffset + 2;
                Int64 iNextOffset = 0;
                for (int i = 0; i < iEntryCount; i++)
                {
                    if (!GetIFDInfo(byArr, iCntPos, ref iNextOffset))
                    {
                        return bReturn;
                    }
                    iCntPos = iNextOffset;
                }
                bReturn = true;
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
                ErrTrace = ex.StackTrace;
            }            
            return bReturn;
        }

        /// <summary>
        /// Decodes one 12-byte entry at startPos, appends it to m_arrIFDInfo and sets nextPos to
        /// startPos + 12. Unknown ids are still appended, with a null name.
        /// </summary>
        private bool GetIFDInfo(byte[] byArr, Int64 startPos, ref Int64 nextPos)
        {
            bool bReturn = false;
            byte[] by = null;
            stIFDData dataVal = new stIFDData();
            bool bFound = false;
            int iTagId = 0;

            ErrMsg = "";
            ErrTrace = "";
           
            try
            {
                by = new byte[] { byArr[startPos], byArr[startPos + 1] };
                // The id is matched by a linear scan of IFD_TAG, and the first match wins.
                iTagId = BitConverter.ToUInt16(ToByteOrder(by), 0);
                dataVal.stTag = new stIFDTag();
                dataVal.stTag.iId = iTagId;

                for(int i = 0; i < IFD_TAG.Length; i++)
                {
                    if (iTagId == IFD_TAG[i].iId)
                    {
                        dataVal.stTag.sTag = IFD_TAG[i].sTag;
                        bFound = true;
                        break;
                    }
                }

                by = new byte[] { byArr[startPos + 2], byArr[startPos + 3] };
                dataVal.iDataType = BitConverter.ToInt16(ToByteOrder(by), 0);
                by = new byte[] { byArr[startPos + 4], byArr[startPos + 5], byArr[startPos + 6], byArr[startPos + 7] };
                dataVal.iDataNum = BitConverter.ToInt32(ToByteOrder(by), 0);
                by = new byte[] { byArr[startPos + 8], byArr[startPos + 9], byArr[startPos + 10], byArr[startPos + 11] };
                // For a big-endian SHORT with count 1, the value sits in the first two bytes of
                // the field. Prefixing those two bytes with zeros and reversing moves them into
                // the low half: bytes 01 02 become 0x0102 = 258. Little-endian files need no such
                // step, because the short already fills the low two bytes.
                if (ByteOrder == 1 && dataVal.iDataType == 3 && dataVal.iDataNum == 1)
                {
                    //SHORT値は値欄の先頭2バイトに入る
                    by = new byte[] { 0, 0, byArr[startPos + 8], byArr[startPos + 9] };
                }
                dataVal.iData = BitConverter.ToInt32(ToByteOrder(by), 0);


                // For a known ASCII entry, iData is taken as the file position of iDataNum bytes,
                // which are decoded as shift_jis into sData. A count or position past the end
                // throws, and the entry fails.
                if (bFound && dataVal.iDataType == 2)
                {
                    by = new byte[dataVal.iDataNum];
                    Array.Copy(byArr, dataVal.iData, by, 0, dataVal.iDataNum);
                    dataVal.sData = Encoding.GetEncoding("shift_jis").GetString(by);
                }

                m_arrIFDInfo.Add(dataVal);
                nextPos = startPos + 12;
                bReturn = true;
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
                ErrTrace = ex.StackTrace;
            }
            return bReturn;
        }
                       
        /// <summary>
        /// Adds another image into this one pixel by pixel. If this instance has no grid yet, it
        /// first takes size, offset, bytes per pixel and file list from cImgData and drops its own
        /// directory entries. Otherwise only cImgData's first file name is appended, so an empty
        /// file list there makes the call fail.
        /// </summary>
        public bool SumImgData(clsPilatusTif cImgData)
        {
            bool bReturn = false;
            
            ErrMsg = "";
            ErrTrace = "";
            try
            {
                if (isNullDataArr())
                {
                    createDataArr(cImgData.Width, cImgData.Height);
                    Height = cImgData.Height;
                    Width = cImgData.Width;
                    Size = cImgData.Size;
                    m_arrFileName = new List<string>(cImgData.m_arrFileName.ToArray());
                    Offset = cImgData.Offset;
                    DataByte = cImgData.DataByte;

                    // Clears the directory through the property's null branch.
                    IFDInfoDatas = null;

               }
                else
                {
                    m_arrFileName.Add(cImgData.m_arrFileName[0]);
                }

                // Rows run in parallel. Each task owns one row y and writes only the cells of that
                // row, so no two tasks write the same cell.
                Parallel.For(0, Height, (int y) =>
                {
                    for (int i = 0; i < Width; i++)
                    {
                        double dThis = getImgData(i, y);
                        double dAdd = cImgData.getImgData(i, y);
                        double dSum = dThis + dAdd;
                        setImgData(i, y, dSum);
                    }
                });

                // Max and min are recomputed from the summed grid.
                setDataMaxMin();                
                bReturn = true;
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
                ErrTrace = ex.StackTrace;
            }
            return bReturn;
        }

        /// <summary>
        /// Divides every pixel by iFileNum, the number of summed frames; a pixel summed to 30 over
        /// three frames becomes 10. With iFileNum 0, the double division gives infinity or NaN
        /// rather than an exception.
        /// </summary>
        public void AveImgData(int iFileNum)
        {         
            for (int i = 0; i < Width; i++)
            {
                for (int j = 0; j < Height; j++)
                {
                    double dThis = getImgData(i, j);
                    dThis = dThis / iFileNum;
                    setImgData(i, j, dThis);                    
                }
            }

            // Dividing DataMax and DataMin by the same positive count keeps them the extremes of
            // the scaled grid, so the grid need not be scanned again.
            DataMax = DataMax / iFileNum;
            DataMin = DataMin / iFileNum;
        }

    }
}
