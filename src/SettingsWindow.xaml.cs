/*
 * Lets the user choose the host address, ports, player count and board size, then opens a
 * GameWindow either as host or as a joining client and closes itself. Each text field is checked
 * when it loses focus, and unparsable or out-of-range text is replaced by the last accepted value
 * held in the matching _old field. The _paramChanged flag is set when a size or player field gains
 * focus and cleared when a value is accepted, so a host click after a rejected edit is ignored
 * once. Closing this window, including after a game starts, saves the error log.
 */
using System.Windows;
using System.Windows.Input;
using TetrisClient.Network;

namespace TetrisClient
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow
    {
	    /// <summary>
	    /// The player count must be 1 to 7, and the board 8 to 30 wide and 16 to 30 high.
	    /// </summary>
	    private const int MaxPlayers = 7;
		private const int MinPlayers = 1;
	    /// <summary>
	    /// Not const because MaxPlayers_LostFocus raises it to four columns per player.
	    /// </summary>
	    private int MinBoardWidth = 8;
	    private const int MaxBoardWidth = 30;
	    private const int MaxBoardHeight = 30;
	    private const int MinBoardHeight = 16;
	    /// <summary>
	    /// Both ports must lie between 50000 and 60000 inclusive.
	    /// </summary>
	    private const int MaxPortNr = 60000;
	    private const int MinPortNr = 50000;
	    

		private string _oldMaxPlayers;
		private string _oldBoardHeight;
		private string _oldBoardWidth;
	    private string _oldListenPort;
	    private string _oldSendPort;

		private bool _paramChanged;

	    public SettingsWindow()
	    {
		    InitializeComponent();
		    // The starting values from the XAML become the fallback used when a later edit is
		    // rejected.
		    _oldMaxPlayers = MaxPlayersInput.Text;
		    _oldBoardHeight = BoardHeightInput.Text;
		    _oldBoardWidth = BoardWidthInput.Text;
            _oldSendPort = SendPortInput.Text;
            _oldListenPort = ListenPortInput.Text;

		    _paramChanged = false;
	    }

        private void DirectHostConnect_Click(object sender, RoutedEventArgs e)
        {
            CreateHostGame();
        }

		private void DirectJoinConnect_Click(object sender, RoutedEventArgs e)
        {
			// Joining uses the send port as the host's port; no board size or player count is
			// passed.
			CreateClientGame(HostAddressInput.Text, int.Parse(SendPortInput.Text));
        }

	    private void Window_Closed(object sender, System.EventArgs e)
	    {
		    // Also fires when Close is called after a game window opens, so the log is written
		    // then too.
		    ErrorLogger.SaveLog();
	    }

        private void CreateHostGame()
        {
            // A click right after a rejected edit only clears the flag; the next click starts the
            // game.
            if (_paramChanged)
            {
                _paramChanged = false;
                return;
            }

            var udpServer = new UDPConnection(int.Parse(ListenPortInput.Text), HostAddressInput.Text, int.Parse(SendPortInput.Text));
			var gameWindow = new GameWindow(udpServer, int.Parse(MaxPlayersInput.Text), int.Parse(BoardWidthInput.Text), int.Parse(BoardHeightInput.Text));
			// Showing the game window before Close keeps a window open, so the application doesn't
			// shut down under the default last-window-closed mode.
			gameWindow.Show();
			Close();
        }

		private void CreateClientGame(string host, int sendPort)
		{
            var udpServer = new UDPConnection(int.Parse(ListenPortInput.Text), host, sendPort);
            var gameWindow = new GameWindow(udpServer);
		    gameWindow.Show();
			Close();
		}

		private void BoardWidth_LostFocus(object sender, RoutedEventArgs e)
		{
			string s = BoardWidthInput.Text;
			int nr;
			if (!int.TryParse(s, out nr))
			{
				BoardWidthInput.Text = _oldBoardWidth;
				return;
			}
			// Both bounds are inclusive: the current minimum and 30 are accepted.
			if (nr > MaxBoardWidth || nr < MinBoardWidth)
			{
				BoardWidthInput.Text = _oldBoardWidth;
				return;
			}
			_paramChanged = false;
			_oldBoardWidth = BoardWidthInput.Text;
		}

		private void BoardHeight_LostFocus(object sender, RoutedEventArgs e)
		{
			string s = BoardHeightInput.Text;
			int nr;
			if (!int.TryParse(s, out nr))
			{
				BoardHeightInput.Text = _oldBoardHeight;
				return;
			}
			if (nr > MaxBoardHeight || nr < MinBoardHeight)
			{
				BoardHeightInput.Text = _oldBoardHeight;
				return;
			}
			_paramChanged = false;
			_oldBoardHeight = BoardHeightInput.Text;
		}

		private void MaxPlayers_LostFocus(object sender, RoutedEventArgs e)
		{
			string s = MaxPlayersInput.Text;
			int nr;
			if (!int.TryParse(s, out nr))
			{
				MaxPlayersInput.Text = _oldMaxPlayers;
				return;
			}
			if (nr > MaxPlayers || nr < MinPlayers)
			{
				MaxPlayersInput.Text = _oldMaxPlayers;
				return;
			}
			_paramChanged = false;
			_oldMaxPlayers = MaxPlayersInput.Text;
			// Each player needs a 4-column spawn lane. For example, 5 players raise the minimum
			// width to 20, and a smaller width is increased to match and kept as the fallback.
			MinBoardWidth = nr*4;
			if (int.Parse(BoardWidthInput.Text) < MinBoardWidth)
			{
				BoardWidthInput.Text = MinBoardWidth.ToString();
				_oldBoardWidth = BoardWidthInput.Text;
			}
		}

		/// <summary>
		/// Marks that a field is being edited until its LostFocus accepts a value.
		/// </summary>
		private void BoardWidth_GotFocus(object sender, RoutedEventArgs e)
		{
			_paramChanged = true;
		}

		private void BoardHeight_GotFocus(object sender, RoutedEventArgs e)
		{
			_paramChanged = true;
		}

		private void MaxPlayers_GotFocus(object sender, RoutedEventArgs e)
		{
			_paramChanged = true;
		}

		private void CloseButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Close();
		}

		private void DragButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove is valid only while the left button is held, which this MouseLeftButtonDown
			// handler ensures.
			DragMove();
		}

        private void SendPortInput_LostFocus(object sender, RoutedEventArgs e)
        {
            string s = SendPortInput.Text;
            int nr;
            if (!int.TryParse(s, out nr))
            {
                SendPortInput.Text = _oldSendPort;
                return;
            }
            // Same inclusive 50000 to 60000 range as the listen port; rejected text reverts to the
            // last accepted port.
            if (nr > MaxPortNr || nr < MinPortNr)
            {
                SendPortInput.Text = _oldSendPort;
                return;
            }
            _paramChanged = false;
            _oldSendPort = SendPortInput.Text;
        }

        private void ListenPortInput_LostFocus(object sender, RoutedEventArgs e)
        {
            string s = ListenPortInput.Text;
            int nr;
            if (!int.TryParse(s, out nr))
            {
                ListenPortInput.Text = _oldListenPort;
                return;
            }
            if (nr > MaxPortNr || nr < MinPortNr)
            {
                ListenPortInput.Text = _oldListenPort;
                return;
            }
            _paramChanged = false;
            _oldListenPort = ListenPortInput.Text;
        }
 
    }
}
