namespace Competition.Common
{
    /// <summary>
    /// One brick of an order. X holds the longer side and Y the shorter. Each brick is its own
    /// object: placement and removal work per instance, so there is no value equality.
    /// </summary>
    public class BuildingBlock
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

        private Color color;

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }
    }
}
