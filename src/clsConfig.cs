using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;

namespace clsImgAggrPrj
{
    /// <summary>
    /// Normalize condition
    /// </summary>
    public class clsNormalize : ICloneable
    {
        /// <summary>
        /// Normalization method: 0:none, 1: normalized by transmitted beam intensity, 2: normalized by standardized intensity 
        /// </summary>
        [XmlElement("norm_flg")]
        public int NormFlg { get; set; }
        /// <summary>
        /// Normalization factor: 0:not used, 1: The value entered in the 'Dark count' is used. 2: Use the calculation result using the value entered in 'Dark count' as DarkCount.
        /// </summary>
        [XmlElement("use_factor")]
        public int UseFactor { get; set; }
        /// <summary>
        /// Dark correction: 0: not perform 1: perform
        /// </summary>
        [XmlElement("sub_dark")]
        public int SubDark { get; set; }
        [XmlElement("use_dark_count")]
        public int UseDarkCount { get; set; }
        /// <summary>
        /// Detector correction factorn
        /// </summary>
        [XmlElement("dark_factor")]
        public double DarkFactor { get; set; }
        /// <summary>
        /// Sample thickness(cm)
        /// </summary>
        [XmlElement("sample_thickness")]
        public double SampleThickness { get; set; }
        /// <summary>
        /// Multiplier
        /// </summary>
        [XmlElement("multiplier")]
        public double Multiplier { get; set; }
        /// <summary>
        /// Counter No.
        /// </summary>
        [XmlElement("sample_counter_no")]
        public string SampleCounterNo { get; set; }
        /// <summary>
        /// Constructor
        /// </summary>
        public clsNormalize()
        {
            NormFlg = 0;
            UseFactor = 0;
            SubDark = 0;
            UseDarkCount = 0;
            DarkFactor = 0;
            SampleThickness = 0.1;
            Multiplier = 1.0f;
            SampleCounterNo = "";
        }
        /// <summary>
        /// Clone Method
        /// </summary>
        /// <returns>Copy of self</returns>
        public clsNormalize Clone()
        {
            // All members are value types or strings, so copying each member one by one gives a
            // fully independent copy.
            clsNormalize newNormalize = new clsNormalize();

            newNormalize.NormFlg = this.NormFlg;
            newNormalize.UseFactor = this.UseFactor;
            newNormalize.SubDark = this.SubDark;
            newNormalize.UseDarkCount = this.UseDarkCount;
            newNormalize.DarkFactor = this.DarkFactor;
            newNormalize.SampleThickness = this.SampleThickness;
            newNormalize.Multiplier = this.Multiplier;
            newNormalize.SampleCounterNo = this.SampleCounterNo;
            return newNormalize;
        }
        object ICloneable.Clone()
        {
            // The explicit ICloneable.Clone forwards to the typed Clone. Callers that hold only
            // the interface therefore get exactly the same copy. Every class in this file follows
            // this pattern.
            return Clone();
        }
    }

    /// <summary>
    /// Setting information for autorun
    /// </summary>
    public class clsAutorun : ICloneable
    {
        /// <summary>
        /// 0:None, 1:Auto detect the link value, 2:Specify the link value
        /// </summary>
        [XmlElement("mode")]
        public int Mode { get; set; }
        /// <summary>
        /// link point value
        /// </summary>
        [XmlElement("point")]
        public double Point { get; set; }
        /// <summary>
        /// output folder full path for autorun
        /// </summary>
        [XmlElement("output_folder")]
        public string OutputFolder { get; set; }
        /// <summary>
        /// column number of counterfiles
        /// </summary>
        [XmlElement("sample_counter_no")]
        public string SampleCounterNo { get; set; }
        /// <summary>
        /// file name postical characters 
        /// </summary>
        [XmlElement("refine_prefix")]
        public string RefinePrefix { get; set; }
        public clsAutorun()
        {
            Mode = 0;
            Point = 0.0;
            SampleCounterNo = "";
            RefinePrefix = "";
            OutputFolder = "";
        }
        /// <summary>
        /// Make a copy of self
        /// </summary>
        public clsAutorun Clone()
        {
            clsAutorun newObj = new clsAutorun();
            newObj.Mode = this.Mode;
            newObj.Point = this.Point;
            newObj.SampleCounterNo = this.SampleCounterNo;
            newObj.RefinePrefix = this.RefinePrefix;
            newObj.OutputFolder = this.OutputFolder;
            return newObj;
        }
        object ICloneable.Clone()
        {
            return this.Clone();
        }

    }
    /// <summary>
    /// salse information to get the number of incidents in Sample counter
    /// </summary>
    public class clsCounterFileItem : ICloneable
    {
        /// <summary>
        /// Number
        /// </summary>
        [XmlAttribute("no")]        
        public string No { get; set; }
        /// <summary>
        /// Name of counter file
        /// </summary>
        [XmlElement("file")]
        public string File { get; set; }
        /// <summary>
        /// Construct
        /// </summary>
        public clsCounterFileItem()
        {
            No = "";
            File = "";
        }
        /// <summary>
        /// Make a copy of self
        /// </summary>
        public clsCounterFileItem Clone()
        {
            clsCounterFileItem c = new clsCounterFileItem();
            
            c.No = this.No;
            c.File = this.File;
            
            return c;
        }
        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }
    /// <summary>
    /// Category none
    /// </summary>
    public class clsCategoryItem : ICloneable
    {
        /// <summary>
        /// Category
        /// </summary>
        [XmlElement("type")]
        public string Type { get; set; }
        /// <summary>
        /// counterfile number
        /// </summary>
        [XmlElement("counter_no")]
        public string CounterNo { get; set; }
        /// <summary>
        /// File list on which column count is performed
        /// </summary>
        [XmlElement("file")]
        public List<string> File { get; set; }
        /// <summary>
        /// Construct
        /// </summary>
        public clsCategoryItem()
        {
            Type = "";
            CounterNo = "";
            File = new List<string>();
        }
        /// <summary>
        /// Make a copy of self
        /// </summary>
        public clsCategoryItem Clone()
        {
            clsCategoryItem c = new clsCategoryItem();
            c.Type = this.Type;
            c.CounterNo = this.CounterNo;
            // Strings are immutable, so copying the list gives a copy that is fully independent of
            // the original.
            c.File = new List<string>(this.File);
            
            return c;
        }
        object ICloneable.Clone()
        {
            return Clone();
        }
    }
    /// <summary>
    /// ImageAggr Configuration File
    /// </summary>
    [XmlRoot("config")]
    public class clsConfig : ICloneable
    {
        // Common
        // Facility ID
        /// <summary>
        /// Facility ID
        /// </summary>
        [XmlElement("facility_id")]
        public string FacilityId { get; set; }
        // Output
        // the first column in data file(Q or Th1 or D etc...)
        /// <summary>
        /// the first column in data file(Q or Th1 or D etc...)
        /// </summary>
        [XmlElement("col0")]
        public string Col0 { get; set;}
        // the second column in data file(Q or Th1 or D etc...)
        /// <summary>
        /// the second column in data file(Q or Th1 or D etc...)
        /// </summary>
        [XmlElement("col1")]
        public string Col1 { get; set; }

