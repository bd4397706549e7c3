using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using OSDiag.Classes;
using Xunit;

namespace OSDiag.Tests
{
    [CollectionDefinition("Sockets", DisableParallelization = true)]
    public class SocketCollection
    {
    }

    /// <summary>
    /// The observer's list is static and all sockets share port 43912, so these tests run one at a
    /// time, each address is registered once and each socket is closed at the end.
    /// </summary>
    [Collection("Sockets")]
    public class SocketTests
    {
        private static readonly byte[] s_byteLifeSigns = Encoding.ASCII.GetBytes("101A\0102B\0");

        private class RedundancyHandler : UdpSocketRedundancyHandler
        {
            public void Disconnect()
            {
                sockUdp.Disconnect();
            }
        }

        public SocketTests()
        {
            TestSettings.Write();
        }

        private static void Send(string strData)
        {
            using (UdpClient client = new UdpClient())
            {
                byte[] byteData = Encoding.ASCII.GetBytes(strData);
                client.Send(byteData, byteData.Length, "127.0.0.1", 43912);
            }
        }

        [Fact]
        public async Task RedundancyHandlerReadsLifeSignsFromLocalAddr()
        {
            RedundancyHandler handler = new RedundancyHandler();
            handler.Connect();
            try
            {
                Send("101A\0102B\0");

                int nBytes = 0, nBytesRed = 0;
                byte[] byteData = null, byteDataRed = null;
                // Read only returns once data arrives, so it runs on its own thread.
                Task taskRead = Task.Run(() => handler.Read(out nBytes, out nBytesRed, out byteData, out byteDataRed));
                Assert.Same(taskRead, await Task.WhenAny(taskRead, Task.Delay(TimeSpan.FromSeconds(20))));

                Assert.False(handler.RedUsed);
                Assert.Equal(s_byteLifeSigns, byteData.Take(nBytes));
                Assert.Equal(0, nBytesRed);
                Assert.Empty(byteDataRed);
            }
            finally
            {
                handler.Disconnect();
            }
        }

        [Fact]
        public void UdpSocketReadsOnlyWhileTheNetworkIpIsAvailable()
        {
            UdpSocket sock = new UdpSocket("127.0.0.1");
            sock.Connect();
            Assert.False(sock.SocketConnected);
            int nBytes;
            sock.ReadNonBlocking(out nBytes);
            Assert.Equal(0, nBytes);

            sock.NetworkIpAvailable = true;
            sock.Connect();
            try
            {
                Assert.True(sock.SocketConnected);
                Send("101A\0");
                Send("102B\0");

                // Windows hands both waiting datagrams over in one read; Linux reports only the
                // first as available, so they come in two. Either way they come back to back.
                byte[] byteData = new byte[0];
                for (int i = 0; i < 10 && byteData.Length < s_byteLifeSigns.Length; i++)
                {
                    byte[] byteRead = sock.ReadNonBlocking(out nBytes);
                    byteData = byteData.Concat(byteRead.Take(nBytes)).ToArray();
                }
                Assert.Equal(s_byteLifeSigns, byteData);
            }
            finally
            {
                sock.Disconnect();
            }
        }

        [Fact]
        public void UdpSocketRetriesAFailedConnectAfterTheWait()
        {
            UdpSocket sock = new UdpSocket("127.0.0.1");
            sock.NetworkIpAvailable = true;
            int nBytes;
            try
            {
                // A socket that holds the port without sharing it makes the Bind in Connect fail.
                using (UdpClient blocker = new UdpClient(new IPEndPoint(IPAddress.Loopback, 43912)))
                {
                    sock.Connect();
                    Assert.False(sock.SocketConnected);
                }

                Thread.Sleep(5100);
                sock.ReadNonBlocking(out nBytes);
                Assert.True(sock.SocketConnected);
            }
            finally
            {
                sock.Disconnect();
            }
        }

        [Fact]
        public void ObserverMarksAnAddressNoInterfaceCarriesUnavailable()
        {
            UdpSocket sock = new UdpSocket("127.0.0.2");
            sock.NetworkIpAvailable = true;

            NetworkObserver observer = new NetworkObserver();
            observer.SetNetworkIPCheck(ref sock);
            observer.CheckAddressConnections();

            Assert.False(sock.NetworkIpAvailable);
        }
    }
}
