/*
 * Wraps one non-blocking UDP socket that is bound to a local address and joined to a fixed
 * multicast group, and keeps it connected as the network comes and goes. Connect, Disconnect and
 * the read methods share the socketConnected and networkIpAvailable flags. NetworkObserver sets
 * networkIpAvailable from outside, before Connect is called. ReadNonBlocking also drives
 * reconnection: after a loss it disconnects, then reconnects once the address is back and more
 * than 5 seconds have passed on the stopwatch. ReadBlocking instead loops and reconnects in place.
 */
namespace OSDiag.Classes
{
    using NLog;
    using System;
    using System.Diagnostics;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    public class UdpSocket
    {
        protected Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Filled by each Receive call through its out parameter, so it holds the code of the
        /// latest receive only.
        /// </summary>
        protected SocketError errorCode;
        protected bool socketConnected = false;
        protected bool networkIpAvailable = false;
        protected IPEndPoint epLocal;

        /// <summary>
        /// Measures the time since the last failed or dropped connection; ReadNonBlocking waits for
        /// more than 5000 ms on it before trying Connect again.
        /// </summary>
        protected Stopwatch watchReconnectWait = new Stopwatch();
        protected Socket winUdpSock;
        protected IPEndPoint epRemote = new IPEndPoint(IPAddress.Any, 0);
        /// <summary>
        /// 512 * 1024 = 524288 bytes, used for the OS send and receive buffers and for the
        /// ReadBlocking buffer.
        /// </summary>
        protected int nBufferSize = 512 * 1024;
        protected IPAddress ipMulticast = IPAddress.Parse("234.145.91.51");

        public UdpSocket(string localAddr)
        {
            // An empty address binds to IPAddress.Any; any other text must parse as an IP address,
            // or IPAddress.Parse throws FormatException.
            if (localAddr != "")
            {
                epLocal = new IPEndPoint(IPAddress.Parse(localAddr), 43912);
            }
            else
            {
                epLocal = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 43912);
            }
        }

        public SocketError ErrorCode
        {
            get { return errorCode; }
        }

        public bool SocketConnected
        {
            get { return socketConnected; }
        }

        public bool NetworkIpAvailable
        {
            get { return networkIpAvailable; }
            set { networkIpAvailable = value; }
        }

        public IPEndPoint EpLocal
        {
            get { return epLocal; }
        }

