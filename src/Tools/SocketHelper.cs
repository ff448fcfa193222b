using System;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Collections.Concurrent;

namespace FenteVia.Tools
{
    /// <summary>
    /// Process-wide singleton that reads the amount from the serial customer-display line and
    /// passes the raw bytes on to the real display port.
    /// </summary>
    class SocketHelper
    {

        private static SocketHelper _instance = null;
        private static readonly object SynObject = new object();

        private IAmountCallBck amountCallBack;
        /// <summary>
        /// Hex markers matched against the hex form of the received text; each data byte becomes
        /// two hex characters.
        /// </summary>
        private static readonly string btFlagBeginString = "1B5141";
        private static readonly string btFlagEndString = "0D";
        private static readonly string ybFlagBeginString = "746F74616C3A";
        private static readonly string ybFlagEndString = "0A";
        private bool StartFlag = false;
        private string agantComNo = "0";
        private string customerComNo = "0";
        private SerialPort agantPort = null;
        private SerialPort customerPort = null;
        private string amtString = "0";

        /// <summary>
        /// Custom head and tail come from the config keys comMatchHead and comMatchTail; if they
        /// are absent, both stay empty.
        /// </summary>
        private string customHead = "";
        private string customTail = "";

        private SocketHelper()
        {
            initData();
        }
        public void setAmountCallBack(IAmountCallBck obj)
        {
            amountCallBack = obj;
        }
        private void initData()
        {
            if(GlobalValues.cfgJson != null)
            {
                if(GlobalValues.cfgJson.GetValue("comMatchHead")!= null)
                {
                    customHead = GlobalValues.cfgJson.GetValue("comMatchHead").ToString();
                }
                if (GlobalValues.cfgJson.GetValue("comMatchTail")!=null)
                {
                    customTail = GlobalValues.cfgJson.GetValue("comMatchTail").ToString();
                }
            }
            
        }
        /// <summary>
        /// Double-checked lock, so only one instance opens the ports.
        /// </summary>
        public static SocketHelper GetInstance()
        {
            if (_instance == null)
            {
                lock (SynObject)
                {
                    if (_instance == null)
                    {
                        _instance = new SocketHelper();
                    }
                }
            }

            return _instance;
        }
        /// <summary>
        /// Reloads the custom markers and closes any open ports before reopening, so a restart
        /// takes up changed settings and port numbers.
        /// </summary>
        public string StartSocketHelper()
        {
            initData();
            StopSocketHelper();
            lock (SynObject)
            {
                StartFlag = true;
            }
           
            return OpenSocket();
        }
        /// <summary>
        /// Closes and disposes each port in turn; if a port throws, it logs the error, still closes
        /// the other one, and returns false.
        /// </summary>
        public bool StopSocketHelper()
        {
            bool ret = true;
            lock (SynObject)
            {
                StartFlag = false;
            }
         
            try
            {
                if (agantPort != null && agantPort.IsOpen == true)
                {
                    agantPort.Close();
                }
                if (agantPort != null)
                {
                    agantPort.Dispose();
                }
                agantPort = null;
            }
            catch(Exception ex)
            {
                CommonTools.WriteErrorLog("串口关闭失败：" + ex.Message);
                ret = false;
            }
            try
            {
                if (customerPort != null && customerPort.IsOpen == true)
                {
                    customerPort.Close();
                }
                if (customerPort != null)
                {
                    customerPort.Dispose();
                }
                customerPort = null;
                return ret;
            }
            catch(Exception ex)
            {
                CommonTools.WriteErrorLog("串口关闭失败：" + ex.Message);
                return false;
            }

            


        }

        private string OpenSocket()
        {
            string ret = "";

            agantComNo = GlobalValues.agentComNo;
            customerComNo = GlobalValues.customerComNo;

            // The two ports must differ, because the same COM port cannot be opened twice for
            // reading and forwarding.
            if (agantComNo.Equals(customerComNo))
            {
                ret = "串口打开失败：代理串口与客显串口不能是同一个";
                CommonTools.WriteErrorLog(ret);

                return ret;
            }


            // Both ports run at 2400 baud, 8N1, with no handshake; only the agent port gets the
            // receive handler.
            agantPort = new SerialPort("COM" + agantComNo);
            agantPort.BaudRate = 2400;
            agantPort.Parity = Parity.None;
            agantPort.StopBits = StopBits.One;
            agantPort.DataBits = 8;
            agantPort.Handshake = Handshake.None;
            agantPort.DataReceived += DataReceivedHandler;

            customerPort = new SerialPort("COM" + customerComNo);
            customerPort.BaudRate = 2400;
            customerPort.Parity = Parity.None;
            customerPort.StopBits = StopBits.One;
            customerPort.DataBits = 8;
            customerPort.Handshake = Handshake.None;
            try
            {
                agantPort.Open();
            }
            catch (Exception ex)
            {
                ret = "串口打开失败：" + ex.Message;
                CommonTools.WriteErrorLog(ret);
                // If the agent port fails to open, everything is torn down; a failed customer port
                // is only reported, and reading continues without forwarding.
                StopSocketHelper();
                return ret;
            }

            try
            {
                customerPort.Open();
                return "设置成功";
            }
            catch(Exception ex)
            {
                ret = "注意，客显串口：" + ex.Message;
                CommonTools.WriteErrorLog(ret);
                return ret;
            }
           

        }

