/*
 * Drives GameState the way the game does: NewPlayers and NewGame build the eight-player setup,
 * then each test adds pieces with AddBlock, steps them with MoveBlock or RotateBlock, and checks
 * the result through GetBytes, GetBoardState and the player's ActiveBlock. The board's byte form
 * is column-major, one byte per cell at x * height + y, with 255 for an empty cell and otherwise
 * the owning player's ID; BoardBytes writes that form and Row reads one row of it back. Landed
 * cells belong to player 0, while the cells of a falling piece belong to the player moving it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using TetrisClient.Blocks;
using TetrisClient.Controller;
using TetrisClient.Game;
using Xunit;

namespace TetrisClient.Tests
{
    /// <summary>
    /// The game as GameWindow joins it: eight players, player 0 (the landed cells) connected, and a
    /// GameState on them.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// Player 0 is connected in every setup since it owns the landed cells; the IDs in
        /// connected are switched on besides it, and an ID listed twice is simply set twice.
        /// </summary>
        internal static PlayerHolder NewPlayers(params int[] connected)
        {
            var players = new PlayerHolder();
            for (var i = 0; i < 8; i++)
            {
                players.AddPlayer(new Color());
            }
            players.GetPlayerByID(0).PlayerConnected = true;
            foreach (var id in connected)
            {
                players.GetPlayerByID(id).PlayerConnected = true;
            }
            return players;
        }

        internal static GameState NewGame(int width, int height, PlayerHolder players)
        {
            var state = new GameState(width, height, players);
            // A handler that does nothing, so StateChanged has a listener; the tests read the
            // state directly instead of through this event.
            state.StateChanged += (sender, e) => { };
            return state;
        }

        /// <summary>
        /// Board bytes as GetBytes gives them: the bottom rows, top to bottom, where a digit is the
        /// owning player and '.' an empty cell.
        /// </summary>
        internal static byte[] BoardBytes(int width, int height, params string[] bottomRows)
        {
            // Every cell starts as 255 (empty), and the given rows fill the last bottomRows.Length
            // rows of each column. Example: width 4, height 8 and the single row "0..0" set
            // indices 0*8+7 = 7 and 3*8+7 = 31 to 0.
            var bytes = Enumerable.Repeat((byte) 255, width * height).ToArray();
            for (var r = 0; r < bottomRows.Length; r++)
            {
                for (var x = 0; x < width; x++)
                {
                    // A digit becomes a player ID by subtracting '0'; each row string must be at
                    // least width characters long.
                    if (bottomRows[r][x] != '.')
                        bytes[x * height + height - bottomRows.Length + r] = (byte) (bottomRows[r][x] - '0');
                }
            }
            return bytes;
        }

        /// <summary>
        /// Reads row y back out of GetBytes in the layout BoardBytes writes, turning 255 into '.'
        /// and an ID into its digit.
        /// </summary>
        private static string Row(GameState state, int width, int height, int y)
        {
            var bytes = state.GetBytes();
            return new string(Enumerable.Range(0, width)
                .Select(x => bytes[x * height + y] == 255 ? '.' : (char) ('0' + bytes[x * height + y])).ToArray());
        }

        /// <summary>
        /// A vertical line at x 0 from y 0 to 3; its first cell, (0,1), is the one it turns around,
        /// as RulesTests shows for shapes.
        /// </summary>
        private static IBlock NewLine()
        {
            return new ComplexBlock(new List<Block> {new Block(0, 1), new Block(0, 0), new Block(0, 2), new Block(0, 3)});
        }

        /// <summary>
        /// Counts board cells that are not solid, that is the cells of pieces still falling: four
        /// for each active piece.
        /// </summary>
        private static int FallingCells(GameState state)
        {
            return state.GetBoardState().BoardState.SelectMany(column => column).Count(b => b != null && !b.IsSolid());
        }

        [Fact]
        public void SinglePlayerBlockFallsLandsAndIsReplaced()
        {
            var players = NewPlayers(1);
            var player = players.GetPlayerByID(1);
            var state = NewGame(12, 20, players);

            // A null block lets GameState choose the piece; player 1's lane starts at x 0.
            state.AddBlock(null, player);
            var block = player.ActiveBlock;
            Assert.Equal(0, block.GetBlocks().Min(b => b.PosX));
            Assert.All(block.GetBlocks(), b => Assert.Same(player, b.Owner));

            var ticks = 0;
            // MoveBlock returns false once the piece can't go lower, and the asserts below show it
            // has landed by then.
            while (state.MoveBlock(block, Directions.Down))
                ticks++;

            Assert.True(ticks > 10);
            // On a 20-row board the lowest row is y 19; landing turns the cells solid, hands them
            // to player 0 and leaves them in the board at their own coordinates, and the player at
            // once gets a new falling piece.
            Assert.Equal(19, block.GetBlocks().Max(b => b.PosY));
            Assert.All(block.GetBlocks(), b =>
            {
                Assert.True(b.IsSolid());
                Assert.Equal(0, b.Owner.ID);
                Assert.Same(b, state.GetBoardState().BoardState[b.PosX][b.PosY]);
            });
            Assert.NotNull(player.ActiveBlock);
            Assert.NotSame(block, player.ActiveBlock);
            Assert.Equal(4, FallingCells(state));
        }

        [Fact]
        public void MovesAndTurnsThatLeaveTheBoardAreRefused()
        {
            var players = NewPlayers(1);
            var player = players.GetPlayerByID(1);
            var state = NewGame(12, 20, players);
            // A T shape whose first cell (0,1) is its pivot, placed against the left edge.
            var shapeT = new ComplexBlock(new List<Block> {new Block(0, 1), new Block(0, 0), new Block(0, 2), new Block(1, 1)});
            state.AddBlock(shapeT, player);
            var before = state.GetBytes();

            // Every cell would reach x -1, so the move is refused and the bytes stay as they were.
            Assert.False(state.MoveBlock(shapeT, Directions.Left));
            Assert.Equal(before, state.GetBytes());

            // The pivot is at x 0, so the top cell would turn to x -1.
            state.RotateBlock(shapeT);
            Assert.Equal(before, state.GetBytes());
            // The refused turn leaves each cell where it was, not only the board bytes.
            Assert.Equal(new[] {0, 0, 0, 1}, shapeT.GetBlocks().Select(b => b.PosX));

            Assert.True(state.MoveBlock(shapeT, Directions.Right));
            state.RotateBlock(shapeT);
            // Around the pivot (1,1) each offset (dx, dy) becomes (dy, -dx): (1,0), offset (0,-1),
            // turns to (0,1), and the side cell (2,1), offset (1,0), turns to (1,0).
            Assert.Equal(new[] {(1, 1), (0, 1), (2, 1), (1, 0)}, shapeT.GetBlocks().Select(b => (b.PosX, b.PosY)));
            Assert.All(shapeT.GetBlocks(), b => Assert.Same(b, state.GetBoardState().BoardState[b.PosX][b.PosY]));
            // Still four falling cells, so the cells left behind by the move and the turn were
            // taken off the board.
            Assert.Equal(4, FallingCells(state));
        }

        [Fact]
        public void FullRowsAreClearedTheStackDropsAndTheOwnerScores()
        {
            var players = NewPlayers(1);
            var player = players.GetPlayerByID(1);
            var scores = new List<ScoreChangedEventArgs>();
            // Each call builds a fresh 4 by 8 game, loads the given bottom four rows, drops a line
            // in column 0 to the bottom and returns rows 4 to 7; players and scores are shared
            // between calls.
            Func<string[], string[]> dropLineOn = bottomRows =>
            {
                var state = NewGame(4, 8, players);
                state.ScoreChanged += (sender, e) => scores.Add(e);
                state.UpdateState(BoardBytes(4, 8, bottomRows));
                var line = NewLine();
                state.AddBlock(line, player);
                while (state.MoveBlock(line, Directions.Down))
                {
                }
                Assert.NotNull(player.ActiveBlock);
                Assert.NotSame(line, player.ActiveBlock);
                Assert.Equal(4, FallingCells(state));
                return Enumerable.Range(4, 4).Select(y => Row(state, 4, 8, y)).ToArray();
            };

            // The line fills column 0 of rows 4 to 7, completing rows 6 and 7; both are cleared
            // and rows 4 and 5 drop two rows. One ScoreChanged event pays 10 per cleared row, here
            // 20, to player 1, who dropped the piece.
            Assert.Equal(new[] {"....", "....", "0.0.", "0..0"}, dropLineOn(new[] {"..0.", "...0", ".000", ".000"}));
            Assert.Equal(1, scores.Single().ID);
            Assert.Equal(20, scores.Single().Score);

            // The piece reaches below the cleared row: only the rows above that row drop.
            scores.Clear();
            // Here only row 5 fills; row 4 drops one row onto it while rows 6 and 7 stay, and the
            // score is 10.
            Assert.Equal(new[] {"....", "00..", "000.", "00.0"}, dropLineOn(new[] {".0..", ".000", ".00.", ".0.0"}));
            Assert.Equal(10, scores.Single().Score);

            // Two cleared rows with rows between them: those rows drop once, and the piece's owner scores.
            scores.Clear();
            // Rows 4 and 7 fill; rows 5 and 6 each drop one row, and a single event carries the 20
            // for both rows.
            Assert.Equal(new[] {"....", "....", "00..", "0.0."}, dropLineOn(new[] {".000", ".0..", "..0.", ".000"}));
            Assert.Equal(1, scores.Single().ID);
            Assert.Equal(20, scores.Single().Score);
        }

        [Fact]
        public void EachConnectedPlayerSpawnsInItsOwnLane()
        {
            // Players 1 to 3 are connected and player 4 is not.
            var players = NewPlayers(1, 2, 3);
            var state = NewGame(12, 20, players);

            for (var id = 1; id <= 4; id++)
            {
                state.AddBlock(null, players.GetPlayerByID(id));
            }

            for (var id = 1; id <= 3; id++)
            {
                var cells = players.GetPlayerByID(id).ActiveBlock.GetBlocks();
                // Lanes are four columns wide, player id keeping to x 4*(id-1) through 4*id - 1;
                // player 3, for example, keeps to x 8 to 11.
                Assert.Equal(4 * (id - 1), cells.Min(b => b.PosX));
                Assert.True(cells.Max(b => b.PosX) < 4 * id);
                Assert.All(cells, b => Assert.Equal(id, b.Owner.ID));
            }
            // A player who is not connected gets no piece, so only three pieces, twelve cells, are
            // falling.
            Assert.Null(players.GetPlayerByID(4).ActiveBlock);
            Assert.Equal(12, FallingCells(state));
        }

        [Fact]
        public void ClientTakesTheHostBoardAndRefusesABadOne()
        {
            var hostPlayers = NewPlayers(1);
            var host = NewGame(12, 20, hostPlayers);
            var player = hostPlayers.GetPlayerByID(1);
            host.AddBlock(null, player);
            // The host's board then holds player 0's landed cells and player 1's new falling
            // piece, hence the bytes 0 and 1 checked below.
            while (host.MoveBlock(player.ActiveBlock, Directions.Down))
            {
            }
            // The client has its own player set, with player 2 also connected, and still takes the
            // host's bytes unchanged.
            var client = NewGame(12, 20, NewPlayers(1, 2));

            var board = host.GetBytes();
            client.UpdateState(board);
            Assert.Equal(board, client.GetBytes());
            Assert.Contains((byte) 0, board);
            Assert.Contains((byte) 1, board);

            var emptied = Enumerable.Repeat((byte) 255, 12 * 20).ToArray();
            // An array one byte short of width * height is refused and the board keeps the host's
            // state.
            client.UpdateState(emptied.Take(12 * 20 - 1).ToArray());
            Assert.Equal(board, client.GetBytes());
            // A cell byte of 8, with eight players held, is refused the same way.
            emptied[0] = 8;
            client.UpdateState(emptied);
            Assert.Equal(board, client.GetBytes());
        }
    }
}
