/*
 * Reads fixed-size image files held entirely in a byte array. The array length picks one of three
 * square image sizes and the pixel data offset. The header class decodes fixed-offset fields
 * through a table of offset, length and kind. The pixel loop turns 16-bit words into doubles
 * stored as m_arrData[x][y]. SetHeaderInfo and SetImageFile read a file, hand its bytes to
 * SetImgData and add the path to the file-name list on success. SumImgData adds another loaded
 * image pixel by pixel, and the loading and summing methods report errors through ErrMsg, ErrTrace
 * and a false return instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace clsImgAggrPrj
{
    /// <summary>
    /// Holds the decoded header fields of one image. The properties have private setters, so in
    /// this class values are written only by SetHeaderData and copied by Clone.
    /// </summary>
    public class clsRaxisImgHeader : ICloneable
    {
        /// <summary>
        /// Builds a field-by-field copy. Sharing the strings is harmless because strings are
        /// immutable. The new object gets its own RAXIS_INDEX table from the field initializer
        /// rather than the source's. SumImgData uses this so the summed image holds a header object
        /// separate from the image it copied from.
        /// </summary>
        public clsRaxisImgHeader Clone()
        {
            clsRaxisImgHeader retObj = new clsRaxisImgHeader();
            retObj.Name = Name;
            retObj.Version = Version;
            retObj.Crnm = Crnm;
            retObj.Crsys = Crsys;
            retObj.m_dAlng = m_dAlng;
            retObj.m_dBlng = m_dBlng;
            retObj.m_dClng = m_dClng;
            retObj.m_dAlfa = m_dAlfa;
            retObj.m_dBeta = m_dBeta;
            retObj.m_dGamma = m_dGamma;
            retObj.Spgr = Spgr;
            retObj.m_dMosp = m_dMosp;
            retObj.m_sMemo = m_sMemo;
            retObj.m_sReserve = m_sReserve;
            retObj.Date = Date;
            retObj.Measurer = Measurer;
            retObj.Target = Target;
            retObj.m_dWaveLength = m_dWaveLength;
            retObj.m_sMcro = m_sMcro;
            retObj.m_dM2ta = m_dM2ta;
            retObj.m_sColm = m_sColm;
            retObj.m_sFilt = m_sFilt;
            retObj.m_dCamr = m_dCamr;
            retObj.m_dVltg = m_dVltg;
            retObj.m_dCrnt = m_dCrnt;
            retObj.m_sFocs = m_sFocs;
            retObj.m_sOptc = m_sOptc;
            retObj.m_iCshp = m_iCshp;
            retObj.m_dWvib = m_dWvib;
            retObj.m_sRes2 = m_sRes2;
            retObj.m_sMnax = m_sMnax;
            retObj.m_sBmax = m_sBmax;
            retObj.m_dPhi0 = m_dPhi0;
            retObj.m_dPhis = m_dPhis;
            retObj.m_dPhie = m_dPhie;
            retObj.m_lOscn = m_lOscn;
            retObj.m_dFext = m_dFext;
            retObj.m_dDrtx = m_dDrtx;
            retObj.m_dDrtz = m_dDrtz;
            retObj.m_dOmga = m_dOmga;
            retObj.m_dFkai = m_dFkai;
            retObj.m_dThta = m_dThta;
            retObj.m_dMu = m_dMu;
            retObj.m_sRes3 = m_sRes3;
            retObj.m_lXpxl = m_lXpxl;
            retObj.m_lZpxl = m_lZpxl;
            retObj.m_dXsiz = m_dXsiz;
            retObj.m_dZsiz = m_dZsiz;
            retObj.m_lRlng = m_lRlng;
            retObj.m_lRnum = m_lRnum;
            retObj.m_lIpst = m_lIpst;
            retObj.m_lIpnm = m_lIpnm;
            retObj.m_dRato = m_dRato;
            retObj.m_dFt_1 = m_dFt_1;
            retObj.m_dFt_2 = m_dFt_2;
            retObj.m_sHost = m_sHost;
            retObj.m_sIp = m_sIp;
            retObj.m_lDr_x = m_lDr_x;
            retObj.m_lDr_z = m_lDr_z;
            retObj.m_lDrxz = m_lDrxz;
            retObj.m_sRes4 = m_sRes4;
            retObj.m_sFile = m_sFile;
            retObj.m_iIext = m_iIext;
            retObj.m_iReso = m_iReso;
            retObj.m_iSave = m_iSave;
            retObj.m_lDint = m_lDint;
            retObj.m_iByte = m_iByte;
            retObj.m_sRes5 = m_sRes5;

            return retObj;
        }


        object ICloneable.Clone()
        {
            return this.Clone();    //Call Type Safe Clone
        }

        public string Name { get; private set; } = "";
        public string Version { get; private set; } = "";
        public string Crnm { get; private set; } = "";
        public string Crsys { get; private set; } = "";
        private double m_dAlng;
        private double m_dBlng;
        private double m_dClng;
        private double m_dAlfa;
        private double m_dBeta;
        private double m_dGamma;
        public string Spgr { get; private set; } = "";
        private double m_dMosp;
        private string m_sMemo;
        private string m_sReserve;
        public string Date { get; private set; } = "";
        public string Measurer { get; private set; } = "";
        public string Target { get; private set; } = "";
        private double m_dWaveLength;
        private string m_sMcro;
        private double m_dM2ta;
        private string m_sColm;
        private string m_sFilt;
        private double m_dCamr;
        private double m_dVltg;
        private double m_dCrnt;
        private string m_sFocs;
        private string m_sOptc;
        private int m_iCshp;
        private double m_dWvib;
        private string m_sRes2;
        private string m_sMnax;
        private string m_sBmax;
        private double m_dPhi0;
        private double m_dPhis;
        private double m_dPhie;
        private long m_lOscn;
        private double m_dFext;
        private double m_dDrtx;
        private double m_dDrtz;
        private double m_dOmga;
        private double m_dFkai;
        private double m_dThta;
        private double m_dMu;
        private string m_sRes3;
        private long m_lXpxl;
        private long m_lZpxl;
        private double m_dXsiz;
        private double m_dZsiz;
        private long m_lRlng;
        private long m_lRnum;
        private long m_lIpst;
        private long m_lIpnm;
        private double m_dRato;
        private double m_dFt_1;
        private double m_dFt_2;
        private string m_sHost;
        private string m_sIp;
        private long m_lDr_x;
        private long m_lDr_z;
        private long m_lDrxz;
        private string m_sRes4;
        private string m_sFile;
        private int m_iIext;
        private int m_iReso;
        private int m_iSave;
        private long m_lDint;
        private int m_iByte;
        private string m_sRes5;

        /// <summary>
        /// Each row is {byte offset, byte length, kind}. Kind 0 is ASCII text, kind 1 a 32-bit
        /// float, and kinds 2 and 3 a 32-bit integer, with kind 3 going into long fields.
        /// SetHeaderData picks the target field by the offset, so each offset must be unique and
        /// have a matching case label, or its bytes are read and then dropped. The last row ends at
        /// 1036 + 956 = 1992, so the input array must hold at least 1992 bytes.
        /// </summary>
        public int[][] RAXIS_INDEX = new int[][] { 
            new[] { 0,      10, 0 },
            new[] { 10,     10, 0 },
            new[] { 20,     20, 0 },
            new[] { 40,     12, 0 },
            new[] { 52,     4,  1 },
            new[] { 56,     4,  1 },
            new[] { 60,     4,  1 },
            new[] { 64,     4,  1 },
            new[] { 68,     4,  1 },
            new[] { 72,     4,  1 },
            new[] { 76,     12, 0 },
            new[] { 88,     4,  1 },
            new[] { 92,     80, 0 },
            new[] { 172,    84, 0 },
            new[] { 256,    12, 0 },
            new[] { 268,    20, 0 },
            new[] { 288,    4,  0 },
            new[] { 292,    4,  1 },
            new[] { 296,    20, 0 },
            new[] { 316,    4,  1 },
            new[] { 320,    20, 0 },
            new[] { 340,    4,  0 },
            new[] { 344,    4,  1 },
            new[] { 348,    4,  1 },
            new[] { 352,    4,  1 },
            new[] { 356,    12, 0 },
            new[] { 368,    80, 0 },
            new[] { 448,    4,  2 },
            new[] { 452,    4,  1 },
            new[] { 456,    56, 0 },
            new[] { 512,    4,  0 },
            new[] { 516,    4,  0 },
            new[] { 520,    4,  1 },
            new[] { 524,    4,  1 },
            new[] { 528,    4,  1 },
            new[] { 532,    4,  3 },
            new[] { 536,    4,  1 },
            new[] { 540,    4,  1 },
            new[] { 544,    4,  1 },
            new[] { 548,    4,  1 },
            new[] { 552,    4,  1 },
            new[] { 556,    4,  1 },
            new[] { 560,    4,  1 },
            new[] { 564,    180, 0 },
            new[] { 744,    4,  3 },
            new[] { 748,    4,  3 },
            new[] { 752,    4,  1 },
            new[] { 756,    4,  1 },
            new[] { 760,    4,  3 },
            new[] { 764,    4,  3 },
            new[] { 768,    4,  3 },
            new[] { 772,    4,  3 },
            new[] { 776,    4,  1 },
            new[] { 780,    4,  1 },
            new[] { 784,    4,  1 },
            new[] { 788,    10,  0 },
            new[] { 798,    10,  0 },
            new[] { 808,    4,  3 },
            new[] { 812,    4,  3 },
            new[] { 816,    4,  3 },
            new[] { 820,    180,  0 },
            new[] { 1000,   16,  0 },
            new[] { 1016,   4,  2 },
            new[] { 1020,   4,  2 },
            new[] { 1024,   4,  2 },
            new[] { 1028,   4,  3 },
            new[] { 1032,   4,  2 },
            new[] { 1036,   956,  0 },
        };

        /// <summary>
        /// Walks the table in order, copies each field's bytes into a buffer of that field's
        /// length, and converts the buffer according to the field's kind. byteOrder affects only
        /// numeric kinds; text is always copied as stored. An array shorter than the table throws
        /// IndexOutOfRangeException partway through, and the fields already processed keep their
        /// new values.
        /// </summary>
        public void SetHeaderData(byte[] byArr, int byteOrder)
        {
            for (int i = 0; i < RAXIS_INDEX.Length; i++)
            {
                byte[] byByteOrder = new byte[RAXIS_INDEX[i][1]];
                int iPos = 0;
                int iStep = 1;
                // For numeric fields with byteOrder 0, the buffer is filled from its last slot
                // backwards, which reverses the bytes before BitConverter reads them in the
                // machine's own order. Any other byteOrder keeps the stored order. Example: stored
                // bytes 01 02 03 04 at offset 532 land in the buffer as 04 03 02 01.
                if (RAXIS_INDEX[i][2] > 0)
                {
                    if (byteOrder == 0)
                    {
                        iPos = RAXIS_INDEX[i][1] - 1;
                        iStep = -1;
                    }
                    else
                    {
                        iPos = 0;
                        iStep = 1;
                    }
                }
                for (int j = 0; j < RAXIS_INDEX[i][1]; j++)
                {
                    byByteOrder[iPos] = byArr[RAXIS_INDEX[i][0] + j];
                    iPos += iStep;
                }
                // The offset, not the row index, selects the field. Reordering table rows is
                // harmless, but changing an offset needs the same change in its case label.
                switch (RAXIS_INDEX[i][0])
                {
                    case 0:
                        // Name and m_sMcro keep any CR and LF characters, unlike the text fields
                        // passed through GetStrOmitCRLF. No text field is trimmed, so padding
                        // stays in every string.
                        Name = Encoding.ASCII.GetString(byByteOrder);
                        break;
                    case 10:
                        Version = GetStrOmitCRLF(Encoding.ASCII.GetString(byByteOrder), " ");
                        break;
                    case 20:
                        Crnm = GetStrOmitCRLF(Encoding.ASCII.GetString(byByteOrder), " ");
                        break;
                    case 40:
                        Crsys = GetStrOmitCRLF(Encoding.ASCII.GetString(byByteOrder), " ");
                        break;
                    case 52:
                        m_dAlng = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 56:
                        m_dBlng = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 60:
                        m_dClng = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 64:
                        m_dAlfa = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 68:
                        m_dBeta = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 72:
                        m_dGamma = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 76:
                        Spgr = GetStrOmitCRLF(Encoding.ASCII.GetString(byByteOrder), " ");
                        break;
                    case 88:
                        m_dMosp = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 92:
                        m_sMemo = GetStrOmitCRLF(Encoding.ASCII.GetString(byByteOrder), " ");
                        break;
                    case 172:
                        m_sReserve = GetStrOmitCRLF(Encoding.ASCII.GetString(byByteOrder), " ");
                        break;
                    case 256:
                        Date = GetStrOmitCRLF(Encoding.ASCII.GetString(byByteOrder), " ");
                        break;
                    case 268:
                        Measurer = GetStrOmitCRLF(Encoding.ASCII.GetString(byByteOrder), " ");
                        break;
                    case 288:
                        Target = GetStrOmitCRLF(Encoding.ASCII.GetString(byByteOrder), " ");
                        break;
                    case 292:
                        m_dWaveLength = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 296:
                        m_sMcro = Encoding.ASCII.GetString(byByteOrder);
                        break;
                    case 316:
                        m_dM2ta = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 320:
                        m_sColm = GetStrOmitCRLF(Encoding.ASCII.GetString(byByteOrder), " ");
                        break;
                    case 340:
                        m_sFilt = GetStrOmitCRLF(Encoding.ASCII.GetString(byByteOrder), " ");
                        break;
                    case 344:
                        m_dCamr = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 348:
                        m_dVltg = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 352:
                        m_dCrnt = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 356:
                        m_sFocs = GetStrOmitCRLF(Encoding.ASCII.GetString(byByteOrder), " ");
                        break;
                    case 368:
                        m_sOptc = GetStrOmitCRLF(Encoding.ASCII.GetString(byByteOrder), " ");
                        break;
                    case 448:
                        m_iCshp = BitConverter.ToInt32(byByteOrder, 0);
                        break;
                    case 452:
                        m_dWvib = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 456:
                        m_sRes2 = GetStrOmitCRLF(Encoding.ASCII.GetString(byByteOrder), " ");
                        break;
                    case 512:
                        m_sMnax = GetStrOmitCRLF(Encoding.ASCII.GetString(byByteOrder), " ");
                        break;
                    case 516:
                        m_sBmax = GetStrOmitCRLF(Encoding.ASCII.GetString(byByteOrder), " ");
                        break;
                    case 520:
                        m_dPhi0 = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 524:
                        m_dPhis = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 528:
                        m_dPhie = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 532:
                        // Kind 3 values are read as Int32 and widened into long fields, so they
                        // never leave the Int32 range despite the wider type.
                        m_lOscn = BitConverter.ToInt32(byByteOrder, 0);
                        break;
                    case 536:
                        m_dFext = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 540:
                        m_dDrtx = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 544:
                        m_dDrtz = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 548:
                        m_dOmga = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 552:
                        m_dFkai = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 556:
                        m_dThta = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 560:
                        m_dMu = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 564:
                        m_sRes3 = GetStrOmitCRLF(Encoding.ASCII.GetString(byByteOrder), " ");
                        break;
                    case 744:
                        m_lXpxl = BitConverter.ToInt32(byByteOrder, 0);
                        break;
                    case 748:
                        m_lZpxl = BitConverter.ToInt32(byByteOrder, 0);
                        break;
                    case 752:
                        m_dXsiz = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 756:
                        m_dZsiz = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 760:
                        m_lRlng = BitConverter.ToInt32(byByteOrder, 0);
                        break;
                    case 764:
                        m_lRnum = BitConverter.ToInt32(byByteOrder, 0);
                        break;
                    case 768:
                        m_lIpst = BitConverter.ToInt32(byByteOrder, 0);
                        break;
                    case 772:
                        m_lIpnm = BitConverter.ToInt32(byByteOrder, 0);
                        break;
                    case 776:
                        m_dRato = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 780:
                        m_dFt_1 = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 784:
                        m_dFt_2 = BitConverter.ToSingle(byByteOrder, 0);
                        break;
                    case 788:
                        m_sHost = GetStrOmitCRLF(Encoding.ASCII.GetString(byByteOrder), " ");
                        break;
                    case 798:
                        m_sIp = GetStrOmitCRLF(Encoding.ASCII.GetString(byByteOrder), " ");
                        break;
                    case 808:
                        m_lDr_x = BitConverter.ToInt32(byByteOrder, 0);
                        break;
                    case 812:
                        m_lDr_z = BitConverter.ToInt32(byByteOrder, 0);
                        break;
                    case 816:
                        m_lDrxz = BitConverter.ToInt32(byByteOrder, 0);
                        break;
                    case 820:
                        m_sRes4 = GetStrOmitCRLF(Encoding.ASCII.GetString(byByteOrder), " ");
                        break;
                    case 1000:
                        m_sFile = GetStrOmitCRLF(Encoding.ASCII.GetString(byByteOrder), " ");
                        break;
                    case 1016:
                        m_iIext = BitConverter.ToInt32(byByteOrder, 0);
                        break;
                    case 1020:
                        m_iReso = BitConverter.ToInt32(byByteOrder, 0);
                        break;
                    case 1024:
                        m_iSave = BitConverter.ToInt32(byByteOrder, 0);
                        break;
                    case 1028:
                        m_lDint = BitConverter.ToInt32(byByteOrder, 0);
                        break;
                    case 1032:
                        m_iByte = BitConverter.ToInt32(byByteOrder, 0);
                        break;
                    case 1036:
                        m_sRes5 = GetStrOmitCRLF(Encoding.ASCII.GetString(byByteOrder), " ");
                        break;
                }
            }
        }
        /// <summary>
        /// CRLF pairs are replaced first so that a pair becomes one replacement rather than two,
        /// and lone CR and LF are replaced afterwards. Example: "AB\r\nC\nD" with " " gives "AB C
        /// D", one character shorter than the input.
        /// </summary>
        private string GetStrOmitCRLF(string str, string sReplace)
        {
            string retStr = str.Replace("\r\n", sReplace).Replace("\r", sReplace).Replace("\n", sReplace);
            return retStr;
        }
    }

    /// <summary>
    /// An image whose file length selects the pixel layout. m_cHeaderData holds the parsed header,
    /// and SumImgData can replace it with a clone.
    /// </summary>
    public class clsRaxisImg : clsImgData
    {
        private int m_iByteOrder = 0; //0 Little endian //1 Big Endian
        public clsRaxisImgHeader m_cHeaderData = new clsRaxisImgHeader();
        /// <summary>
        /// Rows are {width, height, expected total length, pixel data offset}. The length is
        /// width*height*2 pixel bytes plus the header area: for example, 1500*1500*2 + 3000 =
        /// 4,503,000 bytes, with pixels starting at byte 3000. SetImgData compares the array length
        /// against the third column for an exact match.
        /// </summary>
        public int[,] IMG_SIZE = new int[,] { { 1500, 1500, 1500 * 1500 * 2 + 3000, 3000 }, { 3000, 3000, 3000 * 3000 * 2 + 6000, 6000 }, { 6000, 6000, 6000 * 6000 * 2 + 12000, 12000 } };
        public string[] IMG_EXTENSION = new[] { ".osc", ".stl" };
        public clsRaxisImg()
        {

        }
        /// <summary>
        /// Works like SetImageFile but passes bOnlyHeader true, so sizes and header are read while
        /// pixel data is left untouched. The path is still appended on success, so both kinds of
        /// load share m_arrFileName.
        /// </summary>
        public bool SetHeaderInfo(string sFile)
        {
            bool bRet = false;

            string sRetErr = "";
            ErrMsg = "";
            ErrTrace = "";
            try
            {
                byte[] byAllStream = readAllByte(sFile);
                if (SetImgData(byAllStream, true, ref sRetErr))
                {
                    m_arrFileName.Add(sFile);
                    bRet = true;
                }
                else
                {
                    // sRetErr carries the message, a CRLF and the stack trace from SetImgData.
                    // ErrMsg therefore ends up holding both, replacing the bare message that
                    // SetImgData stored.
                    ErrMsg = sRetErr;
                }
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
                ErrTrace = ex.StackTrace;
            }
            return bRet;
        }


        /// <summary>
        /// Loads header and pixels. On success the path is appended to m_arrFileName. On any
        /// failure the method returns false with ErrMsg set and the list unchanged.
        /// </summary>
        public bool SetImageFile(string sFile)
        {
            bool bRet = false;
            string sRetErr = "";
            ErrMsg = "";
            ErrTrace = "";
            try
            {
                byte[] byAllStream = readAllByte(sFile);
                if (SetImgData(byAllStream, false, ref sRetErr))
                {
                    m_arrFileName.Add(sFile);
                    bRet = true;
                }
                else
                {
                    ErrMsg = sRetErr;
                }
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
                ErrTrace = ex.StackTrace;
            }
            return bRet;
        }

        /// <summary>
        /// Steps run in a fixed order: size lookup, header parse, Size and DataByte, then pixels
        /// and extremes when bOnlyHeader is false. Later steps depend on the values the earlier
        /// ones set.
        /// </summary>
        public bool SetImgData(byte[] byArr, bool bOnlyHeader, ref string retErr)
        {
            bool bRet = false;
            retErr = "";
            long lOffset = 0;
            ErrMsg = "";
            ErrTrace = "";
            try
            {
                // If no row's length equals the array length, Width, Height and Offset keep
                // whatever values they held before, and every later step uses those values.
                for (int i = 0; i < IMG_SIZE.GetLength(0); i++)
                {
                    if (byArr.Length == IMG_SIZE[i, 2])
                    {
                        Width = IMG_SIZE[i, 0];
                        Height = IMG_SIZE[i, 1];
                        Offset = IMG_SIZE[i, 3];
                        break;
                    }
                }
                // The header is parsed with the same byte order flag that the pixel loop uses.
                m_cHeaderData.SetHeaderData(byArr, m_iByteOrder);

                Size = (ulong)byArr.LongLength;
                // DataByte is the number of bytes per pixel in the data area. Example: (4,503,000
                // - 3000) / (1500*1500) = 2. Each pixel read below takes only two bytes, but
                // DataByte sets the stride from one pixel to the next.
                DataByte = (int)(((long)Size - Offset) / (Width * Height));

                if (bOnlyHeader == false)
                {
                    // The array is created only when none exists; otherwise existing cells are
                    // overwritten in place. A cell whose decoded value fails
                    // checkDoubleValueEnable keeps its previous content.
                    if (isNullDataArr())
                    {
                        m_arrData = new double[Width][];
                        for (int x = 0; x < Width; x++)
                        {
                            m_arrData[x] = new double[Height];
                        }
                    }

                    for (int x = 0; x < Width; x++)
                    {
                        for (int y = 0; y < Height; y++)
                        {
                            // Pixels are laid out row by row, so (x, y) sits at y*Width*DataByte +
                            // x*DataByte + Offset. Example: x = 2, y = 1 in a 1500-wide, 2-byte
                            // image gives 3000 + 4 + 3000 = 6004.
                            lOffset = (long)y * Width * DataByte + (long)x * DataByte + Offset;
                            byte[] arrSetData = null;
                            double dData = 0;
                            if (m_iByteOrder == 0)
                            {   //Little Endian

                                // With byte order 0, the two bytes are swapped before
                                // BitConverter.ToInt16, matching the header's reversal of numeric
                                // fields.
                                arrSetData = new byte[] { byArr[lOffset + 1], byArr[lOffset + 0] };

                            }
                            else
                            {   //Big Endian
                                arrSetData = new byte[] { byArr[lOffset + 0], byArr[lOffset + 1] };
                            }
                            dData = GetDataValue(arrSetData);
                            if (clsCommonUtil.checkDoubleValueEnable(dData) == true)
                            {
                                m_arrData[x][y] = dData;
                            }
                        }
                    }

                    int i = 0;
                    double[] arrLineMax = new double[Width];

                    try
                    {
                        i = 0;
                        for (; i < Width; ++i)
                        {
                            arrLineMax[i] = m_arrData[i].Max();
                        }
                        // DataMax is the largest of the column maxima, so zeros and negative
                        // values take part here.
                        DataMax = arrLineMax.Max();

                        arrLineMax = new double[Width];
                        i = 0;
                        for (; i < Width; ++i)
                        {
                            double dData = 0;
                            // Only values above zero count toward the minimum. A column with none
                            // contributes 0, which the final query skips.
                            if ((from n in m_arrData[i] where n > 0.0 select n).Count() > 0)
                                dData = (from n in m_arrData[i] where n > 0.0 select n).Min();
                            arrLineMax[i] = dData;
                        }
                        // If no value anywhere is positive, Min on the empty sequence throws
                        // InvalidOperationException, and the empty catch absorbs it. In that case
                        // DataMin keeps its earlier value, DataMax is already set, and the load
                        // still returns true.
                        DataMin = (from n in arrLineMax where n > 0.0 select n).Min();
                    }
                    catch (Exception)
                    {

                    }
                }
                bRet = true;

            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
                ErrTrace = ex.StackTrace;

                retErr = ErrMsg + "\r\n" + ErrTrace;
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Decodes one 16-bit word. Non-negative values (0 to 32767) are used as is. When the top
        /// bit is set, the lower 15 bits are multiplied by 32. Example: 0x8010 reads as Int16
        /// -32752; -32752 &amp; 0x7fff = 16, and 16 &lt;&lt; 5 = 512. The largest result is 32767 *
        /// 32 = 1,048,544.
        /// </summary>
        private long GetDataValue(byte[] data)
        {
            long lValue = 0;
            Int16 i16Value = BitConverter.ToInt16(data, 0);

            if (i16Value < 0)
            {
                lValue = i16Value & 0x7fff;
                lValue <<= 5;
            }
            else
            {
                lValue = i16Value;
            }

            return lValue;
        }
        /// <summary>
        /// Adds cImgData into this image cell by cell. If this image has no data yet, it first
        /// takes its sizes, file names, offset, byte width and a cloned header from cImgData. Later
        /// calls keep this image's own dimensions and file list. The loop runs over this image's
        /// Width and Height.
        /// </summary>
        public bool SumImgData(clsRaxisImg cImgData)
        {
            bool bRet = false;
            ErrMsg = "";
            ErrTrace = "";
            try
            {
                if (isNullDataArr() == true)
                {
                    createDataArr(cImgData.Width, cImgData.Height);
                    Height = cImgData.Height;
                    Width = cImgData.Width;
                    Size = cImgData.Size;
                    // The file list is copied into a new List, so adding names to either image
                    // afterwards does not change the other.
                    m_arrFileName = new List<string>(cImgData.m_arrFileName.ToArray());
                    Offset = cImgData.Offset;
                    DataByte = cImgData.DataByte;
                    m_cHeaderData = cImgData.m_cHeaderData.Clone();
                }
                // Each y is handled by one iteration, so parallel iterations work on different
                // rows. Exceptions from iterations surface as an AggregateException, which the
                // catch below records.
                Parallel.For(0, Height, y =>
                    {
                        for (int x = 0; x < Width; x++)
                        {
                            double dThis = getImgData(x, y);
                            double dAdd = cImgData.getImgData(x, y);
                            double dSum = dThis + dAdd;
                            setImgData(x, y, dSum);
                        }
                    });

                // Extremes are recomputed only once, because Parallel.For returns after all rows
                // have been summed.
                setDataMaxMin();
                bRet = true;
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
                ErrTrace = ex.StackTrace;
            }
            return bRet;
        }
    }
}
