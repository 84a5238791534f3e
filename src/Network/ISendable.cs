/*
 * Contract for objects that serialize themselves to a byte array.
 */
namespace TetrisClient.Network
{
    public interface ISendable
    {
        byte[] GetBytes();
    }
}
