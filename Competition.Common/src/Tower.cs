/*
 * Reads a tower description (footprint size, a type code, and either a stock of coloured
 * rectangular blocks or a finished layered arrangement), fills layers of the footprint with blocks
 * by backtracking search, and writes layers back out as text. Inside, every layout uses a grid
 * whose X axis runs along the longer footprint side and whose Y axis runs along the shorter one.
 * IsRotated records when the file's X is the shorter side, and the import and export code swap
 * coordinates and side order to match. Import fills the BuildingBlocks pool, and SolveLayer draws
 * from that pool through PlaceBlock or PlaceBlockColorDependent and removes what a finished layer
 * uses. SolveBlocks and SolveBlocksWithSaving repeat this until a layer fails or the pool's area
 * falls below one layer, with the free-cell, coverage and edge-neighbour helpers doing the grid
 * work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Competition.Common
{
    public class Tower
    {
        /// <summary>
        /// Set by an import when the header's type token has two characters; ExportType writes it
        /// back as a trailing B.
        /// </summary>
        private bool colorDependent;

        public bool ColorDependent
        {
            get { return colorDependent; }
            set { colorDependent = value; }
        }

        /// <summary>
        /// Set by an import when the type token starts with P or p; ExportType writes it back as P
        /// rather than D.
        /// </summary>
        private bool fill;

        public bool Fill
        {
            get { return fill; }
            set { fill = value; }
        }

        /// <summary>
        /// Reads the header line, then one stock line per block kind. Each line is split into runs
        /// of letters and digits, so any other character separates fields; the nth run goes to the
        /// nth field and extra runs are ignored. Flags are only ever set to true here, never
        /// cleared, and blocks are appended to BuildingBlocks, so importing twice accumulates.
        /// </summary>
        public void Import(Stream s)
        {
            using (StreamReader reader = new StreamReader(s))
            {
                // The stream must hold at least a header line; its first three runs are X, Y and
                // the type code, e.g. "6 4 PB" gives X=6, Y=4, Fill and ColorDependent.
                string line = reader.ReadLine();
                string info = "";
                int state = 0;

                // Running to line.Length inclusive gives one extra pass with no character, which
                // flushes a token that ends at the end of the line.
                for (int i = 0; i <= line.Length; i++)
                {
                    if (i < line.Length && char.IsLetterOrDigit(line[i]))
                    {
                        info += line[i];
                    }
                    else if (info.Length > 0)
                    {
                        string buffer = info;
                        info = "";
                        if (state == 0)
                        {
                            this.X = int.Parse(buffer);
                        }
                        else if (state == 1)
                        {
                            this.Y = int.Parse(buffer);
                        }
                        else if (state == 2)
                        {
                            // Any two-character code counts as colour-dependent, whatever its
                            // letters.
                            if (buffer.Length == 2) ColorDependent = true;

                            if ((buffer[0] == 'P') || (buffer[0] == 'p'))
                            {
                                Fill = true;
                            }
                        }

                        state++;
                    }
                }

                while (!reader.EndOfStream)
                {
                    // bl only collects colour and size; the pool gets separate copies made from
                    // it, so bl itself is never added.
                    BuildingBlock bl = new BuildingBlock();
                    info = "";
                    state = 0;
                    // Each stock line gives colour, size and count; e.g. size 2x4 with count 3
                    // adds three blocks with X=4 and Y=2.
                    line = reader.ReadLine();

                    for (int i = 0; i <= line.Length; i++)
                    {
                        if (i < line.Length && char.IsLetterOrDigit(line[i]))
                        {
                            info += line[i];
                        }
                        else if (info.Length > 0)
                        {
                            string buffer = info;
                            info = "";

                            if (state == 0)
                            {
                                // The run must name a Color member; Enum.Parse matches
                                // case-sensitively here and throws on an unknown name.
                                bl.Color = (Color)Enum.Parse(typeof(Color), buffer);
                            }
                            else if (state == 1)
                            {
                                // 'x' is a letter, so the size arrives as one run such as 2x4 and
                                // is split here. Sorting descending stores the longer side in X
                                // and the shorter in Y, whatever the written order.
                                string[] dims = buffer.Split('x', 'X');
                                int[] dimints = dims.Select(x => int.Parse(x)).OrderByDescending(x => x).ToArray();
                                bl.X = dimints[0];
                                bl.Y = dimints[1];
                            }
                            else if (state == 2)
                            {
                                // A count of zero adds nothing; the copies share colour and size
                                // but are separate objects.
                                int count = int.Parse(buffer);

                                for (int i2 = 0; i2 < count; i2++)
                                {
                                    BuildingBlock bl2 = new BuildingBlock() { X = bl.X, Y = bl.Y, Color = bl.Color };
                                    BuildingBlocks.Add(bl2);
                                }
                            }

                            state++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads an already arranged tower: the same header as Import, then one line per placed
        /// block giving layer number, position, colour and size. Blocks go into Layers, not into
        /// BuildingBlocks.
        /// </summary>
        public void ImportLayers(Stream s)
        {
            using (StreamReader reader = new StreamReader(s))
            {
                string line = reader.ReadLine();
                string info = "";
                int state = 0;

                for (int i = 0; i <= line.Length; i++)
                {
                    if (i < line.Length && char.IsLetterOrDigit(line[i]))
                    {
                        info += line[i];
                    }
                    else if (info.Length > 0)
                    {
                        string buffer = info;
                        info = "";
                        if (state == 0)
                        {
                            this.X = int.Parse(buffer);
                        }
                        else if (state == 1)
                        {
                            this.Y = int.Parse(buffer);
                        }
                        else if (state == 2)
                        {
                            if (buffer.Length == 2) ColorDependent = true;

                            if ((buffer[0] == 'P') || (buffer[0] == 'p'))
                            {
                                Fill = true;
                            }
                        }

                        state++;
                    }
                }

                // This first layer is only a holder; it is replaced by a new layer added to Layers
                // as soon as a line's layer number differs from the current Layers count.
                Layer l = new Layer();

                while (!reader.EndOfStream)
                {
                    BuildingBlock bl = new BuildingBlock();
                    Point pt = new Point();
                    info = "";
                    state = 0;
                    line = reader.ReadLine();

                    for (int i = 0; i <= line.Length; i++)
                    {
                        if (i < line.Length && char.IsLetterOrDigit(line[i]))
                        {
                            info += line[i];
                        }
                        else if (info.Length > 0)
                        {
                            string buffer = info;
                            info = "";

                            if (state == 0)
                            {
                                // With layers numbered from 1 in order, a line numbered 1 on an
                                // empty list starts layer one, later lines numbered 1 stay in it,
                                // and the first line numbered 2 starts layer two. A number equal
                                // to the current count keeps adding to the last layer.
                                if (this.Layers.Count != int.Parse(buffer))
                                {
                                    l = new Layer();
                                    this.Layers.Add(l);
                                }
                            }
                            else if (state == 1)
                            {
                                // Positions are in file axes here and are swapped into grid axes
                                // below when the footprint is rotated.
                                pt.X = int.Parse(buffer);
                            }
                            else if (state == 2)
                            {
                                pt.Y = int.Parse(buffer);
                            }
                            else if (state == 3)
                            {
                                bl.Color = (Color)Enum.Parse(typeof(Color), buffer);
                            }
                            else if (state == 4)
                            {
                                string[] dims = buffer.Split('x', 'X');
                                int[] dimints = dims.Select(x => int.Parse(x)).OrderByDescending(x => x).ToArray();
                                bl.X = dimints[0];
                                bl.Y = dimints[1];
                                // The inverse of Export: the order of the sides tells how the brick
                                // lies, and a rotated footprint's position is turned into the grid.
                                pt.Vertical = IsRotated ? int.Parse(dims[0]) > int.Parse(dims[1]) : int.Parse(dims[0]) < int.Parse(dims[1]);
                                if (IsRotated) pt = new Point() { X = pt.Y, Y = pt.X, Vertical = pt.Vertical };
                                l.Blocks.Add(pt, bl);
                            }

                            state++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the header in the form Import reads, then one line per placed block with layers
        /// numbered from 1, so ImportLayers can read it back. Positions and side order are turned
        /// back from grid axes to file axes.
        /// </summary>
        public void Export(Stream s)
        {
            using (StreamWriter writer = new StreamWriter(s))
            {
                writer.WriteLine("{0} {1} {2}", this.X, this.Y, this.ExportType());

                for (int i = 0; i < this.Layers.Count; i++)
                {
                    foreach (var kvp in this.Layers[i].Blocks)
                    {
                        // This maps grid orientation back to the file's axes. With an unrotated
                        // footprint and a non-Vertical placement, longerFirst is true, so the
                        // longer side is written first. Each inversion flips that choice. On a
                        // rotated footprint the position is turned back too, x and y swapped.
                        bool longerFirst = !this.IsRotated;
                        if (kvp.Key.Vertical) longerFirst = !longerFirst;

                        writer.WriteLine("{0} {1} {2} {3} {4}x{5}", i + 1, this.IsRotated ? kvp.Key.Y : kvp.Key.X, this.IsRotated ? kvp.Key.X : kvp.Key.Y, kvp.Value.Color, longerFirst ? kvp.Value.X : kvp.Value.Y, longerFirst ? kvp.Value.Y : kvp.Value.X);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the type token from the flags: P or D, plus B when colour-dependent; Fill with
        /// ColorDependent gives PB, neither gives D.
        /// </summary>
        public string ExportType()
        {
            return (this.Fill ? "P" : "D") + (ColorDependent ? "B" : "");
        }

        /// <summary>
        /// Footprint side as given in the file; which of X and Y is longer decides IsRotated.
        /// </summary>
        int x;

        public int X
        {
            get { return x; }
            set { x = value; }
        }

        int y;

        public int Y
        {
            get { return y; }
            set { y = value; }
        }

        /// <summary>
        /// Pool of blocks not yet placed; SolveLayer removes the blocks of each finished layer from
        /// it.
        /// </summary>
        public List<BuildingBlock> BuildingBlocks = new List<BuildingBlock>();

        /// <summary>
        /// Finished layers in order, filled by ImportLayers and SolveBlocks.
        /// </summary>
        public List<Layer> Layers = new List<Layer>();

        /// <summary>
        /// Adds layers until the search fails or the remaining pool has less area than one layer.
        /// The area check runs only after a layer is added, so a pool that is too small from the
        /// start still gets one search.
        /// </summary>
        public void SolveBlocks()
        {
            Layer l;

            while ((l = SolveLayer()) != null)
            {
                Layers.Add(l);

                // Example: a 4x2 footprint has area 8; once the blocks left total 6, no further
                // layer can be full, so no further search is started.
                if (BuildingBlocks.Sum(x => x.X * x.Y) < X * Y) return;
            }
        }

        /// <summary>
        /// Same loop as SolveBlocks, but each solved layer is written to the stream at once, after
        /// the header and in Export's line format, with progress on the console. Solved layers are
        /// not added to Layers, though their blocks still leave the pool.
        /// </summary>
        public void SolveBlocksWithSaving(Stream s)
        {
            using (StreamWriter writer = new StreamWriter(s))
            {
                writer.WriteLine("{0} {1} {2}", this.X, this.Y, this.ExportType());


                // i counts the layer being solved; it is already incremented when a solved layer's
                // lines are written, hence i - 1 below.
                int i = 1;

                Console.WriteLine("Solving layer " + i);

                Layer l;

                while ((l = SolveLayer()) != null)
                {
                    Console.WriteLine("Layer {0} solved", i++);
                    Console.WriteLine("Solving layer " + i);

                    foreach (var kvp in l.Blocks)
                    {
                        // Same axis mapping as in Export.
                        bool longerFirst = !this.IsRotated;
                        if (kvp.Key.Vertical) longerFirst = !longerFirst;

                        writer.WriteLine("{0} {1} {2} {3} {4}x{5}", i - 1, this.IsRotated ? kvp.Key.Y : kvp.Key.X, this.IsRotated ? kvp.Key.X : kvp.Key.Y, kvp.Value.Color, longerFirst ? kvp.Value.X : kvp.Value.Y, longerFirst ? kvp.Value.Y : kvp.Value.X);
                    }

                    if (BuildingBlocks.Sum(x => x.X * x.Y) < X * Y) return;
                }
            }
        }

        /// <summary>
        /// Runs one search on an empty layer over the whole pool. Only when the layer is completely
        /// covered are its blocks taken out of the pool; on failure the pool is untouched and null
        /// is returned.
        /// </summary>
        public Layer SolveLayer()
        {
            Layer l = new Layer();

            bool res = (ColorDependent) ? PlaceBlockColorDependent(l, BuildingBlocks) : PlaceBlock(l, BuildingBlocks);

            if (res)
            {
                foreach (KeyValuePair<Point, BuildingBlock> pt in l.Blocks)
                {
                    BuildingBlocks.Remove(pt.Value);
                }

                return l;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// True when the file's X is the shorter side, e.g. X=3, Y=5. The grid always has
        /// Math.Max(X, Y) columns and Math.Min(X, Y) rows, so rotated files are swapped on the way
        /// in and out. Equal sides count as not rotated.
        /// </summary>
        public bool IsRotated
        {
            get { return X != Math.Max(X, Y); }
        }




        /// <summary>
        /// Depth-first search that covers every free cell of the layer. Each level takes the first
        /// free cell and tries one block of each distinct size, largest area first; a placement
        /// that leads to a dead end is taken back out of l. Returns true with l full, or false with
        /// l as it was on entry.
        /// </summary>
        public bool PlaceBlock(Layer l, List<BuildingBlock> blocks)
        {
            while (true)
            {
                // Blocks already in this layer are left out; the rest keep their pool order.
                var available = blocks.Except(l.Blocks.Select(x => x.Value).OrderByDescending(x => x.X * x.Y));


                // FreePoints yields each free cell twice, first lying along grid X and then
                // turned, so next is the lowest free cell lying along X. An X of -1 marks that no
                // cell is free, meaning the layer is full.
                Point next = FreePoints(l).DefaultIfEmpty(new Point() { X = -1 }).FirstOrDefault();

                if (next.X == -1) return true;

                // Because cells come in pairs, this is the same cell as next with Vertical set.
                Point second = FreePoints(l).ElementAt(1);

                // Blocks of equal size are interchangeable here, so only one per size is tried;
                // e.g. with three 4x2 and two 2x2 blocks left, the candidates are one 4x2, then
                // one 2x2.
                var availableWithArea = available.Select(x => new { s = new { X = x.X, Y = x.Y }, v = x }).GroupBy(x => x.s).OrderByDescending(x => x.Key.X * x.Key.Y);

                bool found = false;

                foreach (BuildingBlock item in availableWithArea.Select(x => x.First().v).ToList())
                {
                    // A block is tried lying along the long axis at the first free cell. Only if
                    // that sticks out of the footprint or covers a taken cell is the turned
                    // placement at the same cell tried.
                    if (!IsOverflowing(item, next) && !IsOverlapping(l, item, next))
                    {
                        l.Blocks.Add(next, item);

                        if (PlaceBlock(l, blocks))
                        {
                            found = true;
                            break;
                        }
                        else
                        {
                            l.Blocks.Remove(next);
                        }
                    }
                    else if (!IsOverflowing(item, second) && !IsOverlapping(l, item, second))
                    {
                        l.Blocks.Add(second, item);

                        if (PlaceBlock(l, blocks))
                        {
                            found = true;
                            break;
                        }
                        else
                        {
                            l.Blocks.Remove(second);
                        }
                    }

                }

                // After a recursive call succeeds the layer is full, so the next pass of the loop
                // finds no free cell and returns true; when no candidate fits, the search backs
                // up.
                if (!found)
                {
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// Same search as PlaceBlock, but candidates are grouped by size and colour, so one block
        /// per size and colour is tried, and a colour check on the outer edge runs before each
        /// placement.
        /// </summary>
        public bool PlaceBlockColorDependent(Layer l, List<BuildingBlock> blocks)
        {
            while (true)
            {
                var available = blocks.Except(l.Blocks.Select(x => x.Value).OrderByDescending(x => x.X * x.Y));

                Point next = FreePoints(l).DefaultIfEmpty(new Point() { X = -1 }).FirstOrDefault();

                if (next.X == -1) return true;

                Point second = FreePoints(l).ElementAt(1);

                var availableWithArea = available.Select(x => new { s = new { X = x.X, Y = x.Y, Color = x.Color }, v = x }).GroupBy(x => x.s).OrderByDescending(x => x.Key.X * x.Key.Y);

                bool found = false;

                foreach (BuildingBlock item in availableWithArea.Select(x => x.First().v).ToList())
                {
                    // A candidate is skipped when a cell it would cover, lying as it would be
                    // placed below, is on the outer edge and an already placed neighbour along the
                    // edge has the same colour. Inner cells carry no colour restriction.
                    Point at = IsOverflowing(item, next) || IsOverlapping(l, item, next) ? second : next;
                    // The cells of the placement about to be tried come from UsedPoints, and their
                    // edge neighbours found through FindSiblings are looked up with AtPoint;
                    // neighbours not yet covered give null and are ignored.
                    if (UsedPoints(item, at).Where(x => IsBorder(x)).SelectMany(x => FindSiblings(l, x)).Select(x => AtPoint(l, x)).Where(x => x != null).Any(x => x.Color == item.Color))
                    {
                        continue;
                    }

                    if (!IsOverflowing(item, next) && !IsOverlapping(l, item, next))
                    {
                        l.Blocks.Add(next, item);

                        if (PlaceBlockColorDependent(l, blocks))
                        {
                            found = true;
                            break;
                        }
                        else
                        {
                            l.Blocks.Remove(next);
                        }
                    }
                    else if (!IsOverflowing(item, second) && !IsOverlapping(l, item, second))
                    {
                        l.Blocks.Add(second, item);

                        if (PlaceBlockColorDependent(l, blocks))
                        {
                            found = true;
                            break;
                        }
                        else
                        {
                            l.Blocks.Remove(second);
                        }
                    }

                }

                if (!found)
                {
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// A cell is on the edge when it is in the first or last column or row of the grid, e.g. on
        /// a 5x3 grid (0,1), (4,2) and (2,0) are edge cells and (2,1) is not.
        /// </summary>
        public bool IsBorder(Point pt)
        {
            int max = Math.Max(X, Y);
            int min = Math.Min(X, Y);

            return pt.X == 0 || pt.Y == 0 || pt.X == max - 1 || pt.Y == min - 1;
        }

        /// <summary>
        /// Yields the neighbours of an edge cell along each edge it lies on, clipped to the grid,
        /// while inner cells get none. A corner gets one neighbour from each of its two edges, e.g.
        /// (0,0) gives (0,1) and (1,0). Yielded points keep the default Vertical.
        /// </summary>
        public IEnumerable<Point> FindSiblings(Layer l, Point pt)
        {
            int max = Math.Max(X, Y);
            int min = Math.Min(X, Y);
            if (pt.X == 0)
            {
                if (pt.Y - 1 >= 0)
                {
                    yield return new Point() { X = 0, Y = pt.Y - 1 };
                }
                if (pt.Y + 1 < min)
                {
                    yield return new Point() { X = 0, Y = pt.Y + 1 };
                }
            }
            if (pt.Y == 0)
            {
                if (pt.X - 1 >= 0)
                {
                    yield return new Point() { Y = 0, X = pt.X - 1 };
                }
                if (pt.X + 1 < max)
                {
                    yield return new Point() { Y = 0, X = pt.X + 1 };
                }
            }
            if (pt.X == max - 1)
            {
                if (pt.Y - 1 >= 0)
                {
                    yield return new Point() { X = max - 1, Y = pt.Y - 1 };
                }
                if (pt.Y + 1 < min)
                {
                    yield return new Point() { X = max - 1, Y = pt.Y + 1 };
                }
            }
            if (pt.Y == min - 1)
            {
                if (pt.X - 1 >= 0)
                {
                    yield return new Point() { Y = min - 1, X = pt.X - 1 };
                }
                if (pt.X + 1 < max)
                {
                    yield return new Point() { Y = min - 1, X = pt.X + 1 };
                }
            }

            yield break;
        }

        /// <summary>
        /// Scans the placed blocks for one whose rectangle contains pt; a turned block spans bl.Y
        /// columns and bl.X rows. Example: a 4x2 block turned at (1,0) covers columns 1 to 2 and
        /// rows 0 to 3, so (2,3) finds it and (3,0) does not. Only pt's X and Y are used, and null
        /// means the cell is free.
        /// </summary>
        public BuildingBlock AtPoint(Layer l, Point pt)
        {
            foreach (var kvp in l.Blocks)
            {
                if (kvp.Key.X <= pt.X && kvp.Key.Y <= pt.Y && ((kvp.Key.Vertical ? kvp.Value.Y : kvp.Value.X) + kvp.Key.X > pt.X) && ((kvp.Key.Vertical ? kvp.Value.X : kvp.Value.Y) + kvp.Key.Y > pt.Y))
                {
                    return kvp.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// All grid cells in both orientations, minus the cells covered by this layer's blocks, in
        /// FreePoints(int, int) order.
        /// </summary>
        public IEnumerable<Point> FreePoints(Layer l)
        {
            int max = Math.Max(X, Y);
            int min = Math.Min(X, Y);

            return FreePoints(max, min).Except(l.Blocks.SelectMany(x => UsedPoints(x.Value, x.Key)));
        }

        /// <summary>
        /// As above, but only blocks that are also in blcoll count as covering.
        /// </summary>
        public IEnumerable<Point> FreePoints(Layer l, IEnumerable<BuildingBlock> blcoll)
        {
            int max = Math.Max(X, Y);
            int min = Math.Min(X, Y);

            return FreePoints(max, min).Except(l.Blocks.Where(x => blcoll.Contains(x.Value)).SelectMany(x => UsedPoints(x.Value, x.Key)));
        }

        /// <summary>
        /// Enumerates the x by y grid column by column, each cell as a pair with the unturned entry
        /// first; a 2x2 grid gives (0,0), (0,0) turned, (0,1), (0,1) turned, (1,0) and so on. The
        /// search's use of the first and second free entries depends on this order and pairing.
        /// </summary>
        public IEnumerable<Point> FreePoints(int x, int y)
        {
            for (int i = 0; i < x; i++)
            {
                for (int j = 0; j < y; j++)
                {
                    yield return new Point() { X = i, Y = j, Vertical = false };
                    yield return new Point() { X = i, Y = j, Vertical = true };
                }
            }

            yield break;
        }

        /// <summary>
        /// Cells that a block at ps covers, yielded in both orientations so that removing them from
        /// FreePoints drops both entries of each cell. Nothing is clipped to the grid.
        /// </summary>
        public IEnumerable<Point> UsedPoints(BuildingBlock bl, Point ps)
        {
            for (int i = ps.X; i < (ps.X + (ps.Vertical ? bl.Y : bl.X)); i++)
            {
                for (int j = ps.Y; j < ps.Y + (ps.Vertical ? bl.X : bl.Y); j++)
                {
                    yield return new Point() { X = i, Y = j, Vertical = false };
                    yield return new Point() { X = i, Y = j, Vertical = true };
                }
            }

            yield break;
        }

        /// <summary>
        /// Checks the far edges of the placement against the grid, taking the start cell as inside
        /// it. Example on a 6x4 grid with a 4x2 block at (3,0): lying along X it ends at 3+4=7,
        /// past 6, while turned it ends at 3+2=5 and 0+4=4, which fits.
        /// </summary>
        public bool IsOverflowing(BuildingBlock bl, Point ps)
        {
            int max = Math.Max(X, Y);
            int min = Math.Min(X, Y);

            return (ps.X + (ps.Vertical ? bl.Y : bl.X)) > max || ps.Y + (ps.Vertical ? bl.X : bl.Y) > min;
        }

        /// <summary>
        /// Each covered cell is checked twice, once per orientation, and each check scans all
        /// placed blocks.
        /// </summary>
        public bool IsOverlapping(Layer l, BuildingBlock bl, Point ps)
        {
            // True when the block placed at ps would cover a cell that a placed block already covers.
            return UsedPoints(bl, ps).Any(x => AtPoint(l, x) != null);
        }
    }
}
