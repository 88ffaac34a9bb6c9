/*
 * Plain data structs with public fields and no behavior, grouping the values for calibration
 * points, detector geometry, fit defaults, tag records, image samples and peaks. They are value
 * types and are copied on assignment, but array fields such as dR and dP in stDetectorGeometry
 * still point to the same arrays after a copy.
 */
namespace clsImgAggrPrj
{
    using System.Drawing;

    public struct stCalibrationPoint
    {
        public bool bEnable;
        public double dAngle;
        public PointF pfPos;
        public double dDistance;
        public double dTwoTheta;
        public double dValue;
    }

    /// <summary>
    /// Working state for clsSlopeCoordinate: a rotation vector, the 3×3 rotation matrix built from
    /// it, and that matrix's adjugate and determinant; bUsed must be true before
    /// UpdateDetectorStruct rebuilds the matrices.
    /// </summary>
    public struct stDetectorGeometry
    {
        public bool bUsed;
        public int iNx;
        public int iNy;
        public double dSizeX;
        public double dSizeY;
        /// <summary>
        /// Rotation vector (x, y, z) in radians: its length is the rotation angle and its direction
        /// is the axis. It is null by default, so it must be allocated before any tilt is written.
        /// </summary>
        public double[] dR;
        /// <summary>
        /// Reference point: x and y are the beam center in pixels and z is the sample distance in
        /// pixels.
        /// </summary>
        public double[] dP;
        /// <summary>
        /// Row-major rotation matrix: dRhoRC is row R, column C.
        /// </summary>
        public double dRho00;
        public double dRho01;
        public double dRho02;
        public double dRho10;
        public double dRho11;
        public double dRho12;
        public double dRho20;
        public double dRho21;
        public double dRho22;
        public bool bInverse;
        /// <summary>
        /// Reciprocal of the determinant; multiplying the dInv entries by it gives the inverse. It
        /// stays 0, with bInverse false, when the determinant is 0.
        /// </summary>
        public double dInvDatA;
        public double dInv00;
        public double dInv01;
        public double dInv02;
        public double dInv10;
        public double dInv11;
        public double dInv12;
        public double dInv20;
        public double dInv21;
        public double dInv22;
    }

    public struct stGnuFitDefInfo
    {
        public bool bEnabled;
        public int iMinIdx;
        public int iMaxIdx;
        public double dDefPeak;
        public double dDefPkIdx;
        public double dDefHalfDist;
    }

    public struct stIFDData
    {
        public stIFDTag stTag;
        public int iDataType;
        public int iDataNum;
        public int iData;
        public string sData;
    }

    public struct stIFDTag
    {
        public int iId;
        public string sTag;
    }

    public struct stImageInfo
    {
        public int i;
        public bool bEnabled;
        public Point pPos;
        public double dValue;
    }

    public struct stPointInfo
    {
        public double dValX;
        public double dValY;
        public double dValLogY;
        public double dValX4;
        public double dValX3;
        public double dValX2;
        public double dValX2LogY;
        public double dValXLogY;
        public Point pPos;
    }

    public struct stRefineCalibrationFlg
    {
        public bool bCenter;
        public bool bWaveLength;
        public bool bDistance;
        public bool bTilts;
    }

    public struct stSpellFix
    {
        public string sFileName;
        public bool bTag;
        public string sFix;
        public string sMiss;
    }

    public struct stSurveyPeak
    {
        public double d;
        public double dAngle;
        public bool bExist;
        public stImageInfo stPeak;
    }
}
