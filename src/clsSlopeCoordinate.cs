/*
 * Converts between scattering angle and pixel position on a flat detector that may be tilted,
 * given the beam center in pixels, the sample distance, the pixel size and two tilt angles.
 * Angle-to-pixel paths (GetPointToAngle, GetCoordinateArr, GetCenterToConvPoint) solve the
 * sample–center–pixel triangle with the law of sines. The pixel-to-distance path
 * (GetDistanceToPoint) rotates the pixel offset and measures its angle from the beam axis. Every
 * tilt-aware path first calls SetDetecTilts, which rebuilds the rotation matrix in m_stDetec
 * through UpdateDetectorStruct, so that shared struct is rewritten on each call.
 */
using System;
using System.Drawing;

namespace clsImgAggrPrj
{
    public class clsSlopeCoordinate
    {
        /// <summary>
        /// Scratch geometry for all tilt-aware calls. Each call overwrites dR and the matrices
        /// before reading them, so no result depends on the previous call's tilts. dP is set only
        /// by the constructors.
        /// </summary>
        stDetectorGeometry m_stDetec;

        public PointF Center { get; set; }
        public double Distance { get; set; }
        /// <summary>
        /// Sample distance converted to pixels. For example, Distance 200 with PxWidth and PxHeight
        /// 0.1 and PxPitch 1 gives 200 / 0.1 = 2000. A zero PxPitch or pixel size makes this
        /// infinite.
        /// </summary>
        public double PixDistance
        {
            get
            {
                return Distance / (PxDist * PxPitch);
            }
        }

        private double m_dPxWidth = double.NaN;
        public double PxWidth
        {
            get
            {
                return m_dPxWidth;
            }
        }

        private double m_dPxHeight = double.NaN;
        public double PxHeight
        {
            get
            {
                return m_dPxHeight;
            }
        }

        /// <summary>
        /// Mean of the two pixel sides, e.g. 0.1 and 0.2 give 0.15; both sides are fixed at
        /// construction.
        /// </summary>
        public double PxDist
        {
            get
            {
                return (PxWidth + PxHeight) / 2.0;
            }
        }
        public double PxPitch { get; set; }
        /// <summary>
        /// Tilts are read through RadHorizontal and RadVertical on every tilt-aware call, so
        /// setting them changes later results at once. A NaN that reaches SetDetecTilts counts as
        /// no tilt.
        /// </summary>
        public double Horizontal { get; set; } = double.NaN;
        public double RadHorizontal
        {
            get
            {
                return clsSettingUtil.getRadianFromDegree(Horizontal);
            }
        }
        public double Vertical { get; set; } = double.NaN;
        public double RadVertical
        {
            get
            {
                return clsSettingUtil.getRadianFromDegree(Vertical);
            }
        }

        /// <summary>
        /// Untilted angle in radians; dRadius must be in the unit of Distance. For example, radius
        /// 20 at distance 200 gives atan(0.1) ≈ 0.0997.
        /// </summary>
        public double GetTwoTheta(double dRadius)
        {
            return Math.Atan(dRadius / Distance);
        }

        /// <summary>
        /// dR and dP are allocated here because SetDetecTilts writes into dR. dP captures Center
        /// and PixDistance at this moment, so later setter changes to Center or Distance do not
        /// reach GetPixelTheta.
        /// </summary>
        public clsSlopeCoordinate(PointF pfCenter, double dDistance, double dPxWidth, double dPxHeight, double dPxPitch, double dHorizontal = double.NaN, double dVertical = double.NaN)
        {
            Center = new PointF(pfCenter.X, pfCenter.Y);
            Distance = dDistance;
            m_dPxWidth = dPxWidth;
            m_dPxHeight = dPxHeight;
            PxPitch = dPxPitch;
            Horizontal = dHorizontal;
            Vertical = dVertical;

            m_stDetec.dR = new double[3];
            m_stDetec.dP = new double[3];
            m_stDetec.dP[0] = Center.X;
            m_stDetec.dP[1] = Center.Y;
            m_stDetec.dP[2] = PixDistance;
        }

        /// <summary>
        /// Gets its own dR and dP arrays, so tilt calls on the copy never write into the source's
        /// state.
        /// </summary>
        public clsSlopeCoordinate(clsSlopeCoordinate src)
        {
            Center = new PointF(src.Center.X, src.Center.Y);
            Distance = src.Distance;
            m_dPxWidth = src.PxWidth;
            m_dPxHeight = src.PxHeight;
            PxPitch = src.PxPitch;
            Horizontal = src.Horizontal;
            Vertical = src.Vertical;

            m_stDetec.dR = new double[3];
            m_stDetec.dP = new double[3];
            m_stDetec.dP[0] = Center.X;
            m_stDetec.dP[1] = Center.Y;
            m_stDetec.dP[2] = PixDistance;
        }