        public bool getStatus()
        {
            return StartFlag;
        }

        /// <summary>
        /// Runs on a serial-port worker thread. The text is parsed first and then forwarded
        /// unchanged, so the physical display still shows what the till sent.
        /// </summary>
        private void DataReceivedHandler(Object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort sp = (SerialPort)sender;
            string indata = sp.ReadExisting();
         
            Console.WriteLine("Data Received:");
            Console.Write(indata);
            dealData(indata);

            // Stop or restart may close the port on the UI thread meanwhile: the write then fails
            // and the chunk is not forwarded.
            SerialPort port = customerPort;
            try
            {
                if (port != null && port.IsOpen == true)
                {
                    port.Write(indata);
                }
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("客显串口转发失败：" + ex.Message);
            }
        }

        /// <summary>
        /// The text is turned back into bytes with the system default code page, and the bytes into
        /// hex. The amount is the hex between a begin marker and the first end marker, decoded back
        /// to text.
        /// </summary>
        private void dealData(string data)
        {
            CommonTools.WriteLog("com data:" + data);
            byte[] dataBytes = System.Text.Encoding.Default.GetBytes(data);
            string sdata = Encrypt.BytesToHex(dataBytes);

            // Fewer than 8 hex characters means under 4 bytes, which is too short to hold any
            // marker plus an amount.
            if (sdata.Length < 8)
            {
                return;
            }

            CommonTools.WriteLog("com sdata:" + sdata);
          
            if (sdata.Length > 8 && sdata.Contains(btFlagBeginString))
            {
                int index = sdata.IndexOf(btFlagBeginString);
                int endIndex = sdata.IndexOf(btFlagEndString, index + btFlagBeginString.Length);
                CommonTools.WriteLog("com index:" + index.ToString() + " endinde:" + endIndex.ToString());
                // With no end marker, the amount runs to the end of the chunk. The end marker is
                // searched after the begin marker.
                if (endIndex <= 0)
                {
                    endIndex = sdata.Length;
                }
                int longnum = endIndex - index - btFlagBeginString.Length;

                // Only the custom branch pushes the amount to the callback; the other two branches
                // just store it for getAmtString.
                amtString = sdata.Substring(index + btFlagBeginString.Length, longnum);
                amtString = Encrypt.HexStringToString(amtString, Encoding.Default);
                CommonTools.WriteLog("com amtString:" + amtString);

            }
            //yb
            else if (sdata.Contains(ybFlagBeginString))
            {
                int index = sdata.IndexOf(ybFlagBeginString);
                int endIndex = sdata.IndexOf(ybFlagEndString, index + ybFlagBeginString.Length);
                CommonTools.WriteLog("com index:" + index.ToString() + " endinde:" + endIndex.ToString());
                if (endIndex <= 0)
                {
                    endIndex = sdata.Length;
                }
                int longnum = endIndex - index - ybFlagBeginString.Length;

                amtString = sdata.Substring(index + ybFlagBeginString.Length, longnum);
                amtString = Encrypt.HexStringToString(amtString, Encoding.Default);
                CommonTools.WriteLog("com amtString:" + amtString);
            }
            //custom
            else if (customHead.Length > 0 && sdata.Contains(customHead))
            {
                int index = sdata.IndexOf(customHead);
                int endIndex = 0;
                if (string.IsNullOrEmpty(customTail))
                {
                    endIndex = sdata.Length;
                }
                else
                {
                    endIndex = sdata.IndexOf(customTail, index + customHead.Length);
                    if (endIndex <= 0)
                    {
                        endIndex = sdata.Length;
                    }
                }
                
                CommonTools.WriteLog("com index:" + index.ToString() + " endinde:" + endIndex.ToString());
                
                int longnum = endIndex - index - customHead.Length;

                amtString = sdata.Substring(index + customHead.Length, longnum);
                amtString = Encrypt.HexStringToString(amtString, Encoding.Default);
                CommonTools.WriteLog("com amtString:" + amtString);
                if (amountCallBack != null)
                {
                    amountCallBack.updateView(getAmtString());
                }
            }

        }

        public string getAmtString()
        {
            return amtString;
        }
    }
}
