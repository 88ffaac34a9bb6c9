/*
 * Holds one ARGB color as four integer channels, each clamped into 0..255 by its property setter,
 * with alpha defaulting to fully opaque. The constructor assigns through those setters, so
 * out-of-range arguments are clamped, and Clone builds a separate instance from the
 * already-clamped fields.
 */
using System;
using System.Windows;
using System.Windows.Forms;

namespace clsImgAggrPrj
{
    public class clsColorInfo : ICloneable
    {
        private int m_iAlpha = 255;
        private int m_iR;
        private int m_iG;
        private int m_iB;
        public int Alpha { get => m_iAlpha; set
            {
                m_iAlpha = value;
                // Out-of-range values are clamped, not rejected: setting -5 stores 0 and setting
                // 300 stores 255.
                if (m_iAlpha < 0) m_iAlpha = 0;
                if (m_iAlpha >255) m_iAlpha = 255;
            } }
        public int R { get => m_iR; set
            {
                m_iR = value;
                if (m_iR < 0) m_iR = 0;
                if (m_iR > 255)m_iR = 255;
            } }
        public int G { get => m_iG; set
            {
                m_iG = value;
                if (m_iG < 0) m_iG = 0;
                if (m_iG > 255) m_iG = 255;
            } }
        public int B
        {
            get => m_iB; set
            {
                m_iB = value;
                if (m_iB < 0) m_iB = 0;
                if (m_iB > 255) m_iB = 255;
            }
        }
        public clsColorInfo(int iAlpha = 255,int iR = 0, int iG = 0, int iB = 0)
        {
            Alpha = iAlpha;
            R = iR;
            G = iG;
            B = iB;
        }

        //Object Clone Interface
        public clsColorInfo Clone()
        {
            clsColorInfo info = new clsColorInfo(m_iAlpha, m_iR, m_iG, m_iB);
            return info;
        }
        /// <summary>
        /// The interface version returns the typed copy as an object.
        /// </summary>
        object ICloneable.Clone() { return Clone(); }
    }
}