        // Normalization
        /// <summary>
        /// Normalization condition
        /// </summary>
        [XmlElement("normalize")]
        public clsNormalize Normalize { get; set; }
        //　normalized new intensity
        /// <summary>
        /// Normalized new intensity column of Col0
        /// </summary>
        [XmlElement("norm_col")]
        public string NormCol { get; set; }
        // Counter files info
        /// <summary>
        /// Setting information of counter files
        /// </summary>
        [XmlArray("counterfiles")]
        [XmlArrayItem("counterfile")]
        public List<clsCounterFileItem> CounterFiles { get; set; }
        // Category info
        /// <summary>
        /// Category setting information
        /// </summary>
        [XmlArray("categories")]
        [XmlArrayItem("category")]
        public List<clsCategoryItem> Categories { get; set; }
        /// <summary>
        /// Normalization factor setting: 0:none 1:the value entered in the Input Dark count is used 2:use the result of the calculation using the value set in the Input Dark count as DarkCount.
        /// Multiply the  of Counter3 (Dark counter) by ConversionFactor
        /// </summary>
        [XmlElement("conversion_factor_type")]
        public int ConversionFactorType { get; set; }
        // Readout of Counter3 (Dark counter)
        // Multiply the value
        /// <summary>
        /// Normalization factor
        /// </summary>
        [XmlElement("conversion_factor")]
        public double ConversionFactor { get; set; }
        // data subtraction
        /// <summary>
        /// Setting information used for subtraction processing
        /// </summary>
        [XmlElement("Air")]
        public clsSubtractFile Air { get; set; }
        /// <summary>
        /// Setting information used for subtraction processing
        /// </summary>
        [XmlElement("cell")]
        public clsSubtractFile Cell { get; set; }
        /// <summary>
        /// Setting information used for subtraction processing
        /// </summary>
        [XmlElement("background")]
        public clsSubtractFile Background { get; set; }
        // Mask
        // Mask file
        /// <summary>
        /// Mask file
        /// </summary>
        [XmlElement("mask_file")]
        public string MaskFile { get; set; }
        // use mask? 0: don't use 1: use
        /// <summary>
        /// Use Mask file("0":don't use "1":use)
        /// </summary>
        [XmlElement("mask_flg")]
        public int MaskFlg { get; set; }
//geometry
        /// <summary>
        /// Wave length
        /// </summary>
        [XmlElement("wave_length")]
        public double WaveLength { get; set; }
        /// <summary>
        /// Distance
        /// </summary>
        [XmlElement("distance")]
        public double Distance { get; set; }
        /// <summary>
        /// Calibant
        /// </summary>
        [XmlElement("calibrant")]
        public string Calibrant { get; set; }
        /// <summary>
        /// Center
        /// </summary>
        [XmlElement("center")]
        public PointF Center { get; set; }
        /// <summary>
        /// Tilt_h
        /// </summary>
        [XmlElement("tilts_horizontal")]
        public double SlopeH { get; set; }
        /// <summary>
        /// Tilt_v
        /// </summary>
        [XmlElement("tilts_vertical")]
        public double SlopeV { get; set; }
// File and Folder
        /// <summary>
        /// FileType
        /// </summary>
        [XmlElement("file_type")]
        public string FileType { get; set; }
        /// <summary>
        /// Type of image file
        /// </summary>
        [XmlElement("img_extension")]
        public string ImgExtension { get; set; }
        /// <summary>
        /// Pixel width
        /// </summary>
        [XmlElement("pix_width")]
        public double PixWidth { get; set; }
        /// <summary>
        /// Pixel height
        /// </summary>
        [XmlElement("pix_height")]
        public double PixHeight { get; set; }
        /// <summary>
        /// Type of detector to collect
        /// </summary>
        [XmlElement("detector_type")]
        public string DetectorType { get; set; }
        /// <summary>
        /// Image width
        /// </summary>
        [XmlElement("img_width")]
        public long ImgWidth { get; set; }
        /// <summary>
        /// Image height
        /// </summary>
        [XmlElement("img_height")]
        public long ImgHeight { get; set; }
        /// <summary>
        /// Input image file folder
        /// </summary>
        [XmlElement("input_folder")]
        public string InputFolder { get; set; }

