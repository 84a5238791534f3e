/*
 * Declares one-step movement and rotation for pieces, plus the direction values, with Unknown as
 * zero, the enum default.
 */
namespace TetrisClient.Blocks
{
    public interface IMoveable
    {
        void Move(Directions direction);

        void Rotate();

        void UnRotate();
    }

    public enum Directions
    {
        Left = 1,
        Up = 2,
        Right = 3,
        Down = 4,
        Unknown = 0
    }
}
