/*
 * Enumerations that pick search keys, image formats, numeric data types, output axis units,
 * setting groups and color-table modes; most use None = 0 as the unset value.
 */
namespace clsImgAggrPrj
{
    public enum emAbsBaseType
    {
        None = 0, Water, GlassyCarbon
    }

    public enum emCalibrantItemSearch
    {
        None = 0, Id, D, Name
    }

    public enum emCounterFileSearch
    {
        None = 0, Id, Name
    }

    public enum emDataImage
    {
        None = 0, PilatusTif, Raxis4, PilatusCbf
    }

    public enum emDataType
    {
        /// <summary>
        /// None is -1 so that Short starts at 0; Count follows the last real member and equals the
        /// number of real members, here 8.
        /// </summary>
        None = -1, Short = 0, UnsignedShort, Int, UnsignedInt, Long, UnsignedLong, Float, Double, Count
    }

    public enum emDetectorTypeSearch
    {
        None = 0, Id, Name
    }

    public enum emFacilitySearch
    {
        None = 0, Name, Id, Extension
    }

    public enum emFileTypeSearch
    {
        None = 0, Name, Id
    }

    public enum emOutputType
    {
        /// <summary>
        /// Same layout as emDataType: the eight unit choices run from 0 to 7 and Count is 8.
        /// </summary>
        None = -1, Q_A_1, Q_nm_1, S_A_1, S_nm_1, d_A, d_nm, TwoTheta, r, Count
    }

    public enum emSettingType
    {
        /// <summary>
        /// Bit flags that can be combined with |; All is 0xff, which is exactly the eight bits from
        /// Common (1) through Autorun (128).
        /// </summary>
        None = 0, Common = 1 << 0, Averaging = 1 << 1, Subtract1 = 1 << 2, Subtract2 = 1 << 3, Subtract3 = 1 << 4, AbsW = 1 << 5, AbsGc = 1 << 6, Autorun = 1 << 7, All = 0xff
    }

    public enum emColorTableMode
    {
        None = 0, Opacity, Hue, Value, Isochromes, Isotones, Isotints, Isovalents, TwoColorGradation, ThreeColorGradation, FourColorGradation
    }
}