        /// <summary>
        /// 0, '1'(all data). 1 has no meaning.
        /// </summary>
        [XmlElement("process_all")]
        public int ProcessAll { get; set; }
        /// <summary>
        /// Range set name
        /// </summary>
        [XmlElement("process_all_name")]
        public string ProcessAllName { get; set; }
        /// <summary>
        /// Range setting information
        /// </summary>
        [XmlElement("range")]
        public List<clsRangeSpecification> Range { get; set; }
        /// <summary>
        /// Output folder
        /// </summary>
        [XmlElement("output_folder")]
        public string OutputFolder { get; set; }
        // Data Average
        /// <summary>
        /// Input folder for data average
        /// </summary>
        [XmlElement("dataverage_input_folder")]
        public string DatAverageInputFolder { get; set; }
        /// <summary>
        /// Output folder for data average
        /// </summary>
        [XmlElement("dataverage_output_folder")]
        public string DatAverageOutputFolder { get; set; }
        // Data Subtraction
        /// <summary>
        /// Output folder for data subtraction
        /// </summary>
        [XmlElement("sub1_output_folder")]
        public string Sub1OutputFolder { get; set; }


        [XmlElement("sub1_background")]
        public clsSubtractFile Sub1Background { get; set; }
                
        /// <summary>
        /// With XmlElement on a list, each sample becomes a repeated sub1_samples element directly
        /// under config, with no wrapper element. Range and Sub3Samples are stored the same way.
        /// </summary>
        [XmlElement("sub1_samples")]
        public List<clsSubtractFile> Sub1Samples { get; set; }

                /// <summary>
        /// Output folder for data subtraction(Absolute Calibration)
        /// </summary>
        [XmlElement("sub2_output_folder")]
        public string Sub2OutputFolder { get; set; }
        /// <summary>
        /// Use of PSV , "0"(don't use) "1"(use)
        /// </summary>

        [XmlElement("use_psv")]
        public int UsePsv { get; set; }

        /// <summary>
        /// PSV
        /// </summary>
        [XmlElement("psv")]
        public double Psv { get; set; }
        /// <summary>
        /// PHI
        /// </summary>
        [XmlElement("phi")]
        public double Phi { get; set; }
        
        /// <summary>
        /// Output folder for data subtraction(Air scattering subtraction)
        /// </summary>
        [XmlElement("sub3_output_folder")]
        public string Sub3OutputFolder { get; set; }
        /// <summary>
        /// Setting information used for subtraction processing
        /// </summary>
        [XmlElement("sub3_samples")]
        public List<clsSubtractFile> Sub3Samples { get; set; }
        /// <summary>
        /// Counter File No setting information such as SampleTransmissionI0 etc
        /// </summary>
        [XmlElement("sub3_sample_counter_no")]
        public string Sub3SampleCounterNo { get; set; }


        /// <summary>
        /// Autorun configuration
        /// </summary>
        [XmlElement("autorun")]
        public clsAutorun Autorun { get; set; }
        /// <summary>
        /// Output type 0:output all items  1:output only yellow part
        /// </summary>
        [XmlElement("output_type")]
        public int OutputType { get; set; }
        /// <summary>
        /// AbsW water file
        /// </summary>
        [XmlElement("absw_waterfile")]
        public string AbsWWaterFile { get; set;}
        /// <summary>
        /// AbsGc Gc file
        /// </summary>
        [XmlElement("absgc_gcfile")]

