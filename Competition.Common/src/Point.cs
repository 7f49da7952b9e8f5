namespace Competition.Common
{
    /// <summary>
    /// A cell of the long-by-short layer grid, and whether a brick placed there is turned. A
    /// struct, so that points with equal X, Y and Vertical are equal as dictionary keys.
    /// </summary>
    public struct Point
    {
        private int x;

        public int X
        {
            get { return x; }
            set { x = value; }
        }

        private int y;

        public int Y
        {
            get { return y; }
            set { y = value; }
        }

        private bool vertical;

        public bool Vertical
        {
            get { return vertical; }
            set { vertical = value; }
        }
    }
}
