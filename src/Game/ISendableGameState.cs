using TetrisClient.Network;

namespace TetrisClient.Game
{
    /// <summary>
    /// A game state that can be changed and also sent over the network as bytes.
    /// </summary>
    public interface ISendableGameState : IChangeableGameState, ISendable
    {
    }
}
