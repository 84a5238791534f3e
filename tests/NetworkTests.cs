/*
 * Runs a real UDP round trip on the loopback address: a listening UDPConnection on port 51501
 * queues each DataReceived event, a second one sends to that port, and next() waits for each
 * packet and parses it with DataInterpreter. Packets go one at a time, each checked before the
 * next is sent. The second test feeds DataInterpreter raw arrays with no network involved.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using TetrisClient.Blocks;
using TetrisClient.Controller;
using TetrisClient.Game;
using TetrisClient.Network;
using Xunit;

namespace TetrisClient.Tests
{
    /// <summary>
    /// Each kind of packet sent by one UDPConnection to a listening one over 127.0.0.1, and read back
    /// through DataInterpreter as GameWindow reads it.
    /// </summary>
    public class NetworkTests
    {
        [Fact]
        public void EveryPacketKindArrivesWithItsValues()
        {
            // Received packets are queued here so next() can wait for them one at a time.
            var received = new BlockingCollection<DataReceivedArgs>();
            var listener = new UDPConnection(51501, "127.0.0.1", 51502);
            listener.DataReceived += (sender, e) => received.Add(e);
            listener.StartReceiving();
            var sender = new UDPConnection("127.0.0.1", 51501);
            Func<DataInterpreter> next = () =>
            {
                DataReceivedArgs e;
                // Waits at most 5000 ms, so a lost or late packet fails the test instead of
                // hanging it.
                Assert.True(received.TryTake(out e, 5000));
                return new DataInterpreter(e.Data, e.Host, e.Port);
            };
            try
            {
                sender.Send(new HeartBeat(3));
                var data = next();
                Assert.Equal(DataInterpreter.DataType.HEARTBEAT, data.Type);
                Assert.Equal(3, data.HeartBeat.ID);
                Assert.Equal("127.0.0.1", data.Host);

                sender.Send(new PlayerCommand(2, Directions.Left));
                data = next();
                Assert.Equal(2, data.Command.PlayerID);
                Assert.Equal(Directions.Left, data.Command.KeyPressed);

                // 70000 is above 65535, so the score must travel in more than two bytes to come
                // back intact.
                sender.Send(new ScoreUpdate(4, 70000));
                data = next();
                Assert.Equal(4, data.Score.Player);
                Assert.Equal(70000, data.Score.Score);

                // A plain string arrives as text in Content with Bytes null; a game state below
                // arrives the other way round.
                sender.Send("2: hello");
                data = next();
                Assert.Equal("2: hello", data.Content);
                Assert.Null(data.Bytes);

                var state = GameTests.NewGame(4, 8, GameTests.NewPlayers(1));
                state.UpdateState(GameTests.BoardBytes(4, 8, "0..0"));
                sender.Send(state);
                data = next();
                Assert.Equal(state.GetBytes(), data.Bytes);
                Assert.Null(data.Content);
            }
            finally
            {
                // Both connections are stopped even when an assertion fails.
                sender.Stop();
                listener.Stop();
            }
        }

        [Fact]
        public void PacketsTooShortOrOfUnknownTypeGiveNothing()
        {
            foreach (var packet in new[] {null, new byte[] {6}, new byte[] {9, 0, 1, 2, 3, 4, 5}, new byte[] {4, 0, 1}})
            {
                var data = new DataInterpreter(packet, "127.0.0.1", 51503);
                // THRASH is chosen exactly when the packet is null or under two bytes; the two
                // longer packets get some other type, yet none of the four fills any field.
                Assert.Equal(packet == null || packet.Length < 2, data.Type == DataInterpreter.DataType.THRASH);
                Assert.Null(data.HeartBeat);
                Assert.Null(data.Command);
                Assert.Null(data.Score);
                Assert.Null(data.Content);
                Assert.Null(data.Bytes);
            }
        }
    }
}
