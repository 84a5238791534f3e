/*
 * Runs the game window of a networked multiplayer Tetris client in which the window with player ID
 * 1 acts as host. The host runs the one-second game timer, applies every player's moves to the
 * game state and broadcasts the state on each change. The other windows send key presses as
 * PlayerCommand packets and apply the state bytes they receive. A joining window sends a heartbeat
 * with ID 0, and the host answers with "PLAYERNR#" carrying an assigned ID and the board size. The
 * host then swaps endpoints among peers with "PLAYERNET#" so that everyone can reach everyone.
 * Heartbeats go out every 250 ms and are checked every 750 ms to mark silent players as
 * disconnected.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using TetrisClient.Blocks;
using TetrisClient.Controller;
using TetrisClient.Game;
using TetrisClient.Network;
using Timer = System.Timers.Timer;

namespace TetrisClient
{
    /// <summary>
    /// Interaction logic for GameWindow.xaml
    /// </summary>
    public partial class GameWindow
    {
        #region Window Draging
        /// <summary>
        /// Used with the Win32 SendMessage call in ResizeButton_MouseLeftButtonDown to send a
        /// system command to this window.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x112;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        private void CloseButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void DragButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        #endregion

        #region Misc Event Handlers
        private void SendMessageButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SendMessage();
        }

        private void SendMessageButton_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                SendMessage();
        }

        /// <summary>
        /// Chat lines are prefixed with the sender's ID. The local copy is inserted at the top of
        /// ChatBox, so the newest line shows first. Focus returns to GameView so the keyboard goes
        /// back to the game.
        /// </summary>
        private void SendMessage()
        {
            var message = playerId + ": " + MessageToSendInput.Text;
            _connections.Send(message);
            ChatBox.Items.Insert(0, message);
            MessageToSendInput.Text = "";
            GameView.Focus();
        }

        private void HideChatButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles the chat row between 100 and 47 device-independent pixels. Any height other
            // than exactly 100 expands it back to 100.
            ChatRowDefinition.Height = (ChatRowDefinition.Height.Value == 100d) ? new GridLength(47d) : new GridLength(100d);
        }


        private void GameView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GameView.Focus();
        }
        #endregion

        #region Game Functionality Script

        /// <summary>
        /// Stays at the byte default of 0 in the joining constructor until a "PLAYERNR#" message
        /// assigns an ID. The value 1 marks this window as host.
        /// </summary>
        private byte playerId;
        private readonly int _maxPlayers;
        private ISendableGameState _icGameState;
        private readonly UDPConnection _udpConnector;
        private UDPConnectionsHolder _connections;
        private PlayerHolder _playerHolder;
        private bool _gameStarted;
        private Timer _checkHeartBeatTimer;
        private Timer _sendHeartBeatTimer;
        private Timer _gameTimer;
        /// <summary>
        /// Counts the host plus every joined peer. The next ID handed out is _playersJoined + 1, so
        /// the first joiner gets 2.
        /// </summary>
        private int _playersJoined = 1;
        private int _boardWidth = 12;
        private int _boardHeight = 20;

        /// <summary>
        /// Host constructor. InitializeGameWindow must run first, because it creates the player
        /// list, connection holder and timers that InitializeGameState and InitiatePlayerNumber
        /// use. The board size is stored before InitializeGameState reads it. With maxPlayers 1
        /// there is nobody to wait for, so the game starts at once.
        /// </summary>
        public GameWindow(UDPConnection connectionSettings, int maxPlayers, int boardWidth, int boardHeight)
        {
            InitializeComponent();
            SourceInitialized += InitializeWindowSource;
            _boardHeight = boardHeight;
            _boardWidth = boardWidth;
            InitializeGameWindow();
            _maxPlayers = maxPlayers;
            InitializeGameState();
            playerId = 1;
            InitiatePlayerNumber();
            _udpConnector = connectionSettings;
            _udpConnector.DataReceived += UDPConnectorDataReceived;
            _udpConnector.StartReceiving();
            if (maxPlayers == 1)
                StartGame();
        }

        /// <summary>
        /// Joining constructor. No game state or controller exists yet; both are built when the
        /// host's "PLAYERNR#" reply arrives. The single heartbeat sent here carries ID 0, which is
        /// how the host recognizes a newcomer.
        /// </summary>
        public GameWindow(UDPConnection connectionSettings)
        {
            InitializeComponent();
            SourceInitialized += InitializeWindowSource;
            InitializeGameWindow();
            _udpConnector = connectionSettings;
            _udpConnector.DataReceived += UDPConnectorDataReceived;
            _udpConnector.StartReceiving();
            _connections.AddConnection(connectionSettings);
            _udpConnector.Send(new HeartBeat(playerId));
        }

        /// <summary>
        /// Initializes the game window.
        /// </summary>
        private void InitializeGameWindow()
        {
            // Registers eight players in a fixed color order. Player 0 is marked connected from
            // the start; it is the owner that Board gives to landed pieces, and heartbeats with ID
            // 0 therefore never go through the join branch.
            _playerHolder = new PlayerHolder();
            _connections = new UDPConnectionsHolder();
            _playerHolder.AddPlayer(Colors.DodgerBlue);
            _playerHolder.AddPlayer(Colors.Firebrick);
            _playerHolder.AddPlayer(Colors.DarkViolet);
            _playerHolder.AddPlayer(Colors.DarkOrange);
            _playerHolder.AddPlayer(Colors.DarkKhaki);
            _playerHolder.AddPlayer(Colors.DarkTurquoise);
            _playerHolder.AddPlayer(Colors.DarkOliveGreen);
            _playerHolder.AddPlayer(Colors.SandyBrown);
            _playerHolder.GetPlayerByID(0).PlayerConnected = true;
            // The check interval of 750 ms spans about three 250 ms heartbeats, so a peer is
            // marked disconnected only after a whole interval with none arriving.
            _checkHeartBeatTimer = new Timer(750) {AutoReset = true};
            _checkHeartBeatTimer.Elapsed += CheckHeartBeatTimerElapsed;
            _sendHeartBeatTimer = new Timer(250) { AutoReset = true };
            _sendHeartBeatTimer.Elapsed += SendHeartBeatTimerElapsed;
            // The game timer gets its Elapsed handler in StartGame, so it does nothing before a
            // game starts.
            _gameTimer = new Timer(1000) { AutoReset = true};
        }

        /// <summary>
        /// Initializes the game state.
        /// </summary>
        private void InitializeGameState()
        {
            // Called again when a joiner learns the host's board size, replacing any earlier state
            // and its event subscriptions.
            _icGameState = new GameState(_boardWidth, _boardHeight, _playerHolder);
            _icGameState.StateChanged += IcGameStateStateChanged;
            _icGameState.ScoreChanged += IcGameStateScoreChanged;
        }

        /// <summary>
        /// Initiates the player number.
        /// </summary>
        private void InitiatePlayerNumber()
        {
            // Binds keyboard commands to this window's own player, colors the top bar with that
            // player's color, and starts the heartbeat timers. The joining window reaches this
            // only after it has an ID.
            _playerHolder.GetPlayerByID(playerId).PlayerConnected = true;
            UpdateScores();
            var gamecontroller = new GameController(_playerHolder.GetPlayerByID(playerId), CommandBindings);
            gamecontroller.MoveDown += GcMoveDown;
            gamecontroller.MoveLeft += GcMoveLeft;
            gamecontroller.MoveRight += GcMoveRight;
            gamecontroller.MoveUp += GcMoveUp;
            this.TopBar.Fill = new SolidColorBrush(_playerHolder.GetPlayerByID(playerId).Color);
            _sendHeartBeatTimer.Start();
            _checkHeartBeatTimer.Start();
        }

        /// <summary>
        /// Handles the Elapsed event of the SendHeartBeatTimer.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Timers.ElapsedEventArgs" /> instance containing the event data.</param>
        void SendHeartBeatTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _connections.Send(new HeartBeat(playerId));
        }

        /// <summary>
        /// Handles the Elapsed event of the CheckHeartBeatTimer.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Timers.ElapsedEventArgs"/> instance containing the event data.</param>
        void CheckHeartBeatTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Player 0 is skipped. Any other player with no heartbeat since the last check is
            // marked disconnected; otherwise its counter is reset for the next interval. The
            // window's own player is never marked disconnected.
            for (var i = 1; i < _playerHolder.Count; i++)
            {
                var player = _playerHolder.GetPlayerByID(i);
                if (i != playerId && player.HeartBeats == 0)
                {
                    player.PlayerConnected = false;
                }
                else
                {
                    player.HeartBeats = 0;
                }
            }
            // Timer events run off the UI thread, so the label update is queued on the Dispatcher.
            Dispatcher.BeginInvoke((Action)UpdateScores);
        }

        /// <summary>
        /// Incs the game state score changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TetrisClient.Game.ScoreChangedEventArgs" /> instance containing the event data.</param>
        private void IcGameStateScoreChanged(object sender, ScoreChangedEventArgs e)
        {
            // Adds the delta locally and broadcasts the same delta, so every peer adds it once to
            // its own copy of the score.
            _playerHolder.GetPlayerByID(e.ID).Score += e.Score;
            _connections.Send(new ScoreUpdate(e.ID, e.Score));
        }

        /// <summary>
        /// Sends the endpoint informations to all players.
        /// </summary>
        private void UpdateConnections()
        {
            // The newest connection is always the last one. Example with three connections A, B
            // and new C: A and B each receive C's endpoint, and C receives A's and B's.
            var connectionCount = _connections.Count;
            var newConnection = _connections.GetConnection(connectionCount - 1);
            for (var i = 0; i < connectionCount - 1; i++)
            {
                var connection = _connections.GetConnection(i);
                connection.Send("PLAYERNET#" + newConnection.Host + "#" + newConnection.SendPort);
                newConnection.Send("PLAYERNET#" + connection.Host + "#" + connection.SendPort);
            }
        }

        /// <summary>
        /// Starts the game.
        /// </summary>
        private void StartGame()
        {
            // _gameStarted keeps the heartbeat path from calling StartGame again, which would
            // attach TimerElapsed a second time. One block is spawned for each of players 1 to
            // _maxPlayers.
            _gameStarted = true;
            for (var i = 0; i < _maxPlayers; i++)
            {
                _icGameState.AddBlock(null,_playerHolder.GetPlayerByID(i + 1));
            }
            _gameTimer.Elapsed += TimerElapsed;
            _gameTimer.Start();
        }

        /// <summary>
        /// Handles the DataReceived event of the UDPConnector.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DataReceivedArgs"/> instance containing the event data.</param>
        private void UDPConnectorDataReceived(object sender, DataReceivedArgs e)
        {
            // One packet can carry several parts (state bytes, a command, text, a score or a
            // heartbeat). Each part that is present is handled in turn, and every player ID is
            // range-checked with IsKnownPlayer before it indexes the player list.
            var data = new DataInterpreter(e.Data, e.Host, e.Port);
            if (data.Bytes != null)
            {
                _icGameState.UpdateState(data.Bytes);
            }

            if (data.Command != null && IsKnownPlayer(data.Command.PlayerID))
            {
                switch (data.Command.KeyPressed)
                {
                    // Up rotates the sender's active piece, Unknown is dropped, and any other
                    // direction is applied as a move.
                    case Directions.Unknown:
                        break;
                    case Directions.Up:
                        _icGameState.RotateBlock(_playerHolder.GetPlayerByID(data.Command.PlayerID).ActiveBlock);
                        break;
                    default:
                        _icGameState.MoveBlock(_playerHolder.GetPlayerByID(data.Command.PlayerID).ActiveBlock, data.Command.KeyPressed);
                        break;
                }
            }

            if (data.Content != null)
            {
                if (data.Content.StartsWith("PLAYERNET#"))
                {
                    // Format is "PLAYERNET#host#port". It adds a peer endpoint that the host
                    // passed on through UpdateConnections.
                    string host = data.Content.Split('#')[1];
                    int port = Int32.Parse(data.Content.Split('#')[2]);
                    _connections.AddConnection(new UDPConnection(host,port));
                }
                else if (data.Content.StartsWith("PLAYERNR#"))
                {
                    // Format is "PLAYERNR#id#width#height". An ID outside the player list is
                    // ignored before any state changes; otherwise the board is rebuilt at the
                    // host's size and this window's controller is bound.
                    var assignedId = Byte.Parse(data.Content.Split('#')[1]);
                    if (!IsKnownPlayer(assignedId))
                        return;
                    playerId = assignedId;
                    _boardWidth = int.Parse(data.Content.Split('#')[2]);
                    _boardHeight = int.Parse(data.Content.Split('#')[3]);

                    InitializeGameState();
                    InitiatePlayerNumber();
                }
                else if (!data.Content.StartsWith("0:"))
                {
                    //Recive chat messages
                    ChatBox.Items.Insert(0, data.Content);
                } 
            }

            if (data.Score != null && IsKnownPlayer(data.Score.Player))
            {
                _playerHolder.GetPlayerByID(data.Score.Player).Score += data.Score.Score;  
            }

            if (data.HeartBeat != null && IsKnownPlayer(data.HeartBeat.ID))
            {
                // Only the host, before the game starts, answers a newcomer's ID-0 heartbeat. The
                // reply goes straight to the sender's host and port, since the newcomer is not yet
                // in the connection list.
                if (data.HeartBeat.ID == 0 && !_gameStarted && playerId == 1)
                {
                    var sendConnection = new UDPConnection(data.Host,data.Port);
                    sendConnection.Send("PLAYERNR#" + (_playersJoined + 1) + "#" + _boardWidth + "#" + _boardHeight);
                }
                // The first heartbeat under an assigned ID, or the first after being marked
                // disconnected, marks the player connected again. The connection is added, and
                // endpoints are swapped, only if this host and port are new.
                if (!_playerHolder.GetPlayerByID(data.HeartBeat.ID).PlayerConnected)
                {
                    // A player that comes back after missed heartbeats already has its connection.
                    if (!_connections.HasConnection(data.Host, data.Port))
                    {
                        var connection = new UDPConnection(data.Host, data.Port);
                        _connections.AddConnection(connection);
                        UpdateConnections();
                        _playersJoined++;
                    }
                    _playerHolder.GetPlayerByID(data.HeartBeat.ID).PlayerConnected = true;
                    // The host starts the game once the connected count reaches _maxPlayers.
                    if (_playerHolder.ConnectedCount == _maxPlayers && playerId == 1 && !_gameStarted)
                    {
                        StartGame();
                    }
                }
                UpdateScores();
                // Counted here and reset by CheckHeartBeatTimerElapsed; a count of zero at check
                // time means disconnected.
                _playerHolder.GetPlayerByID(data.HeartBeat.ID).HeartBeats += 1;
            }
        }

        private bool IsKnownPlayer(int id)
        {
            // Valid IDs run from 0 to Count - 1; with the eight players registered here, that is 0
            // to 7.
            return id >= 0 && id < _playerHolder.Count;
        }

        /// <summary>
        /// Updates the scores.
        /// </summary>
        private void UpdateScores()
        {
            for (var i = 1; i < _playerHolder.Count; i++)
            {
                // Player i maps to PlayerStats child i - 1, a Canvas whose second child is the
                // score label.
                var scoreLabel = (Label) ((Canvas) PlayerStats.Children[i - 1]).Children[1];
                if (_playerHolder.GetPlayerByID(i).PlayerConnected)
                {
                    scoreLabel.Content = _playerHolder.GetPlayerByID(i).Score;
                }
                else
                {
                    scoreLabel.Content = "D/C";
                }
            }
        }

        /// <summary>
        /// Handles the StateChanged event of the IcGameState.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void IcGameStateStateChanged(object sender, EventArgs e)
        {
            UpdateScores();
            RedrawBoard();
            // Only the host broadcasts the full state, so clients receive it as bytes and apply it
            // through UpdateState.
            if (playerId == 1)
                _connections.Send(_icGameState);
        }

        /// <summary>
        /// Times the elapsed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Timers.ElapsedEventArgs"/> instance containing the event data.</param>
        private void TimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs the tick on the UI thread through the Dispatcher. Each player without a piece
            // gets one, and each other player's piece moves down once.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var players = new List<Player>();
                for (var i = 1; i < _playerHolder.Count; i++)
                {
                    var player = _playerHolder.GetPlayerByID(i);
                    if (player.ActiveBlock == null)
                    {
                        _icGameState.AddBlock(null, player);
                        continue;
                    }
                    if (!_icGameState.MoveBlock(player.ActiveBlock, Directions.Down))
                    {
                        players.Add(player);
                    }
                }
                // A failed move is handled in a second pass. If the player is left without an
                // active piece, a new one is spawned. Otherwise the move is retried after every
                // other piece has had its turn, so a piece that was blocked by one later in the
                // list can still fall this tick.
                foreach (var player in players)
                {
                    if (player.ActiveBlock == null)
                    {
                        _icGameState.AddBlock(null, player);
                        continue;
                    }
                    _icGameState.MoveBlock(player.ActiveBlock, Directions.Down);
                }
            }));
        }

        /// <summary>
        /// Handles rotating
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void GcMoveUp(object sender, EventArgs e)
        {
            // The host applies its own input directly. A client sends the command to the host over
            // _udpConnector and waits for the state broadcast to show the result.
            var gamecontroller = (GameController) sender;
            if (playerId == 1)
                _icGameState.RotateBlock(gamecontroller.Owner.ActiveBlock);
            else
                _udpConnector.Send(new PlayerCommand(gamecontroller.Owner.ID, Directions.Up));
        }

        private void GcMoveDown(object sender, EventArgs e)
        {
            var gamecontroller = (GameController)sender;
            if (playerId == 1)
                _icGameState.MoveBlock(gamecontroller.Owner.ActiveBlock, Directions.Down);
            else
                _udpConnector.Send(new PlayerCommand(gamecontroller.Owner.ID, Directions.Down));
        }

        private void GcMoveLeft(object sender, EventArgs e)
        {
            var gamecontroller = (GameController) sender;
            if (playerId == 1)
                _icGameState.MoveBlock(gamecontroller.Owner.ActiveBlock, Directions.Left);
            else
                _udpConnector.Send(new PlayerCommand(gamecontroller.Owner.ID, Directions.Left));
        }

        private void GcMoveRight(object sender, EventArgs e)
        {
            var gamecontroller = (GameController)sender;
            if (playerId == 1)
                _icGameState.MoveBlock(gamecontroller.Owner.ActiveBlock, Directions.Right);
            else
                _udpConnector.Send(new PlayerCommand(gamecontroller.Owner.ID, Directions.Right));
        }

        /// <summary>
        /// Redraws the board.
        /// </summary>
        private void RedrawBoard()
        {
            // Rebuilds every rectangle on each state change. Cell size is the view size divided by
            // the board size; for example, a 240-pixel-wide view with 12 columns gives 20-pixel
            // cells, and column 3 starts at 60.
            GameView.Children.Clear();
            var state = _icGameState.GetBoardState();
            var boardState = state.BoardState;

            for (var i = 0; i < boardState.Length; i++)
            {
                for (var j = 0; j < boardState[0].Length; j++)
                {
                    if (boardState[i][j] == null)
                        continue;
                    var tempColor = Colors.DodgerBlue;
                    // Cells without an owner are drawn in DodgerBlue.
                    if (boardState[i][j].GetOwner() != null)
                        tempColor = boardState[i][j].GetOwner().Color;
                    var rectangle = new Rectangle
                    {
                        Height = GameView.ActualHeight / _boardHeight,
                        Width = GameView.ActualWidth / _boardWidth,
                        Fill = new SolidColorBrush(tempColor),
                        Stroke = Brushes.WhiteSmoke,
                    };
                    Canvas.SetLeft(rectangle, i * rectangle.Width);
                    Canvas.SetTop(rectangle, j * rectangle.Height);
                    GameView.Children.Add(rectangle);
                }
            }
        }



        private void Window_Closed(object sender, EventArgs e)
        {
            // Stops all timers and the receiver when the window closes, then saves the error log.
            _gameTimer.Stop();
            _sendHeartBeatTimer.Stop();
            _checkHeartBeatTimer.Stop();
            _udpConnector.Stop();
            ErrorLogger.SaveLog();
        }
        #endregion

        private void ResizeButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Needs _hwndSource, which is only set once SourceInitialized has fired.
            SendMessage(_hwndSource.Handle, WM_SYSCOMMAND, new IntPtr(0xf008), IntPtr.Zero);
        }

        private HwndSource _hwndSource;


        private void InitializeWindowSource(object sender, EventArgs e)
        {
            // Stores the Win32 host of this window so that its handle can be passed to
            // SendMessage.
            _hwndSource = PresentationSource.FromVisual((Visual)sender) as HwndSource;
        }
    }
}
