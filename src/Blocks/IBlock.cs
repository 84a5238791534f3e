/*
 * Contract for a movable piece that exposes its cells, an owner and a solid flag.
 */
using TetrisClient.Controller;

namespace TetrisClient.Blocks
{
    public interface IBlock : IMoveable
    {
        Block[] GetBlocks();

        Player GetOwner();

        void SetOwner(Player owner);

        bool IsSolid();

        void SetSolid(bool solid);

    }
}