        public string AbsGcGcFile { get; set; }
        /// <summary>
        /// init
        /// </summary>
        public clsConfig()
        {
            // XmlSerializer runs this parameterless constructor before it reads a file. Any
            // element missing from the file keeps the default set here.
            MaskFile = "";
            MaskFlg = 0;
            WaveLength = 0.0f;
            Distance = 0.0f;
            Calibrant = "";
            Center = new PointF();
            SlopeH = 0.0f;
            SlopeV = 0.0f;
            FileType = "";
            ImgExtension = "";
            PixHeight = 0.0f;
            PixWidth = 0.0f;
            DetectorType = "";
            ImgHeight = 0;
            ImgWidth = 0;
            InputFolder = "";
            ProcessAll = 0;
            ProcessAllName = "";
            Range = new List<clsRangeSpecification>();  // has seperation per category
            OutputFolder = "";
// normalize            
            Normalize = new clsNormalize();
            FacilityId = "";
            Col0 = "";
            Col1 = "";
            NormCol = "";
            // Worked example: a config file with no use_psv or psv element loads with UsePsv 1 and
            // Psv 0.734, not 0 and 0.0.
            UsePsv = 1;
            Psv = 0.734;
            Phi = 0.0f;
            ConversionFactorType = 0;
            ConversionFactor = 1.0f;
            // CounterFiles is written inside one counterfiles wrapper element, with one
            // counterfile element per item. Each item's No is written as the no attribute and its
            // File as a file child element.
            CounterFiles = new List<clsCounterFileItem>();
            Categories = new List<clsCategoryItem>();
            // The XmlElement name for Air is "Air" with a capital A. XML names are case-sensitive,
            // so a file must spell the element exactly that way for it to load.
            Air = new clsSubtractFile();
            Cell = new clsSubtractFile();
            Background = new clsSubtractFile();
// data subtraction
            DatAverageInputFolder = "";
            DatAverageOutputFolder = "";
            Sub1OutputFolder = "";
            Sub1Background = new clsSubtractFile();
            Sub1Samples = new List<clsSubtractFile>();
            Sub2OutputFolder = "";
            Sub3OutputFolder = "";
            Sub3Samples = new List<clsSubtractFile>();
            Sub3SampleCounterNo = "";
            AbsWWaterFile = "";
            AbsGcGcFile = "";
            OutputType = 0;
            Autorun = new clsAutorun();
        }
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="clsSource">Source configuration</param>
        public clsConfig(clsConfig clsSource)
        {
            // ユーザが設定する項目
            MaskFile = clsSource.MaskFile;
            MaskFlg = clsSource.MaskFlg;
            WaveLength = clsSource.WaveLength;
            Distance = clsSource.Distance;
            Calibrant = clsSource.Calibrant;
            // PointF is a struct, so assigning it directly would copy it as well. Constructing it
            // from X and Y gives the same result.
            Center = new PointF(clsSource.Center.X, clsSource.Center.Y);
            SlopeH = clsSource.SlopeH;
            SlopeV = clsSource.SlopeV;
            FileType = clsSource.FileType;
            ImgExtension = clsSource.ImgExtension;
            PixHeight = clsSource.PixHeight;
            PixWidth = clsSource.PixWidth;
            DetectorType = clsSource.DetectorType;
            ImgHeight = clsSource.ImgHeight;
            ImgWidth = clsSource.ImgWidth;
            InputFolder = clsSource.InputFolder;
            ProcessAll = clsSource.ProcessAll;
            ProcessAllName = clsSource.ProcessAllName;
            // Unlike Clone, this constructor checks nothing. clsSource and every list and nested
            // object in it must be non-null, or a NullReferenceException is thrown. Every list
            // element is cloned, so the new config shares no mutable objects with clsSource.
            Range = clsSource.Range.ConvertAll(c => c.Clone());
            OutputFolder = clsSource.OutputFolder;
            // normalize            
            Normalize = clsSource.Normalize.Clone();
            FacilityId = clsSource.FacilityId;
            Col0 = clsSource.Col0;
            Col1 = clsSource.Col1;
            NormCol = clsSource.NormCol;
            UsePsv = clsSource.UsePsv;
            Psv = clsSource.Psv;
            Phi = clsSource.Phi;
            ConversionFactorType = clsSource.ConversionFactorType;
            ConversionFactor = clsSource.ConversionFactor;
            CounterFiles = clsSource.CounterFiles.ConvertAll(c => c.Clone());
            Categories = clsSource.Categories.ConvertAll(c => c.Clone());
            Air = clsSource.Air.Clone();
            Cell = clsSource.Cell.Clone();
            Background = clsSource.Background.Clone();
            // data subtraction
            DatAverageInputFolder = clsSource.DatAverageInputFolder;
            DatAverageOutputFolder = clsSource.DatAverageOutputFolder;
            Sub1OutputFolder = clsSource.Sub1OutputFolder;
            Sub1Background = clsSource.Sub1Background.Clone();
            Sub1Samples = clsSource.Sub1Samples.ConvertAll(c => c.Clone());
            Sub2OutputFolder = clsSource.Sub2OutputFolder;
            Sub3OutputFolder = clsSource.Sub3OutputFolder;
            Sub3Samples = clsSource.Sub3Samples.ConvertAll(c => c.Clone());
            Sub3SampleCounterNo = clsSource.Sub3SampleCounterNo;
            AbsWWaterFile = clsSource.AbsWWaterFile;
            AbsGcGcFile = clsSource.AbsGcGcFile;
            OutputType = clsSource.OutputType;
            Autorun = clsSource.Autorun.Clone();
        }