        ~clsSlopeCoordinate()
        {
            GC.Collect();
        }

        /// <summary>
        /// Rounds to the nearest pixel with ties to even, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        Point GetCoordinatePos(double dAngle, double dTheta)
        {
            int ix = 0;
            int iy = 0;

            PointF pf = GetPointToAngle(dTheta, dAngle);
            ix = (int)Math.Round(pf.X, 0, MidpointRounding.ToEven);
            iy = (int)Math.Round(pf.Y, 0, MidpointRounding.ToEven);

            return new Point(ix, iy);
        }

        public Point[] GetCoordinateArr(double dRadius, double dTheta, int iSector)
        {
            // Returns iSector points spaced evenly in azimuth on the ring for dTheta, starting at
            // 0 degrees; iSector 4 samples 0, 90, 180 and 270. iSector 0 gives an empty array, and
            // a negative count throws when the array is created.
            Point[] ret = new Point[iSector];

            double dDiv = 360.0 / iSector;

            for (int i = 0; i < iSector; i++)
            {
                ret[i] = GetCoordinatePos(dDiv * i, dTheta);
            }
            return ret;
        }

        /// <summary>
        /// dTheta is half the scattering angle in radians, and dAngle is the azimuth in degrees
        /// measured from the +x pixel axis. The in-plane direction (cos, sin) is rotated by the
        /// tilts to get dGamma, the angle at the beam center between the pixel direction and the
        /// line back to the sample. dBeta, the angle at the pixel, closes the triangle.
        /// </summary>
        public PointF GetPointToAngle(double dTheta, double dAngle)
        {
            double dTwoThetaRad = 2.0 * dTheta;
            double dAngleRad = clsSettingUtil.getRadianFromDegree(dAngle);

            double dPx = Math.Cos(dAngleRad);
            double dPy = Math.Sin(dAngleRad);
            double dGamma = GetGammaWithTilts(dPx, dPy);
            double dBeta = Math.PI - dTwoThetaRad - dGamma;

            // Law of sines: radius / sin(2θ) = PixDistance / sin(β). Without tilt γ is π/2, so
            // this reduces to PixDistance · tan(2θ); PixDistance 1000 and 2θ = 0.1 rad give about
            // 100.3 pixels.
            var dRadiusPx = PixDistance * Math.Sin(dTwoThetaRad) / Math.Sin(dBeta);
            var px = Center.X + dRadiusPx * Math.Cos(dAngleRad);
            var py = Center.Y + dRadiusPx * Math.Sin(dAngleRad);

            return new PointF((float)px, (float)py);
        }

        /// <summary>
        /// Uses the same radius as GetPointToAngle but subtracts the ring offset from pfAft instead
        /// of adding it to Center. The result is the center that would put this angle and azimuth
        /// at pfAft; the current Center is not used.
        /// </summary>
        public PointF GetCenterToConvPoint(double dTheta, double dAngle, PointF pfAft)
        {
            PointF retPt = new PointF();
            double dTwoThetaRad = 2.0 * dTheta;
            double dAngleRad = clsSettingUtil.getRadianFromDegree(dAngle);

            double dPx = Math.Cos(dAngleRad);
            double dPy = Math.Sin(dAngleRad);
            double dGamma = GetGammaWithTilts(dPx, dPy);
            double dBeta = Math.PI - dTwoThetaRad - dGamma;

            double dRadiusPx = PixDistance * Math.Sin(dTwoThetaRad) / Math.Sin(dBeta);
            retPt.X = pfAft.X - (float)(dRadiusPx * Math.Cos(dAngleRad));
            retPt.Y = pfAft.Y - (float)(dRadiusPx * Math.Sin(dAngleRad));

            return retPt;
        }

        /// <summary>
        /// Sample distance, in Distance's unit, implied by pfPos: its pixel distance from Center
        /// divided by tan(2θ), then scaled by pixel size. With zero tilt and Center and Distance
        /// unchanged since construction, this returns Distance itself. When pfPos equals Center,
        /// both terms are 0 and the result is NaN.
        /// </summary>
        public double GetDistanceToPoint(double dAngle, PointF pfPos)
        {
            double dD = clsSettingUtil.getDistance2Point(Center, pfPos);
            double dTheta = GetThetaWithTilts(pfPos.X, pfPos.Y);
            double dTwoThetaRad = 2.0 * dTheta;
            return dD / Math.Tan(dTwoThetaRad) * (PxDist * PxPitch);
        }

