// Stand-in for the EasySocketX socket component, which no registry here serves: a small TCP server with only the members DXMainWindow calls.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace EasySocketX
{
    public delegate void SConnectEventHandler(string LocalName, string PeerIP, string PeerPort, string IP, string Port, ref bool Connected, ref string SaveDataID, ref int UserDataSize);
    public delegate void SConnectedEventHandler(string DataID, string LocalName, string PeerIP, string PeerPort, string IP, string Port, int UserDataSize, int UserDataPoint);
    public delegate void SDataReceiveStringEventHandler(string DataID, string DataString, int DataSize, int UserDataSize, int UserDataPoint, bool OnTimeOut);

    /// <summary>
    /// Events are raised on the thread that created the component, through its SynchronizationContext,
    /// and each is waited for.
    /// </summary>
    public class EasySocketXX
    {
        public event SConnectEventHandler OnSConnect;
        public event SConnectedEventHandler OnSConnected;
        public event SDataReceiveStringEventHandler OnSDataReceiveString;

        /// <summary> listening port </summary>
        public int SPort { get; set; }

        /// <summary> most bytes one receive event carries </summary>
        public int SOneBlockSize { get; set; } = 1024;

        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private readonly Dictionary<Socket, string> clients = new Dictionary<Socket, string>(); // socket -> DataID
        private TcpListener listener;

        public bool ServerActive
        {
            get { return listener != null; }
            set
            {
                if (value == ServerActive) return;
                if (value)
                {
                    listener = new TcpListener(IPAddress.Any, SPort);
                    listener.Start();
                    StartThread(Accept, listener);
                }
                else
                {
                    listener.Stop();
                    listener = null;
                    SDisconnectAll();
                }
            }
        }

        public int SConnectedCount
        {
            get { lock (clients) return clients.Count; }
        }

        public void SSendString(string DataID, string Data)
        {
            byte[] bytes = Encoding.Default.GetBytes(Data);
            lock (clients)
            {
                foreach (KeyValuePair<Socket, string> client in clients)
                    if (client.Value == DataID) client.Key.Send(bytes);
            }
        }

        /// <summary> sends to every connection; returns how many it reached </summary>
        public int SBrodcastMsg(string Data)
        {
            byte[] bytes = Encoding.Default.GetBytes(Data);
            int sent = 0;
            lock (clients)
            {
                foreach (Socket client in clients.Keys)
                {
                    try
                    {
                        client.Send(bytes);
                        sent++;
                    }
                    catch (SocketException) { }
                }
            }
            return sent;
        }

        public void SDisconnectAll()
        {
            lock (clients)
            {
                foreach (Socket client in clients.Keys) client.Close();
                clients.Clear();
            }
        }

        private static void StartThread(ParameterizedThreadStart start, object state)
        {
            new Thread(start) { IsBackground = true }.Start(state);
        }

        private void Raise(Action action)
        {
            if (context == null) action();
            else context.Send(delegate { action(); }, null);
        }

        private void Accept(object state)
        {
            TcpListener server = (TcpListener)state;
            try
            {
                while (true) StartThread(Serve, server.AcceptSocket());
            }
            catch (SocketException) { } // stopped
            catch (ObjectDisposedException) { }
        }

        private void Serve(object state)
        {
            Socket socket = (Socket)state;
            IPEndPoint peer = (IPEndPoint)socket.RemoteEndPoint;
            IPEndPoint local = (IPEndPoint)socket.LocalEndPoint;
            string localName = Dns.GetHostName(), peerIP = peer.Address.ToString(), peerPort = peer.Port.ToString();
            string ip = local.Address.ToString(), port = local.Port.ToString();
            bool connected = true;
            string dataID = "";
            int userDataSize = 0;
            try
            {
                // Raised before the client is counted, so a broadcast from the handler does not reach it.
                Raise(() => OnSConnect?.Invoke(localName, peerIP, peerPort, ip, port, ref connected, ref dataID, ref userDataSize));
                if (!connected) return;
                lock (clients) clients.Add(socket, dataID);
                Raise(() => OnSConnected?.Invoke(dataID, localName, peerIP, peerPort, ip, port, userDataSize, 0));

                byte[] buffer = new byte[SOneBlockSize];
                while (true)
                {
                    int size = socket.Receive(buffer);
                    if (size == 0) break;
                    string text = Encoding.Default.GetString(buffer, 0, size);
                    Raise(() => OnSDataReceiveString?.Invoke(dataID, text, size, userDataSize, 0, false));
                }
            }
            catch (SocketException) { } // closed
            catch (ObjectDisposedException) { }
            finally
            {
                lock (clients) clients.Remove(socket);
                socket.Close();
            }
        }
    }
}
