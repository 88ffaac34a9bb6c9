/*
 * Holds the fields of one CBF header and fills them one text line at a time. GetHeaderItem
 * recognises a line by its fixed leading text and stores the rest. Numeric fields are parsed and
 * fall back to 0 when parsing fails. Lines starting with '#' carry detector settings; the others
 * are MIME-style fields describing the binary payload, including its dimensions and element type.
 * A later line with the same prefix overwrites an earlier one, except conversions lines, which
 * append. Clone copies every field into a new instance.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace clsImgAggrPrj
{
    public class clsPilatusCbfHeader : ICloneable
    {
        public string Version { get; private set; } = "";
        public string Detector { get; private set; } = "";
        public string Date { get; private set; } = "";
        public string PxSize { get; private set; } = "";
        public string Device { get; private set; } = "";
        public string ExposureTime { get; private set; } = "";
        public string ExposurePeriod { get; private set; } = "";
        public string Tau { get; private set; } = "";
        /// <summary>
        /// Parsed from the count line after its ' counts' suffix is removed.
        /// </summary>
        public long CountCutOff { get; private set; } = 0;
        public string ThreshouldSetting { get; private set; } = "";
        public string GainSetting { get; private set; } = "";
        public int N_excudedPixels { get; private set; } = 0;
        public string ExcludedPixels { get; private set; } = "";
        public string FlatField { get; private set; } = "";
        public string TrimFile { get; private set; } = "";
        public string ImagePath { get; private set; } = "";
        public string RatecorrLutDirectory { get; private set; } = "";
        public int RetreggerMode { get; private set; } = 0;
        public string ContentType { get; private set; } = "";
        public string ContentTransferEncoding { get; private set; } = "";
        public long BinarySize { get; private set; } = 0;
        public int BinaryId { get; private set; } = 0;
        public string BinaryElementType { get; private set; } = "";
        /// <summary>
        /// 0 when the line names LITTLE_ENDIAN, and 1 for any other value, as set by GetHeaderItem.
        /// </summary>
        public int ByteOrder { get; private set; } = 0;
        public string ContentMD5 { get; private set; } = "";
        /// <summary>
        /// Read from the header but not checked against Width × Height here.
        /// </summary>
        public long BinaryNumElements { get; private set; } = 0;
        /// <summary>
        /// Comes from the fastest-varying dimension, so it counts the pixels stored one after
        /// another. Height comes from the second dimension.
        /// </summary>
        public long Width { get; private set; } = 0;
        public long Height { get; private set; } = 0;
        public long BinarySizePadding { get; private set; } = 0;

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// コンストラクタ
        /// </summary>
        //---------------------------------------------------------------------------------------------
        public clsPilatusCbfHeader()
        {
            
        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// クローン生成
        /// </summary>
        //---------------------------------------------------------------------------------------------
        public clsPilatusCbfHeader Clone()
        {
            // Every property is a string or a number, so copying the values gives a clone that
            // shares no changeable state with this header.
            clsPilatusCbfHeader pilatusClone = new clsPilatusCbfHeader();
            pilatusClone.Version = this.Version;
            pilatusClone.Detector = this.Detector;
            pilatusClone.Date = this.Date;
            pilatusClone.PxSize = this.PxSize;
            pilatusClone.Device = this.Device;
            pilatusClone.ExposureTime = this.ExposureTime;
            pilatusClone.ExposurePeriod = this.ExposurePeriod;
            pilatusClone.Tau = this.Tau;
            pilatusClone.CountCutOff = this.CountCutOff;
            pilatusClone.ThreshouldSetting = this.ThreshouldSetting;
            pilatusClone.GainSetting = this.GainSetting;
            pilatusClone.N_excudedPixels = this.N_excudedPixels;
            pilatusClone.ExcludedPixels = this.ExcludedPixels;
            pilatusClone.FlatField = this.FlatField;
            pilatusClone.TrimFile = this.TrimFile;
            pilatusClone.ImagePath = this.ImagePath;
            pilatusClone.RatecorrLutDirectory = this.RatecorrLutDirectory;
            pilatusClone.RetreggerMode = this.RetreggerMode;
            pilatusClone.ContentType = this.ContentType;
            pilatusClone.ContentTransferEncoding = this.ContentTransferEncoding;
            pilatusClone.BinarySize = this.BinarySize;
            pilatusClone.BinaryId = this.BinaryId;
            pilatusClone.BinaryElementType = this.BinaryElementType;
            pilatusClone.ByteOrder = this.ByteOrder;
            pilatusClone.ContentMD5 = this.ContentMD5;
            pilatusClone.BinaryNumElements = this.BinaryNumElements;
            pilatusClone.Width = this.Width;
            pilatusClone.Height = this.Height;
            pilatusClone.BinarySizePadding = this.BinarySizePadding;

            return pilatusClone;
        }

        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// クローンメソッド
        /// </summary>
        //---------------------------------------------------------------------------------------------
        object ICloneable.Clone()
        {
            // Explicit interface member, so ICloneable callers get the same copy as the typed
            // Clone.
            return this.Clone();
        }

        public void GetHeaderItem(string sLine)
        {
            // Empty lines are skipped. The caller passes trimmed lines, so lines holding only
            // whitespace arrive empty too.
            if (sLine.Length == 0) { return; }

            string workStr = "";

            // A prefix is looked for only on lines of its own kind, '#' or not. Within each branch
            // the first match wins, and the return skips the rest.
            if (Regex.IsMatch(sLine, "^#"))
            {
                //Version
                if (Regex.IsMatch(sLine, "^###CBF: "))
                {
                    // Replace removes every occurrence of the prefix, not only the leading one;
                    // the same holds for each field below.
                    workStr = sLine.Replace("###CBF: ", "");
                    Version = workStr;
                    return;
                }
                //Detector
                else if (Regex.IsMatch(sLine, "^# Detector: "))
                {
                    workStr = sLine.Replace("# Detector: ", "");
                    Detector = workStr;
                    return;
                }
                //PxSize
                else if (Regex.IsMatch(sLine, "^# Pixel_size "))
                {
                    workStr = sLine.Replace("# Pixel_size ", "");
                    PxSize = workStr;
                    return;
                }
                //Device
                else if (Regex.IsMatch(sLine, "^# Silicon sensor, "))
                {
                    // Only '# ' is removed, so the stored value keeps the sensor text that the
                    // prefix test matched.
                    workStr = sLine.Replace("# ", "");
                    Device = workStr;
                    return;
                }
                //ExposureTime
                else if (Regex.IsMatch(sLine, "^# Exposure_time "))
                {
                    workStr = sLine.Replace("# Exposure_time ", "");
                    ExposureTime = workStr;
                    return;
                }
                //ExposurePeriod
                else if (Regex.IsMatch(sLine, "^# Exposure_period "))
                {
                    workStr = sLine.Replace("# Exposure_period ", "");
                    ExposurePeriod = workStr;
                    return;
                }
                //Tau
                else if (Regex.IsMatch(sLine, "^# Tau = "))
                {
                    workStr = sLine.Replace("# Tau = ", "");
                    Tau = workStr;
                    return;
                }
                //CountCutOff
                else if (Regex.IsMatch(sLine, "^# Count_cutoff "))
                {
                    workStr = sLine.Replace("# Count_cutoff ", "");
                    // Example: '5000 counts' becomes 5000 once the suffix is stripped; text that
                    // does not parse leaves 0.
                    workStr = workStr.Replace(" counts", "");
                    long work = 0;
                    long.TryParse(workStr, out work);
                    this.CountCutOff = work;
                    return;
                }
                //ThreshouldSetting
                else if (Regex.IsMatch(sLine, "^# Threshold_setting: "))
                {
                    workStr = sLine.Replace("# Threshold_setting: ", "");
                    ThreshouldSetting = workStr;
                    return;
                }
                //GainSetting
                else if (Regex.IsMatch(sLine, "^# Gain_setting: "))
                {
                    workStr = sLine.Replace("# Gain_setting: ", "");
                    GainSetting = workStr;
                    return;
                }
                //N_excudedPixels
                else if (Regex.IsMatch(sLine, "^# N_excluded_pixels = "))
                {
                    workStr = sLine.Replace("# N_excluded_pixels = ", "");
                    int work = 0;
                    // A count that does not parse as int stores 0, because TryParse sets work to 0
                    // on failure.
                    int.TryParse(workStr, out work);
                    N_excudedPixels = work;
                    return;
                }
                //ExcludedPixels
                else if (Regex.IsMatch(sLine, "^# Excluded_pixels: "))
                {
                    workStr = sLine.Replace("# Excluded_pixels: ", "");
                    ExcludedPixels = workStr;
                    return;
                }
                //FlatField
                else if (Regex.IsMatch(sLine, "^# Flat_field: "))
                {
                    workStr = sLine.Replace("# Flat_field: ", "");
                    FlatField = workStr;
                    return;
                }
                //TrimFile
                else if (Regex.IsMatch(sLine, "^# Trim_file: "))
                {
                    workStr = sLine.Replace("# Trim_file: ", "");
                    TrimFile = workStr;
                    return;
                }
                //ImagePath
                else if (Regex.IsMatch(sLine, "^# Image_path: "))
                {
                    workStr = sLine.Replace("# Image_path: ", "");
                    ImagePath = workStr;
                    return;
                }
                //RatecorrLutDirectory
                else if (Regex.IsMatch(sLine, "^# Ratecorr_lut_directory: "))
                {
                    workStr = sLine.Replace("# Ratecorr_lut_directory: ", "");
                    RatecorrLutDirectory = workStr;
                    return;
                }
                //RetreggerMode
                else if (Regex.IsMatch(sLine, "^# Retrigger_mode: "))
                {
                    workStr = sLine.Replace("# Retrigger_mode: ", "");
                    int work = 0;
                    // Same fallback as above: a value that is not an integer stores 0.
                    int.TryParse(workStr, out work);
                    RetreggerMode = work;
                    return;
                }
                //Date
                else if (Regex.IsMatch(sLine, @"^# \d{2,}"))
                {
                    // Checked last among '#' lines, so any line of '# ' followed by at least two
                    // digits that matched no named prefix is stored as the date.
                    workStr = sLine.Replace("# ", "");
                    Date = workStr;
                    return;
                }
            }
            else
            {
                //ContentType
                if (Regex.IsMatch(sLine, "^Content-Type: "))
                {
                    // The value keeps everything after the prefix, including any trailing
                    // punctuation, because only the prefix is removed.
                    workStr = sLine.Replace("Content-Type: ", "");
                    ContentType = workStr;
                    return;
                }
                else if (Regex.IsMatch(sLine,@"conversions="))
                {
                    //conversions="x-CBF_PACKED"
                    workStr = sLine.Trim();
                    ContentType = ContentType + workStr;
                    return;
                }
                //BinarySize
                else if (Regex.IsMatch(sLine, "^X-Binary-Size: "))
                {
                    // The ': ' right after Size keeps this test from matching the
                    // Fastest-Dimension, Second-Dimension and Padding lines, which continue with
                    // '-'.
                    workStr = sLine.Replace("X-Binary-Size: ", "");
                    long work = 0;
                    long.TryParse(workStr, out work);
                    BinarySize = work;
                    return;
                }
                //ContentTransferEncoding
                else if (Regex.IsMatch(sLine, "^Content-Transfer-Encoding: "))
                {
                    workStr = sLine.Replace("Content-Transfer-Encoding: ", "");
                    ContentTransferEncoding = workStr;
                    return;
                }
                //BinaryId
                else if (Regex.IsMatch(sLine, "^X-Binary-ID: "))
                {
                    workStr = sLine.Replace("X-Binary-ID: ", "");
                    // An ID that does not parse leaves 0.
                    int work = 0;
                    int.TryParse(workStr, out work);
                    BinaryId = work;
                    return;
                }
                //BinaryElementType
                else if (Regex.IsMatch(sLine, "^X-Binary-Element-Type: "))
                {
                    workStr = sLine.Replace("X-Binary-Element-Type: ", "");
                    // Stored as text; clsPilatusCbf maps it to a data type by substring search and
                    // requires it to be non-empty before decoding.
                    BinaryElementType = workStr;
                    return;
                }
                //ByteOrder
                else if (Regex.IsMatch(sLine, "^X-Binary-Element-Byte-Order: "))
                {
                    workStr = sLine.Replace("X-Binary-Element-Byte-Order: ", "");
                    int work = 0;
                    // Tested on the whole line, ignoring case, rather than on workStr; any line
                    // without LITTLE_ENDIAN gives 1.
                    if (Regex.IsMatch(sLine, "LITTLE_ENDIAN", RegexOptions.IgnoreCase))
                    {
                        work = 0;
                    }
                    else
                    {
                        work = 1;
                    }
                    ByteOrder = work;
                    return;
                }
                //ContentMD5
                else if (Regex.IsMatch(sLine, "^Content-MD5: "))
                {
                    workStr = sLine.Replace("Content-MD5: ", "");
                    // Kept as text; no checksum is computed from it here.
                    ContentMD5 = workStr;
                    return;
                }
                //BinaryNumElements
                else if (Regex.IsMatch(sLine, "^X-Binary-Number-of-Elements: "))
                {
                    workStr = sLine.Replace("X-Binary-Number-of-Elements: ", "");
                    long work = 0;
                    // Text that is not a number stores 0.
                    long.TryParse(workStr, out work);
                    BinaryNumElements = work;
                    return;
                }
                //Width
                else if (Regex.IsMatch(sLine, "^X-Binary-Size-Fastest-Dimension: "))
                {
                    // Example: 'X-Binary-Size-Fastest-Dimension: 1000' stores Width 1000. A value
                    // that does not parse stores 0, which SetImgData rejects as a missing
                    // ImageWidth.
                    workStr = sLine.Replace("X-Binary-Size-Fastest-Dimension: ", "");
                    long work = 0;
                    long.TryParse(workStr, out work);
                    Width = work;
                    return;
                }
                //Height
                else if (Regex.IsMatch(sLine, "^X-Binary-Size-Second-Dimension: "))
                {
                    workStr = sLine.Replace("X-Binary-Size-Second-Dimension: ", "");
                    long work = 0;
                    // Same parsing as Width; 0 here makes SetImgData report a missing ImageLength.
                    long.TryParse(workStr, out work);
                    Height = work;
                    return;
                }
                //BinarySizePadding
                else if (Regex.IsMatch(sLine, "^X-Binary-Size-Padding: "))
                {
                    workStr = sLine.Replace("X-Binary-Size-Padding: ", "");
                    long work = 0;
                    // Parsed like the other sizes, with 0 when the value does not parse.
                    long.TryParse(workStr, out work);
                    BinarySizePadding = work;
                    return;
                }
            }
        }
    }
}