        /// <summary>
        /// Tilts come from the arguments, already in radians, rather than from Horizontal and
        /// Vertical, and dTwoTheta is already the full scattering angle. dModRadius is rescaled by
        /// sin(β)·tan(2θ)/sin(2θ). With zero tilt sin(β) = cos(2θ), so the factor is 1 and
        /// dModRadius comes back unchanged.
        /// </summary>
        public double GetRadiusToTilts(double dTwoTheta, double dModRadius, double dAngle, double dRadHorizontal, double dRadVertical)
        {
            double dAngleRad = clsSettingUtil.getRadianFromDegree(dAngle);
            SetDetecTilts(dRadHorizontal, dRadVertical);
            double dPx = Math.Cos(dAngleRad);
            double dPy = Math.Sin(dAngleRad);
            double dGamma = GetPixelGamma(dPx, dPy);
            double dBeta = Math.PI - dTwoTheta - dGamma;

            return dModRadius * Math.Sin(dBeta) / Math.Sin(dTwoTheta) * Math.Tan(dTwoTheta);
        }
        /// <summary>
        /// Vertical tilt becomes rotation about the x axis and horizontal tilt rotation about the y
        /// axis, with none about z; NaN is stored as 0. bUsed is set first because
        /// UpdateDetectorStruct does nothing without it.
        /// </summary>
        private void SetDetecTilts(double dRadHorizontal, double dRadVertical)
        {
            m_stDetec.bUsed = true;
            m_stDetec.dR[0] = double.IsNaN(dRadVertical) ? 0.0 : dRadVertical;
            m_stDetec.dR[1] = double.IsNaN(dRadHorizontal) ? 0.0 : dRadHorizontal;
            m_stDetec.dR[2] = 0.0;
            UpdateDetectorStruct();
        }

        private double GetThetaWithTilts(double px, double py)
        {
            SetDetecTilts(RadHorizontal, RadVertical);
            return GetPixelTheta(px, py);
        }
        private double GetGammaWithTilts(double px, double py)
        {
            return GetGammaWithTilts(px, py, RadHorizontal, RadVertical);
        }

        private double GetGammaWithTilts(double px, double py, double dRadHorizontal, double dRadVertical)
        {
            SetDetecTilts(dRadHorizontal, dRadVertical);
            return GetPixelGamma(px, py);
        }

