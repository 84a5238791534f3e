/*
 * Turns four keys into MoveLeft, MoveRight, MoveDown and MoveUp events for one player. Each
 * constructor builds one CommandBinding per direction, whose RoutedUICommand carries a single
 * KeyGesture with no modifiers, hooks its Executed handler and adds it to the supplied collection.
 * Key presses routed through the element that owns that collection then reach the handlers, which
 * forward them to the public events with this controller as sender. Listeners can read Owner from
 * that sender to know whose input it is.
 */
using System;
using System.Windows.Input;

namespace TetrisClient.Controller
{
	public class GameController
	{
	    private readonly CommandBinding _moveLeft;
	    private readonly CommandBinding _moveRight;
	    private readonly CommandBinding _moveDown;
	    private readonly CommandBinding _moveUp;

	    /// <summary>
	    /// Identifies the player these events belong to, since every event is raised with the
	    /// controller as sender.
	    /// </summary>
	    public Player Owner { get; private set; }

		/// <summary>
		/// Raised with empty EventArgs; no direction data is passed because the event itself names
		/// the direction.
		/// </summary>
		public event EventHandler MoveLeft;
        public event EventHandler MoveRight;
        public event EventHandler MoveDown;
        public event EventHandler MoveUp;

        /// <summary>
        /// Default layout uses the arrow keys Left, Right, Down and Up.
        /// </summary>
        public GameController(Player player, CommandBindingCollection cbc)
        {
            Owner = player;

            _moveLeft = new CommandBinding();
            InputGestureCollection lcol = new InputGestureCollection();
            InputGesture lgest = new KeyGesture(Key.Left, ModifierKeys.None);
            lcol.Add(lgest);
            // The gesture stored on the command lets WPF command routing match the key press to
            // this binding without a separate KeyBinding; the name and owner type only label the
            // command.
            _moveLeft.Command = new RoutedUICommand("move left pressed","Left",GetType(),lcol);
            _moveLeft.Executed += new ExecutedRoutedEventHandler(MoveLeftExecuted);
            // Adding the binding to the caller's collection is what activates it; the controller
            // keeps no reference to the collection itself.
            cbc.Add(_moveLeft);

            _moveRight = new CommandBinding();
            InputGestureCollection rcol = new InputGestureCollection();
            InputGesture rgest = new KeyGesture(Key.Right, ModifierKeys.None);
            rcol.Add(rgest);
            _moveRight.Command = new RoutedUICommand("move right pressed", "Right", GetType(), rcol);
            _moveRight.Executed += new ExecutedRoutedEventHandler(MoveRightExecuted);
            cbc.Add(_moveRight);

            _moveDown = new CommandBinding();
            InputGestureCollection dcol = new InputGestureCollection();
            InputGesture dgest = new KeyGesture(Key.Down, ModifierKeys.None);
            dcol.Add(dgest);
            _moveDown.Command = new RoutedUICommand("move down pressed", "Down", GetType(), dcol);
            _moveDown.Executed += new ExecutedRoutedEventHandler(MoveDownExecuted);
            cbc.Add(_moveDown);

            _moveUp = new CommandBinding();
            InputGestureCollection ucol = new InputGestureCollection();
            InputGesture ugest = new KeyGesture(Key.Up, ModifierKeys.None);
            ucol.Add(ugest);
            _moveUp.Command = new RoutedUICommand("move up pressed", "Up", GetType(), ucol);
            _moveUp.Executed += new ExecutedRoutedEventHandler(MoveUpExecuted);
            cbc.Add(_moveUp);
        }

	    /// <summary>
	    /// Same wiring as the other constructor but with caller-chosen keys; passing Key.Left,
	    /// Key.Right, Key.Down and Key.Up reproduces the default layout.
	    /// </summary>
	    public GameController(Player player, CommandBindingCollection cbc, Key keyLeft, Key keyRight, Key keyDown, Key keyUp)
	    {
            Owner = player;

            _moveLeft = new CommandBinding();
            InputGestureCollection lcol = new InputGestureCollection();
            InputGesture lgest = new KeyGesture(keyLeft, ModifierKeys.None);
            lcol.Add(lgest);
            _moveLeft.Command = new RoutedUICommand("move left pressed", "Left", GetType(), lcol);
            _moveLeft.Executed += new ExecutedRoutedEventHandler(MoveLeftExecuted);
            cbc.Add(_moveLeft);

            _moveRight = new CommandBinding();
            InputGestureCollection rcol = new InputGestureCollection();
            InputGesture rgest = new KeyGesture(keyRight, ModifierKeys.None);
            rcol.Add(rgest);
            _moveRight.Command = new RoutedUICommand("move right pressed", "Right", GetType(), rcol);
            _moveRight.Executed += new ExecutedRoutedEventHandler(MoveRightExecuted);
            cbc.Add(_moveRight);

            _moveDown = new CommandBinding();
            InputGestureCollection dcol = new InputGestureCollection();
            InputGesture dgest = new KeyGesture(keyDown, ModifierKeys.None);
            dcol.Add(dgest);
            _moveDown.Command = new RoutedUICommand("move down pressed", "Down", GetType(), dcol);
            _moveDown.Executed += new ExecutedRoutedEventHandler(MoveDownExecuted);
            cbc.Add(_moveDown);

            _moveUp = new CommandBinding();
            InputGestureCollection ucol = new InputGestureCollection();
            InputGesture ugest = new KeyGesture(keyUp, ModifierKeys.None);
            ucol.Add(ugest);
            _moveUp.Command = new RoutedUICommand("move up pressed", "Up", GetType(), ucol);
            _moveUp.Executed += new ExecutedRoutedEventHandler(MoveUpExecuted);
            cbc.Add(_moveUp);
        }

        /// <summary>
        /// Copying the delegate to a local before the null check means a handler removed between
        /// the check and the call cannot cause a null invocation.
        /// </summary>
        private void MoveLeftExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var moveLeftHandler = MoveLeft;
            if (moveLeftHandler != null) moveLeftHandler(this, new EventArgs());
        }

        private void MoveRightExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var moveRightHandler = MoveRight;
            if (moveRightHandler != null) moveRightHandler(this, new EventArgs());
        }

        private void MoveDownExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var moveDownHandler = MoveDown;
            if (moveDownHandler != null) moveDownHandler(this, new EventArgs());
        }

        /// <summary>
        /// Up is forwarded like the other directions; this class attaches no meaning to it.
        /// </summary>
        private void MoveUpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var moveUpHandler = MoveUp;
            if (moveUpHandler != null) moveUpHandler(this, new EventArgs());
        }
	}
}
