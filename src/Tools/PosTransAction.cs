/*
 * Turns a caller's request (an app code, a transaction code and a JSON string of parameters) into
 * a length-prefixed JSON command for a payment terminal, sends it over TCP or a serial port, and
 * rebuilds the terminal's reply into a result JSON string. MisPosRequest drives the whole path. It
 * checks the licence and merchant flag, lets CreateInstruction fill sSendData, lets SocketTrans or
 * CommTrans fill sRecvData, has CheckRecvData strip and verify the five-digit length header, and
 * then hands off to TransDataProcess or TransDataProcessYW, which write gsMessage. These three
 * fields live on the one shared instance from getInstance and are overwritten by every request, so
 * a caller reads getMessage after MisPosRequest returns and before it starts another request.
 */
using FenteVia.Logic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace FenteVia.Tools
{
    /// <summary>
    /// Only one instance exists, created through getInstance. Each request stores its outgoing
    /// text, its raw reply and its result in instance fields instead of passing them between
    /// methods, so the methods must run in the order MisPosRequest calls them.
    /// </summary>
    class PosTransAction
    {
        /// <summary>
        /// Created on first use by getInstance and kept for the life of the process.
        /// </summary>
        private static PosTransAction _instance = null;
        /// <summary>
        /// Lock used only by getInstance while it creates the instance.
        /// </summary>
        private static readonly object SynObject = new object();

        /// <summary>
        /// Stays null until the first serial exchange, when CommTrans calls initSerialPort; after
        /// that the same object is reused.
        /// </summary>
        private SerialPortSync serialPort;

        /// <summary>
        /// Result text read through getMessage: either a full result object from the reply parsers
        /// or a short resCode/resMsg object built by retMessage.
        /// </summary>
        private string gsMessage = null;
        public string getMessage()
        {
            return gsMessage;
        }
        private string gsRetVal = null;
        public string getReturnValue()
        {
            return gsRetVal;
        }

        /// <summary>
        /// Outgoing frame written by CreateInstruction: a five-digit character count followed by
        /// the compact JSON command, for example "00123" followed by 123 characters.
        /// </summary>
        private string sSendData = "";
        /// <summary>
        /// Raw reply written by SocketTrans or CommTrans; CheckRecvData later replaces it with the
        /// body alone, and the reply parsers may rewrite it again while they parse it.
        /// </summary>
        private string sRecvData = "";

        /// <summary>
        /// Private, so getInstance is the only way to obtain the object.
        /// </summary>
        private PosTransAction() { }

        /// <summary>
        /// Reads the port number, baud rate and the two timing settings with int.Parse, so a
        /// missing or non-numeric setting throws here on the first serial request. The port is
        /// opened at once only in transfer mode "2"; in other modes CommTrans opens it just before
        /// sending.
        /// </summary>
        private void initSerialPort()
        {
            int comno = int.Parse(GlobalValues.comno);
            int baudrate = int.Parse(GlobalValues.baudrate);
            int times = int.Parse(GlobalValues.times);
            int sleepflag = int.Parse(GlobalValues.sleepflag);
            serialPort = new SerialPortSync(comno, baudrate, times, sleepflag);
            if("2".Equals(GlobalValues.mistransmode))
            {
                serialPort.OpenPort();
            }
        }
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both passed the outer test from each creating an
        /// object.
        /// </summary>
        public static PosTransAction getInstance()
        {
            if (_instance == null)
            {
                lock (SynObject)
                {
                    if (_instance == null)
                    {
                        _instance = new PosTransAction();
                    }
                }
            }
            return _instance;
        }

        /***
         *    渠道交易
         ***/
        public int MisPosRequest(String sappname, String stransid, String stime, String sjsondata)
        {
            // 1 is the code returned by the two licence and merchant-flag checks below.
            int iRet = 1;
            String sApp = sappname;
            // The whole request, including the parameter JSON, is logged before any check runs.
            CommonTools.WriteLog("MisPosRequest begin ,sAppName:" + sappname +" stransid:"+stransid+" stime:"+stime+" sjsondata:"+sjsondata);
            // An empty smac list means no digest can match in VerifyMd5, so the request is refused
            // before anything is built or sent.
            if (GlobalValues.smac.Length <= 0)
            {
                gsMessage = retMessage("FF", "控件非法授权");
                return iRet;
            }
            // App codes 07 and 09 skip the merchant-flag check and the terminal exchange. Their
            // handlers return -1 without setting gsMessage.
            if ("07".Equals(sappname))
            {
                iRet = TransDataFromCSAOB(sappname, stransid, stime, sjsondata);
                return iRet;
            }
            if ("09".Equals(sappname))
            {
                iRet = TransDataFromJYM(sappname, stransid, stime, sjsondata);
                return iRet;
            }
            // The merchant flag must be set before it can pick between the two medical-insurance
            // app codes below.
            if (GlobalValues.merflag.Length <= 0)
            {
                gsMessage = retMessage("FF", "商户标识错误");
                return iRet;
            }
            // The merchant flag swaps the medical-insurance app code. Flag "1" turns 03 into 02
            // and flag "2" turns 02 into 03; other codes pass through unchanged. For example, flag
            // "2" with app "02" builds a "银网医保" command, and sApp (not the caller's code) is also
            // what picks the reply parser later.
            if ("1".Equals(GlobalValues.merflag))
            {
                if ("03".Equals(sappname))
                {
                    sApp = "02";
                }
            }
            else if ("2".Equals(GlobalValues.merflag))
            {
                if ("02".Equals(sappname))
                {
                    sApp = "03";
                }
            }
            // CreateInstruction returns 2 when it knows no transaction for this app, and any
            // nonzero result is reported as -2 "功能未开通" while the nonzero code is returned.
            // Parameter JSON that JObject.Parse cannot read throws inside CreateInstruction, and
            // nothing in MisPosRequest catches it.
            iRet = CreateInstruction(sApp, stransid, stime, sjsondata);
            if (iRet != 0)
            {
                gsMessage = retMessage("-2", "功能未开通");
                return iRet;
            }
            if ("1".Equals(GlobalValues.mistransmode))
            {
                //渠道通讯模式  1：网络  2:串口
                iRet = SocketTrans();
            }
            else
            {
                // Any mode other than "1" goes through the serial port.
                iRet = CommTrans();
            }
            // A failed serial port open also returns 3 from CommTrans, so the C1 message CommTrans
            // stored is replaced here by the C6 message.
            if (iRet == 3)
            {
                gsMessage = retMessage("C6", "网络异常");
                return iRet;
            }
            if (iRet == 4)
            {
                gsMessage = retMessage("C3", "串口接收数据超时");
                return iRet;
            }
            if (iRet == 5)
            {
                gsMessage = retMessage("C9", "网络接收失败");
                return iRet;
            }
            // Besides checking the header, CheckRecvData strips it from sRecvData, so it must run
            // before either parser, which expects the JSON body alone. iRet is still the
            // transport's 0 at this point, so the caller can tell this failure apart only through
            // the FF message.
            if (!CheckRecvData())
            {
                //接收数据完整性检查，发现数据异常，则传数据异常
                gsMessage = retMessage("FF", "数据异常,接收数据内容大于数据长度");
                return iRet;
            }
            // The reply parser returns 0 on every path that does not throw, and its result text is
            // in gsMessage.
            iRet = TransDataProcessNH(sApp,stransid);
            return iRet;
        }

        /**
        * 交易处理 NH
        */
        private int TransDataProcessNH(string sAppname, string sTransid)
        {
            // 扫码订单查询
            if ("04".Equals(sAppname))
            {
                // App 04 (after the merchant-flag swap) has its own reply layout with out_trade_no
                // and out_transaction_id keys. Every other app uses the common parser.
                return TransDataProcessYW(sAppname, sTransid);
            }
            return TransDataProcess(sAppname,sTransid);
        }
        /**
        * 交易处理
        */
        private int TransDataProcess(string sAppname, string sTransid)
        {
            // Never changed below, so this parser returns 0 on every path that does not throw;
            // success or failure is reported only through resCode in gsMessage.
            int iRet = 0;
            String message = "";
            String appname = "";
            String transid = "";
            String retcode = "";
            String retdesc = "";
            String merno = "";
            String termno = "";
            String amt = "";
            String traceno = "";
            String refno = "";
            String cardno = "";
            String orderno = "";
            String date = "";
            String time = "";
            String chnname = "";
            String qrcode = "";
            String transname = "";
            String sczcardno = "";
            String ybcardno = "";
            String merOrderNo = "";
            String devInfo = "";
            Newtonsoft.Json.Linq.JObject jobject = new Newtonsoft.Json.Linq.JObject();
            Newtonsoft.Json.Linq.JObject resultobject = new Newtonsoft.Json.Linq.JObject();
            try
            {
                // A reply whose nested object is wrapped in unescaped quotes, such as
                // {"transData":"{"resCode":"00"}"}, fails this first parse.
                resultobject = JObject.Parse(sRecvData);
            }
            catch (Exception ex)
            {
                CommonTools.WriteLog("json 第一次解析错误:" + ex.ToString());
                // Removing the quotes around the nested braces turns the example into
                // {"transData":{"resCode":"00"}}. The rewritten text stays in sRecvData, and the
                // second parse is not caught, so a reply that is still invalid throws out of
                // MisPosRequest.
                sRecvData = sRecvData.Replace("\"{", "{");
                sRecvData = sRecvData.Replace("}\"", "}");
                resultobject = JObject.Parse(sRecvData);
            }
            appname = getJsonObjectValue(resultobject, "appName");
            transid = getJsonObjectValue(resultobject, "transId");

            // transData may arrive as a nested object or as a JSON-encoded string.
            // getJsonObjectValue returns the object's JSON text in the first case and the raw
            // string in the second, and JObject.Parse reads both.
            string transData = getJsonObjectValue(resultobject, "transData");
            // With no transData, jobject stays empty, resCode reads as "", and the failure branch
            // below takes its code from the top level of the reply.
            if (!"".Equals(transData) && transData.Length > 0)
            {
                jobject = JObject.Parse(transData);
            }
            retcode = getJsonObjectValue(jobject, "resCode");
            retdesc = getJsonObjectValue(jobject, "resDesc");
            // "00" and "0" are the only codes treated as success; any other non-empty code, for
            // example "A1", goes to the failure branch with its resDesc unchanged.
            if ("00".Equals(retcode) || "0".Equals(retcode)) {
                merno = getJsonObjectValue(jobject, "merchantNo");
                // Queries, sign-in and settlement skip the digest check (see isneedmac). A failed
                // check turns the result into FF, and this else block then reads no more fields,
                // so the message below holds only resCode, resMsg, merchantNo and the reply's
                // appName and transId.
                if (isneedmac(sTransid) && !VerifyMd5(merno))
                {
                    retcode = "FF";
                    retdesc = "控件非法授权";
                }
                else
                {
                    termno = getJsonObjectValue(jobject, "terminalNo");
                    if (merno.Length <= 0 && termno.Length <= 0)
                    {
                        retdesc = getJsonObjectValue(jobject, "resDesc");
                    }
                    amt = getJsonObjectValue(jobject, "amt");
                    traceno = getJsonObjectValue(jobject, "traceNo");
                    refno = getJsonObjectValue(jobject, "refNo");
                    cardno = getJsonObjectValue(jobject, "cardNo");
                    orderno = getJsonObjectValue(jobject, "orderNo");
                    date = getJsonObjectValue(jobject, "date");
                    time = getJsonObjectValue(jobject, "time");
                    chnname = getJsonObjectValue(jobject, "transChnName");
                    qrcode = getJsonObjectValue(jobject, "qrcode");
                    transname = "";
                    sczcardno = getJsonObjectValue(jobject, "cPsamId");
                    ybcardno = getJsonObjectValue(jobject, "szYBCardNo2");//y1医保卡号
                    merOrderNo = getJsonObjectValue(jobject, "extOrderNo");
                    devInfo = getJsonObjectValue(jobject, "devInfo");
                    // For transaction 03 the reply's own Chinese name becomes transChnName; the
                    // channel block below then blanks chnname, so 03 results carry no channelName.
                    if ("03".Equals(sTransid))
                    {
                        transname = getJsonObjectValue(jobject, "transChnName");
                    }
                    // Only transactions 31, 11 and 51 keep a channelName, and each is reduced to a
                    // scan/card pair. For example, 31 with "扫码消费" becomes "银联扫码" and any other
                    // name becomes "银联刷卡"; every other transaction code gets an empty channel
                    // name.
                    if ("31".Equals(sTransid))
                    {
                        // 银联扫码是 搜码消费  刷卡消费  只显示扫码消费或消费
                        if ("扫码消费".Equals(chnname))
                        {
                            chnname = "银联扫码";
                        }
                        else
                        {
                            chnname = "银联刷卡";
                        }
                    }
                    else if ("11".Equals(sTransid))
                    {
                        // 医保扫码消费 社保卡消费 只显示扫码消费或消费
                        if ("医保扫码消费".Equals(chnname))
                        {
                            chnname = "医保扫码";
                        }
                        else
                        {
                            chnname = "医保刷卡";
                        }
                    }
                    else if ("51".Equals(sTransid))
                    {
                        // For 51, both medical scan names collapse to "医保扫码", "POS通消费" is kept,
                        // and every other name, including an empty one, becomes "银联扫码".
                        if ("医保扫码消费".Equals(chnname) || "医保凭证消费".Equals(chnname))
                        {
                            chnname = "医保扫码";
                        }
                        else if ("POS通消费".Equals(chnname))
                        {
                            chnname = "POS通消费";
                        }
                        else
                        {
                            chnname = "银联扫码";
                        }
                    }
                    else
                    {
                        chnname = "";
                    }

                    // For 11 and 31 this step reads the chnname produced above, so it must stay
                    // after the channel mapping. A scan channel gives "扫码消费" and a card channel
                    // gives "消费".
                    if ("11".Equals(sTransid) || "31".Equals(sTransid))
                    {
                        if ("银联扫码".Equals(chnname) || "医保扫码".Equals(chnname))
                        {
                            transname = "扫码消费";
                        }
                        else
                        {
                            transname = "消费";
                        }
                    }
                    else if ("12".Equals(sTransid) || "32".Equals(sTransid))
                    {
                        transname = "撤销";
                    }
                    else if ("14".Equals(sTransid) || "34".Equals(sTransid))
                    {
                        transname = "退货";
                    }
                    else if ("51".Equals(sTransid))
                    {
                        transname = "扫码消费";
                    }
                    else if ("52".Equals(sTransid))
                    {
                        transname = "扫码撤销";
                    }
                    else if ("54".Equals(sTransid))
                    {
                        transname = "扫码退货";
                    }
                    // A 52 result never reports the medical card number, even when the terminal
                    // sends one.
                    if ("52".Equals(sTransid))
                    {
                        ybcardno = "";
                    }
                }

                // Keys and values are wrapped in single quotes, which Json.NET's JObject.Parse
                // accepts and strict JSON parsers do not. jsonQuote escapes each value.
                message = "{'resCode':" + jsonQuote(retcode);
                message = message + ",'resMsg':" + jsonQuote(retdesc);
                // Each optional field is written only when non-empty. Several keys are renamed on
                // the way out: orderNo becomes out_trade_no, qrcode becomes paymentVoucherNo,
                // szYBCardNo2 becomes szYBCardNo and extOrderNo becomes sMerOrderNo.
                if (merno.Length > 0)
                {
                    message = message + ",'merchantNo':" + jsonQuote(merno);
                }
                if (termno.Length > 0)
                {
                    message = message + ",'terminalNo':" + jsonQuote(termno);
                }
                if (amt.Length > 0)
                {
                    message = message + ",'amt':" + jsonQuote(amt);
                }
                if (traceno.Length > 0)
                {
                    message = message + ",'traceNo':" + jsonQuote(traceno);
                }
                if (refno.Length > 0)
                {
                    message = message + ",'refNo':" + jsonQuote(refno);
                }
                if (cardno.Length > 0)
                {
                    message = message + ",'cardNo':" + jsonQuote(cardno);
                }
                if (orderno.Length > 0)
                {
                    message = message + ",'out_trade_no':" + jsonQuote(orderno);
                }
                if (date.Length > 0)
                {
                    message = message + ",'date':" + jsonQuote(date);
                }
                if (time.Length > 0)
                {
                    message = message + ",'time':" + jsonQuote(time);
                }
                if (chnname.Length > 0)
                {
                    message = message + ",'channelName':" + jsonQuote(chnname);
                }
                if (qrcode.Length > 0)
                {
                    message = message + ",'paymentVoucherNo':" + jsonQuote(qrcode);
                }
                if (transname.Length > 0)
                {
                    message = message + ",'transChnName':" + jsonQuote(transname);
                }
                if (sczcardno.Length > 0)
                {
                    message = message + ",'cPsamId':" + jsonQuote(sczcardno);
                }
                if (ybcardno.Length > 0)
                {
                    message = message + ",'szYBCardNo':" + jsonQuote(ybcardno);
                }
                if (merOrderNo.Length > 0)
                {
                    message = message + ",'sMerOrderNo':" + jsonQuote(merOrderNo);
                }
                if (devInfo.Length > 0)
                {
                    message = message + ",'devInfo':" + jsonQuote(devInfo);
                }
                // appName and transId come from the reply's top level and are echoed only on the
                // success path.
                if (appname.Length > 0)
                {
                    message = message + ",'appName':" + jsonQuote(appname);
                }
                if (transid.Length > 0)
                {
                    message = message + ",'transId':" + jsonQuote(transid);
                }
                message += "}";
            }
            else
            {
                // With no resCode inside transData, the top-level resultCode and resultMsg are
                // used, but only when resultMsg is non-empty. For example,
                // {"resultCode":"E1","resultMsg":"x"} gives E1/x, and a reply carrying neither
                // field gives C4.
                if (retcode.Length <= 0)
                {
                    retdesc = getJsonObjectValue(resultobject, "resultMsg");
                    if (retdesc.Length > 0)
                    {
                        retcode = getJsonObjectValue(resultobject, "resultCode");
                        retdesc = getJsonObjectValue(resultobject, "resultMsg");
                    }
                    else
                    {
                        retcode = "C4";
                        retdesc = "数据接收超时";
                    }
                }
                // Failure results carry only resCode and resMsg; all other fields read from the
                // reply are dropped.
                message = "{'resCode':";
                message += jsonQuote(retcode);
                message += ",'resMsg':";
                message += jsonQuote(retdesc);
                message += "}";
            }
            gsMessage = message;
            CommonTools.WriteLog("TransDataProcess:" + gsMessage);
            return iRet;
        }

        /// <summary>
        /// Expects five decimal digits giving the character count of the rest of the reply. For
        /// example, "00012" followed by exactly 12 characters passes, and any other count fails.
        /// Replies of five characters or fewer fail without parsing, and a non-numeric header makes
        /// int.Parse throw, which is logged and also reported as a failure.
        /// </summary>
        private Boolean CheckRecvData()
        {
            Boolean bret = false;
            if (sRecvData.Length > 5)
            {
                try
                {
                    int datalength = int.Parse(sRecvData.Substring(0, 5));
                    string recvdata = sRecvData.Substring(5);
                    Console.WriteLine("datalength:"+datalength);
                    Console.WriteLine("recvdata:"+recvdata+" lenght:"+recvdata.Length);

                    // The length is compared with the string's character count, not with a byte
                    // count.
                    if (datalength == recvdata.Length)
                    {
                        // sRecvData is replaced only on success, so running this method a second
                        // time would strip another five characters from the body.
                        sRecvData = recvdata; ;
                        bret = true;
                    }
                }
                catch(Exception e)
                {
                    CommonTools.WriteErrorLog(e.ToString());
                }
            }
            return bret;
        }

        /// <summary>
        /// Hashes a fixed prefix joined to the merchant number with MD5 and lowercases the hex
        /// digest. It then looks for that digest anywhere inside smac, so smac can hold several
        /// digests side by side and any one of them authorises the merchant. An empty merchant
        /// number hashes the prefix alone.
        /// </summary>
        private Boolean VerifyMd5(String input)
        {
            CommonTools.WriteLog("VerifyMd5");
            String temp = "MAC_SALT_PLACEHOLDER"+input;
            string stmac = Encrypt.GetMD5(temp).ToLower();
            int index = GlobalValues.smac.IndexOf(stmac);
            if (index >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Codes 21, 22, 61, 62 and 63 are the ones CreateInstruction builds as balance or
        /// insurance queries, sign-in, settlement and settlement reprint. Their replies skip the
        /// merchant digest check; every other code, including unknown ones, requires it.
        /// </summary>
        private Boolean isneedmac(string transid)
        {
            if ("21".Equals(transid) || "22".Equals(transid)
                || "61".Equals(transid) || "62".Equals(transid) || "63".Equals(transid))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        //socket 通讯
        private int SocketTrans()
        {
            // Opens a new TCP connection on every call and stores it in SocketUtil's static socket
            // field. Results: 3 when no connection is made, 4 for a null or empty reply, 5 for the
            // literal reply "socketError", and 0 otherwise.
            int iRet = 0;
            SocketUtil.socket = SocketUtil.CreateTcpConn(GlobalValues.ipaddr, GlobalValues.ipport, GlobalValues.timeout);

            if (SocketUtil.socket != null)
            {
                // The frame is sent as GBK text, while its header counts characters, so a command
                // with Chinese names has more bytes on the wire than its header states.
                sRecvData = SocketUtil.SendGBKData(sSendData);
                CommonTools.WriteLog("接收：" + sRecvData);
            }
            else
            {
                iRet = 3;
                return iRet;
            }

            if (sRecvData == null || "".Equals(sRecvData) || sRecvData.Length <= 0)
            {
                iRet = 4;
            }
            // A null reply was already caught above; this check compares against the literal error
            // marker and replaces 4 only when the reply is that marker.
            if ("socketError".Equals(sRecvData))
            {
                iRet = 5;
            }
            return iRet;
        }

        //通讯
        private int CommTrans()
        {
            // The port object is created on first use. Results: 3 when the port cannot be opened,
            // 4 for a null or empty reply, and 0 otherwise.
            int iRet = 0;
            if (serialPort == null)
            {
                initSerialPort();
            }
            if (!serialPort.IsOpen)
            {
                bool open = serialPort.OpenPort();
                if (!open)
                {
                    gsMessage = retMessage("C1", "打开串口失败");
                    iRet = 3;
                    return iRet;
                }
            }
            // Sends the whole frame and waits for the reply in one blocking call; the timeout
            // settings given to the port in initSerialPort govern how long it waits.
            sRecvData = serialPort.SyncSendData(sSendData);
            CommonTools.WriteLog("接收：" + sRecvData);
            if (sRecvData == null || "".Equals(sRecvData) || sRecvData.Length <= 0)
            {
                iRet = 4;
            }
            // Dispose runs after each exchange, but the object stays in serialPort, so the next
            // call skips initSerialPort and goes straight to the IsOpen check.
            serialPort.Dispose();
            return iRet;
        }

        /**
         * 生成指令
         */
        private int CreateInstruction(String appname, String transid, String time, String jsondata)
        {
            // Builds {"appName", "transId", "transData":{...}}. The app code and transaction code
            // choose the Chinese names and the transData fields, and the parameter values come
            // from the caller's JSON. Returns 0 with sSendData filled, or 2 when no branch sets a
            // transId.
            int iRet = 0;
            String sSendMsg = "";

            string amt = "";
            string merchantOrderNo = "";
            string traceNo = "";
            string date = "";
            string refNo = "";
            string qrcode = "";
            string stradeType = "";
            string transAppName = "";
            string transName = "";

            String ssAppName;//数据包内AppName
            String ssTransName;//数据包内交易名称

            Newtonsoft.Json.Linq.JObject jObject = new Newtonsoft.Json.Linq.JObject();
            Newtonsoft.Json.Linq.JObject jitem = new Newtonsoft.Json.Linq.JObject();
            // Parameter keys that are missing read as "", so fields such as extOrderNo are still
            // sent, but empty.
            JObject JInput = JObject.Parse(jsondata);

            // Transaction 11 takes its amount from sAmt4; every other transaction uses sAmt.
            if (transid.Equals("11"))
            {
                amt = getJsonObjectValue(JInput, "sAmt4");
            }
            else
            {
                amt = getJsonObjectValue(JInput, "sAmt");
            }
            amt = CommonTools.AmountFormat(amt);
            // Dots are removed after formatting, so a formatted "12.50" is sent as "1250". An
            // amount with no decimal part is sent as it stands.
            amt = amt.Replace(".", "");
            merchantOrderNo = getJsonObjectValue(JInput, "sMerOrderNo");
            traceNo = getJsonObjectValue(JInput, "sOrgTraceNo");
            date = getJsonObjectValue(JInput, "sDt");
            refNo = getJsonObjectValue(JInput, "sRefNo");//撤销新增参考号检索 
            qrcode = getJsonObjectValue(JInput, "sqrcode");//现有扫码二维码
            stradeType = getJsonObjectValue(JInput, "sType");
            // Bank-card app. When yhkver is "V31", transactions 03, 32, 34, 61, 62 and 63 go out
            // under the "公共资源" app name instead, and settlement (62) is renamed "换班"; 21, 31, 51,
            // 52 and 54 keep the bank-card name.
            if ("01".Equals(appname))
            {
                transAppName = "银行卡收款";
                if ("03".Equals(transid))
                {
                    if ("V31".Equals(GlobalValues.yhkver))
                    {
                        transAppName = "公共资源";
                    }
                    transName = "交易明细";
                    // A detail query picks its key by what was supplied. With no trace number and
                    // no order number it sends traceNo "000000"; with only an order number it
                    // sends extOrderNo; with a trace number it sends that number padded to six
                    // digits, for example "123" to "000123", together with extOrderNo, which may
                    // be empty.
                    if ("".Equals(traceNo))
                    {
                        if ("".Equals(merchantOrderNo))
                        {
                            traceNo = "000000";
                            jObject["appName"] = transAppName;
                            jObject["transId"] = transName;
                            jitem["traceNo"] = traceNo;
                            jitem["appId"] = GlobalValues.appid;
                            jitem["isNeedPrintReceipt"] = "false";
                        }
                        else
                        {
                            jObject["appName"] = transAppName;
                            jObject["transId"] = transName;
                            jitem["appId"] = GlobalValues.appid;
                            jitem["extOrderNo"] = merchantOrderNo;
                            jitem["isNeedPrintReceipt"] = "false";
                        }
                    }
                    else
                    {
                        // PadLeft only adds zeros, so a trace number longer than six digits is
                        // sent unchanged.
                        traceNo = traceNo.PadLeft(6, '0');
                        jObject["appName"] = transAppName;
                        jObject["transId"] = transName;
                        jitem["traceNo"] = traceNo;
                        jitem["appId"] = GlobalValues.appid;
                        jitem["extOrderNo"] = merchantOrderNo;
                        jitem["isNeedPrintReceipt"] = "false";
                    }
                }
                else if ("21".Equals(transid))
                {
                    transName = "余额查询";
                    jObject["appName"] = transAppName;
                    jObject["transId"] = transName;
                    jitem["appId"] = GlobalValues.appid;
                }
                else if ("31".Equals(transid))
                {
                    transName = "消费";
                    jObject["appName"] = transAppName;
                    jObject["transId"] = transName;
                    jitem["appId"] = GlobalValues.appid;
                    jitem["amt"] = amt;
                    jitem["extOrderNo"] = merchantOrderNo;
                }
                else if ("32".Equals(transid))
                {
                    if ("V31".Equals(GlobalValues.yhkver))
                    {
                        transAppName = "公共资源";
                    }
                    transName = "撤销";
                    jObject["appName"] = transAppName;
                    jObject["transId"] = transName;
                    // An empty original trace number becomes "000000" here, not an error.
                    traceNo = traceNo.PadLeft(6, '0');
                    jitem["appId"] = GlobalValues.appid;
                    jitem["orgTraceNo"] = traceNo;
                    jitem["extOrderNo"] = merchantOrderNo;
                }
                else if ("34".Equals(transid))
                {
                    if ("V31".Equals(GlobalValues.yhkver))
                    {
                        transAppName = "公共资源";
                    }
                    transName = "退货";
                    jObject["appName"] = transAppName;
                    jObject["transId"] = transName;
                    jitem["appId"] = GlobalValues.appid;
                    jitem["amt"] = amt;
                    jitem["refNo"] = refNo;
                    jitem["date"] = date;
                    jitem["extOrderNo"] = merchantOrderNo;
                }
                else if ("51".Equals(transid))
                {
                    transName = "扫码消费";
                    jObject["appName"] = transAppName;
                    jObject["transId"] = transName;
                    jitem["appId"] = GlobalValues.appid;
                    jitem["amt"] = amt;
                    jitem["extOrderNo"] = merchantOrderNo;
                    // qrcode is added only when the caller supplied one; without it the request
                    // carries no code field at all.
                    if (!"".Equals(qrcode))
                    {
                        jitem["qrcode"] = qrcode;
                    }
                }
                else if ("52".Equals(transid))
                {
                    transName = "扫码撤销";
                    jObject["appName"] = transAppName;
                    jObject["transId"] = transName;
                    traceNo = traceNo.PadLeft(6, '0');
                    jitem["appId"] = GlobalValues.appid;
                    jitem["orgTraceNo"] = traceNo;
                    jitem["extOrderNo"] = merchantOrderNo;
                }
                else if ("54".Equals(transid))
                {
                    transName = "扫码退货";
                    jObject["appName"] = transAppName;
                    jObject["transId"] = transName;
                    jitem["appId"] = GlobalValues.appid;
                    jitem["amt"] = amt;
                    jitem["refNo"] = refNo;
                    jitem["date"] = date;
                    jitem["extOrderNo"] = merchantOrderNo;
                }
                else if ("61".Equals(transid))
                {
                    if ("V31".Equals(GlobalValues.yhkver))
                    {
                        transAppName = "公共资源";
                    }
                    jObject["appName"] = transAppName;
                    // The sign-in name is written directly, so transName stays empty in this
                    // branch.
                    jObject["transId"] = "签到";
                    jitem["appId"] = GlobalValues.appid;
                }
                else if ("62".Equals(transid))
                {
                    transName = "结算";
                    if ("V31".Equals(GlobalValues.yhkver))
                    {
                        transAppName = "公共资源";
                        transName = "换班";
                    }
                    jObject["appName"] = transAppName;
                    jObject["transId"] = transName;
                    jitem["appId"] = GlobalValues.appid;
                }
                else if ("63".Equals(transid))
                {
                    if ("V31".Equals(GlobalValues.yhkver))
                    {
                        transAppName = "公共资源";
                    }
                    jObject["appName"] = transAppName;
                    jObject["transId"] = "结算重打印";
                    jitem["appId"] = GlobalValues.appid;
                }
            }
            else if ("02".Equals(appname) || "03".Equals(appname))
            {
                // 02 and 03 share one transaction table and differ only in the app name. appName
                // and appId are set before the transaction match, so an unknown transaction still
                // leaves transId unset and the method returns 2.
                ssAppName = "02".Equals(appname) ? "佛山医保" : "银网医保";//数据包内AppName
                jObject["appName"] = ssAppName;
                jitem["appId"] = GlobalValues.appid;
                if ("03".Equals(transid))
                {
                    ssTransName = "交易明细";//数据包内交易名称
                    jObject["transId"] = ssTransName;
                    if ("".Equals(traceNo))
                    {
                        if ("".Equals(merchantOrderNo))
                        {
                            traceNo = "000000";
                            jitem["traceNo"] = traceNo;
                        }
                        else
                        {
                            jitem["extOrderNo"] = merchantOrderNo;
                        }
                    }
                    else
                    {
                        traceNo = traceNo.PadLeft(6, '0');
                        jitem["traceNo"] = traceNo;
                        jitem["extOrderNo"] = merchantOrderNo;
                    }
                    // Every detail query in this branch asks the terminal not to print a receipt,
                    // whichever key was chosen above.
                    jitem["isNeedPrintReceipt"] = "false";
                }
                else if ("11".Equals(transid))
                {
                    ssTransName = "社保卡";//数据包内交易名称
                    jObject["transId"] = ssTransName;
                    jitem["amt"] = amt; 
                    jitem["extOrderNo"] = merchantOrderNo;
                }
                else if ("12".Equals(transid))
                {
                    ssTransName = "撤销";//数据包内交易名称
                    jObject["transId"] = ssTransName;
                    traceNo = traceNo.PadLeft(6, '0');
                    jitem["orgTraceNo"] = traceNo;
                    jitem["extOrderNo"] = merchantOrderNo;
                }
                else if ("14".Equals(transid))
                {
                    ssTransName = "医保退货";//数据包内交易名称
                    jObject["transId"] = ssTransName;
                    traceNo = traceNo.PadLeft(6, '0');
                    jitem["amt"] = amt;
                    jitem["refNo"] = refNo;
                    jitem["date"] = date;
                    jitem["orgTraceNo"] = traceNo;
                    jitem["extOrderNo"] = merchantOrderNo;
                }
                else if ("21".Equals(transid))
                {
                    ssTransName = "银行卡查询";//数据包内交易名称
                    jObject["transId"] = ssTransName;
                }
                else if ("22".Equals(transid))
                {
                    ssTransName = "医保查询";//数据包内交易名称
                    jObject["transId"] = ssTransName;
                }
                else if ("31".Equals(transid))
                {
                    ssTransName = "银行卡";//数据包内交易名称
                    jObject["transId"] = ssTransName;
                    jitem["amt"] = amt;
                    jitem["extOrderNo"] = merchantOrderNo;
                }
                else if ("32".Equals(transid))
                {
                    ssTransName = "撤销";//数据包内交易名称
                    jObject["transId"] = ssTransName;
                    traceNo = traceNo.PadLeft(6, '0');
                    jitem["orgTraceNo"] = traceNo;
                    jitem["extOrderNo"] = merchantOrderNo;
                }
                else if ("34".Equals(transid))
                {
                    ssTransName = "银行卡退货";//数据包内交易名称
                    jObject["transId"] = ssTransName;
                    jitem["amt"] = amt;
                    jitem["refNo"] = refNo;
                    jitem["date"] = date;
                    traceNo = traceNo.PadLeft(6, '0');
                    jitem["orgTraceNo"] = traceNo;
                    jitem["extOrderNo"] = merchantOrderNo;
                }
                else if ("51".Equals(transid))
                {
                    ssTransName = "扫码消费";//数据包内交易名称
                    jObject["transId"] = ssTransName;
                    jitem["amt"] = amt;
                    jitem["extOrderNo"] = merchantOrderNo;
                    if (!"".Equals(qrcode))
                    {
                        jitem["qrcode"] = qrcode;
                    }
                }
                else if ("52".Equals(transid))
                {
                    ssTransName = "扫码撤销";//数据包内交易名称
                    jObject["transId"] = ssTransName;
                    traceNo = traceNo.PadLeft(6, '0');
                    jitem["orgTraceNo"] = traceNo;
                    jitem["extOrderNo"] = merchantOrderNo;
                }
                else if ("54".Equals(transid))
                {
                    ssTransName = "扫码退货";//数据包内交易名称
                    // sType "04" turns a scan refund into the medical-insurance scan refund.
                    if("04".Equals(stradeType))
                    {
                        ssTransName = "医保扫码退货";//数据包内交易名称
                    }
                    jObject["transId"] = ssTransName;
                    traceNo = traceNo.PadLeft(6, '0');
                    jitem["amt"] = amt;
                    jitem["refNo"] = refNo;
                    jitem["date"] = date;
                    jitem["orgTraceNo"] = traceNo;
                    jitem["extOrderNo"] = merchantOrderNo;
                }
                else if ("61".Equals(transid))
                {
                    ssTransName = "签到";//数据包内交易名称
                    jObject["transId"] = ssTransName;
                }
                else if ("62".Equals(transid))
                {
                    ssTransName = "结算";//数据包内交易名称
                    jObject["transId"] = ssTransName;
                }
                else if ("63".Equals(transid))
                {
                    ssTransName = "结算重打印";//数据包内交易名称
                    jObject["transId"] = ssTransName;
                }
            }
            else if ("04".Equals(appname))
            {
                // Scan app. Unlike the bank-card and medical branches, its refund (54) sends no
                // date, and it alone accepts transaction 81.
                transAppName = "银网扫码";
                if ("03".Equals(transid))
                {
                    transName = "查询";
                    if ("".Equals(traceNo))
                    {
                        if ("".Equals(merchantOrderNo))
                        {
                            traceNo = "000000";
                            jitem["traceNo"] = traceNo;
                        }
                        else
                        {
                            jitem["extOrderNo"] = merchantOrderNo;
                        }
                    }
                    else
                    {
                        traceNo = traceNo.PadLeft(6, '0');
                        jitem["traceNo"] = traceNo;
                        jitem["extOrderNo"] = merchantOrderNo;
                    }
                    jObject["appName"] = transAppName;
                    jObject["transId"] = transName;
                    jitem["appId"] = GlobalValues.appid;
                    jitem["isNeedPrintReceipt"] = "false";
                }
                else if ("51".Equals(transid))
                {
                    transName = "消费";
                    jitem["appId"] = GlobalValues.appid;
                    jitem["amt"] = amt;
                    jitem["extOrderNo"] = merchantOrderNo;
                    if (!"".Equals(qrcode))
                    {
                        jitem["qrcode"] = qrcode;
                    }
                    jObject["appName"] = transAppName;
                    jObject["transId"] = transName;
                }
                else if ("52".Equals(transid))
                {
                    transName = "撤销";
                    jObject["transId"] = transName;
                    jObject["appName"] = transAppName;
                    traceNo = traceNo.PadLeft(6, '0');
                    jitem["appId"] = GlobalValues.appid;
                    jitem["orgTraceNo"] = traceNo;
                    jitem["extOrderNo"] = merchantOrderNo;
                }
                else if ("54".Equals(transid))
                {
                    transName = "退货";
                    jObject["appName"] = transAppName;
                    jObject["transId"] = transName;
                    jitem["appId"] = GlobalValues.appid;
                    jitem["amt"] = amt;
                    jitem["refNo"] = refNo;
                    jitem["extOrderNo"] = merchantOrderNo;
                }
                else if ("61".Equals(transid))
                {
                    transName = "签到";
                    jObject["appName"] = transAppName;
                    jObject["transId"] = transName;
                    jitem["appId"] = GlobalValues.appid;
                }
                else if ("62".Equals(transid))
                {
                    transName = "结算";
                    jObject["appName"] = transAppName;
                    jObject["transId"] = transName;
                    jitem["appId"] = GlobalValues.appid;
                }
                else if ("63".Equals(transid))
                {
                    transName = "结算重打印";
                    jObject["appName"] = transAppName;
                    jObject["transId"] = transName;
                    jitem["appId"] = GlobalValues.appid;
                }
                else if ("81".Equals(transid))
                {
                    transName = "小票打印";
                    jObject["appName"] = transAppName;
                    jObject["transId"] = transName;
                    jitem["appId"] = GlobalValues.appid;
                }
            }
            else if ("05".Equals(appname))//POS通
            {
                // POS app. Its V31 switch reads postver, not yhkver, and it moves 03, 52, 54, 61,
                // 62 and 63 under "公共资源".
                transAppName = "POS 通";
                if ("03".Equals(transid))
                {
                    transName = "交易明细";
                    if ("V31".Equals(GlobalValues.postver))
                    {
                        transAppName = "公共资源";
                    }
                    if ("".Equals(traceNo))
                    {
                        if ("".Equals(merchantOrderNo))
                        {
                            traceNo = "000000";
                            jitem["traceNo"] = traceNo;
                        }
                        else
                        {
                            jitem["extOrderNo"] = merchantOrderNo;
                        }
                    }
                    else
                    {
                        traceNo = traceNo.PadLeft(6, '0');
                        jitem["traceNo"] = traceNo;
                        jitem["extOrderNo"] = merchantOrderNo;
                    }
                    jObject["appName"] = transAppName;
                    jObject["transId"] = transName;
                    jitem["appId"] = GlobalValues.appid;
                    jitem["isNeedPrintReceipt"] = "false";
                }
                else if ("51".Equals(transid))
                {
                    transName = "扫一扫";
                    jitem["appId"] = GlobalValues.appid;
                    jitem["amt"] = amt;
                    jitem["extOrderNo"] = merchantOrderNo;
                    // With a code, the request carries code and tradeType "manual" and transId
                    // "POS通", which the rewrite below turns into "POS 通". Without a code, transId
                    // stays "扫一扫".
                    if (!"".Equals(qrcode)) 
                    {
                        jitem["code"] = qrcode; 
                        jitem["tradeType"] = "manual";
                        transName = "POS通";
                    }
                    jObject["appName"] = transAppName;
                    jObject["transId"] = transName;
                }
                else if ("52".Equals(transid))
                {
                    transName = "消费撤销";
                    traceNo = traceNo.PadLeft(6, '0');
                    // The V31 variant names the original trace orgTraceNo with transId "撤销";
                    // otherwise the key is oldTraceNo with "消费撤销". Both are padded to six digits.
                    if ("V31".Equals(GlobalValues.postver))
                    {
                        transAppName = "公共资源";
                        transName = "撤销";
                        jitem["orgTraceNo"] = traceNo;
                    }
                    else
                    {
                        jitem["oldTraceNo"] = traceNo; 
                    }
                    jObject["appName"] = transAppName;
                    jObject["transId"] = transName;
                    jitem["appId"] = GlobalValues.appid;
                    jitem["extOrderNo"] = merchantOrderNo;
                }
                else if ("54".Equals(transid))
                {
                    if ("V31".Equals(GlobalValues.postver))
                    {
                        transAppName = "公共资源";
                    }
                    transName = "退货";
                    jObject["appName"] = transAppName;
                    jObject["transId"] = transName;
                    jitem["appId"] = GlobalValues.appid;
                    jitem["amt"] = amt;
                    jitem["refNo"] = refNo;
                    jitem["date"] = date;
                    jitem["extOrderNo"] = merchantOrderNo;
                }
                else if ("61".Equals(transid))
                {
                    if ("V31".Equals(GlobalValues.postver))
                    {
                        transAppName = "公共资源";
                    }
                    jObject["appName"] = transAppName;
                    jObject["transId"] = "签到";
                    jitem["appId"] = GlobalValues.appid;
                }
                else if ("62".Equals(transid))
                {
                    transName = "结算";
                    if ("V31".Equals(GlobalValues.postver))
                    {
                        transAppName = "公共资源";
                        transName = "换班";
                    }
                    jObject["appName"] = transAppName;
                    jObject["transId"] = transName;
                    jitem["appId"] = GlobalValues.appid;
                }
                else if ("63".Equals(transid))
                {
                    if ("V31".Equals(GlobalValues.postver))
                    {
                        transAppName = "公共资源";
                    }
                    jObject["appName"] = transAppName;
                    jObject["transId"] = "结算重打印";
                    jitem["appId"] = GlobalValues.appid;
                }
            }
            else if ("06".Equals(appname))
            {
                // Only 31 and 32 are known here; any other transaction leaves transId unset and
                // returns 2.
                transAppName = "商盈通";
                if ("31".Equals(transid))
                {
                    transName = "消费";
                    jitem["appId"] = GlobalValues.appid;
                    jitem["amt"] = amt;
                    jitem["extOrderNo"] = merchantOrderNo;
                    // Payment is always sent with tradeType "useScan"; the caller's qrcode is not
                    // used in this app.
                    jitem["tradeType"] = "useScan";
                    jObject["appName"] = transAppName;
                    jObject["transId"] = transName;
                }
                else if ("32".Equals(transid))
                {
                    transName = "消费撤销";
                    jObject["appName"] = transAppName;
                    jObject["transId"] = transName;
                    traceNo = traceNo.PadLeft(6, '0');
                    jitem["orgTraceNo"] = traceNo;
                    jitem["appId"] = GlobalValues.appid;
                    jitem["extOrderNo"] = merchantOrderNo;
                }
            }
            //授权划付
            else if ("10".Equals(appname))
            {
                // Only transaction 71 is built. cards is sent only when non-empty, while
                // hospNumber and patientName are always sent, as "" when missing.
                transAppName = "授权划付";
                if ("71".Equals(transid))
                {
                    transName = "授权划付";
                    jObject["appName"] = transAppName;
                    jObject["transId"] = transName;

                    string cards = getJsonObjectValue(JInput, "cards");
                    string hospnumber = getJsonObjectValue(JInput, "hospNumber");
                    string patientname = getJsonObjectValue(JInput, "patientName");

                    jitem["appId"] = GlobalValues.appid;
                    jitem["amt"] = amt;
                    if(cards.Length > 0)
                        jitem["cards"] = cards;
                    jitem["hospNumber"] = hospnumber;
                    jitem["patientName"] = patientname;
                    jitem["extOrderNo"] = merchantOrderNo;
                }
            }

            // transData is attached whether or not a branch matched; the transId test below
            // decides whether anything is sent.
            jObject["transData"] = jitem;
            // An app name or transaction that no branch above knows sets no transId: no command.
            if (jObject["transId"] == null)
            {
                return 2;
            }
            // The JSON is serialised compact (no line breaks; those inside values are escaped), so
            // spaces inside values are sent as they are.
            sSendMsg = jObject.ToString(Formatting.None);
            // "POS通" from the 51 branch goes out as the "POS 通" app name.
            if (sSendMsg.Contains("POS通"))
            {
                // Replace acts on the whole serialised text, so the same rewrite also applies to
                // any value, such as an order number, that contains those characters.
                sSendMsg = sSendMsg.Replace("POS通", "POS 通");
            }
            // The header is the character count padded to five digits, for example 123 characters
            // give "00123". A message of 100000 characters or more gives a six-digit header,
            // because PadLeft never truncates.
            sSendData = getStrLength(sSendMsg); //报文长度
            sSendData += sSendMsg;//报文体
            CommonTools.WriteLog("sSendData:" + sSendData);

            return iRet;
        }

        /**
        * 交易处理 YW
        */
        private int TransDataProcessYW(string sAppname, string sTransid)
        {
            // Parser for app 04 replies. It reads order and transaction numbers from out_trade_no
            // and out_transaction_id and writes every field even when empty. Like the common
            // parser, it returns 0 on every path that does not throw.
            int iRet = 0;
            String message = "";
            String appname = "";
            String transid = "";
            String retcode = "";
            String retdesc = "";
            String merno = "";
            String termno = "";
            String amt = "";
            String traceno = "";
            String refno = "";
            String cardno = "";
            String orderno = "";
            String date = "";
            String time = "";
            String chnname = "";
            String qrcode = "";
            String transname = "";
            String sczcardno = "";
            String ybcardno = "";
            String merOrderNo = "";
            String devInfo = "";
            Newtonsoft.Json.Linq.JObject jobject = new Newtonsoft.Json.Linq.JObject();
            Newtonsoft.Json.Linq.JObject resultobject = new Newtonsoft.Json.Linq.JObject();
            try
            {
                resultobject = JObject.Parse(sRecvData);
            }
            catch (Exception ex)
            {
                CommonTools.WriteLog("json 第一次解析错误:" + ex.ToString());
                // appname有可能为POS通 有可能没有双引{ }双引原来就有双引要去掉的
                sRecvData = sRecvData.Replace("\"{", "{");
                sRecvData = sRecvData.Replace("}\"", "}");
                // The second parse is not caught, so a reply that is still invalid throws out of
                // MisPosRequest.
                resultobject = JObject.Parse(sRecvData);
            }
            appname = getJsonObjectValue(resultobject, "appName");
            transid = getJsonObjectValue(resultobject, "transId");
            //POS通 返回数据特殊处理
            if ("POS 通".Equals(appname))
            {
                // The common parser parses sRecvData again. If the quote removal above already
                // rewrote it, that parse succeeds on the first attempt.
                return TransDataProcess(sAppname, sTransid);
            }
            // Empty or missing transData leaves jobject empty, which leads to the failure branch
            // below.
            string transData = getJsonObjectValue(resultobject, "transData");
            if (!"".Equals(transData) && transData.Length > 0)
            {
                jobject = JObject.Parse(transData);
            }
            retcode = getJsonObjectValue(jobject, "resCode");
            retdesc = getJsonObjectValue(jobject, "resDesc");
            if ("00".Equals(retcode) || "0".Equals(retcode))
            {
                merno = getJsonObjectValue(jobject, "merchantNo");
                // Mac验证
                if (isneedmac(sTransid) && !VerifyMd5(merno))
                {
                    retcode = "FF";
                    retdesc = "控件非法授权";
                }
                else
                {
                    termno = getJsonObjectValue(jobject, "terminalNo");
                    if (merno.Length <= 0 && termno.Length <= 0)
                    {
                        retdesc = getJsonObjectValue(jobject, "resDesc");
                    }
                    amt = getJsonObjectValue(jobject, "amt");
                    traceno = getJsonObjectValue(jobject, "traceNo");
                    // refNo is taken from out_transaction_id and the order number from
                    // out_trade_no, unlike the common parser's refNo and orderNo keys.
                    refno = getJsonObjectValue(jobject, "out_transaction_id");
                    orderno = getJsonObjectValue(jobject, "out_trade_no");
                    date = getJsonObjectValue(jobject, "date");
                    time = getJsonObjectValue(jobject, "time");
                    chnname = getJsonObjectValue(jobject, "channelName");
                    qrcode = getJsonObjectValue(jobject, "qrcode");
                    merOrderNo = getJsonObjectValue(jobject, "extOrderNo");
                    devInfo = getJsonObjectValue(jobject, "devInfo");
                    transname = "";
                    // 03 results carry an empty transChnName; 51, 52 and 54 get fixed names, and
                    // any other code keeps "".
                    if ("03".Equals(sTransid))
                    {
                        transname = "";
                    }
                    else if ("51".Equals(sTransid))
                    {
                        transname = "消费";
                    }
                    else if ("52".Equals(sTransid))
                    {
                        transname = "撤销";
                    }
                    else if ("54".Equals(sTransid))
                    {
                        transname = "退货";
                    }
                }

                message = "{'resCode':" + jsonQuote(retcode);
                message = message + ",'resMsg':" + jsonQuote(retdesc);
                if (merno.Length > 0)
                {
                    message = message + ",'merchantNo':" + jsonQuote(merno);
                }
                if (termno.Length > 0)
                {
                    message = message + ",'terminalNo':" + jsonQuote(termno);
                }
                // From here every field is written even when empty, as ''. cardno, sczcardno and
                // ybcardno are never read in this parser, so they are always ''.
                message = message + ",'amt':" + jsonQuote(amt);
                message = message + ",'traceNo':" + jsonQuote(traceno);
                message = message + ",'refNo':" + jsonQuote(refno);
                message = message + ",'cardNo':" + jsonQuote(cardno);
                message = message + ",'out_trade_no':" + jsonQuote(orderno);
                message = message + ",'date':" + jsonQuote(date);
                message = message + ",'time':" + jsonQuote(time);
                message = message + ",'channelName':" + jsonQuote(chnname);
                message = message + ",'paymentVoucherNo':" + jsonQuote(qrcode);
                message = message + ",'transChnName':" + jsonQuote(transname);
                message = message + ",'cPsamId':" + jsonQuote(sczcardno);
                message = message + ",'szYBCardNo':" + jsonQuote(ybcardno);
                message = message + ",'sMerOrderNo':" + jsonQuote(merOrderNo);
                message = message + ",'devInfo':" + jsonQuote(devInfo);
                message = message + ",'appName':" + jsonQuote(appname);
                message = message + ",'transId':" + jsonQuote(transid);
                message += "}";
            }
            else
            {
                // Same fallback as the common parser: top-level resultCode and resultMsg when
                // resultMsg is present, otherwise C4.
                if (retcode.Length <= 0)
                {
                    retdesc = getJsonObjectValue(resultobject, "resultMsg");
                    if (retdesc.Length > 0)
                    {
                        retcode = getJsonObjectValue(resultobject, "resultCode");
                        retdesc = getJsonObjectValue(resultobject, "resultMsg");
                    }
                    else
                    {
                        retcode = "C4";
                        retdesc = "数据接收超时";
                    }
                }
                message = "{'resCode':";
                message += jsonQuote(retcode);
                message += ",'resMsg':";
                message += jsonQuote(retdesc);
                message += "}";
            }
            gsMessage = message;
            CommonTools.WriteLog("TransDataProcessYW:" + gsMessage);
            return iRet;
        }

        /// <summary>
        /// Returns -1 without touching gsMessage; MisPosRequest hands that value straight back for
        /// app 07.
        /// </summary>
        private int TransDataFromCSAOB(String sappname, String stransid, String stime, String sjsondata)
        {
            return -1;
        }

        /// <summary>
        /// Returns -1 without touching gsMessage; MisPosRequest hands that value straight back for
        /// app 09.
        /// </summary>
        private int TransDataFromJYM(String sappname, String stransid, String stime, String sjsondata)
        {
            return -1;
        }

        private String retMessage(String resCode, String resMsg)
        {
            // Builds double-quoted JSON by joining strings, with no escaping; every caller in this
            // class passes a fixed code and text.
            return "{\"resCode\":\"" + resCode + "\",\"resMsg\":\"" + resMsg + "\"}";
        }

        /// <summary>
        /// Missing keys give "" rather than null, so callers can test Length directly. A nested
        /// object comes back as its JSON text, which is how transData gets reparsed.
        /// </summary>
        private string getJsonObjectValue(Newtonsoft.Json.Linq.JObject jobject, string key)
        {
            if (jobject[key] != null)
                return jobject[key].ToString();
            else
                return "";
        }

        private static string jsonQuote(string value)
        {
            // JsonConvert.ToString wraps the value in single quotes and escapes quotes and control
            // characters inside it; null is sent as ''.
            return JsonConvert.ToString(value ?? "", '\'');
        }

        /// <summary>
        /// Pads the decimal character count to five digits; longer counts keep all their digits.
        /// </summary>
        private string getStrLength(String input)
        {
            string ret = input.Length + "";
            ret = ret.PadLeft(5, '0');
            return ret;
        }
    }
}
