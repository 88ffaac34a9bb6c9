/*
 * Holds a double range whose bounds are ordered by clsCommonUtil.checkMaxMin only when both values
 * pass checkDoubleValueEnable.
 */
namespace clsImgAggrPrj
{
    /// <summary>
    /// doubleの範囲情報クラス。minとmaxを保持する。
    /// minが大きい場合はminをmaxにし、maxを小さい値にする。
    /// 値がdouble.Nan,null,無限大の場合はそのまま保持する。
    /// </summary>
    public class clsDblRange
    {

        public double Min;
        public double Max;

        /// <summary>
        /// Both bounds default to NaN, and any bound that fails the check is stored as given.
        /// </summary>
        public clsDblRange(double min=double.NaN,double max=double.NaN)
        {

            if(clsCommonUtil.checkDoubleValueEnable(min)&& clsCommonUtil.checkDoubleValueEnable(max))
            {
                //minがmaxより大きい時、入れ替える。
                clsCommonUtil.checkMaxMin(ref max,ref min);
            }

            Min = min;
            Max = max;

        }

    }
}
