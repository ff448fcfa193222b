/*
 * 支付服务器替身 (stand-in for the payment server that FenteVia's TransAction talks to; the real
 * server cannot be had here). It is used on Linux to run the program and its tests, and does not
 * ship with the program. It speaks the protocol as TransAction sends and parses it: fixed-width
 * headers, SM4-ECB (BouncyCastle, not the program's SM4.dll stand-in, so the two check each other),
 * one connection per request, closed after the reply.
 *
 *   mono PaymentServer.exe [txnPort keyPort merNo termNo randomCode merName bankFlag]
 *   defaults: 8800 8801 898000000000001 10000001 12345678 测试商户 000
 *
 * Key port: 0400 key download. Transaction port: 1200 pay, 1100 query, 1300 refund, 1400 void.
 * Both listen on 127.0.0.1 only. It runs until Enter is pressed or its standard input is closed.
 * Orders are kept in memory. Rules of its own:
 *   - payer code prefix 10-15 → 01 微信, 25-30 → 02 支付宝, 62 → 03 云闪付, else refused (14);
 *   - a paid order whose request carries goods (orderDetail.goodsInfo) is answered with orderDetail:
 *     orderInfo (the request's title as activityname, no discount) and each good with its amount;
 *   - an order of 1000.00 元 (100000 cents) or more needs the payer's password: pay answers 55, the
 *     first query of it still 55, the second query settles it to 00;
 *   - a refund above what is left of the order is refused (61); a void needs an order with no
 *     refund (12); query answers 00 paid, 02 refunded (part or whole), 00 with "撤销成功" voided;
 *   - an unknown merchant/terminal or no key issued yet gives 03, a wrong check value A0. Such a
 *     reply cannot carry the client's check value, so the client reports "返回密钥校验失败！".
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace FenteVia.PaymentServer
{
    /// <summary>
    /// 内存中的订单
    /// </summary>
    class Order
    {
        public string sysNo, backOrderNo, termSn, orderTime, paymentType, backTime;
        public long amount, refunded;
        public bool pending, voided;
        public int polls;
    }

    class Program
    {
        static string merNo, termNo, randomCode, merName, bankFlag;
        static string termKey = "";//已下发的终端密钥
        static readonly List<Order> orders = new List<Order>();
        static readonly object locker = new object();
        static int seq = 0;

        static int Main(string[] args)
        {
            string[] a = { "8800", "8801", "898000000000001", "10000001", "12345678", "测试商户", "000" };
            Array.Copy(args, a, Math.Min(args.Length, a.Length));
            merNo = a[2];
            termNo = a[3];
            randomCode = a[4];
            merName = a[5];
            bankFlag = a[6];
            if (randomCode.Length != 8 || bankFlag.Length != 3 || Encoding.Default.GetByteCount(merName) > 50)
            {
                Console.Error.WriteLine("randomCode must be 8 characters, bankFlag 3, merName at most 50 bytes");
                return 2;
            }
            TcpListener txn = new TcpListener(IPAddress.Loopback, int.Parse(a[0]));
            TcpListener key = new TcpListener(IPAddress.Loopback, int.Parse(a[1]));
            txn.Start();
            key.Start();
            new Thread(() => Serve(txn, Transaction)) { IsBackground = true }.Start();
            new Thread(() => Serve(key, KeyDownload)) { IsBackground = true }.Start();
            Console.WriteLine("PaymentServer listening on 127.0.0.1:{0} (transactions), 127.0.0.1:{1} (key download)", a[0], a[1]);
            Console.In.ReadLine();
            return 0;
        }

        /// <summary>
        /// 逐个连接处理：读4位长度和报文，回复后关闭连接（客户端读到关闭为止）
        /// </summary>
        static void Serve(TcpListener listener, Func<string, string> handle)
        {
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try
                    {
                        client.ReceiveTimeout = 10000;
                        NetworkStream stream = client.GetStream();
                        string body = Read(stream, int.Parse(Read(stream, 4)));
                        string reply;
                        lock (locker)
                        {
                            reply = handle(body);
                        }
                        byte[] data = Encoding.ASCII.GetBytes(reply);
                        stream.Write(data, 0, data.Length);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex.Message);
                    }
                }
            }
        }

        static string Read(NetworkStream stream, int count)
        {
            byte[] buf = new byte[count];
            for (int got = 0, n; got < count; got += n)
            {
                n = stream.Read(buf, got, count - got);
                if (n <= 0)
                    throw new Exception("connection closed before the request was complete");
            }
            return Encoding.UTF8.GetString(buf);
        }

        #region 0400 密钥下载
        static string KeyDownload(string req)
        {
            string reqMerNo = req.Substring(4, 30).Trim();
            string reqTermNo = req.Substring(34, 20).Trim();
            string md5 = req.Substring(74, 64).Trim();
            string transDt = req.Substring(138, 14);
            string serialNo = req.Substring(152, 30).Trim();

            string code = "00";
            if (!Same(reqMerNo, merNo) || !Same(reqTermNo, termNo))
                code = "03";
            else if (!Same(md5, MD5(reqMerNo + reqTermNo + SendKeyCreate(reqMerNo, reqTermNo, serialNo, transDt))))
                code = "A0";

            string enKey = Now();
            string resultKey = SendKeyCreate(reqMerNo, reqTermNo, serialNo, enKey);
            string ckeData = "".PadRight(64, '0');
            if (code == "00")
            {
                byte[] k = new byte[16];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(k);
                }
                termKey = Hex(k);
                ckeData = Hex(Sm4(true, resultKey, Encoding.ASCII.GetBytes(termKey)));
            }
            //商户名按本机ANSI编码（与客户端的Encoding.Default一致）转16进制
            string body = "0400" + reqMerNo.PadRight(30) + reqTermNo.PadRight(20) + bankFlag
                + MD5(reqMerNo + reqTermNo + resultKey).PadRight(64) + code + ckeData + enKey
                + Hex(Encoding.Default.GetBytes(merName)).PadRight(100);
            Console.WriteLine("0400 {0} {1}: {2}", reqMerNo, reqTermNo, code);
            return body.Length.ToString("D4") + body;
        }

        /// <summary>
        /// MD5(商户号+终端号+序列号+时间)前16位 + 随机码后8位的16进制
        /// </summary>
        static string SendKeyCreate(string mer, string term, string serialNo, string time)
        {
            return MD5(mer + term + serialNo + time).Substring(0, 16) + Hex(Encoding.ASCII.GetBytes(randomCode));
        }
        #endregion

        #region 交易
        static string Transaction(string req)
        {
            string header = req.Substring(0, 54);
            string type = req.Substring(0, 4);
            if (!Same(req.Substring(4, 30).Trim(), merNo) || !Same(req.Substring(34, 20).Trim(), termNo) || termKey == "")
                return Reply(header, "".PadRight(64, '0'), Answer("03", "无效终端"));

            string checkData = Hex(Sm4(true, termKey, Encoding.ASCII.GetBytes(AddSpace(merNo.PadRight(30) + termNo.PadRight(20))))).Substring(0, 64);
            int at = req.IndexOf(checkData, 54, StringComparison.Ordinal);
            if (at < 0)
                return Reply(header, checkData, Answer("A0", "校验值错误"));
            JObject q;
            try
            {
                string plain = Encoding.ASCII.GetString(Sm4(false, termKey, FromHex(req.Substring(at + 64))));
                q = JObject.Parse(Encoding.Default.GetString(FromHex(plain.Replace(" ", ""))));
            }
            catch (Exception)
            {
                return Reply(header, checkData, Answer("30", "报文格式错误"));
            }
            JObject ans;
            switch (type)
            {
                case "1200": ans = Pay(q); break;
                case "1100": ans = Query(q); break;
                case "1300": ans = Refund(q, false); break;
                case "1400": ans = Refund(q, true); break;
                default: ans = Answer("40", "交易类型不支持"); break;
            }
            Console.WriteLine("{0} {1}: {2}", type, q.ToString(Formatting.None), ans["rspCode"]);
            return Reply(header, checkData, ans);
        }

        static JObject Pay(JObject q)
        {
            string payNo = (string)q["payNo"] ?? "";
            string prefix = payNo.Length >= 2 ? payNo.Substring(0, 2) : "";
            string paymentType = string.CompareOrdinal(prefix, "10") >= 0 && string.CompareOrdinal(prefix, "15") <= 0 ? "01"
                : string.CompareOrdinal(prefix, "25") >= 0 && string.CompareOrdinal(prefix, "30") <= 0 ? "02"
                : prefix == "62" ? "03" : null;
            if (paymentType == null)
                return Answer("14", "无效付款码");
            if (!long.TryParse((string)q["orderAmount"], out long amount) || amount <= 0)
                return Answer("13", "无效金额");
            seq++;
            Order o = new Order
            {
                sysNo = DateTime.Now.ToString("yyyyMMddHHmmss") + seq.ToString("D6"),
                backOrderNo = "4" + DateTime.Now.ToString("yyyyMMddHHmmss") + seq.ToString("D5"),
                termSn = (string)q["termSn"],
                orderTime = (string)q["orderTime"],
                paymentType = paymentType,
                amount = amount,
                pending = amount >= 100000,
                backTime = Now()
            };
            orders.Add(o);
            if (o.pending)
                return Answer("55", "等待付款人输入密码");
            JObject ans = Paid(Answer("00", "交易成功"), o);
            ans["orderTime"] = o.backTime;
            //单品营销：按请求的商品逐个算出金额返回，无优惠
            if (q["orderDetail"] is JObject detail && detail["goodsInfo"] is JArray goods)
            {
                JArray goodsInfo = new JArray();
                foreach (JToken g in goods)
                    goodsInfo.Add(new JObject { ["id"] = g["id"], ["price"] = g["price"], ["quantity"] = g["quantity"],
                        ["amount"] = (long.Parse((string)g["price"]) * long.Parse((string)g["quantity"])).ToString(), ["dctamount"] = "0" });
                ans["orderDetail"] = new JObject { ["orderInfo"] = new JObject { ["activityname"] = detail["orderInfo"]?["title"],
                    ["dctamount"] = "0", ["merdctamount"] = "0" }, ["goodsInfo"] = goodsInfo };
            }
            return ans;
        }

        static JObject Query(JObject q)
        {
            string sysNo = (string)q["sysNo"];
            Order o = orders.Find(x => x.sysNo == sysNo)
                ?? orders.Find(x => x.termSn == (string)q["termSn"] && x.orderTime == (string)q["orderTime"]);
            if (o == null)
                return Answer("25", "原交易不存在");
            if (o.pending)
            {
                if (++o.polls < 2)
                    return Answer("55", "等待付款人输入密码");
                o.pending = false;
                o.backTime = Now();
            }
            JObject ans = o.voided ? Answer("00", "撤销成功") : o.refunded > 0 ? Answer("02", "已退款") : Answer("00", "交易成功");
            ans = Paid(ans, o);
            ans["backTime"] = o.backTime;
            return ans;
        }

        /// <summary>
        /// 退款（部分或全额）与撤销，按backOrderNo找原订单
        /// </summary>
        static JObject Refund(JObject q, bool isVoid)
        {
            Order o = orders.Find(x => x.backOrderNo == (string)q["backOrderNo"]);
            if (o == null)
                return Answer("25", "原交易不存在");
            if (o.pending || o.voided)
                return Answer("12", "原交易状态不允许");
            long amount;
            if (isVoid)
            {
                if (o.refunded > 0)
                    return Answer("12", "已退款的交易不能撤销");
                amount = o.amount;
                o.voided = true;
            }
            else
            {
                if (!long.TryParse((string)q["refundAmount"], out amount) || amount <= 0 || amount > o.amount - o.refunded)
                    return Answer("61", "退款金额超出可退金额");
                o.refunded += amount;
            }
            seq++;
            JObject ans = Answer("00", isVoid ? "撤销成功" : "退款成功");
            ans["refundAmount"] = amount.ToString();
            ans["sysNo"] = DateTime.Now.ToString("yyyyMMddHHmmss") + seq.ToString("D6");
            ans["backTime"] = Now();
            ans["orderTime"] = (string)q["orderTime"];
            return ans;
        }

        static JObject Answer(string code, string msg)
        {
            return new JObject { ["rspCode"] = code, ["rspMsg"] = msg };
        }

        static JObject Paid(JObject ans, Order o)
        {
            ans["payAmount"] = o.amount.ToString();
            ans["dctAmount"] = "0";
            ans["sysNo"] = o.sysNo;
            ans["backOrderNo"] = o.backOrderNo;
            ans["paymentType"] = o.paymentType;
            return ans;
        }

        /// <summary>
        /// 长度 + 请求头54位 + 校验值 + 加密JSON；JSON只含ASCII（中文为\uXXXX），转16进制补空格到16字节倍数后SM4加密
        /// </summary>
        static string Reply(string header, string checkData, JObject ans)
        {
            string json = JsonConvert.SerializeObject(ans, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
            byte[] plain = Encoding.ASCII.GetBytes(AddSpace(Hex(Encoding.ASCII.GetBytes(json))));
            string body = header + checkData + (termKey == "" ? Hex(plain) : Hex(Sm4(true, termKey, plain)));
            return body.Length.ToString("D4") + body;
        }
        #endregion

        #region 工具
        static byte[] Sm4(bool encrypt, string hexKey, byte[] data)
        {
            SM4Engine engine = new SM4Engine();
            engine.Init(encrypt, new KeyParameter(FromHex(hexKey)));
            byte[] outp = new byte[data.Length];
            for (int i = 0; i < data.Length; i += 16)
                engine.ProcessBlock(data, i, outp, i);
            return outp;
        }

        static string AddSpace(string s)
        {
            return s.Length % 16 == 0 ? s : s.PadRight(s.Length + 16 - s.Length % 16);
        }

        static string MD5(string s)
        {
            using (MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                return Hex(md5.ComputeHash(Encoding.ASCII.GetBytes(s)));
            }
        }

        static string Hex(byte[] b)
        {
            return BitConverter.ToString(b).Replace("-", "");
        }

        static byte[] FromHex(string hex)
        {
            byte[] b = new byte[hex.Length / 2];
            for (int i = 0; i < b.Length; i++)
                b[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return b;
        }

        static bool Same(string x, string y)
        {
            return string.Equals(x, y, StringComparison.OrdinalIgnoreCase);
        }

        static string Now()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmss");
        }
        #endregion
    }
}
