using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;

namespace FenteVia.Tools
{
    /// <summary>
    /// Blocking TCP helpers; GetRecvData and SendGBKData work on the static socket field, which the
    /// caller must set first.
    /// </summary>
    class SocketUtil
    {
        public static Socket socket;
        public static Socket CreateTcpConn(string TcpAddress, string TcpPort)
        {

            Socket socket = null;
            try
            {
              
                // A host name is resolved through DNS and its first IPv4 address is used, since
                // the socket is IPv4-only.
                bool flag = IPAddress.TryParse(TcpAddress, out IPAddress ipAddress);
                if (!flag)
                {
                    IPHostEntry ipHE = Dns.GetHostEntry(TcpAddress);
                    IPAddress[] aipAddress = ipHE.AddressList;
                    ipAddress = aipAddress.First(a => a.AddressFamily == AddressFamily.InterNetwork);
                }
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                int iPort = int.Parse(TcpPort.Trim());
                // Reads wait at most 60 s before they throw.
                socket.ReceiveTimeout = 60000;
                socket.Connect(new IPEndPoint(ipAddress, iPort));
    
                return socket;
            }
            catch (Exception ex)
            {
                Console.WriteLine("连接失败：{0}", ex);
                if (socket != null)
                {
                    socket.Close();
                }
                return null;
            }
        }


        /// <summary>
        /// Sends UTF-8 and decodes the reply as GBK. It loops until the peer closes the connection,
        /// so it only returns when the server disconnects or the receive timeout throws.
        /// </summary>
        public static string GetRecvData(string sSend)
        {
            byte[] SendData = Encoding.UTF8.GetBytes(sSend);

            socket.Send(SendData, SendData.Length, SocketFlags.None);

            RecvBuffer buffer = new RecvBuffer();
            byte[] AcceptMsgBytes = new byte[1024];
            int nDataSize = 1;
            while (nDataSize > 0)
            {
                nDataSize = socket.Receive(AcceptMsgBytes, AcceptMsgBytes.Length, SocketFlags.None);
                buffer.Append(AcceptMsgBytes, nDataSize);
            }
            // Decoded once at the end, so a two-byte character split across two reads stays whole.
            return Encoding.GetEncoding("GBK").GetString(buffer.Buffer, 0, buffer.DataSize);
        }

        public static Socket CreateTcpConn(string TcpAddress, string TcpPort, string sTimeout)
        {

            Socket socket = null;
            try
            {

                bool flag = IPAddress.TryParse(TcpAddress, out IPAddress ipAddress);
                if (!flag)
                {
                    IPHostEntry ipHE = Dns.GetHostEntry(TcpAddress);
                    IPAddress[] aipAddress = ipHE.AddressList;
                    ipAddress = aipAddress.First(a => a.AddressFamily == AddressFamily.InterNetwork);
                }
                // sTimeout is in seconds; for example, "30" gives a receive timeout of 30000 ms.
                int iTi = int.Parse(sTimeout) * 1000;
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                int iPort = int.Parse(TcpPort.Trim());
                socket.ReceiveTimeout = iTi;
                socket.SendTimeout = 30*1000;  
                socket.Connect(new IPEndPoint(ipAddress, iPort));

                return socket;
            }
            catch (Exception ex)
            {
                Console.WriteLine("连接失败：{0}", ex);
                if (socket != null)
                {
                    socket.Close();
                }
                return null;
            }
        }

        /// <summary>
        /// Reads until CommonTools.judgeRecvEnd reports a complete message. A socket error returns
        /// "socketError", any other error returns "", and the socket is always closed afterwards.
        /// </summary>
        public static string SendGBKData(string sSend)
        {
            byte[] SendData = Encoding.GetEncoding("GBK").GetBytes(sSend);

            RecvBuffer buffer = new RecvBuffer();

            byte[] AcceptMsgBytes = new byte[1024];
            int nDataSize = 1;
            string strRet = "";

            try
            {
                socket.Send(SendData, SendData.Length, SocketFlags.None);

                while (nDataSize > 0)
                {
                    nDataSize = socket.Receive(AcceptMsgBytes, AcceptMsgBytes.Length, SocketFlags.None);
                    buffer.Append(AcceptMsgBytes, nDataSize);
                    if (CommonTools.judgeRecvEnd(buffer))
                    {
                        strRet = Encoding.GetEncoding("GBK").GetString(buffer.Buffer, 0, buffer.DataSize);
                        break;
                    }

                }
            }
            catch (SocketException ex)
            {
                CommonTools.WriteErrorLog("socketError："+ex.ToString());
                strRet = "socketError";
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("other error："+ex.ToString());
                strRet = "";
            }
            finally
            {
                socket.Close();
                socket.Dispose();
            }
            
            return strRet;
        }

      
    }
}