        /// <summary>
        /// Builds the rotation matrix from the rotation vector dR with the axis-angle (Rodrigues)
        /// formula, then its determinant and adjugate. The inverse fields are cleared first, so a
        /// zero rotation or a zero determinant leaves them at 0 with bInverse false.
        /// </summary>
        void UpdateDetectorStruct()
        {
            if (!m_stDetec.bUsed)
            {
                return;
            }

            double drx = m_stDetec.dR[0];
            double dry = m_stDetec.dR[1];
            double drz = m_stDetec.dR[2];
            m_stDetec.bInverse = false;
            m_stDetec.dInvDatA = 0.0;
            m_stDetec.dInv00 = 0.0;
            m_stDetec.dInv01 = 0.0;
            m_stDetec.dInv02 = 0.0;
            m_stDetec.dInv10 = 0.0;
            m_stDetec.dInv11 = 0.0;
            m_stDetec.dInv12 = 0.0;
            m_stDetec.dInv20 = 0.0;
            m_stDetec.dInv21 = 0.0;
            m_stDetec.dInv22 = 0.0;
            double dChi = Math.Sqrt(Math.Pow(drx, 2) + Math.Pow(dry, 2) + Math.Pow(drz, 2));
            // A zero vector has no axis to normalize, so the identity matrix is used instead, for
            // example when both tilts are NaN or 0.
            if (dChi == 0.0)
            {
                m_stDetec.dRho00 = 1.0;
                m_stDetec.dRho01 = 0.0;
                m_stDetec.dRho02 = 0.0;
                m_stDetec.dRho10 = 0.0;
                m_stDetec.dRho11 = 1.0;
                m_stDetec.dRho12 = 0.0;
                m_stDetec.dRho20 = 0.0;
                m_stDetec.dRho21 = 0.0;
                m_stDetec.dRho22 = 1.0;
                return;
            }
            drx /= dChi;
            dry /= dChi;
            drz /= dChi;
            double dCosChi = Math.Cos(dChi);
            double dSinChi = Math.Sin(dChi);
            double dOneMinusCosChi = 1.0 - dCosChi;
            // Example: dR = (0.01, 0, 0) gives χ = 0.01 and axis x, so the rows are (1, 0, 0), (0,
            // cos 0.01, −sin 0.01) and (0, sin 0.01, cos 0.01).
            m_stDetec.dRho00 = dCosChi + drx * drx * dOneMinusCosChi;
            m_stDetec.dRho01 = drx * dry * dOneMinusCosChi - drz * dSinChi;
            m_stDetec.dRho02 = dry * dSinChi + drx * drz * dOneMinusCosChi;
            m_stDetec.dRho10 = drz * dSinChi + drx * dry * dOneMinusCosChi;
            m_stDetec.dRho11 = dCosChi + dry * dry * dOneMinusCosChi;
            m_stDetec.dRho12 = -drx * dSinChi + dry * drz * dOneMinusCosChi;
            m_stDetec.dRho20 = -dry * dSinChi + drx * drz * dOneMinusCosChi;
            m_stDetec.dRho21 = drx * dSinChi + dry * drz * dOneMinusCosChi;
            m_stDetec.dRho22 = dCosChi + drz * drz * dOneMinusCosChi;
            double dDetTerm1 = m_stDetec.dRho00 * m_stDetec.dRho11 * m_stDetec.dRho22;
            double dDetTerm2 = m_stDetec.dRho10 * m_stDetec.dRho21 * m_stDetec.dRho02;
            double dDetTerm3 = m_stDetec.dRho20 * m_stDetec.dRho01 * m_stDetec.dRho12;
            double dDetTerm4 = m_stDetec.dRho00 * m_stDetec.dRho21 * m_stDetec.dRho12;
            double dDetTerm5 = m_stDetec.dRho20 * m_stDetec.dRho11 * m_stDetec.dRho02;
            double dDetTerm6 = m_stDetec.dRho10 * m_stDetec.dRho01 * m_stDetec.dRho22;
            // Determinant by the rule of Sarrus; for a rotation matrix it is 1 up to rounding.
            double dDet = dDetTerm1 + dDetTerm2 + dDetTerm3 - (dDetTerm4 + dDetTerm5 + dDetTerm6);
            if (dDet != 0.0)
            {
                m_stDetec.bInverse = true;
                m_stDetec.dInvDatA = 1.0 / dDet;
                // These are the adjugate entries, not yet divided by the determinant; multiply
                // them by dInvDatA to get the inverse.
                m_stDetec.dInv00 = m_stDetec.dRho11 * m_stDetec.dRho22 - m_stDetec.dRho12 * m_stDetec.dRho21;
                m_stDetec.dInv01 = m_stDetec.dRho02 * m_stDetec.dRho21 - m_stDetec.dRho01 * m_stDetec.dRho22;
                m_stDetec.dInv02 = m_stDetec.dRho01 * m_stDetec.dRho12 - m_stDetec.dRho02 * m_stDetec.dRho11;
                m_stDetec.dInv10 = m_stDetec.dRho12 * m_stDetec.dRho20 - m_stDetec.dRho10 * m_stDetec.dRho22;
                m_stDetec.dInv11 = m_stDetec.dRho00 * m_stDetec.dRho22 - m_stDetec.dRho02 * m_stDetec.dRho20;
                m_stDetec.dInv12 = m_stDetec.dRho02 * m_stDetec.dRho10 - m_stDetec.dRho00 * m_stDetec.dRho12;
                m_stDetec.dInv20 = m_stDetec.dRho10 * m_stDetec.dRho21 - m_stDetec.dRho11 * m_stDetec.dRho20;
                m_stDetec.dInv21 = m_stDetec.dRho01 * m_stDetec.dRho20 - m_stDetec.dRho00 * m_stDetec.dRho21;
                m_stDetec.dInv22 = m_stDetec.dRho00 * m_stDetec.dRho11 - m_stDetec.dRho01 * m_stDetec.dRho10;
            }
        }

        /// <summary>
        /// px and py here are the unit azimuth direction (cos, sin), not a pixel. The rotated
        /// direction's angle to the z axis is subtracted from π to give γ. Untilted, the dot
        /// product is 0 and γ = π/2. Tilted by φ about x, azimuth 90° maps to (0, cos φ, sin φ) and
        /// γ = π/2 + φ.
        /// </summary>
        double GetPixelGamma(double px, double py)
        {
            double[] arrVector = new double[3];
            double[] arrAxis = { 0.0, 0.0, 1.0 };
            double dArc;

            // x, y ピクセル → x, y, z 座標（正規化なし）

            ConvDirectionToXYZ(px, py, ref arrVector);

            double[] arrUnit = new double[3];
            NormalizeVector(arrVector, ref arrUnit);

            double dCos = arrAxis[0] * arrUnit[0] + arrAxis[1] * arrUnit[1] + ((arrAxis[2]) * (arrUnit[2]));
            dArc = Math.Acos(dCos);
            return ((Math.PI) - dArc);
        }

