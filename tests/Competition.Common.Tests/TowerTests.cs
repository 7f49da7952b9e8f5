/*
 * Feeds text orders into a Tower through in-memory UTF-8 streams and checks four results: the
 * listing written by SolveBlocksWithSaving, that ImportLayers reads back exactly what Export
 * writes, that bricks with no fitting layer stay untouched, and that an unknown colour throws
 * ArgumentException. Each order starts with a header of two numbers and a code, then one line per
 * brick kind giving colour, size and count.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Competition.Common.Tests
{
    public class TowerTests
    {
        /// <summary>
        /// Builds a fresh Tower on each call, so no test shares state with another.
        /// </summary>
        private static Tower Import(string order)
        {
            Tower tower = new Tower();
            tower.Import(new MemoryStream(Encoding.UTF8.GetBytes(order)));
            return tower;
        }

        [Theory]
        [InlineData("3 3 D\nRed 2x1 4\nBlue 1x1 10\n",
            "3 3 D\n1 0 0 Red 2x1\n1 0 1 Red 2x1\n1 0 2 Red 2x1\n1 2 0 Red 1x2\n1 2 2 Blue 1x1\n" +
            "2 0 0 Blue 1x1\n2 0 1 Blue 1x1\n2 0 2 Blue 1x1\n2 1 0 Blue 1x1\n2 1 1 Blue 1x1\n2 1 2 Blue 1x1\n2 2 0 Blue 1x1\n2 2 1 Blue 1x1\n2 2 2 Blue 1x1\n")]
        [InlineData("4 2 PB\nRed 2x1 4\nBlue 2x1 4\nGreen 1x1 4\n",
            "4 2 PB\n1 0 0 Red 2x1\n1 0 1 Blue 2x1\n1 2 0 Blue 2x1\n1 2 1 Red 2x1\n" +
            "2 0 0 Red 2x1\n2 0 1 Blue 2x1\n2 2 0 Blue 2x1\n2 2 1 Red 2x1\n")]
        [InlineData("4 2 P\nRed 2x1 4\nBlue 2x1 4\nGreen 1x1 4\n",
            "4 2 P\n1 0 0 Red 2x1\n1 0 1 Red 2x1\n1 2 0 Red 2x1\n1 2 1 Red 2x1\n" +
            "2 0 0 Blue 2x1\n2 0 1 Blue 2x1\n2 2 0 Blue 2x1\n2 2 1 Blue 2x1\n")]
        [InlineData("2 4 P\nRed 2x1 4\n", "2 4 P\n1 0 0 Red 1x2\n1 1 0 Red 1x2\n1 0 2 Red 1x2\n1 1 2 Red 1x2\n")]
        [InlineData("3 2 P\nRed 2x1 3\nBlue 3x1 3\n",
            "3 2 P\n1 0 0 Blue 3x1\n1 0 1 Blue 3x1\n2 0 0 Red 2x1\n2 0 1 Red 2x1\n2 2 0 Red 1x2\n")]
        [InlineData("4 3 PB\nGreen 1x2 7\nRed 2x1 5\n",
            "4 3 PB\n1 0 0 Green 2x1\n1 0 1 Red 2x1\n1 0 2 Green 2x1\n1 2 0 Red 2x1\n1 2 1 Green 2x1\n1 2 2 Red 2x1\n")]
        public void SolvesAnOrderAsPartOneDoes(string order, string expected)
        {
            // The expected text repeats the header and then gives one line per placed brick: layer
            // number counted from 1, two grid numbers, colour and size, where a 2x1 brick of the
            // order may be written as 1x2.
            MemoryStream output = new MemoryStream();
            Import(order).SolveBlocksWithSaving(output);
            Assert.Equal(expected, Encoding.UTF8.GetString(output.ToArray()));
        }

        [Theory]
        [InlineData("3 3 D\nRed 2x1 4\nBlue 1x1 10\n")]
        [InlineData("3 6 D\nRed 2x1 4\nBlue 1x1 10\n")]
        public void ImportLayersReadsBackWhatExportWrites(string order)
        {
            Tower tower = Import(order);
            tower.SolveBlocks();
            MemoryStream written = new MemoryStream();
            tower.Export(written);

            Tower read = new Tower();
            // Reads from a new stream over the written bytes, because the written stream is left
            // positioned at its end.
            read.ImportLayers(new MemoryStream(written.ToArray()));
            MemoryStream rewritten = new MemoryStream();
            read.Export(rewritten);

            Assert.Equal(Encoding.UTF8.GetString(written.ToArray()), Encoding.UTF8.GetString(rewritten.ToArray()));
        }

        [Fact]
        public void NoLayerFitsLeavesTheBricks()
        {
            Tower tower = Import("3 3 D\nRed 2x2 2\nBlue 1x1 1\n");
            // Copies the bricks first: Equal then compares element by element, and BuildingBlock
            // has no value equality, so the check passes only if the same instances stay in the
            // same order.
            var before = tower.BuildingBlocks.ToList();

            // Two 2x2 bricks and one 1x1 brick cannot fill the 3x3 grid, so no layer is returned.
            Assert.Null(tower.SolveLayer());
            Assert.Equal(before, tower.BuildingBlocks);

            tower.SolveBlocks();
            Assert.Empty(tower.Layers);
        }

        [Fact]
        public void UnknownColourFailsTheImport()
        {
            Assert.Throws<ArgumentException>(() => Import("3 3 D\nPurple 2x1 4\n"));
        }
    }
}
