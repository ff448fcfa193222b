using FenteVia.Tools;
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace FenteVia.Logic
{
    /// <summary>
    /// 串口同步通讯：发送一帧GBK报文，读取终端应答直至5位长度报文接收完整或超时
    /// </summary>
    class SerialPortSync
    {
        /// <summary>
        /// Null while no port is open; OpenPort creates it and Dispose sets it back to null.
        /// </summary>
        private SerialPort serialPort = null;

        private int comno;
        private int baudrate;
        private int times;
        private int sleepflag;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="comno">串口号，1对应COM1</param>
        /// <param name="baudrate">波特率</param>
        /// <param name="times">接收超时时间（秒）</param>
        /// <param name="sleepflag">1-发送后等待再读取应答，0-发送后直接读取</param>
        public SerialPortSync(int comno, int baudrate, int times, int sleepflag)
        {
            this.comno = comno;
            this.baudrate = baudrate;
            this.times = times;
            this.sleepflag = sleepflag;
        }

        /// <summary>
        /// 串口是否已打开
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return serialPort != null && serialPort.IsOpen;
            }
        }

        /// <summary>
        /// 打开串口，每次新建串口对象（每次通讯后都会Dispose）
        /// </summary>
        /// <returns>true-打开成功，false-打开失败</returns>
        public bool OpenPort()
        {
            // Releases any port left from an earlier call first, since a COM port can be held by
            // only one open handle.
            Dispose();
            try
            {
                serialPort = new SerialPort("COM" + comno, baudrate, Parity.None, 8, StopBits.One);
                serialPort.Open();
                return true;
            }
            catch (Exception e)
            {
                CommonTools.WriteErrorLog("打开串口失败：" + e.ToString());
                // Drops the half-built object so IsOpen reports false after a failed open.
                Dispose();
                return false;
            }
        }

        /// <summary>
        /// 同步发送数据并接收应答
        /// </summary>
        /// <param name="sSend">发送报文（5位长度+报文体）</param>
        /// <returns>完整应答报文，超时或出错返回""</returns>
        public string SyncSendData(string sSend)
        {
            // Stays "" on timeout and on any exception. It also stays "" when times is 0 or less,
            // because the read loop then never runs.
            string strRet = "";
            try
            {
                byte[] SendData = Encoding.GetEncoding("GBK").GetBytes(sSend);
                // Drops bytes left from an earlier exchange so they are not taken as the start of
                // this reply.
                serialPort.DiscardInBuffer();
                serialPort.Write(SendData, 0, SendData.Length);
                if (sleepflag == 1)
                {
                    Thread.Sleep(100);
                }

                RecvBuffer buffer = new RecvBuffer();
                byte[] AcceptMsgBytes = new byte[1024];
                DateTime endTime = DateTime.Now.AddSeconds(times);
                // With times = 3 the first read may wait up to 3000 ms. The Math.Max floor keeps
                // the timeout positive when the deadline passes between the loop test and the
                // assignment.
                while (DateTime.Now < endTime)
                {
                    // 每次读取最多等待到超时时间，超时抛出TimeoutException
                    serialPort.ReadTimeout = Math.Max(1, (int)(endTime - DateTime.Now).TotalMilliseconds);
                    // Read returns as soon as some bytes arrive, so a reply may come in pieces.
                    // They are appended until judgeRecvEnd accepts the whole.
                    int nDataSize = serialPort.Read(AcceptMsgBytes, 0, AcceptMsgBytes.Length);
                    buffer.Append(AcceptMsgBytes, nDataSize);
                    if (CommonTools.judgeRecvEnd(buffer))
                    {
                        strRet = Encoding.GetEncoding("GBK").GetString(buffer.Buffer, 0, buffer.DataSize);
                        break;
                    }
                }
            }
            catch (TimeoutException e)
            {
                // A timeout discards whatever partial reply was buffered.
                CommonTools.WriteErrorLog("串口接收数据超时：" + e.Message);
            }
            catch (Exception e)
            {
                // Also reached when OpenPort was not called or failed, since serialPort is then
                // null.
                CommonTools.WriteErrorLog("串口通讯异常：" + e.ToString());
            }
            return strRet;
        }

        /// <summary>
        /// 关闭并释放串口
        /// </summary>
        public void Dispose()
        {
            if (serialPort != null)
            {
                try
                {
                    if (serialPort.IsOpen)
                    {
                        serialPort.Close();
                    }
                    serialPort.Dispose();
                }
                catch (Exception e)
                {
                    CommonTools.WriteErrorLog("关闭串口异常：" + e.ToString());
                }
                // Cleared even if closing threw, so the next OpenPort starts from a new object.
                serialPort = null;
            }
        }
    }
}