        /// <summary>
        /// px and py are pixel coordinates. The offset from the center in dP is rotated, placed at
        /// z = PixDistance, and half of its angle to the z axis is returned. Untilted, a pixel 100
        /// from the center with PixDistance 1000 gives 2θ ≈ 0.0997 and θ ≈ 0.0498 rad.
        /// </summary>
        double GetPixelTheta(double px, double py)
        {
            double[] arrVector = new double[3];
            double[] arrAxis = { 0.0, 0.0, 1.0 };
            double dArc;

            // x, y ピクセル → x, y, z 座標（正規化なし）
            ConvPixelToXYZ(px, py, ref arrVector);

            double[] arrUnit = new double[3];
            // 座標ベクトルを正規化
            NormalizeVector(arrVector, ref arrUnit);

            double dCos = arrAxis[0] * arrUnit[0] + arrAxis[1] * arrUnit[1] + ((arrAxis[2]) * (arrUnit[2]));
            dArc = Math.Acos(dCos);
            return dArc / 2.0;
        }

        /// <summary>
        /// arrPlanePos[2] is 0, so the third matrix column adds nothing: only the in-plane vector
        /// (px, py, 0) is rotated, with no shift and no distance added.
        /// </summary>
        void ConvDirectionToXYZ(double px, double py, ref double[] retArr)
        {
            double wkX = px;
            double wkY = py;
            double zfX;
            double zfY;
            double zfZ;

            double[] arrPlanePos = { 0, 0, 0 };
            zfX = m_stDetec.dRho00 * (wkX) + m_stDetec.dRho01 * (wkY) + m_stDetec.dRho02 * (arrPlanePos[2]);
            zfY = m_stDetec.dRho10 * (wkX) + m_stDetec.dRho11 * (wkY) + m_stDetec.dRho12 * (arrPlanePos[2]);
            zfZ = m_stDetec.dRho20 * (wkX) + m_stDetec.dRho21 * (wkY) + m_stDetec.dRho22 * (arrPlanePos[2]);

            retArr[0] = zfX;
            retArr[1] = zfY;
            retArr[2] = zfZ;
        }


        void ConvPixelToXYZ(double px, double py, ref double[] retArr)
        {
            // Subtracts the center stored in dP, so pixel coordinates become offsets from the beam
            // center before rotation.
            double wkX = px - m_stDetec.dP[0];
            double wkY = py - m_stDetec.dP[1];
            double zfX;
            double zfY;
            double zfZ;

            double[] arrPlanePos = { 0, 0, 0 };
            zfX = m_stDetec.dRho00 * (wkX) + m_stDetec.dRho01 * (wkY) + m_stDetec.dRho02 * (arrPlanePos[2]);
            zfY = m_stDetec.dRho10 * (wkX) + m_stDetec.dRho11 * (wkY) + m_stDetec.dRho12 * (arrPlanePos[2]);
            zfZ = m_stDetec.dRho20 * (wkX) + m_stDetec.dRho21 * (wkY) + m_stDetec.dRho22 * (arrPlanePos[2]);
            // The sample distance is added after rotation, which places the rotated detector point
            // in front of the sample along z.
            zfZ = zfZ + m_stDetec.dP[2];

            retArr[0] = zfX;
            retArr[1] = zfY;
            retArr[2] = zfZ;
        }

        /// <summary>
        /// Reads only the first three elements and writes a fresh 3-element array to retVector. It
        /// returns false for a zero-length vector and leaves retVector all 0. GetPixelGamma and
        /// GetPixelTheta do not read the result, so a zero vector gives them a dot product of 0.
        /// </summary>
        public bool NormalizeVector(double[] dVector, ref double[] retVector)
        {

            bool ret = true;
            retVector = new double[3];
            double dLen = Math.Sqrt(Math.Pow(dVector[0], 2) + Math.Pow(dVector[1], 2) + Math.Pow(dVector[2], 2));
            if (dLen == 0.0)
            {
                ret = false;
            }
            else
            {
                retVector[0] = dVector[0] / dLen;
                retVector[1] = dVector[1] / dLen;
                retVector[2] = dVector[2] / dLen;
                ret = true;
            }
            return ret;
        }

    }


}
