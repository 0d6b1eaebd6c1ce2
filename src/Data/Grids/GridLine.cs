/*
 * Stores two integer indices, a start and an end, fixed at construction; the constructor performs
 * no range or ordering check.
 */
namespace IXRARIX.Data.Grids
{

    public class GridLine
    {
        private readonly int mStart;
        private readonly int mEnd;

        public GridLine(int start, int end)
        {
            mStart = start;
            mEnd   = end;
        }

        public int StartIndex { get { return mStart; } }
        public int EndIndex{ get { return mEnd; } }
    }
}
