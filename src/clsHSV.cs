/*
 * Holds a hue, saturation and value triple where hue wraps around a 360-step circle and saturation
 * and value clamp into 0..255. The constructor assigns through the setters, and Clone copies the
 * stored fields into a new instance.
 */
using System;

namespace clsImgAggrPrj
{
    public class clsHSV : ICloneable
    {
        private int m_iH;
        private int m_iS;
        private int m_iV;
        public int H { get => m_iH; set {
                // In C#, % keeps the sign of the left operand, so -30 gives -30 here and the next
                // line turns it into 330; 725 becomes 5.
                m_iH = value % 360;
                if (m_iH < 0) m_iH += 360;
            } }
        public int S
        {
            get => m_iS; set
            {
                m_iS = value;
                if (m_iS < 0) m_iS = 0;
                if (m_iS > 255) m_iS = 255;
            }
        }
        public int V
        {
            get => m_iV; set
            {
                m_iV = value;
                if (m_iV < 0) m_iV = 0;
                if (m_iV > 255) m_iV = 255;
            }
        }
        public clsHSV(int iH = 0,int iS = 0, int iV = 0)
        {
            H = iH;
            S = iS;
            V = iV;
        }

        //Object Clone Interface

        public clsHSV Clone()
        {
            return new clsHSV(m_iH, m_iS, m_iV);
        }
        object ICloneable.Clone() { return Clone(); }
    }
}
