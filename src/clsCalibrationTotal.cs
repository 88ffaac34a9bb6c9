/*
 * Refines detector tilts against a list of calibration rings. RefineTiltsTotal pushes the geometry
 * into every ring, runs AdjustTiltsPoints once per survey point index, and averages the tilts of
 * the points that succeed. AdjustTiltsPoints scores a 3x3 grid of candidate tilt pairs from
 * clsFrontBackTilts. Each candidate's score is the average of the ring values from
 * GetSubtractFrontBackTilts. The search moves to a better neighbour, shrinks the step when the
 * base wins, and ends after enough shrinks or on failure.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace clsImgAggrPrj
{
	/// <summary>
	/// Plain record of one point's values; Clone copies every field into a new instance.
	/// </summary>
	public class clsCalibrationCycleInfo : ICloneable
	{
		public bool bEnable;
		public double dAngle;
		public PointF pfPos;
		public double dDistance;
		public double dTheta;
		public double dRadius;
		public double dValue;

		/// <summary>
		/// ICloneable
		/// </summary>
		/// <returns></returns>
		public clsCalibrationCycleInfo Clone()  
		{  
			return new clsCalibrationCycleInfo
			{
				bEnable = this.bEnable,
				dAngle = this.dAngle,
				pfPos = new PointF(pfPos.X, pfPos.Y),

				dDistance = this.dDistance,
				dTheta = this.dTheta,
				dRadius = this.dRadius,
				dValue = this.dValue,
			};
		}  
		object ICloneable.Clone()  
		{  
			return Clone();  
		}
	}

	public class clsCalibrationTotal
	{
		/// <summary>
		/// Calibration rings, one for each d of the calibrant
		/// </summary>
		List<clsCalibrationCircle> m_arrCircleData;
		double m_dHorizontal = double.NaN;
		double m_dVertical = double.NaN;

		/// <summary>
		/// Result of tilt refinement for one survey point index; only entries whose bEnable is true
		/// enter the average in RefineTiltsTotal.
		/// </summary>
		public struct stRefTitls
		{
			public bool bEnable;
			public double dHorizontal;
			public double dVertical;

			public stRefTitls(bool enabled, double horizontal, double vertical)
			{
				bEnable = enabled;
				dHorizontal = horizontal;
				dVertical = vertical;
			}
		}
		#region Member Variables

		private double m_dWavelength;
		/// <summary>
		/// Wavelength
		/// </summary>
		public double Wavelength
		{
			get { return m_dWavelength; }
			set { m_dWavelength = value; }
		}

		private double m_dDistance;
		/// <summary>
		/// Distance between sample and detector
		/// </summary>
		public double Distance
		{
			get { return m_dDistance; }
			set { m_dDistance = value; }
		}

		
		/// <summary>
		/// Horizontal tilt of the pattern
		/// </summary>
		public double Horizontal
		{
			get { return m_dHorizontal; }
			set { m_dHorizontal = value; }
		}

		/// <summary>
		/// Vertical tilt of the pattern
		/// </summary>
		public double Vertical
		{
			get { return m_dVertical; }
			set { m_dVertical = value; }
		}


		/// <summary>
		/// Beam center
		/// </summary>
		private PointF m_pfCenter;
		public PointF Center
		{
			get { return m_pfCenter; }
			set { m_pfCenter = new PointF(value.X, value.Y); }
		}

		/// <summary>
		/// Distance per image pixel
		/// </summary>
		private double m_dPxWidth;
		private double m_dPxHeight;
		public double PxDist
		{
			// Mean of pixel width and height, e.g. 0.1 and 0.2 give 0.15.
			get { return ((m_dPxWidth + m_dPxHeight) / 2); }
		}

		

		#endregion
		#region Con/Destruction
		/// <summary>
		/// Constructor
		/// </summary>	
		public clsCalibrationTotal(double wavelength, double distance, double horizontal, double vertical, PointF center, double pxWidth, double pxHeight)
		{			
			//calibration factor
			m_dWavelength = wavelength;
			m_dDistance = distance;
			m_dHorizontal = horizontal;
			m_dVertical = vertical;
			m_pfCenter = new PointF(center.X, center.Y);
			m_dPxWidth = pxWidth;
			m_dPxHeight = pxHeight;
			m_arrCircleData = new List<clsCalibrationCircle>();
			m_arrCircleData.Clear();

		}

		/// <summary>
		/// Destructor
		/// </summary>
		~clsCalibrationTotal()
		{
			// Finalizer: empties and drops the ring list, then forces a garbage collection.
			if (m_arrCircleData != null)
			{
				m_arrCircleData.Clear();
				m_arrCircleData = null;
			}

			GC.Collect();
		}

		#endregion
		#region Calibration rings
		/// <summary>
		/// Adds a calibration ring
		/// </summary>
		/// <param name="circle">Calibration ring</param>
		public void AddCircleData(clsCalibrationCircle circle)
		{
			// Duplicate D values are accepted, but GetCircleIndex only ever finds the first ring
			// with a given D.
			m_arrCircleData.Add(circle);
		}

		/// <summary>
		/// Returns the ring at the index
		/// </summary>
		/// <param name="index"></param>
		/// <returns>Calibration ring</returns>
		public clsCalibrationCircle GetCircleData(int index)
		{
			return m_arrCircleData[index];
		}

		/// <summary>
		/// Returns the ring of the d value
		/// </summary>
		/// <param name="d"></param>
		/// <returns>Calibration ring</returns>
		public clsCalibrationCircle GetCircleData(double d)
		{
			// Returns null when no ring has exactly this D.
			clsCalibrationCircle circle = null;

			int index = GetCircleIndex(d);

			if (index >= 0)
			{
				circle = GetCircleData(index);
			}

			return circle;
		}

		/// <summary>
		/// Index of the ring of the d value
		/// </summary>
		/// <param name="d"></param>
		/// <returns></returns>
		public int GetCircleIndex(double d)
		{
			int index = -1;

			for (int i = 0; i < m_arrCircleData.Count; i++)
			{
				// Exact floating-point equality: 2.3549 does not match a ring whose D is
				// 2.35490001. The first match wins, and the result is -1 when nothing matches.
				if (m_arrCircleData[i].D == d)
				{
					index = i;
					break;
				}
			}

			return index;
		}

		/// <summary>
		/// Replaces the ring at the index
		/// </summary>
		/// <param name="index"></param>
		/// <param name="circle"></param>
		public void UpdateCircleData(int index, clsCalibrationCircle circle)
		{
			// delete 
			DeleteCircleData(index);

			// Insert
			m_arrCircleData.Insert(index, circle);
		}

		/// <summary>
		/// Deletes the ring at the index
		/// </summary>
		/// <param name="index"></param>
		public void DeleteCircleData(int index)
		{
			// Throws for an index outside 0..Count-1; later rings shift down one index, so indices
			// held by callers go stale.
			m_arrCircleData.RemoveAt(index);
		}

		/// <summary>
		/// Number of calibration rings
		/// </summary>
		/// <returns>Number of rings</returns>
		public int CountCircleData()
		{
			return m_arrCircleData.Count;
		}
		#endregion

		/// <summary>
		/// The loop bound is the list count, so retCircles must hold at least that many rings. The
		/// array from ToArray holds the list's own ring objects, so the list's rings are updated
		/// too.
		/// </summary>
		public void SetCircleParamAll(PointF pfCenter, double dWavelength, double dDistance, double dHorizontal, double dVertical, ref clsCalibrationCircle[] retCircles)
		{
			for (int i = 0; i < m_arrCircleData.Count; i++)
			{
				retCircles[i].Center = new PointF(pfCenter.X, pfCenter.Y);
				retCircles[i].Wavelength = dWavelength;
				// Distance is multiplied by 10^7 before it reaches the ring, e.g. 0.15 becomes
				// 1,500,000.
				retCircles[i].Distance = dDistance * Math.Pow(10, 7);

				retCircles[i].SetTilts(dHorizontal, dVertical);
				retCircles[i].SetTwoTheta();
				retCircles[i].SetDefRadius();
			}
		}

		/// <summary>
		/// Refines the tilts (Horizontal, Vertical) at each point over all rings (d) and averages the points that succeed
		/// </summary>
		/// <param name="dDefHorizontal">Initial horizontal tilt</param>
		/// <param name="dDefVertical">Initial vertical tilt</param>
		/// <param name="retHorizontal">Refined tilt, set when at least one point succeeds</param>
		/// <param name="retVertical">Refined tilt, set when at least one point succeeds</param>		
		public bool RefineTiltsTotal(PointF pfCenter, double dWavelength, double dDistance, double dDefHorizontal, double dDefVertical, 
			ref double retHorizontal, ref double retVertical)
		{
			bool bReturn = false;

			retHorizontal = dDefHorizontal;
			retVertical = dDefVertical;

			double dHorizontal = dDefHorizontal;
			double dVertical = dDefVertical;
			double dAddHorizontal = 0, dAddVertical = 0;

			clsCalibrationCircle[] circles = m_arrCircleData.ToArray();
			// The number of survey points comes from the first ring, so an empty ring list throws
			// IndexOutOfRangeException here.
			stRefTitls[] refTilts = new stRefTitls[circles[0].Count];
			double[] dEvals = new double[circles.Length];

			SetCircleParamAll(pfCenter, dWavelength, dDistance, dHorizontal, dVertical, ref circles);

			for (int posIndex = 0; posIndex < circles[0].Count; posIndex++)
			{
				// Every point starts from the same initial tilts, not from the previous point's
				// result. A failed point still records whatever values its search reached, and the
				// bEnable filter keeps those out of the average.
				bool bPointEnable = AdjustTiltsPoints(posIndex, circles, dHorizontal, dVertical, ref dAddHorizontal, ref dAddVertical);

				refTilts[posIndex] = new stRefTitls(bPointEnable, dAddHorizontal, dAddVertical);
			}

			double dSumHori = 0, dSumVert = 0;
			int iCount = 0;
			// Average of the results
			for (int i = 0; i < refTilts.Length; i++)
			{
				if (refTilts[i].bEnable)
				{
					dSumHori += refTilts[i].dHorizontal;
					dSumVert += refTilts[i].dVertical;

					iCount++;
				}

			}

			// Averages the successful points only: results (1.0, 2.0) and (3.0, 4.0) give
			// horizontal 2.0 and vertical 3.0. With no successes the defaults are returned and the
			// result is false.
			if (iCount > 0)
			{
				retHorizontal = dSumHori / iCount;
				retVertical = dSumVert / iCount;

				bReturn = true;
			}

			return bReturn;
		}

		private void SetCircleTilts(double dHorizontal, double dVertical, ref clsCalibrationCircle[] retCircles)
		{
			for (int i = 0; i < retCircles.Length; i++)
			{
				retCircles[i].SetTilts(dHorizontal, dVertical);				
			}
		}

		/// <summary>
		/// Returns true only when the step has been shrunk past iMaxCount times and both final
		/// tilts have an absolute value below 90. A lasting tie, no usable rings, or a rejected
		/// candidate gives false.
		/// </summary>
		public bool AdjustTiltsPoints(int iIndex, clsCalibrationCircle[] cCircles, double dInHorizontal, double dInVertical, ref double retHorizontal, ref double retVertical)
		{
			bool bDoReturn = false;
			retHorizontal = dInHorizontal;
			retVertical = dInVertical;

			double dHorizontal = dInHorizontal;
			double dVertical = dInVertical;

			// Starting step; each shrink halves it: 5, 2.5, 1.25, 0.625, 0.3125.
			double dAddition = 10;

			double dAddHori = dAddition;
			double dAddVert = dAddition;
			// -1 means no reference score yet; the first valid scoring stores the base candidate's
			// average.
			double dPrevSubAve = -1;
			bool bDo = true;
			int iLoopCount = 0;
			int iMaxCount = 5;

			bool[] bEnabledLayer = new bool[cCircles.Length];

			// A ring takes part only if its survey point at iIndex is enabled and lies inside the
			// image. Other rings give nine -1 entries, which GetIndexSmallerSub skips.
			for (int i = 0; i < cCircles.Length; i++)
			{
				bool bEnable = false;
				stCalibrationPoint pfPoint = cCircles[i].GetSurveyPoint(iIndex);
				if (pfPoint.bEnable && pfPoint.pfPos.X >= 0 && pfPoint.pfPos.X < cCircles[i].ImgWidth
									&& pfPoint.pfPos.Y >= 0 && pfPoint.pfPos.Y < cCircles[i].ImgHeight)
				{
					bEnable = true;					
				}

				bEnabledLayer[i] = bEnable;
			}
			

			List<double[]> arrSubRange = new List<double[]>();
			arrSubRange.Clear();

			double[] aveSubs = new double[9] {-1, -1, -1, -1, -1, -1, -1, -1, -1};
			int iIndexSubSmaller = -1;
			// Candidate grid around the starting tilts: index 0 is the base pair and 1..8 are its
			// neighbours at plus or minus the step.
			clsFrontBackTilts tiltInfo = new clsFrontBackTilts(dInHorizontal, dInVertical, dAddHori, dAddVert);
			while (bDo)
			{
				arrSubRange.Clear();
				for (int i = 0; i < cCircles.Length; i++)
				{
					double[] arrSubBox = new double[9] { -1, -1, -1, -1, -1, -1, -1, -1, -1};
					if (bEnabledLayer[i])
					{
						arrSubBox = cCircles[i].GetSubtractFrontBackTilts(iIndex, tiltInfo);
					}

					arrSubRange.Add(arrSubBox);
				}

				//getAverage
				aveSubs = new double[9] { -1, -1, -1, -1, -1, -1, -1, -1, -1};
				// Returns 0..8 for a unique best candidate, 9 for a tie at the best score, and -1
				// when no ring gave any score.
				iIndexSubSmaller = GetIndexSmallerSub(arrSubRange, ref aveSubs);

				if (iIndexSubSmaller != -1 && dPrevSubAve == -1)
				{
					dPrevSubAve = aveSubs[0];
				}

				if (iIndexSubSmaller > 0 && iIndexSubSmaller < 9)
				{
					//index 0 : add check					
					if (dPrevSubAve > aveSubs[iIndexSubSmaller])
					{
						//fine												
						dPrevSubAve = aveSubs[iIndexSubSmaller];

						// Strictly better than the reference: the candidate becomes the result
						// and, if both tilts are within 90, the new base with the same step. Moves
						// do not count toward iMaxCount.
						tiltInfo.GetHorizontal(iIndexSubSmaller, ref retHorizontal);
						tiltInfo.GetVertical(iIndexSubSmaller, ref retVertical);

						if (Math.Abs(retHorizontal) < 90 && Math.Abs(retVertical) < 90)
						{							
							dHorizontal = retHorizontal;
							dVertical = retVertical;

							tiltInfo.SetBase(dHorizontal, dVertical);
							tiltInfo.SetAddValue(dAddHori, dAddVert);
						}
						else
						{
							// The rejected pair stays in retHorizontal/retVertical; the check
							// after the loop turns this into false.
							bDo = false;
						}
					}
					else
					{
						// The neighbour is no better. If the base score differs from the
						// reference, the grid is rebuilt around the last accepted pair and
						// rescored. This rescoring queries every ring without the bEnabledLayer
						// filter, and its base average becomes the new reference.
						if (dPrevSubAve != aveSubs[0])
						{							
							dHorizontal = retHorizontal;
							dVertical = retVertical;

							tiltInfo.SetBase(dHorizontal, dVertical);
							tiltInfo.SetAddValue(dAddHori, dAddVert);

							arrSubRange.Clear();
							for (int i = 0; i < cCircles.Length; i++)
							{
								double[] arrSubBox = cCircles[i].GetSubtractFrontBackTilts(iIndex, tiltInfo);

								arrSubRange.Add(arrSubBox);
							}

							//getAverage
							aveSubs = new double[9] { -1, -1, -1, -1, -1, -1, -1, -1, -1 };
							iIndexSubSmaller = GetIndexSmallerSub(arrSubRange, ref aveSubs);


							//index 0 : prev loop value is end.
							dPrevSubAve = aveSubs[0];

							tiltInfo.SetBase(dHorizontal, dVertical);
							tiltInfo.SetAddValue(dAddHori, dAddVert);
						}

						// Each no-progress round counts once; the sixth count ends the search with
						// true.
						iLoopCount++;
						if (iLoopCount > iMaxCount)
						{
							bDoReturn = true;
							bDo = false;
							break;
						}
						else
						{
							// SetAddValue adds the halved step onto the current grid without
							// SetBase, so offsets accumulate: base 0 with step 10 then 5 puts
							// index 3 at horizontal 15.
							dAddition /= 2;
							dAddHori = dAddition;
							dAddVert = dAddition;

							tiltInfo.SetAddValue(dAddHori, dAddVert);
						}
					}
				}
				else if (iIndexSubSmaller == 0)
				{
					// The base itself scored best: shrink the step, or finish with true on the
					// sixth count.
					iLoopCount++;
					if (iLoopCount > iMaxCount)
					{
						bDoReturn = true;
						bDo = false;
						break;
					}
					else
					{
						dAddition /= 2;
						dAddHori = dAddition;
						dAddVert = dAddition;

						tiltInfo.SetAddValue(dAddHori, dAddVert);
					}
				}
				else if(iIndexSubSmaller == 9)
				{
					// Tie for best: on the sixth count the search stops and returns false.
					iLoopCount++;
					if (iLoopCount > iMaxCount)
					{
						bDo = false;

						//not detect bleeding layer or not enough data in this Range.
					}
					else
					{
						double[] arrAve = new double[aveSubs.Length];
						Array.Copy(aveSubs, arrAve, aveSubs.Length);

						// CheckTiltsAdd result 0 keeps the step as it is. Result 1 switches to a
						// horizontal-only step of 10^-count, 2 to a vertical-only step, and any
						// other result to both; e.g. count 2 gives 0.01.
						int iValueCheckItem = CheckTiltsAdd(aveSubs, arrAve[0]);
						if (iValueCheckItem != 0)
						{
							if (iValueCheckItem == 1)
							{
								//up down change
								dAddHori = (Math.Pow(10, -1 * iLoopCount));
								dAddVert = 0;
							}
							else if (iValueCheckItem == 2)
							{
								dAddVert = (Math.Pow(10, -1 * iLoopCount));
								dAddHori = 0;
							}
							else
							{
								dAddHori = (Math.Pow(10, -1 * iLoopCount));
								dAddVert = (Math.Pow(10, -1 * iLoopCount));
							}
						}

						tiltInfo.SetAddValue(dAddHori, dAddVert);
					}
				}
				else if (iIndexSubSmaller < 0)
				{
					bDo = false;
				}
			}//while end

			// Needed because retHorizontal/retVertical may still hold a candidate that was
			// rejected for reaching 90.
			if (Math.Abs(retHorizontal) >= 90 || Math.Abs(retVertical) >= 90)
			{
				bDoReturn = false;
			}

			return bDoReturn;
		}

		/// <summary>
		/// Averages each of the nine candidate scores over the rings that supplied it, rounds to
		/// four decimals, copies the averages to retAve and returns the smallest one's index.
		/// Rounding makes near values tie: 0.12341 and 0.12344 both become 0.1234, giving 9.
		/// </summary>
		private int GetIndexSmallerSub(List<double[]> arrSub, ref double[] retAve)
		{
			int iIndex = -1;
			retAve = new double[9] { -1, -1, -1, -1, -1, -1, -1, -1, -1};

			double[] arrSumSub = new double[9];
			double[] arrAveSub = new double[9] { -1, -1, -1, -1, -1, -1, -1, -1, -1 };
			int [] iCount = new int[9];

			for (int i = 0; i < arrSub.Count; i++)
			{
				double[] arrSubBox = arrSub[i];
				for (int j = 0; j < 9; j++)
				{
					if (arrSubBox[j] != -1)
					{
						arrSumSub[j] += arrSubBox[j];
						iCount[j]++;
					}
				}
			}

			for (int i = 0; i < iCount.Length; i++)
			{
				if (iCount[i] > 0)
				{
					double dAverage = arrSumSub[i] / iCount[i];
					arrAveSub[i] = Math.Round(dAverage, 4);
				}
			}

			double[] arrSorted = new double[arrAveSub.Length];
			Array.Copy(arrAveSub, retAve, arrAveSub.Length);

			Array.Copy(arrAveSub, arrSorted, arrAveSub.Length);
			//Sort
			Array.Sort<double>(arrSorted);

			// After the sort, the first entry that is not -1 is taken as the smallest score.
			double dSmallValue = -1;
			for (int i = 0; i < arrSorted.Length; i++)
			{
				if (arrSorted[i] != -1)
				{
					dSmallValue = arrSorted[i];
					break;
				}
			}

			if (dSmallValue != -1)
			{
				double dAve = 0;
				for (int i = 0; i < arrAveSub.Length; i++)
				{
					dAve = arrAveSub[i];
					if (dSmallValue.Equals(dAve))
					{
						if (iIndex == -1)
						{
							iIndex = i;
						}
						else
						{
							// A second candidate with the same smallest score makes the result 9.
							iIndex = 9;
							break;
						}
					}
				}
			}
			
			return iIndex;
		}

		/// <summary>
		/// Tests bit iIndex of the truncated value, e.g. value 7 with index 2 gives true, value 5
		/// with index 1 gives false.
		/// </summary>
		public bool CheckTiltsIndex(double dValue, int iIndex)
		{
			bool bEnabled = false;
			double dTarget = Math.Pow(2, (double)iIndex);

			if (((int)dValue & (int)dTarget) > 0)
			{
				bEnabled = true;
			}
			
			return bEnabled;
		}

		/// <summary>
		/// 2^iIndex, the bit that stands for candidate iIndex in CheckTiltsAdd's mask.
		/// </summary>
		public double GetShiftIndexValue(int iIndex)
		{
			return Math.Pow(2, (double)iIndex);
		}

		/// <summary>
		/// additions all,horizontal,vertical to add value - shift up, shift down, little left or right
		/// </summary>
		/// <param name="arrSub"></param>
		/// <param name="dTarget"></param>
		/// <returns>shift value</returns>
		public int CheckTiltsAdd(double[] arrSub, double dTarget)
		{
			// Builds a bit mask of candidates whose score equals dTarget; a single match gives 0.
			// Otherwise the result is 1 if 0-1-2, 3-4-5 or 6-7-8 are all set (one horizontal
			// offset, every vertical offset), and 2 if 0-3-6, 1-4-7 or 2-5-8 are. Anything else,
			// including no match, gives -1. Matches at 0, 1, 2 give mask 7 and result 1.
			int iRet = -1;
			double dSumIndex = 0;
			int iCount = 0;
			for(int i=0;i< arrSub.Length; i++)
			{
				if (arrSub[i] == dTarget)
				{
					dSumIndex += GetShiftIndexValue(i);
					iCount++;
				}
			}

			if (iCount == 1)
			{
				iRet = 0;
			}
			else
			{
				if ((CheckTiltsIndex(dSumIndex, 0) && CheckTiltsIndex(dSumIndex, 1) && CheckTiltsIndex(dSumIndex, 2)) ||
					(CheckTiltsIndex(dSumIndex, 3) && CheckTiltsIndex(dSumIndex, 4) && CheckTiltsIndex(dSumIndex, 5)) ||
					(CheckTiltsIndex(dSumIndex, 6) && CheckTiltsIndex(dSumIndex, 7) && CheckTiltsIndex(dSumIndex, 8)))
				{
					//up down change
					iRet = 1;
				}
				else if ((CheckTiltsIndex(dSumIndex, 0) && CheckTiltsIndex(dSumIndex, 3) && CheckTiltsIndex(dSumIndex, 6)) ||
						(CheckTiltsIndex(dSumIndex, 1) && CheckTiltsIndex(dSumIndex, 4) && CheckTiltsIndex(dSumIndex, 7)) ||
						(CheckTiltsIndex(dSumIndex, 2) && CheckTiltsIndex(dSumIndex, 5) && CheckTiltsIndex(dSumIndex, 8)))
				{
					//vertical change
					iRet = 2;
				}
				else
				{
					iRet = -1;
				}
			}
			

			return iRet;
		}

	}
}