        /// <summary>
        /// Make a copy of self
        /// </summary>
        /// <returns>Copy of self</returns>
        public clsConfig Clone()
        {
            // Built on the default constructor, so every member not copied below keeps its default
            // value. For the three lists copied under a null check, a null source list leaves the
            // empty list the constructor created, not null.
            clsConfig clsNew = new clsConfig();
            clsNew.MaskFile = this.MaskFile;
            clsNew.MaskFlg = this.MaskFlg;
            clsNew.WaveLength = this.WaveLength;
            clsNew.Distance = this.Distance;
            clsNew.Calibrant = this.Calibrant;
            clsNew.Center = new PointF(this.Center.X, this.Center.Y);
            clsNew.SlopeH = this.SlopeH;
            clsNew.SlopeV = this.SlopeV;
            clsNew.FileType = this.FileType;
            clsNew.ImgExtension = this.ImgExtension;
            clsNew.PixHeight = this.PixHeight;
            clsNew.PixWidth = this.PixWidth;
            clsNew.DetectorType = this.DetectorType;
            clsNew.ImgHeight = this.ImgHeight;
            clsNew.ImgWidth = this.ImgWidth;
            clsNew.InputFolder = this.InputFolder;
            clsNew.ProcessAll = this.ProcessAll;
            clsNew.ProcessAllName = this.ProcessAllName;
            // A null Range in the source gives an empty list in the copy, not a null one.
            // CounterFiles and Categories below behave the same way.
            if (this.Range != null)
            {
                // Each clsRangeSpecification clone also copies its clsFileItem elements, so the
                // copy shares no mutable objects with this instance.
                clsNew.Range = this.Range.ConvertAll(c => c.Clone());
            }
            clsNew.OutputFolder = this.OutputFolder;
            clsNew.OutputType = this.OutputType;
            clsNew.FacilityId = this.FacilityId;
            clsNew.Col0 = Col0;
            clsNew.Col1 = Col1;
            clsNew.NormCol = NormCol;
            clsNew.UsePsv = UsePsv;
            clsNew.Psv = Psv;
            clsNew.Phi = Phi;
            clsNew.ConversionFactorType = ConversionFactorType;
            clsNew.ConversionFactor = ConversionFactor;
            if (CounterFiles != null)
            {
                clsNew.CounterFiles = this.CounterFiles.ConvertAll(c => c.Clone());
            }
            if (Categories != null)
            {
                clsNew.Categories = this.Categories.ConvertAll(c => c.Clone());
            }
            // These nested objects and the Sub1Samples and Sub3Samples lists are cloned with no
            // null check. They must be non-null in the source, or Clone throws
            // NullReferenceException.
            clsNew.Air = Air.Clone();
            clsNew.Cell = Cell.Clone();
            clsNew.Background = Background.Clone();
            clsNew.Normalize = Normalize.Clone();
            clsNew.DatAverageInputFolder = this.DatAverageInputFolder;
            clsNew.DatAverageOutputFolder = this.DatAverageOutputFolder;
            clsNew.Sub1OutputFolder = this.Sub1OutputFolder;
            clsNew.Sub1Background = this.Sub1Background.Clone();
            clsNew.Sub1Samples = this.Sub1Samples.ConvertAll(c => c.Clone());
            clsNew.Sub2OutputFolder = this.Sub2OutputFolder;
            clsNew.Sub3OutputFolder = this.Sub3OutputFolder;
            clsNew.Sub3Samples = this.Sub3Samples.ConvertAll(c => c.Clone());
            clsNew.Sub3SampleCounterNo = this.Sub3SampleCounterNo;
            clsNew.AbsWWaterFile = this.AbsWWaterFile;
            clsNew.AbsGcGcFile = this.AbsGcGcFile;
            clsNew.Autorun = this.Autorun.Clone();
            return clsNew;
        }
        object ICloneable.Clone()
        {
            return this.Clone();
        }
        /// <summary>
        /// Link No character string → Get file name
        /// </summary>
        /// <param name="sNo">Already search branch No</param>
        public string getCounterFilePath(string sNo)
        {
            // Returns the File of the first entry whose No equals sNo, or "" if no entry matches.
            // The comparison is ordinal and case-sensitive. A matching entry whose File is "" also
            // returns "", so the two cases look the same to the caller. Every entry's No must be
            // non-null, because Equals is called on it.
            string sRet = "";

            if (CounterFiles.Count > 0)
            {
                for (int i = 0; i < CounterFiles.Count; i++)
                {
                    if (CounterFiles[i].No.Equals(sNo))
                    {
                        sRet = CounterFiles[i].File;
                        break;
                    }
                }
            }

            return sRet;
        }
        /// <summary>
        /// Link file name → Acquire branch No string
        /// </summary>
        /// <param name="sFile">Branch No you want to search</param>
        public string getCounterFileNo(string sFile)
        {
            // This is the reverse of getCounterFilePath. If two entries share the same File, the
            // No of the earlier one is returned. Every entry's File must be non-null.
            string sRet = "";

            if (CounterFiles.Count > 0)
            {
                for (int i = 0; i < CounterFiles.Count; i++)
                {
                    if (CounterFiles[i].File.Equals(sFile))
                    {
                        sRet = CounterFiles[i].No;
                        break;
                    }
                }
            }
            return sRet;
        }
    }
    /// <summary>
    /// To read the setting of division
    /// </summary>
    public class clsRangeSpecification : ICloneable
    {
        /// <summary>
        /// ID
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }
        /// <summary>
        /// Whether to perform integration on the classification
        /// </summary>
        [XmlElement("process")]
        public int Process { get; set; }

