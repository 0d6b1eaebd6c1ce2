namespace IXRARIX.Design.Members.Results
{
    /// <summary>A demand value at a check point</summary> 
    public class Demand
    {
        private readonly double m_Value;
        private readonly CheckPoint m_Point;

        /// <summary></summary> 
        public double Value => m_Value;

        /// <summary></summary> 
        public CheckPoint Point => m_Point;

        /// <summary></summary> 
        public Demand(double value, CheckPoint point)
        {
            m_Value = value;
            m_Point = point;
        }
    }

}
