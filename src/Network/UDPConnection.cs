/*
 * Sends and receives game messages over UDP. Each outgoing message starts with a two-byte type tag
 * from DataInterpreter.DataType, written by BitConverter in machine byte order, followed by a
 * payload. Every overload funnels into one private Send aimed at Host and SendPort. Receiving
 * needs the listening constructor, which binds the socket, and then StartReceiving, which runs a
 * blocking receive loop on a BackgroundWorker and raises DataReceived through progress reports.
 * Stop or the finalizer cancels the worker and closes the socket, and socket errors are logged
 * rather than thrown.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using TetrisClient.Blocks;
using TetrisClient.Controller;
using TetrisClient.Game;
using TetrisClient.Network;

namespace TetrisClient.Network
{
    public class UDPConnection
    {
        public event EventHandler<DataReceivedArgs>
            DataReceived;

        /// <summary>
        /// Shared by sending and receiving. Only the three-argument constructor binds it to
        /// ListenPort.
        /// </summary>
        private readonly UdpClient _udpClient;
        private BackgroundWorker _receiver;

        public int SendPort;

        public int ListenPort;

        public string Host;

        /// <summary>
        /// ReuseAddress is set before Bind, so that other sockets on this machine can share the
        /// same listening port.
        /// </summary>
        public UDPConnection(int listenPort, string host, int sendPort)
        {
            Host = host;
            ListenPort = listenPort;
            SendPort = sendPort;

            _udpClient = new UdpClient();
            _udpClient.Client.SetSocketOption(SocketOptionLevel.Socket,
              SocketOptionName.ReuseAddress, true);
            var ep = new IPEndPoint(IPAddress.Any, listenPort);
            _udpClient.Client.Bind(ep);
        }

        /// <summary>
        /// Send-only constructor: the socket is not bound here, and ListenPort keeps its default of
        /// 0.
        /// </summary>
        public UDPConnection(string host, int sendPort)
        {
            Host = host;
            SendPort = sendPort;
            _udpClient = new UdpClient();
        }

        /// <summary>
        /// Invoked through ReportProgress, which BackgroundWorker marshals to the synchronization
        /// context where the worker was started, such as the UI thread. DataReceived handlers
        /// therefore run there.
        /// </summary>
        private void ReceiverProgressChanged(object sender,
         ProgressChangedEventArgs e)
        {
            if (DataReceived != null)
            {
                DataReceived(this, (DataReceivedArgs)e.UserState);
            }
        }

        private void ReceiverDoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                var data = Receive();

                // Cancellation is checked only after Receive returns. A pending cancel therefore
                // takes effect once a datagram arrives or Receive fails because the socket was
                // closed.
                if (_receiver.CancellationPending)
                {
                    return;
                }

                // Null means a receive error that has already been logged, and the loop simply
                // tries again.
                if (data != null)
                {
                    _receiver.ReportProgress(0, data);
                }
            }
        }

        ~UDPConnection()
        {
            if (_receiver != null)
            {
                _receiver.CancelAsync();
            }

            if (_udpClient != null)
            {
                _udpClient.Close();
            }
        }

        public void Stop()
        {
            // Cancel is requested before the socket is closed, so the Receive failure caused by
            // Close ends the loop instead of starting another receive.
            if (_receiver != null)
            {
                _receiver.CancelAsync();
            }

            if (_udpClient != null)
            {
                _udpClient.Close();
            }
        }

        public void Send(ISendableGameState state)
        {
            // BOARD type tag, then the state's own bytes.
            var stateBytes = state.GetBytes();
            // Two extra bytes hold the type tag, so a 200-byte state becomes a 202-byte datagram.
            var newBytes = new byte[stateBytes.Length + 2];

            Array.Copy(BitConverter.GetBytes((short) DataInterpreter.DataType.BOARD), 0, newBytes, 0, 2);
            Array.Copy(stateBytes, 0, newBytes, 2, stateBytes.Length);

            Send(newBytes);
        }

        public void Send(PlayerCommand command)
        {
            // Command bytes go out unchanged, with no type tag added here.
            Send(command.Bytes);
        }

        public void Send(ScoreUpdate scoreUpdate)
        {
            // SCORE type tag followed by exactly five bytes copied from the score update.
            byte[] newBytes = new byte[7];

            Array.Copy(BitConverter.GetBytes((short) DataInterpreter.DataType.SCORE), 0, newBytes, 0, 2);
            // Array.Copy throws if scoreUpdate.Bytes holds fewer than five bytes, and any bytes
            // beyond the fifth are dropped.
            Array.Copy(scoreUpdate.Bytes, 0, newBytes, 2, 5);

            Send(newBytes);

        }

        public void Send(HeartBeat heartBeat)
        {
            // HEARTBEAT type tag plus a single byte: the heartbeat ID.
            var newBytes = new byte[3];

            Array.Copy(BitConverter.GetBytes((Int16)DataInterpreter.DataType.HEARTBEAT), 0, newBytes, 0, 2);
            newBytes[2] = heartBeat.ID;
            Send(newBytes);
        }

        public void Send(String message)
        {
            // STRING type tag; characters outside ASCII are replaced during encoding.
            var stateBytes = Encoding.ASCII.GetBytes(message);
            var newBytes = new byte[stateBytes.Length + 2];

            Array.Copy(BitConverter.GetBytes((short) DataInterpreter.DataType.STRING), 0, newBytes, 0, 2);
            Array.Copy(stateBytes, 0, newBytes, 2, stateBytes.Length);

            Send(newBytes);
        }

        private void Send(byte[] sendBytes)
        {
            try
            {
                // A failed send is logged and the message is dropped, and the caller is not told.
                _udpClient.Send(sendBytes, sendBytes.Length, Host, SendPort);
            }
            catch (ObjectDisposedException e)
            {
                ErrorLogger.AddError(e);
            }
            catch (SocketException e)
            {
                ErrorLogger.AddError(e);
            }

        }

        private DataReceivedArgs Receive()
        {
            try
            {
                // Receive overwrites ep with the sender's address and port, which become the Host
                // and Port of the result.
                var ep = new IPEndPoint(IPAddress.Any, ListenPort);
                var receiveBytes = _udpClient.Receive(ref ep);
                return new DataReceivedArgs(receiveBytes, ep.Address.ToString(), ep.Port);
            }
            catch (SocketException e)
            {
                ErrorLogger.AddError(e);
                return null;
            }
            catch (ObjectDisposedException e)
            {
                ErrorLogger.AddError(e);
                return null;
            }
        }

        public void StartReceiving()
        {
            // Progress reporting carries each datagram out of the loop, and cancellation support
            // lets Stop and the finalizer end it.
            _receiver = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            _receiver.DoWork += ReceiverDoWork;
            _receiver.ProgressChanged += ReceiverProgressChanged;
            try
            {
                _receiver.RunWorkerAsync();
            }
            catch (InvalidOperationException e)
            {
                ErrorLogger.AddError(e);
            }
        }
    }
}
