/*
 * Maps each of the four directions to its reverse, for example to undo a move. Unknown, or any
 * other value, maps to Unknown.
 */
namespace TetrisClient.Blocks
{
    public static class Direction
    {
        public static Directions GetOpposite(Directions direction)
        {
            switch (direction)
            {
                case Directions.Down:
                    return Directions.Up;
                case Directions.Left:
                    return Directions.Right;
                case Directions.Up:
                    return Directions.Down;
                case Directions.Right:
                    return Directions.Left;
                default:
                    return Directions.Unknown;
            }
        }
    }
}
