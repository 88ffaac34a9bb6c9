/*
 * Holds one image as a jagged array of doubles indexed m_arrData[x][y], along with its Width and
 * Height, the files it was built from, its extreme values and the text of the last error. Width
 * and Height are plain settable properties and are not tied to the array. Whoever allocates
 * through InitData or createDataArr, or assigns arrData, must keep them matching the array's
 * shape. Pixel arithmetic (adding, averaging, dark subtraction) changes the array in place. On
 * failure these methods return false and keep the exception's message and stack trace in ErrMsg
 * and ErrTrace. addImgData and aveImgData refresh DataMax and DataMin through setDataMaxMin;
 * adjustStdData does not.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace clsImgAggrPrj
{
    public class clsImgData : IDisposable
    {
        /// <summary>
        /// Paths of the files that make up this image. Aggregation appends to it, and
        /// adjustPixelData uses a dark image's entry count as the number of frames summed into that
        /// image.
        /// </summary>
        protected List<string> m_arrFileName = new List<string>();
        /// <summary>
        /// Width outer arrays of Height values each. It stays null until an allocating member or a
        /// loader fills it.
        /// </summary>
        protected double[][] m_arrData;
        public emDataType DataType { get; protected set; } = emDataType.None;
        public emDataType ShowType { get; protected set; } = emDataType.None;
        /// <summary>
        /// Builds a new array on each read, so changing the returned array does not change the
        /// list.
        /// </summary>
        public string[] FileList { get { return m_arrFileName.ToArray(); } }          
        public string ErrMsg { get; protected set; } = "";
        public string ErrTrace { get; protected set; } = "";
        /// <summary>
        /// The first entry. Reading it while the list is empty throws ArgumentOutOfRangeException
        /// from the list indexer.
        /// </summary>
        public string FileName { get { return m_arrFileName[0]; } }
        public int Width { get; set; }
        public int Height { get; set; }
        public ulong Size { get; set; }
        /// <summary>
        /// Largest pixel value from the last max/min pass. DataMin holds the smallest strictly
        /// positive value, or 0 when no pixel is positive.
        /// </summary>
        public double DataMax { get; protected set; }
        public double DataMin { get; protected set; }
        public double[][] arrData
        {
            get
            {
                return m_arrData;
            }
            set
            {
                // Copies value into fresh rows instead of keeping the caller's reference. It reads
                // only the first Width rows and the first Height entries of each, so Width and
                // Height must be set first; a shorter source makes Array.Copy throw.
                m_arrData = new double[Width][];

                for (int i = 0; i < Width; i++)
                {
                    m_arrData[i] = new double[Height];
                    Array.Copy(value[i], m_arrData[i], Height);
                }
            }
        }

        public bool isNullDataArr()
        {
            // True before any allocation and after Dispose has cleared the array. SumImgData uses
            // this to detect its first frame.
            bool bRet = false;

            if (m_arrData == null)
            {
                bRet = true;
            }

            return bRet;
        }

        public long Offset { get; protected set; }
        public int DataByte { get; protected set; }
        public int FileCount { get { return m_arrFileName.Count; } }

        protected const long IMG_DEAD_VAL = -999;

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// コンストラクタ
        /// </summary>
        //---------------------------------------------------------------------------------------------
        public clsImgData(){ }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// デストラクタ
        /// </summary>
        //---------------------------------------------------------------------------------------------
        public void Dispose()
        {
            // Drops only the reference to the pixel array so it can be collected; the file list
            // and the size properties are kept.
            m_arrData = null;
        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// クローン生成
        /// </summary>
        /// <returns></returns>
        //---------------------------------------------------------------------------------------------
        public clsImgData Clone()
        {
            // Copies every scalar property and the file list, then allocates new rows for the
            // pixels, so the clone can be changed without touching this image. The source array
            // must hold Width rows of at least Height values; with a null array and a positive
            // Width the copy loop throws.
            clsImgData CloneData = new clsImgData();
            CloneData.m_arrFileName = new List<string>(m_arrFileName.ToArray());
            CloneData.Width = this.Width;
            CloneData.Height = this.Height;
            CloneData.Size = this.Size;
            CloneData.DataMax = this.DataMax;
            CloneData.DataMin = this.DataMin;
            CloneData.ErrMsg = this.ErrMsg;
            CloneData.ErrTrace = this.ErrTrace;
            CloneData.Offset = this.Offset;
            CloneData.DataByte = this.DataByte;
            CloneData.DataType = this.DataType;
            CloneData.ShowType = this.ShowType;
            //配列のディープコピー
            CloneData.m_arrData = new double[Width][];
            for (int x = 0; x < Width; x++)
            {
                CloneData.m_arrData[x] = new double[Height];
                Array.Copy(this.m_arrData[x], CloneData.m_arrData[x], Height);
            }

            return CloneData;
        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// ヘッダー以外のデータ情報をクリア（指定サイズの配列を作成）
        /// </summary>
        //---------------------------------------------------------------------------------------------
        public void InitData()
        {
            // Non-positive sizes leave the existing array in place instead of allocating an empty
            // one. New rows are zero-filled by the runtime.
            if(Width > 0 && Height > 0)
            {
                m_arrData = new double[Width][];
                for (int i = 0; i < Width; i++)
                {
                    m_arrData[i] = new double[Height];
                }
            }
        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// イメージデータ取得
        /// </summary>
        //---------------------------------------------------------------------------------------------
        public double getImgData(int x, int y)
        {
            double ret = 0;
            // Coordinates outside the image read as 0 instead of throwing. This lets SumImgData
            // and adjustPixelData combine images of different sizes, with the missing area
            // contributing nothing.
            if (x >= 0 && x < Width && y >= 0 && y < Height)
            {
                ret = m_arrData[x][y];
            }

            return ret;
        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// イメージデータ設定
        /// </summary>
        //---------------------------------------------------------------------------------------------
        public void setImgData(int x, int y, double value)
        {
            // Writes outside the image are dropped without recording an error.
            if (x >= 0 && x < Width && y >= 0 && y < Height)
            {
                m_arrData[x][y] = value;
            }
        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// データ配列作成
        /// </summary>
        //---------------------------------------------------------------------------------------------
        public void createDataArr(int width, int height)
        {
            // Allocates zeroed rows of the given size but leaves Width and Height unchanged;
            // SumImgData sets them right after calling this.
            m_arrData = new double[width][];
            for(int i = 0; i < width; i++)
            {
                m_arrData[i] = new double[height];
            }
        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// アグリゲート済みファイル群を設定
        /// </summary>
        //---------------------------------------------------------------------------------------------
        public void setFiles(string[] arrFiles)
        {
            m_arrFileName.Clear();
            // The new list is built from a copy of arrFiles, so later changes to the caller's
            // array do not reach this image.
            m_arrFileName = new List<string>(arrFiles);
        }

        public void addFile(string sFile)
        {
            m_arrFileName.Add(sFile);
        }
        public void clearFile()
        {
            m_arrFileName.Clear();
        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// ファイルをbyte[]型で読み込み、返す
        /// </summary>
        //---------------------------------------------------------------------------------------------
        protected byte[] readAllByte(string sFile)
        {
           // Loads the whole file into memory. File errors propagate as exceptions to the caller's
           // catch block.
           return File.ReadAllBytes(sFile);
        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// 基準イメージの調整
        /// </summary>
        //---------------------------------------------------------------------------------------------
        private void adjustPixelData(clsImgData cDark, int x, int y, double dFactor)
        {
            // Dividing the dark pixel by cDark.FileCount turns a sum over that many files into a
            // per-file mean. Example: a dark pixel of 300 from 3 files gives 100, so a pixel of
            // 250 with dFactor 2 becomes (250 - 100) / 2 = 75. With cDark null only the division
            // is done. A dark image with no files, or a dFactor of 0, divides by zero in double
            // arithmetic and gives infinity or NaN rather than an exception.
            double dDarkAve = 0;

            if (cDark != null)
            {
                dDarkAve = cDark.getImgData(x, y);
                dDarkAve = dDarkAve / cDark.FileCount;
            }

            double dVal = getImgData(x, y);

            dVal = (dVal - dDarkAve) / dFactor;   //+- factorに応じて、Dark用を引いたり、Std用を引いたり。

            // The result replaces the pixel, so applying the adjustment twice changes the pixel
            // twice.
            setImgData(x, y, dVal);
        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// 基準イメージの調整
        /// </summary>
        //---------------------------------------------------------------------------------------------
        private void adjustRowData(clsImgData cDark, int iIdxY, double dFactor)
        {
            int x = 0;

            try
            {
                // Walks row iIdxY across every column. Any exception is rethrown unchanged so that
                // adjustStdData records it.
                for (x = 0; x < Width; x++)
                {
                    //設定は、headerの値に関わらず、Width、Heightの順を厳守。多分呼び元がやってくれてるので、X、Yで問題ないと思うが。。。
                    adjustPixelData(cDark, x, iIdxY, dFactor);
                    
                }
            }
            catch (Exception)
            {
                //呼び元(adjustStdData)でエラーとする
                throw;
            }
        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// 基準イメージの調整
        /// </summary>
        //---------------------------------------------------------------------------------------------
        public bool adjustStdData(clsImgData cDark, double dFactor)
        {
            bool bRet = false;

            // Errors from an earlier call are cleared, so a true result always leaves ErrMsg
            // empty.
            ErrMsg = "";
            ErrTrace = "";

            int y = 0;
            try
            {
                //画像が縦長の場合、２重ループ回しても、ループとして遅いから。
                for (y = 0; y < Height; y++)
                {
                    adjustRowData(cDark, y, dFactor);
                }

                bRet = true;
            }
            catch (Exception e)
            {
                // Rows finished before the failure stay adjusted and nothing is rolled back.
                // DataMax and DataMin are not recomputed in either case.
                ErrMsg = e.Message;
                ErrTrace = e.StackTrace;
            }

            return bRet;
        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// データ数値 最大・最小値を設定
        /// </summary>
        //---------------------------------------------------------------------------------------------
        protected bool setDataMaxMin()
        {
            bool bRet = false;

            try
            {
                int i = 0;
                // Reduces each column to its maximum, then takes the maximum of those values. With
                // Width or Height 0, Max on an empty sequence throws InvalidOperationException,
                // which the catch turns into false with ErrMsg set.
                double[] dWorkTmp = new double[Width];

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

                    // Zeros and negative values are left out of the minimum. A column with no
                    // positive value contributes 0, which the final filter then drops. Example:
                    // columns {0, 5, 3} and {0, 0} give 3 and 0, so DataMin is 3.
                    if (m_arrData[i].Where(n => n > 0).Count() > 0)
                    {
                        dWkVal = m_arrData[i].Where(n => n > 0).Min();
                    }

                    dWorkTmp[i] = dWkVal;
                }

                // DefaultIfEmpty makes an image with no positive pixel give DataMin = 0 instead of
                // throwing.
                DataMin = dWorkTmp.Where(n => n > 0).DefaultIfEmpty().Min();

                bRet = true;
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
        /// 画像の足し算
        /// </summary>
        /// <param name="cAdd"></param>
        //---------------------------------------------------------------------------------------------
        public bool addImgData(clsImgData cAdd)
        {
            bool bRet = false;

            try
            {
                // File names are appended before the pixels are added, so a failure during the
                // addition leaves the list already extended.
                m_arrFileName.AddRange(cAdd.m_arrFileName);

                // Each iteration owns one column x, so no two threads write the same row array.
                // cAdd must have at least Width columns of Height values. A smaller image throws
                // an out-of-range exception, which Parallel.For surfaces as an AggregateException.
                Parallel.For(0, Width, x =>
                {
                    for (int y = 0; y < Height; y++)
                    {
                        m_arrData[x][y] += cAdd.m_arrData[x][y];
                    }
                });

                // The return value reflects the max/min pass, so the sum itself can be complete
                // even when this reports false.
                bRet = setDataMaxMin();
            }
            catch(Exception e)
            {
                ErrMsg = e.Message;
                ErrTrace = e.StackTrace;
                bRet = false;
            }

            return bRet;
        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// 画像を足して2で割る
        /// </summary>
        /// <param name="cAve"></param>
        //---------------------------------------------------------------------------------------------
        public bool aveImgData(clsImgData cAve)
        {
            bool bRet = false;

            //画像の足し算をして
            if (addImgData(cAve))
            {
                //2で割る
                try
                {
                    // Halves the running total in place. Example: a pixel of 10 plus 30 from cAve
                    // gives 40, which is stored as 20. If addImgData fails, nothing is halved and
                    // its error text stays in ErrMsg.
                    Parallel.For(0, Width, x =>
                    {
                        for (int y = 0; y < Height; y++)
                        {
                            m_arrData[x][y] = m_arrData[x][y] / 2;
                        }
                    });

                    bRet = setDataMaxMin();
                }
                catch (Exception e)
                {
                    ErrMsg = e.Message;
                    ErrTrace = e.StackTrace;
                    bRet = false;
                }
            }

            return bRet;
        }

    }
}
