/*
 * Runs a terminal's transactions against two back ends: a TCP server reached through SocketUtil
 * for key download, pay, refund, void and query, and a POS component reached through
 * PosTransAction for card-side refund, void, query and settlement. Server calls share one recipe:
 * encrypt the padded merchant and terminal numbers into a check block, hex-encode a JSON body
 * twice and encrypt it, prefix a four-digit length, save a pending row through DBManage, send,
 * compare the echoed check block, decrypt the reply and update the row. Each public call returns a
 * bool and leaves text in gsMessage and a comma-separated result in gsRetVal. Pay needs a terminal
 * key in GlobalValues first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FenteVia.Tools
{
    /// <summary>
    /// Instances hold only the last call's message and result. The native crypto delegates are
    /// static and shared by all instances. Each server call replaces the static SocketUtil.socket
    /// with a connection of its own.
    /// </summary>
    class TransAction
    {
        #region pos
        private const string MisPosDLL = "MisPos.dll";

        //定义一个委托,与非托管代码中的函数原型对应
        public delegate int MisPosDelegate(StringBuilder sappname, StringBuilder stransid, StringBuilder stime, StringBuilder sjsondata, StringBuilder outdata);
        #endregion

        #region sm4
        /// <summary>
        /// Native library loaded once in the static constructor; its exports encryptData and
        /// decryptData back the two delegates below.
        /// </summary>
        private const string SM4DLL = "SM4.dll";

        /// <summary>
        /// Created by the static constructor and kept in a static field; both crypto delegates are
        /// obtained from it.
        /// </summary>
        static DllInvoke SM4Invoke = null;

        //定义一个委托,与非托管代码中的函数原型对应
        public delegate int SM4EncryptDelegate(StringBuilder sin, StringBuilder key, StringBuilder sout);
        /// <summary>
        /// Both crypto delegates take the input text, the key text and an output builder that the
        /// native code writes into. Only downloadMerchantKey treats a non-zero result from
        /// decryption as failure.
        /// </summary>
        public delegate int SM4DecryptDelegate(StringBuilder sin, StringBuilder key, StringBuilder sout);

        /// <summary>
        /// Bound once in the static constructor and shared by every instance. Callers pass hex text
        /// built by Encrypt.StringToHexString and read the output builder back as a string.
        /// </summary>
        static SM4EncryptDelegate encryptData;
        static SM4DecryptDelegate decryptData;

        #endregion

        /// <summary>
        /// Runs once, before the first use of TransAction. If loading the library or binding either
        /// export throws, the runtime wraps the exception in TypeInitializationException, and every
        /// later use of the type throws it again, so no transaction can run without the native
        /// library.
        /// </summary>
        static TransAction()
        {
            SM4Invoke = new DllInvoke(SM4DLL);
            encryptData = (SM4EncryptDelegate)SM4Invoke.Invoke("encryptData", typeof(SM4EncryptDelegate));
            decryptData = (SM4DecryptDelegate)SM4Invoke.Invoke("decryptData", typeof(SM4DecryptDelegate));
        }

        /// <summary>
        /// Last user-facing message. Every public method sets it on failure, and all except
        /// SettlementPos set it on success, so read it right after the call it belongs to.
        /// </summary>
        private string gsMessage;
        /// <summary>
        /// Last result for the caller, usually a comma-separated record whose first field is a
        /// status such as 00, 02, 03, 55 or 99. Only Pay and Query reset it at the start. Several
        /// other methods leave the previous value in place on their failure paths.
        /// </summary>
        private string gsRetVal;

        public string getMessage()
        {
            return this.gsMessage;
        }
        public string getReturnValue()
        {
            return this.gsRetVal;
        }
        /// <summary>
        /// Used only for UpdateTermKey in downloadMerchantKey; the other methods call static
        /// DBManage members.
        /// </summary>
        DBManage dbmanage = new DBManage();
        /// <summary>
        /// Downloads the terminal key for the general merchant set (sQdbs "0") or the single-item
        /// set (any other value), taken from GlobalValues. It sends a fixed-width request whose
        /// check field is a digest over a dynamic key from SendKeyCreate. It rebuilds the key from
        /// the reply's fields to verify the reply digest, decrypts the terminal key with it, saves
        /// it through DBManage, and copies name, bank flag and key into the matching GlobalValues
        /// fields. sTransDateTimeSend serves both as TransDt and as the time input of the dynamic
        /// key.
        /// </summary>
        public bool downloadMerchantKey(string sTransDateTimeSend,string sQdbs)
        {
            string reqStr = "";
            string merNo, termNo,checkData, transDt, randomkey,sendKey,resp, resultKey, respCkeData,respckdStr, respBankFlag,respEnKey;
            string respMerNo,respTermNo, respMd5;
            string strLog = "";
            Dictionary<string, string> paylist = new Dictionary<string, string>();
            CommonTools.WriteLog("\r\n");
            // Only the exact string "0" selects the general set; null or any other text selects
            // the single-item set.
            if("0".Equals(sQdbs))
            {
                merNo = GlobalValues.MerNo;
                termNo = GlobalValues.TermNo;
                randomkey = GlobalValues.RandomCode;
                strLog = "[ 通用商户 ]";
            }else
            {
                merNo = GlobalValues.MerNoDp;
                termNo = GlobalValues.TermNoDp;
                randomkey = GlobalValues.RandomCodeDp;
                strLog = "[ 单品商户 ]";
            }
            // The random code must be exactly 8 characters, because SendKeyCreate takes its last 8
            // characters as the key tail. This check runs before any network work and writes no
            // log entry.
            if(randomkey.Length!=8)
            {
                gsMessage = "请输入 8 位随机码！";
                return false;
            }
            try
            {
                // sendKey feeds only the request digest. The reply is checked against a second key
                // that is rebuilt from the reply's own fields.
                sendKey = SendKeyCreate(merNo, termNo, GlobalValues.SerialNo, sTransDateTimeSend, randomkey);
                transDt = sTransDateTimeSend; //获取时间
                checkData = Encrypt.GetMD5(merNo + termNo + sendKey);
                // PadRight only adds spaces. A digest shorter than 64 characters is filled to 64;
                // a longer one would widen the field and shift every later field.
                checkData = checkData.PadRight(64, ' ');

                // Fixed widths: MerNo 30, TermNo 20, TermVer 20, SerialNo 30, Longitude and
                // Latitude 10 each, Remark 160 spaces. PadRight never truncates, so an over-long
                // value pushes the following fields out of position.
                paylist.Add("TransType", "0400");
                paylist.Add("MerNo", merNo.PadRight(30, ' '));
                paylist.Add("TermNo", termNo.PadRight(20, ' '));
                paylist.Add("TermVer", GlobalValues.TermVer.PadRight(20, ' '));
                paylist.Add("SerialNo", GlobalValues.SerialNo.PadRight(30, ' '));
                paylist.Add("Longitude", "0".PadRight(10,' '));
                paylist.Add("Latitude", "0".PadRight(10, ' '));
                paylist.Add("Remark", "".PadRight(160, ' '));            

                paylist.Add("CheckData", checkData);
                paylist.Add("TransDt", transDt);

                // The order of this concatenation, not dictionary order, defines the wire layout:
                // type, merchant, terminal, version, check, time, serial, longitude, latitude,
                // remark. With a 14-character TransDt the body is 4+30+20+20+64+14+30+10+10+160 =
                // 362 characters.
                reqStr = paylist["TransType"] + paylist["MerNo"] + paylist["TermNo"] + paylist["TermVer"] +  paylist["CheckData"] + paylist["TransDt"] + paylist["SerialNo"] + paylist["Longitude"] + paylist["Latitude"] + paylist["Remark"];
                int iLen = reqStr.Length;
                // The length header is the body length in decimal, left-padded to four digits, so
                // 362 becomes "0362". A body of 10000 or more characters gives five digits,
                // because PadLeft does not truncate.
                string headData = iLen.ToString().PadLeft(4, '0');

                string sSendData = headData + reqStr;
                CommonTools.WriteLog("发送：" + sSendData);
                // A new connection to the key port is stored in the static SocketUtil.socket
                // before GetRecvData is called. A null socket means the connection could not be
                // made.
                SocketUtil.socket = SocketUtil.CreateTcpConn(GlobalValues.SvrIp, GlobalValues.SvrKeyPort);
                if (SocketUtil.socket != null)
                {
                    resp = SocketUtil.GetRecvData(sSendData);
                    CommonTools.WriteLog("接收：" + resp);
                }
                else
                {
                    strLog += "通讯连接失败！";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                // An empty reply is reported as a failed download with a hint to check the
                // parameters.
                if (resp.Length <= 0)
                {
                    strLog += "密钥下载失败，请检查参数是否正确！";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                else
                {
                    // Reply fields are sliced at chained offsets 8, 38, 58, 61, 125, 127, 191 and
                    // 205. This gives widths 30, 20, 3, 64, 2, 64 and 14 for merchant, terminal,
                    // bank flag, digest, result code, encrypted key, and the field later used as
                    // time. The first 8 characters are skipped, and each slice is trimmed before
                    // use.
                    respMerNo = CommonTools.MySubString(resp, 8, 38).Trim();
                    respTermNo = CommonTools.MySubString(resp, 38, 58).Trim();
                    respBankFlag = CommonTools.MySubString(resp, 58, 61).Trim();
                    respMd5 = CommonTools.MySubString(resp, 61, 125).Trim();
                    respckdStr = CommonTools.MySubString(resp, 125, 127).Trim();
                    respCkeData = CommonTools.MySubString(resp, 127, 191).Trim();
                    respEnKey = CommonTools.MySubString(resp, 191, 205).Trim();

                    // The verification key is rebuilt from the reply's merchant and terminal, with
                    // the 14-character field at 191 in place of the send time and with the same
                    // random code. A reply built with a different random code therefore fails the
                    // digest comparison below.
                    resultKey = SendKeyCreate(respMerNo, respTermNo, GlobalValues.SerialNo, respEnKey, randomkey);
                    // The computed digest is upper-cased, but the reply digest is only trimmed.
                    // The comparison is case-sensitive, so the reply must carry upper-case hex.
                    checkData = Encrypt.GetMD5(respMerNo + respTermNo + resultKey).ToUpper();
                    if (!checkData.Equals(respMd5))
                    {
                        strLog += "返回密钥校验失败！";
                        CommonTools.WriteErrorLog(strLog);
                        gsMessage = strLog;
                        return false;
                    }
                    // Only result code "00" goes on to decryption. Any other code, including an
                    // empty one, ends in failure with the code shown in the message.
                    if(respckdStr!=null && "00".Equals(respckdStr))
                    {
                        StringBuilder sin;
                        StringBuilder key;
                        StringBuilder sout;

                        //终端密钥解密
                        Int32 irt;
                        String sTermKey;
                        sin = new StringBuilder(respCkeData);
                        key = new StringBuilder(resultKey);
                        sout = new StringBuilder(1024);
                        // Decrypts the 64-character key field with the rebuilt dynamic key into a
                        // 1024-character buffer. The output is converted from hex as UTF-8 before
                        // the native return code is examined, so the conversion runs even when
                        // decryption failed.
                        irt = decryptData(sin, key, sout);
                        sTermKey = sout.ToString();
                        sTermKey = Encrypt.HexStringToString(sTermKey, Encoding.UTF8);//16进制 to utf8
                        if (irt != 0)
                        {
                            strLog += "终端密钥解密失败！";
                            CommonTools.WriteErrorLog(strLog);
                            gsMessage = strLog;
                            return false;
                        }
                        // The merchant name is the 100-character hex field at 205 to 305. It is
                        // decoded with the system default encoding, unlike the key, which is
                        // decoded as UTF-8.
                        string respMerName = CommonTools.MySubString(resp, 205, 305).Trim();
                        respMerName = Encrypt.HexStringToString(respMerName, Encoding.Default);
                        // The database write comes before the globals are touched, so a failed
                        // save leaves the in-memory key unchanged.
                        if(dbmanage.UpdateTermKey(respMerName,respMerNo, respTermNo, sTermKey, respBankFlag))
                        {
                            strLog += "密钥下载成功！";
                            CommonTools.WriteLog(strLog);
                            gsMessage = strLog;
                            // On success gsRetVal carries the merchant name rather than a status
                            // record.
                            gsRetVal = respMerName;
                            // The same sQdbs rule as at the start picks which global set receives
                            // the name, bank flag and key. Pay later reads these same fields.
                            if ("0".Equals(sQdbs))
                            {
                                GlobalValues.MerNa = respMerName;
                                GlobalValues.BankFlag = respBankFlag;
                                GlobalValues.TermKey = sTermKey;
                            }else
                            {
                                GlobalValues.MerNaDp = respMerName;
                                GlobalValues.BankFlagDp = respBankFlag;
                                GlobalValues.TermKeyDp = sTermKey;
                            }
                            return true;
                        }else
                        {
                            strLog += "密钥下载失败！";
                            CommonTools.WriteErrorLog(strLog);
                            gsMessage = strLog;
                            return false;
                        }
                    }else
                    {
                        strLog = strLog+"密钥下载失败！[ "+ respckdStr+" ]";
                        CommonTools.WriteErrorLog(strLog);
                        gsMessage = strLog;
                        return false;
                    }
                }
            } catch (Exception ex)
            {
                // Any exception, including one thrown while slicing or decoding the reply, ends
                // here with the full exception text in the message.
                strLog = strLog + "密钥下载失败！[ " + ex.ToString() + " ]";
                CommonTools.WriteErrorLog(strLog);
                gsMessage = strLog;
                return false;
            }

        }
        /// <summary>
        /// Returns the first 16 characters of the upper-cased digest of merNo + termNo + systemSn +
        /// time, followed by the hex form of the last 8 characters of key. For a 10-character key
        /// the tail starts at index 2. A key shorter than 8 makes gt negative and Substring throws;
        /// the method then logs, sets gsMessage and returns an empty string instead of throwing.
        /// </summary>
        private string SendKeyCreate(string merNo, string termNo, string systemSn, string time, string key)
        {
            string dynKey = "";
            string strErr = "";
            try
            {
                string splicing = merNo + termNo + systemSn + time;
                string tempKey;
                int gt = key.Length - 8;
                tempKey = key.Substring(gt, 8);
                tempKey = Encrypt.StringToHex16String(tempKey);
                dynKey = Encrypt.GetMD5(splicing).ToUpper().Substring(0, 16) + tempKey;
            }
            catch (Exception ex)
            {
                strErr = "TransAction.SendKeyCreate: "+ex.ToString();
                CommonTools.WriteErrorLog(strErr);
                gsMessage = strErr;
            }
            return dynKey;
        }
        /**
         * 下单收款
         */
        public bool Pay(string sTotalAmount,string sQrCode,string sQdbs)
        {
            // Charges a scanned code for sTotalAmount under the merchant set chosen by sQdbs ("0"
            // for general). Local and transport failures return gsRetVal "99". A server decline
            // returns the server's code, except that code 55 returns "55," plus the operation
            // serial. Success returns a ten-field record starting "00". The order row is inserted
            // before sending and updated from the reply; single-item goods data is sent and stored
            // when GlobalValues.isOpenDanPin is set.
            string reqStr = "";
            string merNo, termNo,termKey,bankFlag,checkData, transDt,checkdata1;
            string jsonStr;
            string strLog = "";

            Dictionary<string, string> paylist = new Dictionary<string, string>();
            CommonTools.WriteLog("\r\n");

            // Cleared first; every later path of this method overwrites it.
            gsRetVal = "";
            if ("0".Equals(sQdbs))
            {
                merNo = GlobalValues.MerNo;
                termNo = GlobalValues.TermNo;
                termKey = GlobalValues.TermKey;
                bankFlag = GlobalValues.BankFlag;
                strLog = "[ 通用商户 ]";
            }else
            {
                merNo = GlobalValues.MerNoDp;
                termNo = GlobalValues.TermNoDp;
                termKey = GlobalValues.TermKeyDp;
                bankFlag = GlobalValues.BankFlagDp;
                strLog = "[ 单品商户 ]";
            }
            // An empty global key stops the payment before a serial is taken or anything is
            // stored.
            if("".Equals(termKey))
            {
                strLog += "请下载商户密钥！";
                CommonTools.WriteErrorLog(strLog);
                gsMessage = strLog;
                gsRetVal = "99";
                return false;
            }

            try
            {
                // Takes the serial from the database and fails the payment if it is empty. It is
                // left-padded to six digits, so "42" becomes "000042"; longer serials are kept
                // whole.
                string TemSn = DBManage.GetTemSn();
                if("".Equals(TemSn))
                {
                    strLog += "获取终端流水号失败！";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    gsRetVal = "99";
                    return false;
                }
                TemSn = TemSn.PadLeft(6, '0');

                string strcpuSn = GlobalValues.SerialNo;
                transDt = CommonTools.getDt("yyyyMMddHHmmss");
                // strOperSn, a millisecond timestamp, is the local key of the order. It goes into
                // InsertPay, UpdatePay, the single-item rows and the success record.
                string strOperSn = CommonTools.getDt("yyyyMMddHHmmssfff");
                // Reformats the yyyyMMddHHmmss stamp as yyyy-MM-dd HH:mm:ss for the database. It
                // needs at least 14 characters, or Substring throws.
                string strUpdateDate = transDt.Substring(0, 4) + "-" + transDt.Substring(4, 2) + "-" + transDt.Substring(6, 2) + " " + transDt.Substring(8, 2) + ":" + transDt.Substring(10, 2) + ":" + transDt.Substring(12, 2);
                // The check block depends only on merchant number, terminal number and terminal
                // key. It is therefore the same for every request this merchant sends with the
                // same key.
                string beforeEntryData = merNo.PadRight(30, ' ') + termNo.PadRight(20, ' ');

                // The 50-character padded pair goes through CommonTools.AddZero with a space and
                // 16. It is then turned into hex with the default encoding and encrypted with the
                // terminal key into a 1024-character buffer.
                StringBuilder sb1 = new StringBuilder(Encrypt.StringToHexString(CommonTools.AddZero(beforeEntryData, ' ', 16),Encoding.Default));
                StringBuilder key = new StringBuilder(termKey);
                StringBuilder sout = new StringBuilder(1024);
                encryptData(sb1, key, sout);
                checkdata1 = sout.ToString();
                // The first 64 characters of the ciphertext, upper-cased, become CheckData, which
                // the reply must echo. An output shorter than 64 characters makes Substring throw,
                // and the catch reports 99.
                checkData = checkdata1.Substring(0, 64).ToUpper();

                paylist.Add("TransType", "1200");
                paylist.Add("MerNo", merNo.PadRight(30, ' '));
                paylist.Add("TermNo", termNo.PadRight(20, ' '));
                // TermVer is 18 wide here, not the 20 used in key download.
                paylist.Add("TermVer", GlobalValues.TermVer.PadRight(18, ' '));
                paylist.Add("ApiVer", GlobalValues.ApiVer);
                paylist.Add("CpuSn", strcpuSn);
                paylist.Add("Longitude", "0");
                paylist.Add("Latitude", "0");
                paylist.Add("QrCode", sQrCode);
                // Strips the decimal point and parses the rest as an integer: "12.34" gives 1234
                // and "0.05" gives 5, but "12.3" gives 123 and "12" gives 12. The amount must
                // therefore arrive with exactly two decimals to be in hundredths. Other
                // characters, or a value beyond int range, throw and end in the catch.
                paylist.Add("TotalAmount", (int.Parse(sTotalAmount.Replace(".", string.Empty))).ToString());
                paylist.Add("BankFlag", bankFlag);
                paylist.Add("CheckData", checkData);
                paylist.Add("TermSn", TemSn.PadLeft(6, '0'));
                paylist.Add("TransDt", transDt);
                paylist.Add("CurrencyCode", "156");

                // Only these seven fields travel in clear, in this order. BankFlag and ApiVer are
                // not padded, so their widths come straight from the stored values.
                reqStr = paylist["TransType"] + paylist["MerNo"] + paylist["TermNo"] +paylist["BankFlag"]+ paylist["TermVer"] + paylist["ApiVer"] + paylist["CheckData"];

                // The other fields go into the encrypted JSON body. The widths noted beside them
                // are not enforced here.
                JObject detailObject = new JObject();
                detailObject["termSn"] = paylist["TermSn"];//  6
                detailObject["equipmentSn"] = paylist["CpuSn"];//  30
                detailObject["longitude"] = paylist["Longitude"];//  10
                detailObject["latitude"] = paylist["Latitude"];//  10
                detailObject["payNo"] = paylist["QrCode"];//  20
                detailObject["orderAmount"] = paylist["TotalAmount"];//  12
                detailObject["orderTime"] = paylist["TransDt"];//  14
                detailObject["currencyCode"] = paylist["CurrencyCode"];//  3
                // The goods detail is built only in single-item mode. CreateJsonDanPin also writes
                // the goods rows to the database here, before InsertPay stores the order itself.
                if (GlobalValues.isOpenDanPin)
                    detailObject["orderDetail"] = CreateJsonDanPin(strOperSn, strUpdateDate);//传送单品营销数据
                // The body is encoded twice: the compact JSON becomes hex, AddZero processes that
                // hex with a space and 16, and the result is turned into hex again before
                // encryption. The reply goes through two HexStringToString passes to undo the two
                // layers.
                jsonStr = detailObject.ToString(Formatting.None);
                jsonStr = Encrypt.StringToHexString(jsonStr, Encoding.Default);
                jsonStr = CommonTools.AddZero(jsonStr, ' ', 16);

                StringBuilder sin = new StringBuilder(Encrypt.StringToHexString(jsonStr, Encoding.Default));
                key = new StringBuilder(termKey);
                StringBuilder sout1 = new StringBuilder(sin.Length + 1);
                encryptData(sin, key, sout1);
                string json1 = sout1.ToString();

                // Upper-casing covers the clear header as well. Lower-case letters in merchant or
                // terminal numbers, version or bank flag are sent upper-case, while InsertPay
                // still receives the original values from paylist.
                reqStr = (reqStr + json1).ToUpper();
                int iLen = reqStr.Length;
                string headData = iLen.ToString().PadLeft(4, '0');

                string sSendData = headData + reqStr;
                // The order is saved before sending. A transport failure therefore leaves a stored
                // order that UpdatePay never touches, and an insert failure stops the payment
                // before anything is sent.
                if (!DBManage.InsertPay(paylist, strOperSn, strUpdateDate))
                {
                    strLog += "订单数据保存失败！";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    gsRetVal = "99";
                    return false;
                }
                CommonTools.WriteLog("发送：" + sSendData);

                string resp;
                // Payments use SvrPort, not the key port used by downloadMerchantKey.
                SocketUtil.socket = SocketUtil.CreateTcpConn(GlobalValues.SvrIp, GlobalValues.SvrPort);
                if (SocketUtil.socket != null)
                {
                    resp = SocketUtil.GetRecvData(sSendData);
                    CommonTools.WriteLog("接收：" + resp);
                }
                else
                {
                    strLog += "通讯连接失败";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    gsRetVal = "99";
                    return false;
                }
                // An empty reply is reported as a receive timeout.
                if (resp.Length <= 0)
                {
                    strLog += "处理结果接收超时！";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    gsRetVal = "99";
                    return false;
                }
                // The 64 characters at offset 58 echo the check block. 58 equals the 8-character
                // prefix plus the 30-character merchant and 20-character terminal fields seen in
                // the key-download reply. Only the reply side needs upper-casing, since checkData
                // already is.
                string md5 = CommonTools.MySubString(resp, 58,122);
                if (!checkData.Equals(md5.ToUpper()))
                {
                    strLog += "返回密钥校验失败！";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    gsRetVal = "99";
                    return false;
                }
                // Everything from offset 122 to the end is the encrypted body.
                string enJson = CommonTools.MySubString(resp, 122,resp.Length);

                sin = new StringBuilder(enJson);
                key = new StringBuilder(termKey);
                sout = new StringBuilder(sin.Length + 1);
                decryptData(sin, key, sout);
                enJson = sout.ToString();
                // Two passes reverse the two hex layers. NUL characters are stripped after each
                // pass so they do not reach the JSON parser.
                enJson = Encrypt.HexStringToString(enJson, Encoding.Default).Replace("\0","");//16进制 to utf8
                enJson = Encrypt.HexStringToString(enJson, Encoding.Default).Replace("\0", "");//16进制 to utf8
                CommonTools.WriteLog(enJson);
                // The cast expects a JSON object. A missing rspCode or rspMsg makes ToString throw
                // a NullReferenceException, which ends in the catch with 99.
                JObject jsonObject = (JObject)JsonConvert.DeserializeObject(enJson);

                string respRspCode = jsonObject["rspCode"].ToString().Trim();
                string respRspMsg = jsonObject["rspMsg"].ToString().Trim();////交易返回码和描述
                if (respRspCode != null && respRspCode.Equals("00"))
                {

                    string respPayAmount = jsonObject["payAmount"].ToString();
                    string respSysNo = jsonObject["sysNo"].ToString();
                    string respBorderNo = jsonObject["backOrderNo"].ToString();
                    string respPayType = jsonObject["paymentType"].ToString();

                    string respDctAmount = jsonObject["dctAmount"].ToString();
                    string respBackTime = jsonObject["orderTime"].ToString();


                    // The terminal amount is paid plus discount, in hundredths: payAmount 990 and
                    // dctAmount 10 give 1000. If either value does not parse as int, the paid
                    // amount alone is used.
                    string payMentTerminalAmount = "";
                    try
                    {
                        int payAmount2 = int.Parse(respPayAmount);
                        int dctAmount2 = int.Parse(respDctAmount);
                        payMentTerminalAmount = (payAmount2 + dctAmount2).ToString().Trim();
                    }
                    catch (Exception)
                    {
                        payMentTerminalAmount = respPayAmount;//支付金额
                    }

                    // Saving the result is part of success. If UpdatePay fails, the call reports
                    // 99 even though the server accepted the payment, and the message asks the
                    // operator to fetch the status again.
                    if (!DBManage.UpdatePay(strOperSn, respRspCode, respRspMsg, respPayAmount, respSysNo, respBorderNo, respPayType))
                    {
                        strLog = strLog+" [ "+DBManage.GetPaymentType(respPayType) + " ] 收款结果保存失败！请重新获取状态。";
                        CommonTools.WriteErrorLog(strLog);
                        gsMessage = strLog;
                        gsRetVal = "99";
                        return false;
                    }
                    string orderactivityname = "";
                    string orderdctamount = "0";
                    string ordermerdctamount = "0";
                    // The reply's orderDetail is read only in single-item mode with goods in the
                    // current list. Its orderInfo may be the literal "{}"; in that case activity
                    // name and both discount amounts keep their defaults of empty, "0" and "0".
                    if (GlobalValues.isOpenDanPin)
                    {
                        if (GoodsCurrent.goodsCurrentList.Count > 0)
                        {
                            string resporderDetail = jsonObject["orderDetail"].ToString();
                            JObject detailObject1 = (JObject)JsonConvert.DeserializeObject(resporderDetail);
                            string resporderInfo = detailObject1["orderInfo"].ToString();
                            string respgoodsInfo = detailObject1["goodsInfo"].ToString();
                            if (!"{}".Equals(resporderInfo))
                            {
                                JObject detailObject2 = (JObject)JsonConvert.DeserializeObject(resporderInfo);
                                if (detailObject2["activityname"] != null)
                                {
                                    orderactivityname = detailObject2["activityname"].ToString();
                                }
                                if (detailObject2["dctamount"] != null)
                                {
                                    orderdctamount = detailObject2["dctamount"].ToString();
                                }
                                if (detailObject2["merdctamount"] != null)
                                {
                                    ordermerdctamount = detailObject2["merdctamount"].ToString();
                                }
                            }
                            // Both single-item updates must succeed. Either failure turns an
                            // accepted payment into a 99 result.
                            if (!DBManage.UpdateOrderInfo(strOperSn, respPayAmount, orderactivityname, orderdctamount, ordermerdctamount))
                            {
                                strLog = strLog + " [ " + DBManage.GetPaymentType(respPayType) + " ] 更新单品信息失败！";
                                CommonTools.WriteErrorLog(strLog);
                                gsMessage = strLog;
                                gsRetVal = "99";
                                return false;
                            }
                            if (!DBManage.UpdateOrderDetail(strOperSn, respgoodsInfo))
                            {
                                strLog = strLog + " [ " + DBManage.GetPaymentType(respPayType) + " ] 更新单品明细信息失败！";
                                CommonTools.WriteErrorLog(strLog);
                                gsMessage = strLog;
                                gsRetVal = "99";
                                return false;
                            }
                        }
                    }

                    // The discount line appears only when the single-item discount is positive,
                    // and that amount stays "0" when no single-item data was read. Amounts are
                    // hundredths shown in the current culture's currency format, so 1000 displays
                    // as 10.00 with the culture's symbol, followed by the literal unit text.
                    if(Convert.ToDecimal(orderdctamount)>0)
                    {
                        strLog = strLog+" [ "+DBManage.GetPaymentType(respPayType)+" ] 收款成功 " + string.Format("{0:C2}", Convert.ToDecimal(payMentTerminalAmount)/100) + " 元";
                        strLog = strLog + "\n优惠 " + string.Format("{0:C2}", Convert.ToDecimal(orderdctamount) / 100) + " 元";
                    }
                    else
                        strLog = strLog + " [ " + DBManage.GetPaymentType(respPayType) + " ] 收款成功 " + string.Format("{0:C2}", Convert.ToDecimal(payMentTerminalAmount) / 100) + " 元";
                    gsMessage = strLog;
                    // The third-party discount text fills the sixth data field only when dctAmount
                    // is positive. The record is: 00, server order time, payment type, back order
                    // number, terminal amount, 0, discount text, empty, operation serial, user id.
                    if(Convert.ToDecimal(respDctAmount) > 0)
                    {
                        string tempDct = "第三方优惠金额 " + string.Format("{0:C2}", Convert.ToDecimal(respDctAmount) / 100) + " 元";
                        gsRetVal = string.Format("00,{0},{1},{2},{3},{4},{5},{6},{7},{8}", respBackTime, respPayType,
                                respBorderNo, payMentTerminalAmount, "0", tempDct, "", strOperSn,GlobalValues.UserId);
                    }else
                        gsRetVal = string.Format("00,{0},{1},{2},{3},{4},{5},{6},{7},{8}", respBackTime, respPayType,
                                respBorderNo, payMentTerminalAmount, "0", "", "", strOperSn, GlobalValues.UserId);
                    return true;
                }
                else
                {
                    // On a server decline the row is updated with a zero amount and empty numbers
                    // before the code is examined.
                    DBManage.UpdatePay(strOperSn, respRspCode, respRspMsg, "0", "", "","");
                    // Code 55 gets its own result, "55," plus the operation serial, which ties the
                    // follow-up to this order. Any other code is returned bare in gsRetVal.
                    if(respRspCode.Equals("55"))
                    {
                        strLog = strLog+"请持卡人输入支付密码";
                        CommonTools.WriteErrorLog(strLog);
                        gsMessage = strLog;
                        gsRetVal = "55," + strOperSn;
                        return false;
                    }
                    strLog = strLog +"收款失败！[ "+respRspMsg+" （ "+respRspCode+" ）]";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    gsRetVal = respRspCode;
                    return false;
                }
            }
            catch (Exception ex)
            {
                strLog = strLog + "收款失败！[ "+ ex.ToString() + " ]";
                CommonTools.WriteErrorLog(strLog);
                gsMessage = strLog;
                gsRetVal = "99";
                return false;
            }
        }
        /// <summary>
        /// Sends a prepared request to the POS component and stores its raw JSON reply against
        /// sSysNo with UpdatePayPos before reading it. Returns true only when the component returns
        /// 0 and resCode is "00". gsRetVal is set to empty on every path that returns.
        /// </summary>
        public bool PayPos(StringBuilder sbAppName,StringBuilder sbTransId, StringBuilder sbTime, StringBuilder sbJsonData,string sSysNo)
        {
            int isOkResult = 0;
            string rtnArr = "";
            CommonTools.WriteLog("发起请求");
            try
            {
                isOkResult = PosTransAction.getInstance().MisPosRequest(sbAppName.ToString(), sbTransId.ToString(), sbTime.ToString(), sbJsonData.ToString());
                rtnArr = PosTransAction.getInstance().getMessage();
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("调起POS异常：" + ex.ToString());   
                //调起失败按失败记账，不当作成功
                isOkResult = -1;
                // A failure to reach the POS becomes a synthetic reply with resCode FF, so the
                // failure branch below stores and parses it like a real reply.
                rtnArr = "{\"resCode\":\"FF\",\"resMsg\":\"调起POS异常\"}";
            }
            CommonTools.WriteLog("请求结束");
            // Parsing happens outside the try block. A reply that is not a JSON object with
            // resCode and resMsg throws to the caller.
            if (isOkResult == 0)
            {
                CommonTools.WriteLog(rtnArr);
                // The raw reply is stored before it is parsed. A failed save returns false without
                // parsing.
                if(!DBManage.UpdatePayPos(sSysNo,rtnArr, sbAppName.ToString()))
                {
                    this.gsMessage = "更新POS收款记录失败";
                    this.gsRetVal = "";
                    return false;
                }
                JObject jsonObject = (JObject)JsonConvert.DeserializeObject(rtnArr);

                string resCode = jsonObject["resCode"].ToString().Trim();
                string resMsg = jsonObject["resMsg"].ToString().Trim();////交易返回码和描述
                if ("00".Equals(resCode))
                {
                    string realTradeAMT = jsonObject["amt"].ToString().Trim();
                    // amt is formatted as it stands, without the division by 100 applied to server
                    // amounts in Pay.
                    this.gsMessage = "收款成功 "+ string.Format("{0:C2}", Convert.ToDecimal(realTradeAMT));
                    this.gsRetVal = "";
                    return true;
                }
                else
                {
                    this.gsMessage = "收款失败 " + resMsg + "[ " + resCode + " ]";
                    this.gsRetVal = "";
                    return false;
                }

            }
            else
            {
                CommonTools.WriteErrorLog(rtnArr);
                if (!DBManage.UpdatePayPos(sSysNo, rtnArr, sbAppName.ToString()))
                {
                    this.gsMessage = "更新POS收款记录失败";
                    this.gsRetVal = "";
                    return false;
                }
                JObject jsonObject = (JObject)JsonConvert.DeserializeObject(rtnArr);

                string resCode = jsonObject["resCode"].ToString().Trim();
                string resMsg = jsonObject["resMsg"].ToString().Trim();////交易返回码和描述
                this.gsMessage = "收款失败 " + resMsg + "[ " + resCode + " ]";
                this.gsRetVal = "";
                return false;
            }
        }
        /// <summary>
        /// Builds the goods detail for a single-item order and writes it to the database as it
        /// goes. Goods with sum above zero are added as id, name, price and quantity, and each is
        /// inserted as a detail row under sSysNo. The total is the sum of quantity times integer
        /// price, so 2 of "350" and 1 of "100" give 800. An order-info row with the fixed activity
        /// title and that total follows. Returns an empty object when single-item mode is off or
        /// the list is empty.
        /// </summary>
        private JObject CreateJsonDanPin(string sSysNo,string sSendDate)
        {
            string strActivityName = "单品营销";

            int igtLen;
            long lTotalAmount=0;
            JObject Json = new JObject();
            if (!GlobalValues.isOpenDanPin)
            {
                return Json;
            }
            igtLen = GoodsCurrent.goodsCurrentList.Count;
            if (igtLen > 0)
            {
                JObject goodsJson = new JObject();
                
                JObject goodsList;
                JArray goodsInfo = new JArray();
                
                for (int i = 0; i < igtLen; i++)
                {
                    if (GoodsCurrent.goodsCurrentList[i].sum > 0)
                    {
                        // price is parsed as int, so a price with a decimal point throws here;
                        // through Pay's catch, the payment then fails with 99.
                        lTotalAmount += GoodsCurrent.goodsCurrentList[i].sum * int.Parse(GoodsCurrent.goodsCurrentList[i].price);
                        goodsList = new JObject();
                        goodsList["id"] = GoodsCurrent.goodsCurrentList[i].goodsId;
                        goodsList["name"] = GoodsCurrent.goodsCurrentList[i].goodsName;
                        goodsList["price"] = GoodsCurrent.goodsCurrentList[i].price;
                        goodsList["quantity"] = GoodsCurrent.goodsCurrentList[i].sum.ToString();
                        goodsInfo.Add(goodsList);

                        // The detail row is inserted now, before Pay sends the order or learns its
                        // outcome.
                        DBManage.InsertOrderDetail(sSysNo, GoodsCurrent.goodsCurrentList[i].goodsId, int.Parse(GoodsCurrent.goodsCurrentList[i].price), GoodsCurrent.goodsCurrentList[i].sum);
                    }
                }
                goodsJson["title"] = strActivityName;
                goodsJson["amount"] = lTotalAmount.ToString();
                Json["orderInfo"] = goodsJson;
                Json["goodsInfo"] = goodsInfo;

                DBManage.InsertOrderInfo(sSysNo, sSendDate, strActivityName, lTotalAmount.ToString());
            }
            return Json;           
        }
        /**
         * api正扫退款
         */

        public bool Refund(MainTrans mainTrans)
        {
            // Refunds the full orderAmount of a stored server transaction with type "1300". The
            // key is read from the database for the transaction's own merchant and terminal, not
            // from GlobalValues. The flow matches Pay, with InsertRefund before sending and
            // UpdateRefund after. Success returns a ten-field record starting "02"; failures set
            // gsMessage only.
            string reqStr = "";
            string merNo, termNo, termKey, checkData, checkdata1;
            string sendDate;
            string jsonStr;
            string strLog = "";

            Dictionary<string, string> paylist = new Dictionary<string, string>();
            CommonTools.WriteLog("\r\n");
            try
            {
                merNo = mainTrans.merNo;
                termNo = mainTrans.termNo;

                // An empty stored key stops the refund before anything is saved.
                termKey = DBManage.GetTermKey(mainTrans.merNo,mainTrans.termNo);
                if("".Equals(termKey))
                {
                    strLog = "获取密钥失败！";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                // An empty serial is not rejected here; it is padded to "000000".
                string TemSn = DBManage.GetTemSn();
                sendDate = CommonTools.getDt("yyyyMMddHHmmss");

                string strcpuSn = GlobalValues.SerialNo;
                string beforeEntryData = merNo.PadRight(30, ' ') + termNo.PadRight(20, ' ');

                StringBuilder sb1 = new StringBuilder(Encrypt.StringToHexString(CommonTools.AddZero(beforeEntryData, ' ', 16), Encoding.Default));
                StringBuilder key = new StringBuilder(termKey);
                StringBuilder sout = new StringBuilder(1024);
                encryptData(sb1, key, sout);
                checkdata1 = sout.ToString();
                checkData = checkdata1.Substring(0, 64).ToUpper();

                paylist.Add("TransType", "1300");
                paylist.Add("MerNo", mainTrans.merNo.PadRight(30, ' '));
                paylist.Add("TermNo", mainTrans.termNo.PadRight(20, ' '));
                paylist.Add("BankFlag", mainTrans.bankFlag);
                paylist.Add("TermVer", GlobalValues.TermVer.PadRight(18, ' '));
                paylist.Add("ApiVer", GlobalValues.ApiVer);
                paylist.Add("CpuSn", strcpuSn);
                paylist.Add("Longitude", "0");
                paylist.Add("Latitude", "0");
                // RefundAmount and OrderAmount both carry the stored order amount as given, so
                // this overload sends the whole order amount as the refund.
                paylist.Add("RefundAmount", mainTrans.orderAmount);
                paylist.Add("BackOrderNo", mainTrans.backOrderNo);
                paylist.Add("CheckData", checkData);
                paylist.Add("TermSn", TemSn.PadLeft(6, '0'));
                paylist.Add("TransDt", sendDate);
                paylist.Add("CurrencyCode", "156");
                paylist.Add("AccountNo", mainTrans.accountNo);
                paylist.Add("OrderAmount", mainTrans.orderAmount);
                paylist.Add("PaymentType", mainTrans.paymentType);
                reqStr = paylist["TransType"] + paylist["MerNo"] + paylist["TermNo"] + paylist["BankFlag"] + paylist["TermVer"] + paylist["ApiVer"] + paylist["CheckData"];

                JObject detailObject = new JObject();

                detailObject["termSn"] = paylist["TermSn"];//  6
                detailObject["equipmentSn"] = paylist["CpuSn"];//  30
                detailObject["longitude"] = paylist["Longitude"];//  10
                detailObject["latitude"] = paylist["Latitude"];//  10  
                detailObject["backOrderNo"] = paylist["BackOrderNo"];
                detailObject["refundAmount"] = paylist["RefundAmount"];
                detailObject["orderTime"] = paylist["TransDt"];
                detailObject["currencyCode"] = paylist["CurrencyCode"];

                jsonStr = detailObject.ToString(Formatting.None);
                jsonStr = Encrypt.StringToHexString(jsonStr, Encoding.Default);
                jsonStr = CommonTools.AddZero(jsonStr, ' ', 16);

                StringBuilder sin = new StringBuilder(Encrypt.StringToHexString(jsonStr, Encoding.Default));
                key = new StringBuilder(termKey);
                StringBuilder sout1 = new StringBuilder(sin.Length + 1);
                encryptData(sin, key, sout1);
                string json1 = sout1.ToString();

                reqStr = (reqStr + json1).ToUpper();

                int iLen = reqStr.Length;
                string headData = iLen.ToString().PadLeft(4, '0');

                string sSendData = headData + reqStr;
                // sendRecvD, a millisecond stamp, keys the refund row in InsertRefund and
                // UpdateRefund and comes back as the second-to-last field of the success record.
                string sendRecvD = CommonTools.getDt("yyyyMMddHHmmssfff");
                // The send time in yyyy-MM-dd HH:mm:ss form. With its separators removed again, it
                // becomes the first data field of the success record.
                string strUpdateDate = sendDate.Substring(0, 4) + "-" + sendDate.Substring(4, 2) + "-" + sendDate.Substring(6, 2) + " " + sendDate.Substring(8, 2) + ":" + sendDate.Substring(10, 2) + ":" + sendDate.Substring(12, 2);
                if (!DBManage.InsertRefund(paylist, sendRecvD, strUpdateDate,mainTrans.origSysNo))
                {
                    strLog = "退款订单保存失败！";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                CommonTools.WriteLog("发送：" + sSendData);

                string resp;
                SocketUtil.socket = SocketUtil.CreateTcpConn(GlobalValues.SvrIp, GlobalValues.SvrPort);
                if (SocketUtil.socket != null)
                {
                    resp = SocketUtil.GetRecvData(sSendData);
                    CommonTools.WriteLog("接收：" + resp);
                }
                else
                {
                    strLog = "通讯连接失败";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                if (resp.Length <= 0)
                {
                    strLog = "处理结果接收超时！";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                string md5 = CommonTools.MySubString(resp, 58, 122);
                if (!checkData.Equals(md5.ToUpper()))
                {
                    strLog = "返回密钥校验失败！";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                string enJson = CommonTools.MySubString(resp, 122, resp.Length);

                sin = new StringBuilder(enJson);
                key = new StringBuilder(termKey);
                sout = new StringBuilder(sin.Length + 1);
                decryptData(sin, key, sout);
                enJson = sout.ToString();
                enJson = Encrypt.HexStringToString(enJson, Encoding.Default).Replace("\0", "");//16进制 to utf8
                enJson = Encrypt.HexStringToString(enJson, Encoding.Default).Replace("\0", "");//16进制 to utf8
                CommonTools.WriteLog(enJson);
                JObject jsonObject = (JObject)JsonConvert.DeserializeObject(enJson);

                string resRspCode = jsonObject["rspCode"].ToString().Trim();
                string resRspMsg = jsonObject["rspMsg"].ToString().Trim();////交易返回码和描述
                if (resRspCode != null && resRspCode.Equals("00"))
                {
                    string respRefundAmount = jsonObject["refundAmount"].ToString();
                    string respSysNo = jsonObject["sysNo"].ToString();
                    string respRefundTime = jsonObject["backTime"].ToString();
                    string respSendDate = jsonObject["orderTime"].ToString();

                    // The update links the refund row to the original transaction through
                    // origSysNo. It passes the server's refund amount along with
                    // mainTrans.orderAmount and mainTrans.refundAmount.
                    if (!DBManage.UpdateRefund(sendRecvD, mainTrans.origSysNo, respSysNo, mainTrans.backOrderNo, resRspCode, resRspMsg, respRefundAmount, mainTrans.orderAmount, mainTrans.refundAmount))
                    {
                        strLog = "[ " + DBManage.GetPaymentType(mainTrans.paymentType) + " ] 退款结果保存失败，请重新获取状态";
                        CommonTools.WriteErrorLog(strLog);
                        gsMessage = strLog;
                        return false;
                    }

                    string refundAmount2 = string.Format("{0:C2}", Convert.ToDecimal(respRefundAmount) / 100);

                    strLog = " [ " + DBManage.GetPaymentType(mainTrans.paymentType) + " ] 退款成功 " +refundAmount2+" 元";
                    CommonTools.WriteLog(strLog);
                    gsMessage = strLog;
                    gsRetVal = string.Format("02,{0},{1},{2},{3},{4},{5},{6},{7},{8}", strUpdateDate.Replace("-", "").Replace(":", "").Replace(" ", ""), mainTrans.paymentType,
                                respSysNo, respRefundAmount, "0", "",mainTrans.backOrderNo,sendRecvD,GlobalValues.UserId);
                    return true;
                }
                else
                {
                    // On a decline the row is updated using mainTrans.sysNo as the original
                    // number, with a zero amount and an empty server number.
                    DBManage.UpdateRefund(sendRecvD, mainTrans.sysNo, "", mainTrans.backOrderNo, resRspCode, resRspMsg, "0", mainTrans.orderAmount, mainTrans.refundAmount);
                    strLog = " [ " + DBManage.GetPaymentType(mainTrans.paymentType) + " ] 退款失败[ " + resRspMsg + " （ " + resRspCode + " ）]";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
            }
            catch (Exception ex)
            {
                strLog = "[ " + DBManage.GetPaymentType(mainTrans.paymentType) + " ] 退款失败！[ " + ex.ToString() + " ]";
                CommonTools.WriteErrorLog(strLog);
                gsMessage = strLog;
                return false;
            }
        }

        /**
         * 退款 pos
         */

        public bool RefundPos(MainTrans mainTrans)
        {
            // Asks the POS component to refund the full order amount of a card-side transaction.
            // The POS type comes from transIdChild: 31 to 32, 11 to 12, 51 to 52; anything else is
            // rejected before any row is stored. The row from InsertRefundPos is updated with the
            // raw reply on success and on both failure paths.
            CommonTools.WriteLog("\r\n");
            string transId1="", dateTime, refromMerOrderNo;
            string respCode, respMsg;
            string transIdChild;
            string strLog = "";
            try
            {
                transId1 = "";
                transIdChild = mainTrans.transIdChild;
                dateTime = CommonTools.getDt("yyyyMMddHHmmss");
                refromMerOrderNo = CommonTools.getDt("yyyyMMddHHmmssfff");
                JObject Json = new JObject();
                // orderAmount is in hundredths and is sent as a two-decimal figure: "1234" becomes
                // "12.34". A non-numeric amount throws into the catch.
                Json["sAmt"] = (decimal.Parse(mainTrans.orderAmount) / 100).ToString("F2");
                Json["sOrgTraceNo"] = mainTrans.termSn;
                Json["sMerOrderNo"] = refromMerOrderNo;
                if ("31".Equals(transIdChild))
                {
                    transId1 = "32";
                }
                else if ("11".Equals(transIdChild))
                {
                    transId1 = "12";
                }
                else if ("51".Equals(transIdChild))
                {
                    transId1 = "52";
                    Json["sType"] = "00";
                    // Only child type 51 carries the extra fields: sType "00", sDt from characters
                    // 4 to 7 of backDate (MMdd when backDate starts with a four-digit year), and
                    // the reference number. A backDate shorter than 8 characters throws.
                    Json["sDt"] = mainTrans.backDate.Substring(4, 4);
                    Json["sRefNo"] = mainTrans.backOrderNo;
                }
                else
                {
                    strLog = "暂不支持的POS退款类型（子交易类型 "+transIdChild+" ）";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }

                string sJosnDate = Json.ToString(Formatting.None);
                StringBuilder sb = new StringBuilder(mainTrans.appNameId);
                StringBuilder sbType = new StringBuilder(transId1);
                StringBuilder sb1 = new StringBuilder(dateTime);
                StringBuilder sb2 = new StringBuilder(sJosnDate);

                string json = "";
                if (!DBManage.InsertRefundPos(mainTrans, refromMerOrderNo, dateTime, transId1))
                {
                    strLog = "POS退款记录保存失败";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                // The POS is called once, and its reply is parsed before the return code is
                // checked. A reply that is not JSON with resCode and resMsg therefore ends in the
                // catch whether or not the call succeeded.
                Int32 ir = PosTransAction.getInstance().MisPosRequest(sb.ToString(), sbType.ToString(), sb1.ToString(), sb2.ToString());
                json = PosTransAction.getInstance().getMessage();
                CommonTools.WriteLog(json);
                JObject jsonObject = (JObject)JsonConvert.DeserializeObject(json);
                respCode = jsonObject["resCode"].ToString().Trim();
                respMsg = jsonObject["resMsg"].ToString().Trim();
                if (ir == 0)
                {
                    if (respCode != null && respCode.Equals("00"))
                    {
                        if (!DBManage.UpdateRefundPos(refromMerOrderNo, mainTrans.sysNo, json, mainTrans.orderAmount, mainTrans.refundAmount))
                        {
                            strLog = "POS退款结果保存失败";
                            CommonTools.WriteErrorLog(strLog);
                            gsMessage = strLog;
                            return false;
                        }
                        // Any minus sign in amt is removed: "-12.34" becomes "12.34", which is
                        // shown as currency and returned in hundredths as "1234".
                        string realTradeAMT = jsonObject["amt"].ToString().Trim().Replace("-", "");
                        strLog = "POS退款成功 " + string.Format("{0:C2}", Convert.ToDecimal(realTradeAMT));
                        CommonTools.WriteLog(strLog);
                        gsMessage = strLog;
                        // Nine fields: 02, send time, empty payment type, POS reference number,
                        // amount in hundredths, 0, empty, original back order number, new merchant
                        // order number. Unlike the server refund record, there is no user id.
                        gsRetVal = string.Format("02,{0},{1},{2},{3},{4},{5},{6},{7}", dateTime, "",
                                jsonObject["refNo"].ToString().Trim(), (decimal.Parse(realTradeAMT)*100).ToString("F0"), "0", "",mainTrans.backOrderNo, refromMerOrderNo);

                        return true;
                    }
                    else
                    {
                        DBManage.UpdateRefundPos(refromMerOrderNo, mainTrans.sysNo, json, mainTrans.orderAmount, mainTrans.refundAmount);
                        strLog = "POS退款失败[ " + respMsg + " （ " + respCode + " ）]";
                        CommonTools.WriteErrorLog(strLog);
                        gsMessage = strLog;
                        return false;
                    }
                }
                else
                {
                    CommonTools.WriteErrorLog(json);
                    if (!DBManage.UpdateRefundPos(refromMerOrderNo, mainTrans.sysNo, json, mainTrans.orderAmount, mainTrans.refundAmount))
                    {
                        strLog = "更新POS退款记录失败";
                        CommonTools.WriteErrorLog(strLog);
                        gsMessage = strLog;
                        return false;
                    }
                    strLog = "POS退款失败 " + respMsg + "[ " + respCode + " ]";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
            }
            catch (Exception ex)
            {
                strLog = "POS退款失败 "+ex.ToString();
                CommonTools.WriteErrorLog(strLog);
                gsMessage = strLog;
                return false;
            }
        }

        /**
         * 正扫交易状态查询
         */
        public bool Query(MainTrans mainTrans)
        {
            // Asks the server for the current state of a stored transaction and copies the answer
            // into mainTrans, which the caller sees afterwards. Codes "00" and "02" take the found
            // path and are saved with UpdateQuery. Any other code is saved too and returned as the
            // first field of a nine-field record. backCoderesult keeps the transaction's state
            // from before this query and is passed to UpdateQuery with the new values.
            string reqStr = "";
            string merNo, termNo, termKey, bankFlag, checkData, checkdata1;
            string jsonStr;
            string strLog = "";

            Dictionary<string, string> paylist = new Dictionary<string, string>();
            CommonTools.WriteLog("\r\n");

            // Pre-filled with seven empty fields, so early failures return a blank record rather
            // than the previous call's result.
            gsRetVal = ",,,,,,";
            string backCoderesult = mainTrans.backCode;
            try
            {
                merNo = mainTrans.merNo;
                termNo = mainTrans.termNo;
                bankFlag = mainTrans.bankFlag;

                string backOrderNo = mainTrans.backOrderNo;

                termKey = DBManage.GetTermKey(mainTrans.merNo,mainTrans.termNo);
                if ("".Equals(termKey))
                {
                    strLog = "获取密钥失败！";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                string TemSn = DBManage.GetTemSn();
                // The query sends the transaction's original TermSn and TransDt, with the newly
                // taken serial in NewTermSn. Both serials are padded to six digits.
                string termSn = mainTrans.termSn;
                string strDt = mainTrans.sendDate;
                string strcpuSn = GlobalValues.SerialNo;
                
                string beforeEntryData = merNo.PadRight(30, ' ') + termNo.PadRight(20, ' ');

                StringBuilder sb1 = new StringBuilder(Encrypt.StringToHexString(CommonTools.AddZero(beforeEntryData, ' ', 16), Encoding.Default));
                StringBuilder key = new StringBuilder(termKey);
                StringBuilder sout = new StringBuilder(1024);
                encryptData(sb1, key, sout);
                checkdata1 = sout.ToString();
                checkData = checkdata1.Substring(0, 64).ToUpper();

                paylist.Add("TransType", "1100");
                paylist.Add("MerNo", mainTrans.merNo.PadRight(30, ' '));
                paylist.Add("TermNo", mainTrans.termNo.PadRight(20, ' '));
                paylist.Add("TermVer", GlobalValues.TermVer.PadRight(18, ' '));
                paylist.Add("ApiVer", GlobalValues.ApiVer);
                paylist.Add("CpuSn", strcpuSn);
                paylist.Add("Longitude", "0");
                paylist.Add("Latitude", "0");
                paylist.Add("BankFlag", bankFlag);
                paylist.Add("CheckData", checkData);
                paylist.Add("TermSn", termSn.PadLeft(6, '0'));
                paylist.Add("NewTermSn", TemSn.PadLeft(6, '0'));
                paylist.Add("TransDt", strDt);
                paylist.Add("OrderAmount", mainTrans.orderAmount);
                paylist.Add("QueryDetail", "01");
                // A null or empty order number is replaced by an all-zero SysNo. The order of the
                // two tests does not matter, because "".Equals(null) is false.
                if ("".Equals(mainTrans.orderNo) || mainTrans.orderNo==null)
                {
                    paylist.Add("SysNo","0000000000000000000000000");
                }
                else
                {
                    paylist.Add("SysNo", mainTrans.orderNo);
                }
                reqStr = paylist["TransType"] + paylist["MerNo"] + paylist["TermNo"] + paylist["BankFlag"] + paylist["TermVer"] + paylist["ApiVer"] + paylist["CheckData"];

                JObject detailObject = new JObject();

                detailObject["termSn"] = paylist["TermSn"];//  6
                detailObject["equipmentSn"] = paylist["CpuSn"];//  30
                detailObject["longitude"] = paylist["Longitude"];//  10
                detailObject["latitude"] = paylist["Latitude"];//  10  
                detailObject["sysNo"] = paylist["SysNo"];
                detailObject["queryDetail"] = paylist["QueryDetail"];
                detailObject["orderAmount"] = paylist["OrderAmount"];
                detailObject["orderTime"] = paylist["TransDt"];

                jsonStr = detailObject.ToString(Formatting.None);

                // The clear JSON is logged before it is encrypted.
                CommonTools.WriteLog(jsonStr);

                jsonStr = Encrypt.StringToHexString(jsonStr, Encoding.Default);
                jsonStr = CommonTools.AddZero(jsonStr, ' ', 16);

                StringBuilder sin = new StringBuilder(Encrypt.StringToHexString(jsonStr, Encoding.Default));
                key = new StringBuilder(termKey);
                StringBuilder sout1 = new StringBuilder(sin.Length + 1);
                encryptData(sin, key, sout1);
                string json1 = sout1.ToString();


                reqStr = (reqStr + json1).ToUpper();

                int iLen = reqStr.Length;
                string headData = iLen.ToString().PadLeft(4, '0');

                string sSendData = headData + reqStr;
                string sendRecvD = CommonTools.getDt("yyyyMMddHHmmssfff");
                // mainTrans.sysNo is overwritten with this query's stamp before the insert, so the
                // caller's object changes even when the query later fails.
                mainTrans.sysNo = sendRecvD;
                string strUpdateDate = sendRecvD.Substring(0, 4) + "-" + sendRecvD.Substring(4, 2) + "-" + sendRecvD.Substring(6, 2) + " " + sendRecvD.Substring(8, 2) + ":" + sendRecvD.Substring(10, 2) + ":" + sendRecvD.Substring(12, 2);

                if (!DBManage.InsertQuery(paylist, sendRecvD, strUpdateDate,mainTrans.origSysNo))
                {
                    strLog = "查询记录保存失败！";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                CommonTools.WriteLog("发送：" + sSendData);

                string resp;
                SocketUtil.socket = SocketUtil.CreateTcpConn(GlobalValues.SvrIp, GlobalValues.SvrPort);
                if (SocketUtil.socket != null)
                {
                    resp = SocketUtil.GetRecvData(sSendData);
                    CommonTools.WriteLog("接收：" + resp);
                }
                else
                {
                    strLog = "通讯连接失败";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                if (resp.Length <= 0)
                {
                    strLog = "处理结果接收超时！";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                string md5 = CommonTools.MySubString(resp, 58, 122);
                if (!checkData.Equals(md5.ToUpper()))
                {
                    strLog = "返回密钥校验失败！";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                string enJson = CommonTools.MySubString(resp, 122, resp.Length);

                sin = new StringBuilder(enJson);
                key = new StringBuilder(termKey);
                sout = new StringBuilder(sin.Length + 1);
                decryptData(sin, key, sout);
                enJson = sout.ToString();
                enJson = Encrypt.HexStringToString(enJson, Encoding.Default).Replace("\0", "");//16进制 to utf8
                enJson = Encrypt.HexStringToString(enJson, Encoding.Default).Replace("\0", "");//16进制 to utf8
                CommonTools.WriteLog(enJson);
                JObject jsonObject = (JObject)JsonConvert.DeserializeObject(enJson);

                string resRspCode = jsonObject["rspCode"].ToString().Trim();
                string resRspMsg = jsonObject["rspMsg"].ToString().Trim();////交易返回码和描述
                // Both 00 and 02 take the found path. A reply message equal to the literal
                // void-success text then remaps the code to 03 before saving.
                if (resRspCode != null && (resRspCode.Equals("00") || resRspCode.Equals("02")))
                {

                    string respPayAmount = jsonObject["payAmount"].ToString();
                    string respSysNo = jsonObject["sysNo"].ToString();
                    string respBorderNo = jsonObject["backOrderNo"].ToString();
                    string respPayType = jsonObject["paymentType"].ToString();
                    string respDctAmount = jsonObject["dctAmount"].ToString();
                    string respBackTime = jsonObject["backTime"].ToString();

                    // These assignments change the caller's mainTrans: orderNo receives the
                    // server's sysNo and feeAmt the discount amount.
                    mainTrans.backCode = resRspCode;
                    mainTrans.backMsg = resRspMsg;
                    mainTrans.payAmount = respPayAmount;
                    mainTrans.orderNo = respSysNo;
                    mainTrans.backOrderNo = respBorderNo;
                    mainTrans.paymentType = respPayType;
                    mainTrans.feeAmt = respDctAmount;
                    mainTrans.backDate = respBackTime;
                    if("撤销成功".Equals(mainTrans.backMsg))
                    {
                        mainTrans.backCode = "03";
                    }

                    if (!DBManage.UpdateQuery(mainTrans,backCoderesult))
                    {
                        strLog = "[ " + DBManage.GetPaymentType(respPayType) + " ]查询结果保存失败！请重新获取状态。";
                        CommonTools.WriteErrorLog(strLog);
                        gsMessage = strLog;
                        return false;
                    }

                    // The message follows the possibly remapped code and shows paid plus discount
                    // in hundredths, so 990 and 10 display as 10.00.
                    if("00".Equals(mainTrans.backCode))
                    {
                        strLog = " [ " + DBManage.GetPaymentType(respPayType) + " ] 收款成功 " + string.Format("{0:C2}", (Convert.ToDecimal(respPayAmount) + Convert.ToDecimal(respDctAmount)) / 100) + " 元";
                    }
                    else if("02".Equals(mainTrans.backCode))
                    {
                        strLog = " [ " + DBManage.GetPaymentType(respPayType) + " ] 退款成功 " + string.Format("{0:C2}", (Convert.ToDecimal(respPayAmount) + Convert.ToDecimal(respDctAmount)) / 100) + " 元";
                    }
                    else if ("03".Equals(mainTrans.backCode))
                    {
                        strLog = " [ " + DBManage.GetPaymentType(respPayType) + " ] 撤销成功 " + string.Format("{0:C2}", (Convert.ToDecimal(respPayAmount) + Convert.ToDecimal(respDctAmount)) / 100) + " 元";
                    }
                    else
                    {
                        strLog = "[ " + DBManage.GetPaymentType(respPayType) + " ] 查询成功 ["+DBManage.GetStatusDes(mainTrans.backCode)+"]";
                    }
                    CommonTools.WriteLog(strLog);
                    gsMessage = strLog;
                    string tempnO = "";
                    // transId "1" puts the back order number in the fourth field; any other value
                    // puts the server sysNo there.
                    if ("1".Equals(mainTrans.transId))
                        tempnO = respBorderNo;
                    else
                        tempnO = respSysNo;
                    // Ten fields: code, original send date, payment type, chosen number, paid plus
                    // discount in hundredths, print count, empty, original back order number,
                    // original system number, user id. The amount is decimal text, so 990 plus 10
                    // gives "1000".
                    gsRetVal = string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}", 
                        mainTrans.backCode,mainTrans.sendDate,mainTrans.paymentType,tempnO,
                        (Convert.ToDecimal(respPayAmount) + Convert.ToDecimal(respDctAmount)).ToString().Replace("¥",""),mainTrans.printTimes,"",
                        backOrderNo,mainTrans.origSysNo,mainTrans.userId);//状态，交易时间,交易类型,订单号，交易金额，打印次数,参考号，backOrderNo
                    return true;
                }
                else
                {
                    // The failure path saves the returned code and message, then returns nine
                    // fields: code, six empty fields, back order number and original system
                    // number.
                    mainTrans.backCode = resRspCode;
                    mainTrans.backMsg = resRspMsg;
                    DBManage.UpdateQuery(mainTrans,backCoderesult);
                    strLog = DBManage.GetStatusDes(resRspCode);
                    CommonTools.WriteErrorLog("" + strLog);
                    gsMessage = strLog;
                    gsRetVal = string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}", mainTrans.backCode,"","","","","","",backOrderNo, mainTrans.origSysNo);
                    return false;
                }

            }
            catch (Exception ex)
            {
                strLog = "查询失败！[ " + ex.ToString() + " ]";
                CommonTools.WriteErrorLog(strLog);
                gsMessage = strLog;
                return false;
            }
        }

        /// <summary>
        /// Queries the POS component with type "03" for a card-side transaction, by trace number
        /// or, when that is empty, by sysNo. A row is stored before the call and updated with the
        /// raw reply afterwards, together with the transaction's previous backCode. Success needs
        /// return code 0 and resCode "00" and leaves gsRetVal empty; failures leave it unchanged.
        /// </summary>
        public bool QueryPos(MainTrans mainTrans)
        {
            string transId1 = "",dateTime, refromMerOrderNo;
            string respCode, respMsg;
            Int32 ir = -1;
            string strLog = "";
            CommonTools.WriteLog("\r\n");
            string result = mainTrans.backCode;
            try
            {
                transId1 = "03";
                dateTime = CommonTools.getDt("yyyyMMddHHmmss");
                refromMerOrderNo = CommonTools.getDt("yyyyMMddHHmmssfff");
                JObject Json = new JObject();
                Json["sOrgTraceNo"] = mainTrans.termSn;
                // sOrgTraceNo is sent even when null or empty, and sMerOrderNo is added only in
                // that case.
                if (mainTrans.termSn == null || "".Equals(mainTrans.termSn))
                {
                    Json["sMerOrderNo"] = mainTrans.sysNo;
                }
      
                string sJosnDate = Json.ToString(Formatting.None);
                StringBuilder sb = new StringBuilder(mainTrans.appNameId);
                StringBuilder sbType = new StringBuilder(transId1);
                StringBuilder sb1 = new StringBuilder(dateTime);
                StringBuilder sb2 = new StringBuilder(sJosnDate);

                string json = "";
                if (!DBManage.InsertQueryPos(mainTrans, dateTime, transId1, refromMerOrderNo))
                {
                    strLog = "POS查询记录保存失败";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }

                ir = PosTransAction.getInstance().MisPosRequest(sb.ToString(), sbType.ToString(), sb1.ToString(), sb2.ToString());
                json = PosTransAction.getInstance().getMessage();
                
                CommonTools.WriteLog(json);
                JObject jsonObject = (JObject)JsonConvert.DeserializeObject(json);
                respCode = jsonObject["resCode"].ToString().Trim();
                respMsg = jsonObject["resMsg"].ToString().Trim();
                if (ir == 0)
                {
                    if (respCode != null && respCode.Equals("00"))
                    {
                        if (!DBManage.UpdateQueryPos(mainTrans, refromMerOrderNo, json, result))
                        {
                            strLog = "POS查询结果保存失败";
                            CommonTools.WriteErrorLog(strLog);
                            gsMessage = strLog;
                            return false;
                        }
                        // amt is shown as given, with no sign removal or division.
                        string realTradeAMT = jsonObject["amt"].ToString().Trim();
                        strLog = "POS查询成功 " + string.Format("{0:C2}", Convert.ToDecimal(realTradeAMT));
                        CommonTools.WriteLog(strLog);
                        gsMessage = strLog;
                        gsRetVal = "";
                        return true;
                    }
                    else
                    {
                        DBManage.UpdateQueryPos(mainTrans, refromMerOrderNo, json, result);
                        strLog = "POS查询失败[ " + respMsg + " （ " + respCode + " ）]";
                        CommonTools.WriteErrorLog(strLog);
                        gsMessage = strLog;
                        return false;
                    }
                }
                else
                {
                    CommonTools.WriteErrorLog(json);
                    if (!DBManage.UpdateQueryPos(mainTrans, refromMerOrderNo, json, result))
                    {
                        strLog = "更新POS查询记录失败";
                        CommonTools.WriteErrorLog(strLog);
                        gsMessage = strLog;
                        return false;
                    }
                    strLog = "POS查询失败 " + respMsg + "[ " + respCode + " ]";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
            }
            catch (Exception ex)
            {
                strLog = "POS查询失败 " + ex.ToString();
                CommonTools.WriteErrorLog(strLog);
                gsMessage = strLog;
                return false;
            }
        }

        /// <summary>
        /// Delegates the shift summary to DBManage.ShiftWork and stores its text as the result; any
        /// non-empty text counts as success. A null result makes Length throw, which the catch
        /// reports as a failure.
        /// </summary>
        public bool ShiftWork()
        {
            try
            {
                this.gsRetVal = DBManage.ShiftWork();
                if (this.gsRetVal.Length > 0)
                {
                    this.gsMessage = "交接班统计成功";
                    CommonTools.WriteErrorLog(this.gsMessage);
                    return true;
                }
                else
                {
                    this.gsMessage = "交接班统计失败";
                    CommonTools.WriteErrorLog(this.gsMessage);
                    return false;
                }
            }
            catch (Exception ex)
            {
                this.gsMessage = "交接班统计失败[ "+ex.ToString()+" ]";
                CommonTools.WriteErrorLog(this.gsMessage);
                return false;
            }
        }

        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="mainTrans"></param>
        /// <returns></returns>
        public bool Void(MainTrans mainTrans)
        {
            // Voids a stored server transaction with type "1400". The request is built like the
            // full refund, including RefundAmount set to the order amount, and is stored with
            // InsertVoid and updated with UpdateVoid. Success returns a ten-field record starting
            // "03"; failures set gsMessage only.
            string reqStr = "";
            string merNo, termNo, termKey, checkData, checkdata1;
            string sendDate;
            string jsonStr;
            string strLog = "";

            Dictionary<string, string> paylist = new Dictionary<string, string>();
            CommonTools.WriteLog("\r\n");
            try
            {
                merNo = mainTrans.merNo;
                termNo = mainTrans.termNo;

                termKey = DBManage.GetTermKey(mainTrans.merNo, mainTrans.termNo);
                if ("".Equals(termKey))
                {
                    strLog = "获取密钥失败！";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                string TemSn = DBManage.GetTemSn();
                sendDate = CommonTools.getDt("yyyyMMddHHmmss");

                string strcpuSn = GlobalValues.SerialNo;
                string beforeEntryData = merNo.PadRight(30, ' ') + termNo.PadRight(20, ' ');

                StringBuilder sb1 = new StringBuilder(Encrypt.StringToHexString(CommonTools.AddZero(beforeEntryData, ' ', 16), Encoding.Default));
                StringBuilder key = new StringBuilder(termKey);
                StringBuilder sout = new StringBuilder(1024);
                encryptData(sb1, key, sout);
                checkdata1 = sout.ToString();
                checkData = checkdata1.Substring(0, 64).ToUpper();

                paylist.Add("TransType", "1400");
                paylist.Add("MerNo", mainTrans.merNo.PadRight(30, ' '));
                paylist.Add("TermNo", mainTrans.termNo.PadRight(20, ' '));
                paylist.Add("BankFlag", mainTrans.bankFlag);
                paylist.Add("TermVer", GlobalValues.TermVer.PadRight(18, ' '));
                paylist.Add("ApiVer", GlobalValues.ApiVer);
                paylist.Add("CpuSn", strcpuSn);
                paylist.Add("Longitude", "0");
                paylist.Add("Latitude", "0");
                paylist.Add("RefundAmount", mainTrans.orderAmount);
                paylist.Add("BackOrderNo", mainTrans.backOrderNo);
                paylist.Add("CheckData", checkData);
                paylist.Add("TermSn", TemSn.PadLeft(6, '0'));
                paylist.Add("TransDt", sendDate);
                paylist.Add("CurrencyCode", "156");
                paylist.Add("AccountNo", mainTrans.accountNo);
                paylist.Add("OrderAmount", mainTrans.orderAmount);
                paylist.Add("PaymentType", mainTrans.paymentType);
                reqStr = paylist["TransType"] + paylist["MerNo"] + paylist["TermNo"] + paylist["BankFlag"] + paylist["TermVer"] + paylist["ApiVer"] + paylist["CheckData"];

                JObject detailObject = new JObject();

                detailObject["termSn"] = paylist["TermSn"];//  6
                detailObject["equipmentSn"] = paylist["CpuSn"];//  30
                detailObject["longitude"] = paylist["Longitude"];//  10
                detailObject["latitude"] = paylist["Latitude"];//  20  
                detailObject["backOrderNo"] = paylist["BackOrderNo"];
                detailObject["refundAmount"] = paylist["RefundAmount"];
                detailObject["orderTime"] = paylist["TransDt"];
                detailObject["currencyCode"] = paylist["CurrencyCode"];

                jsonStr = detailObject.ToString(Formatting.None);
                jsonStr = Encrypt.StringToHexString(jsonStr, Encoding.Default);
                jsonStr = CommonTools.AddZero(jsonStr, ' ', 16);

                StringBuilder sin = new StringBuilder(Encrypt.StringToHexString(jsonStr, Encoding.Default));
                key = new StringBuilder(termKey);
                StringBuilder sout1 = new StringBuilder(sin.Length + 1);
                encryptData(sin, key, sout1);
                string json1 = sout1.ToString();

                reqStr = (reqStr + json1).ToUpper();

                int iLen = reqStr.Length;
                string headData = iLen.ToString().PadLeft(4, '0');

                string sSendData = headData + reqStr;
                string sendRecvD = CommonTools.getDt("yyyyMMddHHmmssfff");
                string strUpdateDate = sendDate.Substring(0, 4) + "-" + sendDate.Substring(4, 2) + "-" + sendDate.Substring(6, 2) + " " + sendDate.Substring(8, 2) + ":" + sendDate.Substring(10, 2) + ":" + sendDate.Substring(12, 2);
                if (!DBManage.InsertVoid(paylist, sendRecvD, strUpdateDate, mainTrans.origSysNo))
                {
                    strLog = "撤销订单保存失败！";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                CommonTools.WriteLog("发送：" + sSendData);

                string resp;
                SocketUtil.socket = SocketUtil.CreateTcpConn(GlobalValues.SvrIp, GlobalValues.SvrPort);
                if (SocketUtil.socket != null)
                {
                    resp = SocketUtil.GetRecvData(sSendData);
                    CommonTools.WriteLog("接收：" + resp);
                }
                else
                {
                    strLog = "通讯连接失败";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                if (resp.Length <= 0)
                {
                    strLog = "处理结果接收超时！";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                string md5 = CommonTools.MySubString(resp, 58, 122);
                if (!checkData.Equals(md5.ToUpper()))
                {
                    strLog = "返回密钥校验失败！";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                string enJson = CommonTools.MySubString(resp, 122, resp.Length);

                sin = new StringBuilder(enJson);
                key = new StringBuilder(termKey);
                sout = new StringBuilder(sin.Length + 1);
                decryptData(sin, key, sout);
                enJson = sout.ToString();
                enJson = Encrypt.HexStringToString(enJson, Encoding.Default).Replace("\0", "");//16进制 to utf8
                enJson = Encrypt.HexStringToString(enJson, Encoding.Default).Replace("\0", "");//16进制 to utf8
                CommonTools.WriteLog(enJson);
                JObject jsonObject = (JObject)JsonConvert.DeserializeObject(enJson);

                string resRspCode = jsonObject["rspCode"].ToString().Trim();
                string resRspMsg = jsonObject["rspMsg"].ToString().Trim();////交易返回码和描述
                if (resRspCode != null && resRspCode.Equals("00"))
                {
                    string respRefundAmount = jsonObject["refundAmount"].ToString();
                    string respSysNo = jsonObject["sysNo"].ToString();
                    string respRefundTime = jsonObject["backTime"].ToString();
                    string respSendDate = jsonObject["orderTime"].ToString();

                    if (!DBManage.UpdateVoid(sendRecvD, mainTrans.origSysNo, respSysNo, mainTrans.backOrderNo, resRspCode, resRspMsg, respRefundAmount, mainTrans.orderAmount, mainTrans.refundAmount))
                    {
                        strLog = "[ " + DBManage.GetPaymentType(mainTrans.paymentType) + " ] 撤销结果保存失败，请重新获取状态";
                        CommonTools.WriteErrorLog(strLog);
                        gsMessage = strLog;
                        return false;
                    }

                    string refundAmount2 = string.Format("{0:C2}", Convert.ToDecimal(respRefundAmount) / 100);

                    strLog = " [ " + DBManage.GetPaymentType(mainTrans.paymentType) + " ] 撤销成功 " + refundAmount2 + " 元";
                    CommonTools.WriteLog(strLog);
                    gsMessage = strLog;
                    // Same layout as the refund record, with 03 as the code.
                    gsRetVal = string.Format("03,{0},{1},{2},{3},{4},{5},{6},{7},{8}", strUpdateDate.Replace("-", "").Replace(":", "").Replace(" ", ""), mainTrans.paymentType,
                                respSysNo, respRefundAmount, "0", "", mainTrans.backOrderNo, sendRecvD, GlobalValues.UserId);
                    return true;
                }
                else
                {
                    DBManage.UpdateVoid(sendRecvD, mainTrans.sysNo, "", mainTrans.backOrderNo, resRspCode, resRspMsg, "0", mainTrans.orderAmount, mainTrans.refundAmount);
                    strLog = " [ " + DBManage.GetPaymentType(mainTrans.paymentType) + " ] 退款失败[ " + resRspMsg + " （ " + resRspCode + " ）]";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
            }
            catch (Exception ex)
            {
                strLog = "[ " + DBManage.GetPaymentType(mainTrans.paymentType) + " ] 退款失败！[ " + ex.ToString() + " ]";
                CommonTools.WriteErrorLog(strLog);
                gsMessage = strLog;
                return false;
            }
        }


        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="mainTrans"></param>
        /// <returns></returns>
        public bool VoidPos(MainTrans mainTrans)
        {
            // Voids a card-side transaction through the POS component, with the same type mapping,
            // request fields and row handling as the full POS refund but using InsertVoidPos and
            // UpdateVoidPos. The void update takes no amounts. Success returns a nine-field record
            // starting "03".
            CommonTools.WriteLog("\r\n");
            string transId1 = "", dateTime, refromMerOrderNo;
            string respCode, respMsg;
            string transIdChild;
            string strLog = "";
            try
            {
                transId1 = "";
                transIdChild = mainTrans.transIdChild;
                dateTime = CommonTools.getDt("yyyyMMddHHmmss");
                refromMerOrderNo = CommonTools.getDt("yyyyMMddHHmmssfff");
                JObject Json = new JObject();
                Json["sAmt"] = (decimal.Parse(mainTrans.orderAmount) / 100).ToString("F2");
                Json["sOrgTraceNo"] = mainTrans.termSn;
                Json["sMerOrderNo"] = refromMerOrderNo;
                // Child types 31, 11 and 51 map to 32, 12 and 52, the same POS types the full POS
                // refund uses.
                if ("31".Equals(transIdChild))
                {
                    transId1 = "32";
                }
                else if ("11".Equals(transIdChild))
                {
                    transId1 = "12";
                }
                else if ("51".Equals(transIdChild))
                {
                    transId1 = "52";
                    Json["sType"] = "00";
                    Json["sDt"] = mainTrans.backDate.Substring(4, 4);
                    Json["sRefNo"] = mainTrans.backOrderNo;
                }
                else
                {
                    strLog = "暂不支持的POS退款类型（子交易类型 " + transIdChild + " ）";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }

                string sJosnDate = Json.ToString(Formatting.None);
                StringBuilder sb = new StringBuilder(mainTrans.appNameId);
                StringBuilder sbType = new StringBuilder(transId1);
                StringBuilder sb1 = new StringBuilder(dateTime);
                StringBuilder sb2 = new StringBuilder(sJosnDate);

                string json = "";
                if (!DBManage.InsertVoidPos(mainTrans, refromMerOrderNo, dateTime, transId1))
                {
                    strLog = "POS撤销记录保存失败";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                Int32 ir = PosTransAction.getInstance().MisPosRequest(sb.ToString(), sbType.ToString(), sb1.ToString(), sb2.ToString());
                json = PosTransAction.getInstance().getMessage();
                CommonTools.WriteLog(json);
                JObject jsonObject = (JObject)JsonConvert.DeserializeObject(json);
                respCode = jsonObject["resCode"].ToString().Trim();
                respMsg = jsonObject["resMsg"].ToString().Trim();
                if (ir == 0)
                {
                    if (respCode != null && respCode.Equals("00"))
                    {
                        if (!DBManage.UpdateVoidPos(refromMerOrderNo, mainTrans.sysNo, json))
                        {
                            strLog = "POS撤销结果保存失败";
                            CommonTools.WriteErrorLog(strLog);
                            gsMessage = strLog;
                            return false;
                        }
                        string realTradeAMT = jsonObject["amt"].ToString().Trim().Replace("-", "");
                        strLog = "POS撤销成功 " + string.Format("{0:C2}", Convert.ToDecimal(realTradeAMT));
                        CommonTools.WriteLog(strLog);
                        gsMessage = strLog;
                        gsRetVal = string.Format("03,{0},{1},{2},{3},{4},{5},{6},{7}", dateTime, "",
                                jsonObject["refNo"].ToString().Trim(), (decimal.Parse(realTradeAMT) * 100).ToString("F0"), "0", "", mainTrans.backOrderNo, refromMerOrderNo);

                        return true;
                    }
                    else
                    {
                        DBManage.UpdateVoidPos(refromMerOrderNo, mainTrans.sysNo, json);
                        strLog = "POS撤销失败[ " + respMsg + " （ " + respCode + " ）]";
                        CommonTools.WriteErrorLog(strLog);
                        gsMessage = strLog;
                        return false;
                    }
                }
                else
                {
                    CommonTools.WriteErrorLog(json);
                    if (!DBManage.UpdateVoidPos(refromMerOrderNo, mainTrans.sysNo, json))
                    {
                        strLog = "更新POS撤销记录失败";
                        CommonTools.WriteErrorLog(strLog);
                        gsMessage = strLog;
                        return false;
                    }
                    strLog = "POS撤销失败 " + respMsg + "[ " + respCode + " ]";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
            }
            catch (Exception ex)
            {
                strLog = "POS撤销失败 " + ex.ToString();
                CommonTools.WriteErrorLog(strLog);
                gsMessage = strLog;
                return false;
            }
        }
        #region POS结算
        /// <summary>
        /// 结算pos
        /// </summary>
        /// <param name="sAppNameId"></param>
        /// <returns></returns>
        public bool SettlementPos(string sAppNameId)
        {
            // Asks the POS component to settle, with type "62" and a zero amount; nothing is
            // written to the database. Success needs return code 0 and resCode "00" and leaves
            // gsMessage and gsRetVal as they were.
            string transId1 = "62";
            CommonTools.WriteLog("\r\n");
            string dateTime;
            string respCode, respMsg;
            string strLog = "";
            try
            {
                transId1 = "62";
                dateTime = CommonTools.getDt("yyyyMMddHHmmss");
                JObject Json = new JObject();
                Json["sAmt"] = "0.00";

                StringBuilder sb = new StringBuilder(sAppNameId);
                StringBuilder sbType = new StringBuilder(transId1);
                StringBuilder sb1 = new StringBuilder(dateTime);
                // Json.ToString() without arguments gives indented JSON, unlike the compact form
                // the other POS calls send.
                StringBuilder sb2 = new StringBuilder(Json.ToString());
                string json = "";
                Int32 ir = PosTransAction.getInstance().MisPosRequest(sb.ToString(), sbType.ToString(), sb1.ToString(), sb2.ToString());
                json = PosTransAction.getInstance().getMessage();
                CommonTools.WriteLog(json);
                JObject jsonObject = (JObject)JsonConvert.DeserializeObject(json);
                respCode = jsonObject["resCode"].ToString().Trim();
                respMsg = jsonObject["resMsg"].ToString().Trim();
                CommonTools.WriteLog(  jsonObject.ToString());
                // The failure text combines the POS message and code, whichever of the two checks
                // failed.
                if (ir != 0 || !"00".Equals(respCode))
                {
                    strLog = "POS结算失败 " + respMsg + "[ " + respCode + " ]";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                strLog = "POS结算失败： "+ex.ToString();
                CommonTools.WriteErrorLog(strLog);
                gsMessage = strLog;
                return false;
            }
        }
        #endregion
        #region 部分退款
        /// <summary>
        /// 部分退款
        /// </summary>
        /// <param name="mainTrans"></param>
        /// <param name="sAmt"></param>
        /// <returns></returns>
        public bool Refund(MainTrans mainTrans,string sAmt)
        {
            // Refunds sAmt of a stored server transaction. It differs from the full refund only in
            // sending sAmt as RefundAmount, unconverted, in the form the caller passes it.
            string reqStr = "";
            string merNo, termNo, termKey, checkData, checkdata1;
            string sendDate;
            string jsonStr;
            string strLog = "";

            Dictionary<string, string> paylist = new Dictionary<string, string>();
            CommonTools.WriteLog("\r\n");
            try
            {
                merNo = mainTrans.merNo;
                termNo = mainTrans.termNo;

                termKey = DBManage.GetTermKey(mainTrans.merNo, mainTrans.termNo);
                if ("".Equals(termKey))
                {
                    strLog = "获取密钥失败！";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                string TemSn = DBManage.GetTemSn();
                sendDate = CommonTools.getDt("yyyyMMddHHmmss");

                string strcpuSn = GlobalValues.SerialNo;
                string beforeEntryData = merNo.PadRight(30, ' ') + termNo.PadRight(20, ' ');

                StringBuilder sb1 = new StringBuilder(Encrypt.StringToHexString(CommonTools.AddZero(beforeEntryData, ' ', 16), Encoding.Default));
                StringBuilder key = new StringBuilder(termKey);
                StringBuilder sout = new StringBuilder(1024);
                encryptData(sb1, key, sout);
                checkdata1 = sout.ToString();
                checkData = checkdata1.Substring(0, 64).ToUpper();

                paylist.Add("TransType", "1300");
                paylist.Add("MerNo", mainTrans.merNo.PadRight(30, ' '));
                paylist.Add("TermNo", mainTrans.termNo.PadRight(20, ' '));
                paylist.Add("BankFlag", mainTrans.bankFlag);
                paylist.Add("TermVer", GlobalValues.TermVer.PadRight(18, ' '));
                paylist.Add("ApiVer", GlobalValues.ApiVer);
                paylist.Add("CpuSn", strcpuSn);
                paylist.Add("Longitude", "0");
                paylist.Add("Latitude", "0");
                // This is the only field that differs from the full refund; OrderAmount still
                // carries the full original amount.
                paylist.Add("RefundAmount", sAmt);
                paylist.Add("BackOrderNo", mainTrans.backOrderNo);
                paylist.Add("CheckData", checkData);
                paylist.Add("TermSn", TemSn.PadLeft(6, '0'));
                paylist.Add("TransDt", sendDate);
                paylist.Add("CurrencyCode", "156");
                paylist.Add("AccountNo", mainTrans.accountNo);
                paylist.Add("OrderAmount", mainTrans.orderAmount);
                paylist.Add("PaymentType", mainTrans.paymentType);
                reqStr = paylist["TransType"] + paylist["MerNo"] + paylist["TermNo"] + paylist["BankFlag"] + paylist["TermVer"] + paylist["ApiVer"] + paylist["CheckData"];

                JObject detailObject = new JObject();

                detailObject["termSn"] = paylist["TermSn"];//  6
                detailObject["equipmentSn"] = paylist["CpuSn"];//  30
                detailObject["longitude"] = paylist["Longitude"];//  10
                detailObject["latitude"] = paylist["Latitude"];//  10  
                detailObject["backOrderNo"] = paylist["BackOrderNo"];
                detailObject["refundAmount"] = paylist["RefundAmount"];
                detailObject["orderTime"] = paylist["TransDt"];
                detailObject["currencyCode"] = paylist["CurrencyCode"];

                jsonStr = detailObject.ToString(Formatting.None);
                jsonStr = Encrypt.StringToHexString(jsonStr, Encoding.Default);
                jsonStr = CommonTools.AddZero(jsonStr, ' ', 16);

                StringBuilder sin = new StringBuilder(Encrypt.StringToHexString(jsonStr, Encoding.Default));
                key = new StringBuilder(termKey);
                StringBuilder sout1 = new StringBuilder(sin.Length + 1);
                encryptData(sin, key, sout1);
                string json1 = sout1.ToString();

                reqStr = (reqStr + json1).ToUpper();

                int iLen = reqStr.Length;
                string headData = iLen.ToString().PadLeft(4, '0');

                string sSendData = headData + reqStr;
                string sendRecvD = CommonTools.getDt("yyyyMMddHHmmssfff");
                string strUpdateDate = sendDate.Substring(0, 4) + "-" + sendDate.Substring(4, 2) + "-" + sendDate.Substring(6, 2) + " " + sendDate.Substring(8, 2) + ":" + sendDate.Substring(10, 2) + ":" + sendDate.Substring(12, 2);
                if (!DBManage.InsertRefund(paylist, sendRecvD, strUpdateDate, mainTrans.origSysNo))
                {
                    strLog = "退款订单保存失败！";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                CommonTools.WriteLog("发送：" + sSendData);

                string resp;
                SocketUtil.socket = SocketUtil.CreateTcpConn(GlobalValues.SvrIp, GlobalValues.SvrPort);
                if (SocketUtil.socket != null)
                {
                    resp = SocketUtil.GetRecvData(sSendData);
                    CommonTools.WriteLog("接收：" + resp);
                }
                else
                {
                    strLog = "通讯连接失败";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                if (resp.Length <= 0)
                {
                    strLog = "处理结果接收超时！";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                string md5 = CommonTools.MySubString(resp, 58, 122);
                if (!checkData.Equals(md5.ToUpper()))
                {
                    strLog = "返回密钥校验失败！";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                string enJson = CommonTools.MySubString(resp, 122, resp.Length);

                sin = new StringBuilder(enJson);
                key = new StringBuilder(termKey);
                sout = new StringBuilder(sin.Length + 1);
                decryptData(sin, key, sout);
                enJson = sout.ToString();
                enJson = Encrypt.HexStringToString(enJson, Encoding.Default).Replace("\0", "");//16进制 to utf8
                enJson = Encrypt.HexStringToString(enJson, Encoding.Default).Replace("\0", "");//16进制 to utf8
                CommonTools.WriteLog(enJson);
                JObject jsonObject = (JObject)JsonConvert.DeserializeObject(enJson);

                string resRspCode = jsonObject["rspCode"].ToString().Trim();
                string resRspMsg = jsonObject["rspMsg"].ToString().Trim();////交易返回码和描述
                if (resRspCode != null && resRspCode.Equals("00"))
                {
                    string respRefundAmount = jsonObject["refundAmount"].ToString();
                    string respSysNo = jsonObject["sysNo"].ToString();
                    string respRefundTime = jsonObject["backTime"].ToString();
                    string respSendDate = jsonObject["orderTime"].ToString();

                    // The database update still receives the full order amount and
                    // mainTrans.refundAmount, with the server's refundAmount as the refunded
                    // value.
                    if (!DBManage.UpdateRefund(sendRecvD, mainTrans.origSysNo, respSysNo, mainTrans.backOrderNo, resRspCode, resRspMsg, respRefundAmount, mainTrans.orderAmount, mainTrans.refundAmount))
                    {
                        strLog = "[ " + DBManage.GetPaymentType(mainTrans.paymentType) + " ] 退款结果保存失败，请重新获取状态";
                        CommonTools.WriteErrorLog(strLog);
                        gsMessage = strLog;
                        return false;
                    }

                    string refundAmount2 = string.Format("{0:C2}", Convert.ToDecimal(respRefundAmount) / 100);

                    strLog = " [ " + DBManage.GetPaymentType(mainTrans.paymentType) + " ] 退款成功 " + refundAmount2 + " 元";
                    CommonTools.WriteLog(strLog);
                    gsMessage = strLog;
                    gsRetVal = string.Format("02,{0},{1},{2},{3},{4},{5},{6},{7},{8}", strUpdateDate.Replace("-", "").Replace(":", "").Replace(" ", ""), mainTrans.paymentType,
                                respSysNo, respRefundAmount, "0", "", mainTrans.backOrderNo, sendRecvD, GlobalValues.UserId);
                    return true;
                }
                else
                {
                    DBManage.UpdateRefund(sendRecvD, mainTrans.sysNo, "", mainTrans.backOrderNo, resRspCode, resRspMsg, "0", mainTrans.orderAmount, mainTrans.refundAmount);
                    strLog = " [ " + DBManage.GetPaymentType(mainTrans.paymentType) + " ] 退款失败[ " + resRspMsg + " （ " + resRspCode + " ）]";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
            }
            catch (Exception ex)
            {
                strLog = "[ " + DBManage.GetPaymentType(mainTrans.paymentType) + " ] 退款失败！[ " + ex.ToString() + " ]";
                CommonTools.WriteErrorLog(strLog);
                gsMessage = strLog;
                return false;
            }
        }
        /// <summary>
        /// pos部分退款
        /// </summary>
        /// <param name="mainTrans"></param>
        /// <param name="sAmt"></param>
        /// <returns></returns>
        public bool RefundPos(MainTrans mainTrans,string sAmt)
        {
            // Partially refunds a card-side transaction through the POS component. Types map 31 to
            // 34, 11 to 14 and 51 to 54, and every type carries the reference number and sDt taken
            // from backDate. Payment type "08" sets sType to "04", replacing the "00" set for 51.
            CommonTools.WriteLog("\r\n");
            string transId1 = "", dateTime, refromMerOrderNo;
            string respCode, respMsg;
            string transIdChild;
            string strLog = "";
            try
            {
                transId1 = "";
                transIdChild = mainTrans.transIdChild;
                dateTime = CommonTools.getDt("yyyyMMddHHmmss");
                refromMerOrderNo = CommonTools.getDt("yyyyMMddHHmmssfff");
                JObject Json = new JObject();
                // sAmt is in hundredths: "500" is sent as "5.00".
                Json["sAmt"] = (decimal.Parse(sAmt) / 100).ToString("F2");
                Json["sOrgTraceNo"] = mainTrans.termSn;
                Json["sMerOrderNo"] = refromMerOrderNo;
                Json["sRefNo"] = mainTrans.backOrderNo;
                // backDate is sliced before the type check, so a backDate shorter than 8
                // characters fails in the catch even for an unsupported type.
                string orderTime = mainTrans.backDate.Substring(4, 4);
                Json["sDt"] = orderTime;

                if ("31".Equals(transIdChild))
                {
                    transId1 = "34";
                }
                else if ("11".Equals(transIdChild))
                {
                    transId1 = "14";
                }
                else if ("51".Equals(transIdChild))
                {
                    transId1 = "54";
                    Json["sType"] = "00";
                    Json["sDt"] = mainTrans.backDate.Substring(4, 4);
                    Json["sRefNo"] = mainTrans.backOrderNo;
                }
                else
                {
                    strLog = "暂不支持的POS退款类型（子交易类型 " + transIdChild + " ）";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                // This override runs after the type mapping, so it applies to every supported
                // child type.
                if("08".Equals(mainTrans.paymentType))
                {
                    Json["sType"] = "04";
                }

                string sJosnDate = Json.ToString(Formatting.None);
                StringBuilder sb = new StringBuilder(mainTrans.appNameId);
                StringBuilder sbType = new StringBuilder(transId1);
                StringBuilder sb1 = new StringBuilder(dateTime);
                StringBuilder sb2 = new StringBuilder(sJosnDate);

                string json = "";
                if (!DBManage.InsertRefundPos(mainTrans, refromMerOrderNo, dateTime, transId1))
                {
                    strLog = "POS退款记录保存失败";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
                Int32 ir = PosTransAction.getInstance().MisPosRequest(sb.ToString(), sbType.ToString(), sb1.ToString(), sb2.ToString());
                json = PosTransAction.getInstance().getMessage();
                CommonTools.WriteLog(json);
                JObject jsonObject = (JObject)JsonConvert.DeserializeObject(json);
                respCode = jsonObject["resCode"].ToString().Trim();
                respMsg = jsonObject["resMsg"].ToString().Trim();
                if (ir == 0)
                {
                    if (respCode != null && respCode.Equals("00"))
                    {
                        // The row update passes the full order and refund amounts from mainTrans,
                        // not sAmt.
                        if (!DBManage.UpdateRefundPos(refromMerOrderNo, mainTrans.sysNo, json, mainTrans.orderAmount, mainTrans.refundAmount))
                        {
                            strLog = "POS退款结果保存失败";
                            CommonTools.WriteErrorLog(strLog);
                            gsMessage = strLog;
                            return false;
                        }
                        string realTradeAMT = jsonObject["amt"].ToString().Trim().Replace("-", "");
                        strLog = "POS退款成功 " + string.Format("{0:C2}", Convert.ToDecimal(realTradeAMT));
                        CommonTools.WriteLog(strLog);
                        gsMessage = strLog;
                        // The amount returned comes from the POS reply's amt, converted back to
                        // hundredths, not from sAmt.
                        gsRetVal = string.Format("02,{0},{1},{2},{3},{4},{5},{6},{7}", dateTime, "",
                                jsonObject["refNo"].ToString().Trim(), (decimal.Parse(realTradeAMT) * 100).ToString("F0"), "0", "", mainTrans.backOrderNo, refromMerOrderNo);

                        return true;
                    }
                    else
                    {
                        DBManage.UpdateRefundPos(refromMerOrderNo, mainTrans.sysNo, json, mainTrans.orderAmount, mainTrans.refundAmount);
                        strLog = "POS退款失败[ " + respMsg + " （ " + respCode + " ）]";
                        CommonTools.WriteErrorLog(strLog);
                        gsMessage = strLog;
                        return false;
                    }
                }
                else
                {
                    CommonTools.WriteErrorLog(json);
                    if (!DBManage.UpdateRefundPos(refromMerOrderNo, mainTrans.sysNo, json, mainTrans.orderAmount, mainTrans.refundAmount))
                    {
                        strLog = "更新POS退款记录失败";
                        CommonTools.WriteErrorLog(strLog);
                        gsMessage = strLog;
                        return false;
                    }
                    strLog = "POS退款失败 " + respMsg + "[ " + respCode + " ]";
                    CommonTools.WriteErrorLog(strLog);
                    gsMessage = strLog;
                    return false;
                }
            }
            catch (Exception ex)
            {
                strLog = "POS退款失败 " + ex.ToString();
                CommonTools.WriteErrorLog(strLog);
                gsMessage = strLog;
                return false;
            }
        }
        #endregion
    }
}
