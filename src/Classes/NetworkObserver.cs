/*
 * Tracks whether each registered socket's local IPv4 address is present on an interface that is
 * up. The answer goes into that socket's NetworkIpAvailable flag, which the socket's connect and
 * read methods check. Changes since the previous check are logged.
 */
namespace OSDiag.Classes
{
    using NLog;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;

    public class NetworkObserver
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so every NetworkObserver instance shares one list keyed by the socket's local
        /// address text. Dictionary.Add throws ArgumentException if the same address is registered
        /// twice.
        /// </summary>
        private static Dictionary<string, UdpSocket> IPWatchList = new Dictionary<string, UdpSocket>();

        public void SetNetworkIPCheck(ref UdpSocket udpSocket)
        {
            logger.Info(string.Format("NetworkIPCheck: Add IP {0}", udpSocket.EpLocal.Address));
            IPWatchList.Add(udpSocket.EpLocal.Address.ToString(), udpSocket);
        }

        public void CheckAddressConnections()
        {
            // The old flags are copied before the first loop overwrites them, so the second loop
            // can compare the values before and after.
            Dictionary<string, bool> oldIPWatchList = IPWatchList.ToDictionary(entry => entry.Key, entry => entry.Value.NetworkIpAvailable);
            NetworkInterface[] localNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (string ipAddr in IPWatchList.Keys)
            {
                bool ipUp = false;
                foreach (NetworkInterface ni in localNetworkInterfaces)
                {
                    foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            // Addresses on interfaces whose status is not up are skipped, so an
                            // address counts only while its interface is up.
                            if (ni.OperationalStatus.ToString().ToLower() != "up")
                            {
                                continue;
                            }

                            if (ipAddr == ip.Address.ToString())
                            {
                                ipUp = true;
                                break;
                            }
                        }
                    }

                    if (ipUp == true)
                    {
                        break;
                    }
                }

                // An address found on no interface that is up, such as one on a removed adapter,
                // sets the flag to false.
                IPWatchList[ipAddr].NetworkIpAvailable = ipUp;
            }

            foreach (string ipAddr in IPWatchList.Keys)
            {
                if (IPWatchList[ipAddr].NetworkIpAvailable != oldIPWatchList[ipAddr])
                {
                    logger.Info(string.Format("Network interface change for {0}: IsUp was {1}, is {2}",
                        ipAddr,
                        oldIPWatchList[ipAddr],
                        IPWatchList[ipAddr].NetworkIpAvailable));
                }
            }
        }
    }
}
