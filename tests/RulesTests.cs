/*
 * Checks that a turn is undone by its inverse, for single cells and for whole shapes, and that
 * GetOpposite pairs each direction with its reverse.
 */
using System.Collections.Generic;
using System.Linq;
using TetrisClient.Blocks;
using Xunit;

namespace TetrisClient.Tests
{
    /// <summary>
    /// The turning and direction rules that moving and turning rest on.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void TurnsAreUndoneByTheirInverse()
        {
            var cell = new Block(2, 1);
            cell.RotateAroundAxis(0, 0);
            // A turn maps the offset (dx, dy) from the axis to (dy, -dx): (2, 1) becomes (1, -2).
            Assert.Equal((1, -2), (cell.PosX, cell.PosY));
            cell.UnRotateAroundAxis(0, 0);
            Assert.Equal((2, 1), (cell.PosX, cell.PosY));

            var shapeL = new ComplexBlock(new List<Block> {new Block(5, 6), new Block(5, 5), new Block(5, 7), new Block(6, 7)});
            // The shape turns around its first cell (5,6): (5,5), offset (0,-1), goes to (4,6),
            // and (6,7), offset (1,1), goes to (6,5).
            shapeL.Rotate();
            Assert.Equal(new[] {(5, 6), (4, 6), (6, 6), (6, 5)}, shapeL.GetBlocks().Select(b => (b.PosX, b.PosY)));
            shapeL.UnRotate();
            Assert.Equal(new[] {(5, 6), (5, 5), (5, 7), (6, 7)}, shapeL.GetBlocks().Select(b => (b.PosX, b.PosY)));
        }

        [Fact]
        public void EachDirectionHasItsOpposite()
        {
            Assert.Equal(Directions.Up, Direction.GetOpposite(Directions.Down));
            Assert.Equal(Directions.Down, Direction.GetOpposite(Directions.Up));
            Assert.Equal(Directions.Right, Direction.GetOpposite(Directions.Left));
            Assert.Equal(Directions.Left, Direction.GetOpposite(Directions.Right));
            // Unknown has no opposite and maps to itself.
            Assert.Equal(Directions.Unknown, Direction.GetOpposite(Directions.Unknown));
        }
    }
}
