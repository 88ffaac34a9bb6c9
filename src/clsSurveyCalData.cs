/*
 * Holds one d value, an enable flag and an image info array, and can be cloned.
 */
using System;
using System.Collections.Generic;

namespace clsImgAggrPrj
{
	public class clsSurveyCalData : ICloneable
	{
		public double d;
		public bool bEnabled;
		public stImageInfo[] stArrData;
		/// <summary>
		/// ICloneable
		/// </summary>
		/// <returns></returns>
		public clsSurveyCalData Clone()  
		{  
			clsSurveyCalData cloneObj = new clsSurveyCalData();
			cloneObj.d = this.d;
			cloneObj.bEnabled = this.bEnabled;
			// Clones into a new array of the same elements; a null array stays null.
			cloneObj.stArrData = (stImageInfo[])this.stArrData?.Clone();

			return cloneObj;  
		}  
		object ICloneable.Clone()  
		{  
			return Clone();  
		}
	}

	
}
