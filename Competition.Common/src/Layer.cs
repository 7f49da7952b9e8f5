using System.Collections.Generic;

namespace Competition.Common
{
    /// <summary>
    /// One layer of the tower: each brick under the grid cell of its corner.
    /// </summary>
    public class Layer
    {
        public Dictionary<Point, BuildingBlock> Blocks = new Dictionary<Point, BuildingBlock>();
    }
}