        public void Connect()
        {
            socketConnected = false;

            // While the address is down no socket is created, and restarting the stopwatch makes
            // ReadNonBlocking wait 5 s before the next try.
            if (networkIpAvailable == false)
            {
                watchReconnectWait.Restart();
                logger.Warn(string.Format("Cannot connect socket local addr {0}: network IP not available", epLocal));
                return;
            }

            winUdpSock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            try
            {
                logger.Info(string.Format("Trying to open socket: Local addr {0}, port {1}, multicast {2}", epLocal.Address, epLocal.Port, ipMulticast));
                winUdpSock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer,    nBufferSize);
                winUdpSock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer,       nBufferSize);
                // ReuseAddress together with the false ExclusiveAddressUse below lets other
                // sockets bind the same port.
                winUdpSock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress,     true);
                
                // Non-blocking mode makes Receive return at once when no datagram is waiting, and
                // both read methods depend on that.
                winUdpSock.Blocking                     = false;
                winUdpSock.ExclusiveAddressUse          = false;
                winUdpSock.Ttl                          = 64;
                winUdpSock.MulticastLoopback            = true;
                
                winUdpSock                              .Bind(epLocal);

                // The group is joined after Bind, and the MulticastLoopback set above also
                // delivers multicast that this host sends itself.
                winUdpSock.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(ipMulticast));
            }
            catch (Exception exp)
            {
                // On any failure the partly set up socket is closed, socketConnected stays false
                // and the stopwatch restarts, so ReadNonBlocking tries again after 5 s.
                logger.Warn(string.Format("Socket exception during connect:\n{0}", exp));
                this.Disconnect();
                watchReconnectWait.Restart();
                return;
            }

            socketConnected = true;

            logger.Info(string.Format("Connect success: Local addr {0}", epLocal.Address));
        }

        public void Disconnect()
        {
            try
            {
                logger.Info("Trying to close socket: Local addr {0}, port {1}, multicast {2}", epLocal.Address, epLocal.Port, ipMulticast);

                // Membership is dropped only if Connect got far enough to mark the socket
                // connected; the flag is cleared first, so a failure below still leaves it false.
                if (socketConnected == true)
                {
                    socketConnected = false;
                    winUdpSock.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, new MulticastOption(ipMulticast));
                }

                winUdpSock.Close();
            }
            catch (Exception exp)
            {
                // Exceptions are logged and swallowed, and the success line is skipped; the socket
                // is closed all the same, for example when dropping the membership failed.
                logger.Warn(string.Format("Disconnect Exception:\n{0}", exp));
                // If no socket was ever created, the Close above throws, and this null check stops
                // a second throw here.
                if (winUdpSock != null)
                    winUdpSock.Close();
                return;
            }

            logger.Info(string.Format("Disconnect success: Local addr {0}", epLocal.Address));
        }

        public void Reconnect()
        {
            logger.Info(string.Format("Reconnect socket: Local addr {0}", epLocal.Address));
            this.Disconnect();
            // Blocks the calling thread for 5 s between closing and reopening the socket.
            Thread.Sleep(5000);
            this.Connect();
        }

        public byte[] ReadNonBlocking(out int nBytesReceived)
        {
            byte[] byteSocketData = new byte[0];
            nBytesReceived = 0;

            // Both flags must be true; otherwise the method returns an empty array and zero bytes.
            if (socketConnected == true && networkIpAvailable == true)
            {
                int nBytesAvailable = winUdpSock.Available;                                     // Available data in RX buffer
                int nByteReceivedTotal = 0;                                                     // total received bytes
                byteSocketData = new byte[nBytesAvailable];

                while (nBytesAvailable > 0)                                                     // receive all available data from buffer
                {
                    // Each call takes the next datagram and writes it after the previous ones, so
                    // several datagrams come back joined in one array with no boundaries between
                    // them.
                    int nByteReceived = winUdpSock.Receive(byteSocketData,                      // Bytebuffer to receive data
                      nByteReceivedTotal,                                                       // Beginn-Offset for writing received data to byte-buffer
                      nBytesAvailable,                                                          // Expected bytes to receive
                      SocketFlags.None,                                                         // Socket flag
                      out errorCode);                                                           // Error-handling

                    nByteReceivedTotal += nByteReceived;
                    nBytesAvailable -= nByteReceived;

                    if (errorCode != SocketError.Success)
                    {
                        logger.Trace(string.Format("Socket receive error: Local addr {0}, error code {1}", epLocal.Address, errorCode));
                    }

                    // A call that returns 0 bytes, for example after an error reported through
                    // errorCode, ends the loop so it cannot spin.
                    if (nByteReceived == 0)
                    {
                        break;
                    }
                }

                nBytesReceived = nByteReceivedTotal;
                // After reading all Available data from UDP-Buffer
            }
            else
            {
                // The socket is connected but its address is gone, so the socket is closed and the
                // 5 s wait starts.
                if (socketConnected == true)
                {
                    watchReconnectWait.Restart();
                    this.Disconnect();
                }

                // Example: the address drops at 0 s and returns at 2 s; calls before the 5 s mark
                // do nothing, and the first call after it resets the stopwatch and connects. A
                // failing Connect restarts the wait.
                if (networkIpAvailable == true && watchReconnectWait.ElapsedMilliseconds > 5000)
                {
                    watchReconnectWait.Reset();
                    this.Connect();
                }

            }

            return byteSocketData;
        }

        public byte[] ReadBlocking()
        {
            byte[] byteSocketData = new byte[nBufferSize];

            while (true)
            {
                if (socketConnected == true && networkIpAvailable == true)
                {
                    // Receive returns at once on this non-blocking socket; a non-success errorCode
                    // is logged, and an empty read sleeps 1 s before the next try.
                    int nBytesRead = winUdpSock.Receive(
                            byteSocketData,
                            0,                              // Offset into dataBuffer
                            nBufferSize,                    // number of bytes to receive
                            SocketFlags.None,
                            out errorCode
                        );

                    if (errorCode != SocketError.Success)
                    {
                        logger.Warn(string.Format("Socket receive error: Local addr {0}, error code {1}", epLocal.Address, errorCode));
                    }
                    if(nBytesRead > 0)
                    {
                        break;
                    }

                    Thread.Sleep(1000);
                }
                else
                {
                    logger.Info(string.Format("Socket reconnect due to not connected: Local addr {0}", epLocal.Address));
                    // Reconnect sleeps 5 s and then calls Connect; if the address is still
                    // unavailable, the loop keeps retrying.
                    this.Reconnect();
                }
            }
            // The whole 524288-byte buffer is returned, with the data starting at offset 0.
            return byteSocketData;
        }
    }
}
