using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FenteVia.Tools;
using Xunit;

namespace FenteVia.Tests
{
    /// <summary>
    /// 支付服务器与 POS 的 TCP 收发：SocketUtil.socket 由 CreateTcpConn 建立，如 TransAction、PosTransAction 所做
    /// </summary>
    public class SocketUtilTests
    {
        /// <summary>回环端口上的一次应答：读到请求后写出 reply 并关闭</summary>
        private static TcpListener Answer(byte[] reply)
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                using (Socket peer = listener.AcceptSocket())
                {
                    // Read the request before replying, so the client's send is complete first.
                    peer.Receive(new byte[1024]);
                    peer.Send(reply);
                    // Shutting down after the reply ends the stream the client reads.
                    peer.Shutdown(SocketShutdown.Both);
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void GetRecvDataKeepsAGbkCharacterSplitBetweenTwoReads()
        {
            // 第 1024 字节是“元”的前一半：一次读 1024 字节，后一半在下一次
            string sReply = new string('0', 1023) + "元";
            TcpListener listener = Answer(Encoding.GetEncoding("GBK").GetBytes(sReply));
            SocketUtil.socket = SocketUtil.CreateTcpConn("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());

            // The whole reply must come back, with the split character decoded intact.
            Assert.Equal(sReply, SocketUtil.GetRecvData("0004TEST"));
            listener.Stop();
        }

        [Fact]
        public void SendGBKDataReportsASendErrorAsSocketError()
        {
            TcpListener listener = Answer(new byte[0]);
            SocketUtil.socket = SocketUtil.CreateTcpConn("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port.ToString(), "5");
            // Closing our own send side makes the next send fail.
            SocketUtil.socket.Shutdown(SocketShutdown.Send);

            // The failure comes back as the string "socketError", not as an exception.
            Assert.Equal("socketError", SocketUtil.SendGBKData("00002{}"));
            listener.Stop();
        }
    }
}
