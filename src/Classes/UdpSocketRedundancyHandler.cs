/*
 * Reads from a main UDP socket and, when a second local address is configured, from a redundant
 * one, using one NetworkObserver to keep the availability flags of both sockets current. Connect
 * must run before Read, because it registers the sockets with the observer and opens them.
 */
namespace OSDiag.Classes
{
    using NLog;
    using System.Threading;

    public class UdpSocketRedundancyHandler
    {
        protected Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Both addresses are read from the Watchdog section of the ini file when the handler is
        /// constructed; an empty value makes the socket bind to any address.
        /// </summary>
        protected UdpSocket sockUdp = new UdpSocket(IniReader.ReadIniValue(".\\Vision2000.ini","Watchdog", "LocalAddr", ""));
        protected UdpSocket sockUdpRed = new UdpSocket(IniReader.ReadIniValue(".\\Vision2000.ini", "Watchdog", "LocalAddrRed", ""));
        protected NetworkObserver networkObserver = new NetworkObserver();

        protected bool redUsed = false;
        protected bool shutDown = false;

        public bool RedUsed
        {
            get { return redUsed; }
            set { redUsed = value; }
        }

        public bool ShutDown
        {
            get { return shutDown; }
            set { shutDown = value; }
        }

        public void Connect()
        {
            if (IniReader.ReadIniValue(".\\Vision2000.ini", "Watchdog", "LocalAddrRed", "") != "")
            {
                redUsed = true;
            }

            networkObserver.SetNetworkIPCheck(ref sockUdp);

            if (redUsed == true)
            {
                networkObserver.SetNetworkIPCheck(ref sockUdpRed);
            }

            // Checking the addresses first sets NetworkIpAvailable, which Connect needs before it
            // opens a socket.
            networkObserver.CheckAddressConnections();

            sockUdp.Connect();

            if (redUsed == true)
            {
                sockUdpRed.Connect();
            }
        }

        public void Read(out int nBytesReceived, out int nBytesReceivedRed, out byte[] byteSocketData, out byte[] byteSocketDataRed)
        {         
            byteSocketDataRed = new byte[0];
            nBytesReceivedRed = 0;

            // Each pass refreshes availability and then polls both sockets, which also reconnects
            // lost ones. It returns as soon as either socket has data and otherwise sleeps 3 s.
            // While ShutDown is true it never returns, and whatever it reads is discarded.
            do   // repeat while there is not any data readable from both sockets 
            {
                networkObserver.CheckAddressConnections();

                byteSocketData = sockUdp.ReadNonBlocking(out nBytesReceived);

                if (redUsed == true)
                {
                    byteSocketDataRed = sockUdpRed.ReadNonBlocking(out nBytesReceivedRed);
                }

                if (ShutDown == true)
                {
                    logger.Info("ReceiveWatchdogCheckThreadProc: s_bShutdown=true => Don't evaluate tgrs");     // read all messages during shutdown through!
                }
                else if (nBytesReceived > 0 || nBytesReceivedRed > 0)
                {
                    logger.Trace(string.Format("Read {0} from LocalAddr, {1} from LocalAddrRed", nBytesReceived, nBytesReceivedRed));
                    break;
                }
                else
                {           // wait
                    Thread.Sleep(3000);
                }

            } while (true);
        }
    }
}
