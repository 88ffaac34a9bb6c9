/*
 * Holds a 3x3 grid of candidate tilt pairs for the tilt search, plus a flat bundle of calibration
 * parameters. SetBase fills all nine pairs with one base pair and SetAddValue then spreads them by
 * the step, so a fresh grid needs both calls in that order. GetHorizontal and GetVertical read one
 * candidate by index.
 */
using System;
using System.Drawing;

namespace clsImgAggrPrj
{
	/// <summary>
	/// Field bundle. Calling new stCalibrationParam() with no arguments uses the struct's default
	/// constructor, which leaves the same zero values as this constructor's defaults.
	/// </summary>
	public struct stCalibrationParam
	{
		public double D;
		public int N;
		public int ImgWidth;
		public int ImgHeight;
		public PointF Center;
		public double Reliability;
		public double WaveLength;
		public double Distance;
		public double Horizontal;
		public double Vertical;
		public int EnableDataNum;
		public double PixPitch;
		public double Match;

		public stCalibrationParam(
								double dD = 0, int iN = 0, int iImgWidth = 0, int iImgHeight = 0, PointF pfCenter = new PointF(),
								double dReliability = 0, double dWavelength = 0, double dDistance = 0, double dHorizontal = 0, 
								double dVertical = 0, int iEnableDataNum = 0, double dPixPitch = 0, double dMatch = 0)
		{
			D = dD;
			N	= iN;
			ImgWidth = iImgWidth;
			ImgHeight = iImgHeight;
			Center = new PointF(pfCenter.X, pfCenter.Y);
			Reliability = dReliability;
			WaveLength = dWavelength;
			Distance = dDistance;
			Horizontal = dHorizontal;
			Vertical = dVertical;
			EnableDataNum = iEnableDataNum;
			PixPitch = dPixPitch;
			Match = dMatch;
		}
	}

	public class clsFrontBackTilts : IDisposable
	{
		private double m_dBaseHorizontal;
		private double m_dBaseVertical;
		private double m_dAddHori;
		private double m_dAddVert;

		public double AddHorizontal
		{
			get { return m_dAddHori; }
		}
		public double AddVertical
		{
			get { return m_dAddVert; }
		}

		/// <summary>
		/// Candidate index is 3*h + v, where h and v each pick base (0), base plus step (1) or base
		/// minus step (2); index 5 is (horizontal + step, vertical - step).
		/// </summary>
		private double [] m_dFrontBackHori = new double [9];
		private double [] m_dFrontBackVert = new double [9];

		public clsFrontBackTilts(double dHorizontal, double dVertical, double dAddHori, double dAddVert)
		{
			SetInit(dHorizontal, dVertical, dAddHori, dAddVert);

		}

		/// <summary>
		/// After Dispose both arrays are null, so any later SetBase, SetAddValue or GetTilts call
		/// throws NullReferenceException.
		/// </summary>
		public void Dispose()
		{
			m_dFrontBackHori = null;
			m_dFrontBackVert = null;
			GC.Collect();
		}

		public void SetInit(double dHorizontal, double dVertical, double dAddHori, double dAddVert)
		{
			SetBase(dHorizontal, dVertical);
			SetAddValue(dAddHori, dAddVert);
		}		

		public void SetBase(double dHorizontal, double dVertical)
		{
			m_dBaseHorizontal = dHorizontal;
			m_dBaseVertical = dVertical;

			m_dFrontBackHori[0] = m_dBaseHorizontal;
			m_dFrontBackHori[1] = m_dBaseHorizontal;
			m_dFrontBackHori[2] = m_dBaseHorizontal;
			m_dFrontBackHori[3] = m_dBaseHorizontal;
			m_dFrontBackHori[4] = m_dBaseHorizontal;
			m_dFrontBackHori[5] = m_dBaseHorizontal;
			m_dFrontBackHori[6] = m_dBaseHorizontal;
			m_dFrontBackHori[7] = m_dBaseHorizontal;
			m_dFrontBackHori[8] = m_dBaseHorizontal;

			m_dFrontBackVert[0] = m_dBaseVertical;
			m_dFrontBackVert[1] = m_dBaseVertical;
			m_dFrontBackVert[2] = m_dBaseVertical;
			m_dFrontBackVert[3] = m_dBaseVertical;
			m_dFrontBackVert[4] = m_dBaseVertical;
			m_dFrontBackVert[5] = m_dBaseVertical;
			m_dFrontBackVert[6] = m_dBaseVertical;
			m_dFrontBackVert[7] = m_dBaseVertical;
			m_dFrontBackVert[8] = m_dBaseVertical;
		}

		/// <summary>
		/// Adds onto the current pairs instead of resetting them. Base (1, 2) with step (10, 10)
		/// makes index 4 (11, 12) and index 8 (-9, -8); a second call with (5, 5) and no SetBase
		/// between makes index 4 (16, 17).
		/// </summary>
		public void SetAddValue(double dAddHorizontal, double dAddVertical)
		{
			m_dAddHori = dAddHorizontal;
			m_dAddVert = dAddVertical;

			//--
			m_dFrontBackHori[3] += m_dAddHori;
			m_dFrontBackHori[4] += m_dAddHori;
			m_dFrontBackHori[5] += m_dAddHori;

			//--
			m_dFrontBackHori[6] -= m_dAddHori;
			m_dFrontBackHori[7] -= m_dAddHori;
			m_dFrontBackHori[8] -= m_dAddHori;

			//--
			m_dFrontBackVert[1] += m_dAddVert;
			m_dFrontBackVert[2] -= m_dAddVert;

			m_dFrontBackVert[4] += m_dAddVert;
			m_dFrontBackVert[5] -= m_dAddVert;

			m_dFrontBackVert[7] += m_dAddVert;
			m_dFrontBackVert[8] -= m_dAddVert;
		}

		public bool GetHorizontal(int iIndex, ref double retHorizontal)
		{
			return GetTilts(iIndex, true, ref retHorizontal);
		}
		public bool GetVertical(int iIndex, ref double retVertical)
		{
			return GetTilts(iIndex, false, ref retVertical);
		}

		/// <summary>
		/// Writes 0 and returns false for an index outside 0..8; otherwise copies that candidate's
		/// value and returns true.
		/// </summary>
		private bool GetTilts(int iIndex, bool bHorizontal, ref double retTilts)
		{
			bool bReturn = false;

			retTilts = 0;

			if (bHorizontal)
			{
				if (iIndex >= 0 && iIndex < m_dFrontBackHori.Length)
				{
					retTilts = m_dFrontBackHori[iIndex];
					bReturn = true;
				}
			}
			else
			{
				if (iIndex >= 0 && iIndex < m_dFrontBackVert.Length)
				{
					retTilts = m_dFrontBackVert[iIndex];
					bReturn = true;
				}
			}

			return bReturn;
		}
	}
}
