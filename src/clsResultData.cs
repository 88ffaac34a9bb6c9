/*
 * Holds a list of clsAggregateData items and a center point. Callers clear the list, append items
 * in batches, then read them back by index and count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace clsImgAggrPrj
{
    public class clsResultData
    {
        private List<clsAggregateData> aggrArr;

        private PointF pfCenter;
        public clsResultData()
        {
            aggrArr = new List<clsAggregateData>();
        }

        /// <summary>
        /// The finalizer empties and drops the list, then forces a garbage collection.
        /// </summary>
        ~clsResultData()
        {
            aggrArr.Clear();
            aggrArr = null;
            GC.Collect();
        }

        /// <summary>
        /// Recreates the list when it is null, then empties it.
        /// </summary>
        public void ClearAggrData()
        {
            if (aggrArr == null)
                aggrArr = new List<clsAggregateData>();

            aggrArr.Clear();
        }
        public void AddrangeAggrData(clsAggregateData[] addData)
        {
            aggrArr.AddRange(addData);
        }
        /// <summary>
        /// Returns the item typed as object. An index outside 0 to count-1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public object GetAggrData(int idx)
        {
            return aggrArr[idx];
        }
        public int GetAggrCnt()
        {
            return aggrArr.Count;
        }

        public PointF Center
        {
            get
            {
                return pfCenter;
            }
            set
            {
                pfCenter = new PointF(value.X, value.Y);
            }
        }
    }
}
