/*
 * Settings classes mapped to XML by XmlSerializer through their XmlRoot and XmlElement attributes:
 * detector calibration, system-wide options and a linkage background file. Each constructor sets
 * the defaults that an element missing from the XML file keeps, because the serializer builds the
 * object first and then assigns only the elements it finds. Each class has a typed Clone, and
 * ICloneable.Clone calls it, so a copy can be edited without touching the original's members.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Drawing;
using System.Windows.Forms;

namespace clsImgAggrPrj
{
    /// <summary>
    /// Calibration values read from the "calibration" XML element. Center is a public field rather
    /// than a property; XmlSerializer writes public fields too, with PointF's X and Y as child
    /// elements.
    /// </summary>
    [XmlRoot("calibration")]
    public class clsCalibration : ICloneable
    {
        //xmlから取得する値
        [XmlElement("center")]
        public PointF Center;
        [XmlElement("wave_length")]
        public double WaveLength { get; set; }
        [XmlElement("distance")]
        public double Distance { get; set; }
        [XmlElement("calibrant")]
        public string Calibrant { get; set; }

        /// <summary>
        /// Excluded from XML, so it is never saved or loaded and is 0 after deserialization, though
        /// Clone still copies it.
        /// </summary>
        [XmlIgnore]
        public double d { get; set; }


        [XmlElement("tilts_horizontal")]
        public double SlopeH { get; set; }
        [XmlElement("tilts_vertical")]
        public double SlopeV { get; set; }

        [XmlElement("file_type")]
        public string FileType { get; set; }
        [XmlElement("pix_width")]
        public double PixWidth { get; set; }
        [XmlElement("pix_height")]
        public double PixHeight { get; set; }
        [XmlElement("detector_type")]
        public string DetectorType { get; set; }

        [XmlElement("img_extension")]
        public string ImgExtension { get; set; }
        [XmlElement("img_width")]
        public long ImgWidth { get; set; }
        [XmlElement("img_height")]
        public long ImgHeight { get; set; }

        [XmlElement("sector")]
        public int Sector { get; set; }

        /// <summary>
        /// Sets zero or an empty string for every member; these are the values that any element
        /// absent from the file leaves in place.
        /// </summary>
        public clsCalibration()
        {
            Center = new PointF();
            WaveLength = 0;
            Distance = 0;
            Calibrant = "";
            d = 0;

            SlopeH = 0;
            SlopeV = 0;

            FileType = "";
            PixWidth = 0;
            PixHeight = 0;
            DetectorType = "";

            ImgExtension = "";
            ImgWidth = 0;
            ImgHeight = 0;

            Sector = 0;

        }

        public clsCalibration Clone()
        {
            clsCalibration dst = new clsCalibration();
            // PointF is a struct, so a plain assignment would also copy it; building a new one
            // gives the same result.
            dst.Center = new PointF(this.Center.X, this.Center.Y);
            dst.WaveLength = this.WaveLength;
            dst.Distance = this.Distance;
            dst.Calibrant = this.Calibrant;
            dst.d = this.d;

            dst.SlopeH = this.SlopeH;
            dst.SlopeV = this.SlopeV;

            dst.FileType = this.FileType;
            dst.PixWidth = this.PixWidth;
            dst.PixHeight = this.PixHeight;
            dst.DetectorType = this.DetectorType;

            dst.ImgExtension = this.ImgExtension;
            dst.ImgWidth = this.ImgWidth;
            dst.ImgHeight = this.ImgHeight;

            dst.Sector = this.Sector;

            return dst;
        }
        /// <summary>
        /// Explicit interface method: code holding a clsCalibration gets the typed Clone, and
        /// ICloneable callers get the same copy as an object.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }
    }

    /// <summary>
    /// System options read from the "system" XML element; the constructor holds the defaults.
    /// </summary>
    [XmlRoot("system")]
    public class clsSystemConfig : ICloneable
    {
        [XmlElement("previous_setting")]
        public int PreviousSetting { get; set; }

        [XmlElement("previous_setting_type")]
        public int PreviousSettingType { get; set; }

        [XmlElement("syslog_path")]
        public string SysLogPath { get; set; }

        [XmlElement("syslog_del_flg")]
        public int SysLogDelFlg { get; set; }

        [XmlElement("syslog_del_days")]
        public int SysLogDelDays { get; set; }

        [XmlElement("auto_cycle")]
        public int AutoCycle { get; set; }

        [XmlElement("autorg_exe")]
        public string AutorgExe { get; set; }

        [XmlElement("analysis_max_plot")]
        public int AnalysisMaxPlot { get; set; }

        [XmlElement("guinier_min_pt")]
        public int GuinierMinPt { get; set; }
        [XmlElement("guinier_view_min")]
        public double GuinierViewMin { get; set; }
        [XmlElement("guinier_view_max")]
        public double GuinierViewMax { get; set; }

        [XmlElement("pix_pitch")]
        public string PixPitch { get; set; }
        [XmlElement("img_margin_width")]
        public int ImgMarginWidth { get; set; }
        [XmlElement("img_margin_height")]
        public int ImgMarginHeight { get; set; }


        [XmlElement("linkage_file_split")]
        public int LinkageFileSplit { get; set; }
        [XmlElement("linkage_ave_interval")]
        public int LinkageAveInterval { get; set; }

        [XmlElement("linkage_chart_width")]
        public int LinkageChartWidth { get; set; }
        [XmlElement("linkage_chart_height")]
        public int LinkageChartHeight { get; set; }

        [XmlElement("linkage_timeout")]
        public int LinkageTimeout { get; set; }
        [XmlElement("linkage_absorb_range")]
        public string LinkageAbsorbRange { get; set; }

        [XmlElement("linkage_autorg")]
        public int LinkageAutorg { get; set; }


        /// <summary>
        /// Because XmlElement is on a list, each item is a repeated "custom_func" element directly
        /// under the root, with no wrapping element. The serializer adds the items to the list
        /// created in the constructor.
        /// </summary>
        [XmlElement("custom_func")]
        public List<clsCustomFuncItem> CustomFunc { get; set; }

        [XmlElement("adoption_threshold")]
        public double AdoptionThreshold { get; set; }
        [XmlElement("adoption_Detail_output")]
        public int AdoptionDetailOutput { get; set; }

        [XmlElement("pointpickviewer_menu")]
        public List<clsPointPickViewerMenu> PointPickViewerMenu { get; set; }

        [XmlElement("debug")]
        public string Debug { get; set; }

        /// <summary>
        /// Defaults for a config file that lacks an element. LinkageFileSplit, LinkageChartWidth,
        /// LinkageChartHeight and AdoptionDetailOutput are not set here, so they default to 0.
        /// </summary>
        public clsSystemConfig()
        {
            PreviousSetting = 1;
            PreviousSettingType = (int)emSettingType.All;
            SysLogPath = "";
            SysLogDelFlg = 1;
            SysLogDelDays = 30;
            AutoCycle = 15000;

            AutorgExe = "";
            AnalysisMaxPlot = 300;

            GuinierMinPt = 10;
            GuinierViewMin = 0;
            GuinierViewMax = 0.005;

            // PixPitch and LinkageAbsorbRange are stored as text rather than numeric fields; each
            // default holds two comma-separated numbers.
            PixPitch = "5, -3";
            ImgMarginWidth = 500;
            ImgMarginHeight = 500;

            LinkageAveInterval = 5000;
            LinkageTimeout = 90000;
            LinkageAbsorbRange = "199.0,1000.0";

            LinkageAutorg = 0;

            CustomFunc = new List<clsCustomFuncItem>();

            AdoptionThreshold = 0;

            PointPickViewerMenu = new List<clsPointPickViewerMenu>();

            Debug = "";
        }

        /// <summary>
        /// Copies each member into a new instance, building new lists for the two list members.
        /// </summary>
        public clsSystemConfig Clone()
        {
            clsSystemConfig dst = new clsSystemConfig();

            dst.PreviousSetting = this.PreviousSetting;
            dst.PreviousSettingType = this.PreviousSettingType;
            dst.SysLogPath = this.SysLogPath;
            dst.SysLogDelFlg = this.SysLogDelFlg;
            dst.SysLogDelDays = this.SysLogDelDays;
            dst.AutoCycle = this.AutoCycle;

            dst.AutorgExe = this.AutorgExe;
            dst.AnalysisMaxPlot = this.AnalysisMaxPlot;

            dst.GuinierMinPt = this.GuinierMinPt;
            dst.GuinierViewMin = this.GuinierViewMin;
            dst.GuinierViewMax = this.GuinierViewMax;

            dst.PixPitch = this.PixPitch;
            dst.ImgMarginWidth = this.ImgMarginWidth;
            dst.ImgMarginHeight = this.ImgMarginHeight;

            dst.LinkageFileSplit = this.LinkageFileSplit;
            dst.LinkageAveInterval = this.LinkageAveInterval;
            dst.LinkageChartWidth = this.LinkageChartWidth;
            dst.LinkageChartHeight = this.LinkageChartHeight;
            dst.LinkageTimeout = this.LinkageTimeout;
            dst.LinkageAbsorbRange = this.LinkageAbsorbRange;

            dst.LinkageAutorg = this.LinkageAutorg;

            // The new lists hold the same item objects as the source. Changing an item's fields
            // through the copy also changes it in the original, but adding or removing items does
            // not.
            dst.CustomFunc = new List<clsCustomFuncItem>(this.CustomFunc);

            dst.AdoptionThreshold = this.AdoptionThreshold;
            dst.AdoptionDetailOutput = this.AdoptionDetailOutput;

            dst.PointPickViewerMenu = new List<clsPointPickViewerMenu>(this.PointPickViewerMenu);

            dst.Debug = this.Debug;
            return dst;
        }
        object ICloneable.Clone()
        {
            return Clone();
        }

    }


    /// <summary>
    /// Linkage settings read from the "linkage" XML element; the only setting is the background
    /// file path.
    /// </summary>
    [XmlRoot("linkage")]
    public class clsLinkageConfig : ICloneable
    {
        [XmlElement("background_file")]
        public string BackgroundFile { get; set; }

        public clsLinkageConfig()
        {
            BackgroundFile = "";
        }

        public clsLinkageConfig Clone()
        {
            clsLinkageConfig dst = new clsLinkageConfig();
            dst.BackgroundFile = this.BackgroundFile;
            return dst;
        }
        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
