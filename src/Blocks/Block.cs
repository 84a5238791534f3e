/*
 * A single grid cell that moves one step per direction and turns a quarter turn around a given
 * axis point. It reports itself as its own only block and carries an optional owner and a solid
 * flag.
 */
using TetrisClient.Game;
using Player = TetrisClient.Controller.Player;

namespace TetrisClient.Blocks
{
    public class Block : IBlock
    {
        private bool _solid;

        public Player Owner { get; private set; }
        public int PosX { get; private set; }
        public int PosY { get; private set; }

        public Block(int posX, int posY)
        {
            _solid = false;
            PosX = posX;
            PosY = posY;
            Owner = null;
        }

        public void RotateAroundAxis(int axisX, int axisY)
        {
            // Quarter turn: the offset (dx, dy) becomes (dy, -dx). For example, cell (5,3) around
            // axis (4,4) has offset (1,-1) and lands at (3,3).
            int dx = PosX - axisX;
            int dy = PosY - axisY;

            PosX = axisX + dy;
            PosY = axisY - dx;
        }

        public void UnRotateAroundAxis(int axisX, int axisY)
        {
            // Inverse of RotateAroundAxis: the offset (dx, dy) becomes (-dy, dx), so (3,3) around
            // (4,4) returns to (5,3).
            int dx = PosX - axisX;
            int dy = PosY - axisY;

            PosX = axisX - dy;
            PosY = axisY + dx;
        }

        public void Move(Directions direction)
        {
            // Y grows downward, so Down increments PosY. Unknown, or any value outside the four
            // directions, leaves the position unchanged.
            switch (direction)
            {
                case Directions.Left:
                    PosX--;
                    break;
                case Directions.Right:
                    PosX++;
                    break;
                case Directions.Down:
                    PosY++;
                    break;
                case Directions.Up:
                    PosY--;
                    break;
                default:
                    break;
            }
        }

        public void Rotate()
        {
            
        }

        public void UnRotate()
        {
            
        }

        public Block[] GetBlocks()
        {
            // A one-element array lets callers treat a lone cell the same way as a piece made of
            // several cells.
            var blocks = new []{this};
            return blocks;
        }

        public Player GetOwner()
        {
            return Owner;
        }

        public void SetOwner(Player owner)
        {
            Owner = owner;
        }


        public bool IsSolid()
        {
            return _solid;
        }

        public void SetSolid(bool solid)
        {
            _solid = solid;
        }
    }
}