        /// <summary>
        /// Classification name → Classification Name on Result tab
        /// </summary>
        [XmlElement("name")]
        public string Name { get; set; }
        /// <summary>
        /// Image file list of classification
        /// </summary>        
        [XmlElement("range_item")]
        public List<clsFileItem> RangeItem { get; set; }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public clsRangeSpecification()
        {
            Id = "";
            Process = 0;
            Name = "";
            RangeItem = new List<clsFileItem>();
        }
        /// <summary>
        /// コピーを作成する
        /// </summary>
        public clsRangeSpecification Clone()
        {
            clsRangeSpecification clsNew = new clsRangeSpecification();
            clsNew.Id = this.Id;
            clsNew.Process = this.Process;
            clsNew.Name = this.Name;
            if (this.RangeItem != null)
            {
                // A null RangeItem in the source becomes an empty list in the copy. Otherwise
                // every clsFileItem is cloned, so the copy is fully independent.
                clsNew.RangeItem = this.RangeItem.ConvertAll(c => c.Clone());
            }
            return clsNew;
        }
        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }

    /// <summary>
    /// Data Subtraction setting information
    /// </summary>
    /// <remarks>
    /// I(2θ) - mult_e× I_e(2θ) - mult_ba× I_ba(2θ) - μt(I_sb(2θ)- mult_e × I_e(2θ))
    /// </remarks>
    public class clsSubtractFile : ICloneable
    {
        /// <summary>
        /// File name
        /// </summary>
        [XmlElement("file")]
        public string File { get;set; }
        /// <summary>
        /// μT
        /// </summary>
        [XmlElement("conc")]
        public double Conc { get;set; }
        /// <summary>
        /// mult_e
        /// </summary>

        [XmlElement("multi")]
        public double Multi { get;set; }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public clsSubtractFile()
        {
            // A call with no arguments, such as new clsSubtractFile() in this file, binds to this
            // constructor and not to the optional-parameter one below. C# overload resolution
            // prefers the candidate that needs no default arguments. XmlSerializer also needs a
            // public parameterless constructor.
            File = "";
            Conc = 0.0;
            Multi = 0.0;
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="sFile">ファイル名</param>
        /// <param name="dConc">dConc</param>
        /// <param name="dMulti">dMulti</param>
        public clsSubtractFile(string sFile = "", double dConc = 0.0, double dMulti = 0.0)
        {
            // Every parameter has a default, so this constructor can also be called with only a
            // file name. The result then matches the parameterless defaults for Conc and Multi.
            File = sFile;
            Conc = dConc;
            Multi = dMulti;
        }
        /// <summary>
        /// コピーを作成する
        /// </summary>
        public clsSubtractFile Clone()
        {
            clsSubtractFile clsNew = new clsSubtractFile();
            clsNew.File = this.File;
            clsNew.Conc = this.Conc;
            clsNew.Multi = this.Multi;
            return clsNew;
        }
        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }

    /// <summary>
    /// 画像リストの情報を保存するためのクラス
    /// </summary>
    public class clsFileItem : ICloneable
    {
        /// <summary>
        /// file_name の連番
        /// </summary>
        [XmlAttribute("no")]
        public string No { get; set; }
        /// <summary>
        /// ファイル名
        /// </summary>
        [XmlElement("file_name")]
        public string FileName { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public clsFileItem()
        {
            No = "";
            FileName = "";
        }
        /// <summary>
        /// コピーを作成する
        /// </summary>
        public clsFileItem Clone()
        {
            clsFileItem clsNew = new clsFileItem();
            clsNew.No = this.No;
            clsNew.FileName = this.FileName;
            return clsNew;
        }
        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }
    /// <summary>
    /// 画像検出器情報リスト
    /// </summary>
    [XmlRoot("detectors")]
    public class clsDetectors : ICloneable
    {
        /// <summary>
        /// Each clsFileType is stored as a repeated file_type element directly under the detectors
        /// root element, with no wrapper element.
        /// </summary>
        [XmlElement("file_type")]
        public List<clsFileType> FileType { get; set; }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public clsDetectors()
        {
            FileType = new List<clsFileType>();
        }
        /// <summary>
        /// コピーを作成する
        /// </summary>
        public clsDetectors Clone()
        {
            // The new list holds the same clsFileType objects as this one. Changing an element
            // through the copy also changes the original. A null FileType gives an empty list.
            clsDetectors clsNew = new clsDetectors();
            
            if ( FileType != null )
            {
                clsNew.FileType = new List<clsFileType>(this.FileType);
            }
            else
            {
                clsNew.FileType = new List<clsFileType>();
            }

            return clsNew;
        }
        object ICloneable.Clone()
        {
            return this.Clone();
        }

    }
    /// <summary>
    /// 画像
    /// </summary>
    public class clsFileType : ICloneable
    {
        /// <summary>
        /// 画像出力装置ID
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }
        /// <summary>
        /// 画像出力装置名称
        /// </summary>
        [XmlElement("name")]
        public string Name { get; set; }
        /// <summary>
        ///  1 Pixel あたりの幅 [mm]
        /// </summary>
        [XmlElement("pix_width")]
        public double PixWidth { get; set; }
        /// <summary>
        /// 1 Pixel あたりの高さ [mm]
        /// </summary>
        [XmlElement("pix_height")]
        public double PixHeight { get; set; }
        /// <summary>
        /// 画像ファイルのファイル拡張子（「asc」) コロンなしの拡張子)
        /// </summary>
        [XmlElement("img_extension")]
        public string ImgExtension { get; set; }
        /// <summary>
        /// 画像検出器種リスト
        /// </summary>
        [XmlElement("detector_type")]
        public List<clsDetectorType> DetectorType { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public clsFileType()
        {
            Id = "";
            Name = "";
            PixWidth = 0.0;
            PixHeight = 0.0;
            ImgExtension = "";
            DetectorType = new List<clsDetectorType>();
        }
        /// <summary>
        /// コピーを作成する
        /// </summary>
        public clsFileType Clone()
        {
            clsFileType clsNew = new clsFileType();
            clsNew.Id = this.Id;
            clsNew.Name = this.Name;
            clsNew.PixHeight = PixHeight;
            clsNew.PixWidth = PixWidth;
            clsNew.ImgExtension = ImgExtension;
            if ( DetectorType != null )
            {
                // Only the list is new; the clsDetectorType elements are shared with the original.
                // A null DetectorType leaves the empty list from the constructor.
                clsNew.DetectorType = new List<clsDetectorType>(this.DetectorType);
            }
            return clsNew;
        }
        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }
    /// <summary>
    /// 画像検出器種情報
    /// </summary>
    public class clsDetectorType : ICloneable
    {
        /// <summary>
        /// 画像検出器
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }
        /// <summary>
        /// 画像検出器名称
        /// </summary>
        [XmlElement("name")]
        public string Name { get; set; }
        /// <summary>
        /// 画像横幅[pix]
        /// </summary>
        [XmlElement("width")]
        public long Width { get; set; }
        /// <summary>
        /// 画像縦幅[pix]
        /// </summary>
        [XmlElement("height")]
        public long Height { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public clsDetectorType()
        {
            Id = "";
            Name = "";
            Width = 0;
            Height = 0;
        }
        /// <summary>
        /// コピーを作成する
        /// </summary>
        public clsDetectorType Clone()
        {
            clsDetectorType clsNew = new clsDetectorType();
            clsNew.Id = this.Id;
            clsNew.Name = this.Name;
            clsNew.Width = this.Width;
            clsNew.Height = this.Height;
            return clsNew;
        }
        object ICloneable.Clone()
        {
            return this.Clone();
        }

    }
    /// <summary>
    /// 試験施設情報
    /// </summary>
    [XmlRoot("facilities")]
    public class clsFacilities : ICloneable
    {
        /// <summary>
        /// Each clsFacility is stored as a repeated facility element directly under the facilities
        /// root element.
        /// </summary>
        [XmlElement("facility")]
        public List<clsFacility> Facility { get;set; }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public clsFacilities()
        {
            Facility = new List<clsFacility>();
        }
        /// <summary>
        /// コピーを作成する
        /// </summary>
        public clsFacilities Clone()
        {
            clsFacilities clsNew = new clsFacilities();
            
            if ( Facility != null )
            {
                // Only the list is copied; the clsFacility objects are shared with the original. A
                // null Facility gives an empty list.
                clsNew.Facility = new List<clsFacility>(this.Facility);
            }
            else
            {
                clsNew.Facility = new List<clsFacility>();
            }

            return clsNew;
        }
        object ICloneable.Clone()
        {
            return this.Clone();
        }

    }
    /// <summary>
    /// 施設情報
    /// </summary>
    public class clsFacility : ICloneable
    {
        /// <summary>
        /// 施設ID
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }
        /// <summary>
        /// 施設名
        /// </summary>
        [XmlElement("name")]
        public string Name { get; set; }
        /// <summary>
        /// カウンタファイルの拡張子
        /// counter_file > id,name,col を読み込むために拡張子とセットで利用する。
        /// 例 "hydra"
        /// </summary>
        [XmlElement("extension")]
        public string Extension { get; set; }

        /// <summary>
        /// 画像ファイル（"&lt;&gt;.hydra"）からカウンタファイル名を特定する時、区切り文字で区切った何個目のIndexか特定する。
        /// </summary>
        [XmlElement("img_col")]
        public int ImgCol { get; set; }
        /// <summary>
        /// カウンタファイル（"&lt;&gt;.hydra"）からカウンタファイル名を特定する時、区切り文字で区切った何個目のIndexか特定する。
        /// </summary>
        [XmlElement("split")]
        public int Split { get; set; }

        
        /// <summary>
        /// カウンタファイル情報
        /// </summary>
        [XmlElement("counter_file")]
        public List<clsCounterFile> CounterFile { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public clsFacility()
        {
            Id = "";
            Name = "";
            Extension = "";
            Split = 0;
            ImgCol = 0;
            CounterFile = new List<clsCounterFile>();
        }
        /// <summary>
        /// コピーを作成する
        /// </summary>
        public clsFacility Clone()
        {
            clsFacility clsNew = new clsFacility();
            clsNew.Id = this.Id;
            clsNew.Name = this.Name;
            clsNew.Extension = this.Extension;
            clsNew.Split = this.Split;
            clsNew.ImgCol = this.ImgCol;
            if ( CounterFile != null )
            {
                // The clsCounterFile elements are shared with the original, not cloned. A null
                // CounterFile leaves the empty list from the constructor.
                clsNew.CounterFile = new List<clsCounterFile>(this.CounterFile);
            }
            return clsNew;
        }
        object ICloneable.Clone()
        {
            return this.Clone();
        }
        /// <summary>
        /// SampleCounterNo → counterfiles_idx
        /// </summary>
        /// <param name="sId">counterfiles の id 属性</param>
        public int indexOfCounterFileToId( string sId )
        {
            return indexOfCounterFile(sId, emCounterFileSearch.Id);
        }
        /// <summary>
        /// SampleCounterName → counterfiles_idx
        /// </summary>
        /// <param name="sName">counterfiles の name 属性</param>
        public int indexOfCounterFileToName( string sName )
        {
            return indexOfCounterFile(sName, emCounterFileSearch.Name);
        }
        /// <summary>
        /// カウンターファイルを検索してIndexを返す。
        /// </summary>
        /// <returns>見つからない場合 -1</returns>
        private int indexOfCounterFile(string sSearch, emCounterFileSearch emMode)
        {
            // Returns the index of the first entry whose Id or Name equals sSearch, using an
            // ordinal, case-sensitive comparison, or -1 if none matches. sSearch must be non-null,
            // because Equals is called on it. An entry with a null Id or Name never matches.
            int iRet = -1;
            string sTarget = "";
            for ( int i = 0 ; i < CounterFile.Count ; i++ )
            {
                switch ( emMode )
                {
                    case emCounterFileSearch.Id:
                        sTarget = CounterFile[i].Id;
                        break;
                    case emCounterFileSearch.Name:
                        sTarget = CounterFile[i].Name;
                        break;
                }
                if (sSearch.Equals(sTarget))
                {
                    iRet = i;
                    break;
                }
            }
            return iRet;
        }
    }
    /// <summary>
    /// 参考）「カウンターファイル(Counf)入門」
    /// </summary>
    public class clsCounterFile : ICloneable
    {
        /// <summary>
        /// カウンタファイル Ｎｏ．
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }
        /// <summary>
        /// カウンタファイル名称
        /// </summary>
        [XmlElement("name")]
        public string Name { get; set; }
        /// <summary>
        /// カウンタファイル内の何列目か
        /// </summary>
        [XmlElement("col")]
        public int Col { get;set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public clsCounterFile()
        {
            Id = "";
            Name = "";
            // An absent col element leaves -1 here. No zero-based column position can have that
            // value.
            Col = -1;
        }
        /// <summary>
        /// コピーを作成する
        /// </summary>
        public clsCounterFile Clone()
        {
            clsCounterFile clsNew = new clsCounterFile();
            clsNew.Id = this.Id;
            clsNew.Name = this.Name;
            clsNew.Col = this.Col;
            return clsNew;
        }
        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }

    /// <summary>
    /// コールバック Function メニュー情報を取得するクラス。
    /// </summary>
    public class clsCustomFuncItem : ICloneable
    {
        /// <summary>
        /// クリック時にコールされる物理メニューのID（1 , 2 , 3...)
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }
        /// <summary>
        /// 表示する、メニュー名
        /// </summary>
        [XmlElement("menu")]
        public string Menu { get; set; }
        /// <summary>
        /// 実行するモジュール名 exe
        /// </summary>
        [XmlElement("exe")]
        public string Exe { get; set; }
        /// <summary>
        /// パラメータ
        /// </summary>
        [XmlElement("args")]
        public string Args { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public clsCustomFuncItem()
        {
            Id = "";
            Menu = "";
            Exe = "";
            Args = "";
        }
        /// <summary>
        /// 自身の複製を作る
        /// </summary>
        public clsCustomFuncItem Clone()
        {
            clsCustomFuncItem o = new clsCustomFuncItem();
            o.Id = this.Id;
            o.Menu = this.Menu;
            o.Exe = this.Exe;
            o.Args = this.Args;
            return o;
        }
        object ICloneable.Clone()
        {
            return Clone();
        }

    }
    /// <summary>
    /// PointPickViewerの右クリックメニューの追加設定を記す
    /// </summary>
    public class clsPointPickViewerMenu : ICloneable
    {
        /// <summary>
        /// PointPickViewer は右クリック メニューに物理メニューを列挙する。
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }
        /// <summary>
        /// 物理メニュー名
        /// </summary>
        [XmlElement("menu_name")]
        public string MenuName { get; set; }
        /// <summary>
        /// 自作プログラムを呼び出す一覧
        /// </summary>
        [XmlElement("custom_func")]
        public List<clsCustomFuncItem> CustomFunc { get; set; }
        /// <summary>
        /// Constructor
        /// </summary>
        public clsPointPickViewerMenu()
        {
            Id = "";
            MenuName = "";
            CustomFunc = new List<clsCustomFuncItem>();
        }
        /// <summary>
        /// Clone
        /// </summary>
        public clsPointPickViewerMenu Clone()
        {
            clsPointPickViewerMenu n = new clsPointPickViewerMenu();
            n.Id = this.Id;
            n.MenuName = this.MenuName;
            // The clsCustomFuncItem elements are shared with the original. CustomFunc must be
            // non-null, because the List constructor throws ArgumentNullException on a null
            // source.
            n.CustomFunc = new List<clsCustomFuncItem>(this.CustomFunc);
            return n;
        }
        object ICloneable.Clone()
        {
            return Clone();
        }
    }
    /// <summary>
    /// calibrant.xml
    /// </summary>
    [XmlRoot("calibrants")]
    public class clsCalibrants : ICloneable
    {
        /// <summary>
        /// element of list
        /// </summary>
        [XmlElement("calibrant")]
        public List<clsCalibrantItem> Calibrant { get; set; }
        /// <summary>
        /// Constructor
        /// </summary>
        public clsCalibrants()
        {
            Calibrant = new List<clsCalibrantItem>();
        }
        /// <summary>
        /// Clone
        /// </summary>
        public clsCalibrants Clone()
        {
            clsCalibrants n = new clsCalibrants();
            if (Calibrant != null)
            {
                // The clsCalibrantItem elements are shared with the original. A null Calibrant
                // leaves the empty list from the constructor.
                n.Calibrant = new List<clsCalibrantItem>(this.Calibrant);
            }
            return n;
        }
        object ICloneable.Clone()
        {
            return Clone();
        }       
    }
    /// <summary>
    /// calibrant 要素の中を動的配列で管理するクラス
    /// </summary>
    public class clsCalibrantItem : ICloneable
    {
        /// <summary>
        /// 物質ID
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }
        /// <summary>
        /// 物質名
        /// </summary>
        [XmlElement("name")]
        public string Name { get; set; }
        /// <summary>
        /// d のリスト
        /// </summary>
        [XmlElement("d")]
        public List<clsCalibrantD> D { get; set; }
        /// <summary>
        /// Constructor
        /// </summary>
        public clsCalibrantItem()
        {
            Id = "";
            Name = "";
            D = new List<clsCalibrantD>();
        }
        /// <summary>
        /// Clone
        /// </summary>
        public clsCalibrantItem Clone()
        {
            clsCalibrantItem o = new clsCalibrantItem();
            o.Id = this.Id;
            o.Name = this.Name;
            // The clsCalibrantD elements are shared with the original. D must be non-null, because
            // the List constructor throws ArgumentNullException on a null source.
            o.D = new List<clsCalibrantD>(this.D);
            return o;
        }
        object ICloneable.Clone()
        {
            return Clone();
        }
    }
    /// <summary>
    /// d 要素
    /// </summary>
    public class clsCalibrantD : ICloneable
    {
        /// <summary>
        /// index (1 ～)
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }
        /// <summary>
        /// dの値
        /// </summary>
        [XmlElement("value")]
        public double Value { get; set; }
        /// <summary>
        /// Constructor
        /// </summary>
        public clsCalibrantD()
        {
            Id = "";
            Value = 0.0;
        }
        /// <summary>
        /// Clone
        /// </summary>
        public clsCalibrantD Clone()
        {
            clsCalibrantD o = new clsCalibrantD();
            o.Id = this.Id;
            o.Value = this.Value;
            return o;
        }
        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
