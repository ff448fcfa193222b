using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FenteVia.Tools;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenteVia.Tests
{
    /// <summary>
    /// 支付服务器替身：在空闲的回环端口上启动 PaymentServer.exe，测试类结束时关闭
    /// </summary>
    public sealed class PaymentServerFixture : IDisposable
    {
        public const string MerNo = "898000000000001";
        public const string TermNo = "10000001";
        public const string RandomCode = "12345678";
        public const string MerNa = "测试商户";
        /// <summary>
        /// Port 0 lets the system pick a free loopback port. It is released again before the server
        /// binds it.
        /// </summary>
        public readonly string TxnPort = FreePort();
        public readonly string KeyPort = FreePort();
        private readonly Process server;

        public PaymentServerFixture()
        {
            // The tests expect the trailing "000" back as BankFlag after key download.
            ProcessStartInfo psi = new ProcessStartInfo("mono", string.Join(" ", "PaymentServer.exe", TxnPort, KeyPort, MerNo, TermNo, RandomCode, MerNa, "000"));
            psi.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            server = Process.Start(psi);
            //第一行输出表示已在监听；其余输出丢弃
            server.StandardOutput.ReadLine();
            // A redirected stdout pipe that nobody reads fills up and blocks the server's writes,
            // so the rest is drained on a background thread.
            new Thread(() => { while (server.StandardOutput.ReadLine() != null) { } }) { IsBackground = true }.Start();
        }

        public static string FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port.ToString();
        }

        public void Dispose()
        {
            //关闭标准输入即退出
            server.StandardInput.Close();
            // The server gets five seconds to exit after stdin closes before it is killed.
            if (!server.WaitForExit(5000))
                server.Kill();
            server.Dispose();
        }
    }

    /// <summary>
    /// 扫码交易：经 TransAction、SM4.dll 替身和支付服务器替身，数据库为程序目录下的 FenteVia.db
    /// </summary>
    public class TransActionTests : IClassFixture<PaymentServerFixture>
    {
        private readonly TransAction trans;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh database. The
        /// server fixture is shared by the whole class.
        /// </summary>
        public TransActionTests(PaymentServerFixture server)
        {
            TestApp.Start();
            //MainWin.Init 从 servercfg 取服务器地址，这里指向替身
            GlobalValues.SvrIp = "127.0.0.1";
            GlobalValues.SvrPort = server.TxnPort;
            GlobalValues.SvrKeyPort = server.KeyPort;
            GlobalValues.SerialNo = "ABC123";
            GlobalValues.UserId = "admin";
            //管理窗口下载密钥时填写的商户信息
            GlobalValues.MerNo = PaymentServerFixture.MerNo;
            GlobalValues.TermNo = PaymentServerFixture.TermNo;
            GlobalValues.RandomCode = PaymentServerFixture.RandomCode;
            // Every test starts with no key loaded. Pay_ErrorPaths relies on this for its first
            // failure.
            GlobalValues.TermKey = "";
            GlobalValues.MerNoDp = "";
            GlobalValues.TermNoDp = "";
            GlobalValues.TermKeyDp = "";
            GoodsCurrent.goodsCurrentList.Clear();
            //MainWin.Init 按 cfg.json 的 OpenDanpin（出厂为"1"）设置
            GlobalValues.isOpenDanPin = true;
            trans = new TransAction();
        }

        /// <summary>
        /// 如管理窗口下载密钥：号码先写入该商户行；单品商户(qdbs 1)与通用商户号码相同，替身只服务一个商户
        /// </summary>
        private void DownloadKey(string qdbs = "0")
        {
            // The number must be in the merchant row before the download, which works on the row
            // with this qdbs.
            TestApp.Sql("UPDATE tb_merchant SET merno=@p0, termno=@p1 WHERE qdbs=@p2", PaymentServerFixture.MerNo, PaymentServerFixture.TermNo, qdbs);
            if ("1".Equals(qdbs))
            {
                GlobalValues.MerNoDp = PaymentServerFixture.MerNo;
                GlobalValues.TermNoDp = PaymentServerFixture.TermNo;
                GlobalValues.RandomCodeDp = PaymentServerFixture.RandomCode;
            }
            Assert.True(trans.downloadMerchantKey(CommonTools.getDt("yyyyMMddHHmmss"), qdbs), trans.getMessage());
        }

        /// <summary>
        /// 收款成功，返回小票字段
        /// </summary>
        private string[] Pay(string amount, string qrCode)
        {
            Assert.True(trans.Pay(amount, qrCode, "0"), trans.getMessage());
            return trans.getReturnValue().Split(',');
        }

        /// <summary>
        /// 按流水号读原交易，如 PayWin.process55
        /// </summary>
        private static MainTrans Orig(string sysNo)
        {
            return DBManage.GetOrigMainTransInfo("0", sysNo, "", "1");
        }

        [Fact]
        public void KeyDownload_StoresTheTerminalKey()
        {
            DownloadKey();

            // 32 hex digits, i.e. a 16-byte key.
            Assert.Matches("^[0-9A-F]{32}$", GlobalValues.TermKey);
            Assert.Equal(PaymentServerFixture.MerNa, GlobalValues.MerNa);
            Assert.Equal("000", GlobalValues.BankFlag);
            //单品商户下载后服务器换发密钥，两行号码相同，都存新密钥
            DownloadKey("1");
            Assert.Matches("^[0-9A-F]{32}$", GlobalValues.TermKeyDp);
            //如 MainWin.Init 读取商户表（重启后）
            using (SQLiteConnection conn = DBManage.GetMyConn())
            {
                foreach (string qdbs in new[] { "0", "1" })
                {
                    using (SQLiteDataReader r = new SQLiteCommand(string.Format("SELECT * FROM tb_merchant WHERE qdbs LIKE '{0}' ", qdbs), conn).ExecuteReader())
                    {
                        Assert.True(r.Read());
                        Assert.Equal(PaymentServerFixture.MerNo, r["merno"].ToString().Trim());
                        Assert.Equal(PaymentServerFixture.TermNo, r["termno"].ToString().Trim());
                        Assert.Equal(PaymentServerFixture.MerNa, r["merna"].ToString().Trim());
                        // Both rows hold the Dp key because the second download re-keys the shared
                        // merchant.
                        Assert.Equal(GlobalValues.TermKeyDp, r["termkey"].ToString().Trim());
                        Assert.Equal("000", r["bankflag"].ToString().Trim());
                    }
                }
            }
        }

        [Fact]
        public void Pay_SavesTheOrderAndTheTicketFields()
        {
            DownloadKey();
            string[] ticket = Pay("12.50", "134567890123456789");

            // Ticket fields as used here: 0 result, 1 time, 2 payment type, 3 back order number, 4
            // amount in fen, 8 sysNo, 9 user.
            Assert.Equal("00", ticket[0]);
            Assert.Matches("^[0-9]{14}$", ticket[1]);
            // In these tests the payment type follows the code's first digits: 13 gives 01, 28
            // gives 02, and 62 gives 03.
            Assert.Equal("01", ticket[2]);
            // The ticket amount is in fen: 12.50 gives 1250.
            Assert.Equal("1250", ticket[4]);
            Assert.Equal("admin", ticket[9]);
            MainTrans mt = Orig(ticket[8]);
            Assert.Equal("00", mt.backCode);
            Assert.Equal("1250", mt.orderAmount);
            Assert.Equal("01", mt.paymentType);
            Assert.Equal(ticket[3], mt.backOrderNo);
            Assert.Equal("134567890123456789", mt.accountNo);
        }

        [Fact]
        public void Pay55_QueryPollingSettlesTheOrder()
        {
            DownloadKey();
            Assert.False(trans.Pay("1000.00", "284567890123456789", "0"));
            string[] ret = trans.getReturnValue().Split(',');
            Assert.Equal("55", ret[0]);

            //如 PayWin.process55：仍为55则再查，成功或其他结果即停
            MainTrans mt = Orig(ret[1]);
            int rounds = 0;
            bool ok = false;
            for (int i = 0; i < GlobalValues.QueryCircleTimes && !ok; i++)
            {
                rounds++;
                ok = trans.Query(mt);
                // 55 means the result is still open and the loop queries again. Any other failure
                // ends it.
                if (!ok && !"55".Equals(trans.getReturnValue().Split(',')[0]))
                    break;
            }

            Assert.True(ok, trans.getMessage());
            // The first query still answers 55 and the second settles the order, so exactly two
            // rounds pass. QueryCircleTimes must be at least 2.
            Assert.Equal(2, rounds);
            string[] ticket = trans.getReturnValue().Split(',');
            Assert.Equal("00", ticket[0]);
            Assert.Equal("02", ticket[2]);
            // 1000.00 gives 100000 fen.
            Assert.Equal("100000", ticket[4]);
            Assert.Equal(ret[1], ticket[8]);
            Assert.Equal("00", Orig(ret[1]).backCode);
        }

        [Fact]
        public void Refund_PartialThenTooMuchThenFull()
        {
            DownloadKey();
            string[] paid = Pay("10.00", "134567890123456780");

            // Refund amounts are in fen: "400" is 4.00 of the 10.00 paid.
            Assert.True(trans.Refund(Orig(paid[8]), "400"), trans.getMessage());
            string[] ticket = trans.getReturnValue().Split(',');
            Assert.Equal("02", ticket[0]);
            Assert.Equal("400", ticket[4]);
            Assert.Equal(paid[3], ticket[7]);
            MainTrans mt = Orig(paid[8]);
            Assert.Equal("400", mt.refundAmount);

            //超过剩余可退金额，服务器拒绝
            Assert.False(trans.Refund(mt, "700"));
            Assert.Contains("61", trans.getMessage());
            // A refused refund leaves the stored refund total unchanged.
            Assert.Equal("400", Orig(paid[8]).refundAmount);

            //全额退款按订单金额
            string[] other = Pay("3.00", "254567890123456789");
            // With no amount, the whole order amount is refunded: 3.00 gives "300".
            Assert.True(trans.Refund(Orig(other[8])), trans.getMessage());
            Assert.Equal("300", trans.getReturnValue().Split(',')[4]);
            Assert.Equal("02", Orig(other[8]).backCode);
            Assert.True(trans.Query(Orig(other[8])), trans.getMessage());
            Assert.Equal("02", trans.getReturnValue().Split(',')[0]);
        }

        [Fact]
        public void Void_ThenQueryReportsVoided()
        {
            DownloadKey();
            string[] paid = Pay("6.60", "134567890123456781");

            Assert.True(trans.Void(Orig(paid[8])), trans.getMessage());
            string[] ticket = trans.getReturnValue().Split(',');
            Assert.Equal("03", ticket[0]);
            Assert.Equal("660", ticket[4]);
            Assert.Equal("03", Orig(paid[8]).backCode);

            //查询应答“撤销成功”记为03
            Assert.True(trans.Query(Orig(paid[8])), trans.getMessage());
            Assert.Equal("03", trans.getReturnValue().Split(',')[0]);
        }

        [Fact]
        public void DanPinPay_SavesTheGoodsTheServerAnswers()
        {
            DownloadKey("1");
            //DanPinWin 留下的当前单据：一种三件，一种一件
            GoodsCurrent.goodsCurrentList.Add(new GoodsDetail { goodsId = "6901", goodsName = "矿泉水", price = "250", sum = 3 });
            GoodsCurrent.goodsCurrentList.Add(new GoodsDetail { goodsId = "6902", goodsName = "面包", price = "400", sum = 1 });

            //PayWin 对"62"付款码按单品商户收款
            Assert.True(trans.Pay("11.50", "6212345678901234567", "1"), trans.getMessage());
            string[] ticket = trans.getReturnValue().Split(',');
            Assert.Equal("00", ticket[0]);
            Assert.Equal("03", ticket[2]);
            Assert.Equal("1150", ticket[4]);
            using (SQLiteConnection conn = DBManage.GetMyConn())
            {
                SQLiteCommand cmd = new SQLiteCommand("SELECT activityname, amount, payamount FROM tb_orderinfo WHERE sysno=@s", conn);
                cmd.Parameters.AddWithValue("@s", ticket[8]);
                using (SQLiteDataReader r = cmd.ExecuteReader())
                {
                    Assert.True(r.Read());
                    Assert.Equal("单品营销", r["activityname"].ToString());
                    Assert.Equal("1150", r["amount"].ToString());
                    Assert.Equal("1150", r["payamount"].ToString());
                }
                cmd.CommandText = "SELECT goods_id, sum, respinfo FROM tb_orderdetail WHERE sysno=@s ORDER BY goods_id";
                using (SQLiteDataReader r = cmd.ExecuteReader())
                {
                    // Expected rows are listed in goods_id order, matching the ORDER BY.
                    foreach (string[] g in new[] { new[] { "6901", "3", "750" }, new[] { "6902", "1", "400" } })
                    {
                        Assert.True(r.Read());
                        Assert.Equal(g[0], r["goods_id"].ToString());
                        Assert.Equal(g[1], r["sum"].ToString());
                        Assert.Equal(g[2], (string)JObject.Parse(r["respinfo"].ToString())["amount"]);
                    }
                    Assert.False(r.Read());
                }
            }
        }

        [Fact]
        public void Pay_ErrorPaths()
        {
            Assert.False(trans.Pay("1.00", "134567890123456789", "0"));
            Assert.Contains("请下载商户密钥！", trans.getMessage());

            DownloadKey();
            string key = GlobalValues.TermKey;
            // A key other than the downloaded one makes the check of the reply fail.
            GlobalValues.TermKey = "00112233445566778899AABBCCDDEEFF";
            Assert.False(trans.Pay("1.00", "134567890123456789", "0"));
            Assert.Contains("返回密钥校验失败！", trans.getMessage());

            GlobalValues.TermKey = key;
            // Nothing listens on a newly freed port, so the connection fails and the return value
            // is "99".
            GlobalValues.SvrPort = PaymentServerFixture.FreePort();
            Assert.False(trans.Pay("1.00", "134567890123456789", "0"));
            Assert.Contains("通讯连接失败", trans.getMessage());
            Assert.Equal("99", trans.getReturnValue());
        }

        [Fact]
        public void ShiftWork_WritesTheSettlementRow()
        {
            DownloadKey();
            // Pays counted: 12.50 + 20.00 + 5.00 at the POS = 3750. The refused card payment is
            // not counted. Settlement is 3750 − 500 refunded = 3250.
            Pay("12.50", "134567890123456789");
            string[] alipay = Pay("20.00", "284567890123456780");
            Assert.True(trans.Refund(Orig(alipay[8]), "500"), trans.getMessage());
            //POS：银行卡被拒一笔；扫码POS成功一笔，如 PayWin 记录、TransAction.PayPos 存入终端应答
            PosTests.PayYhk(trans, out _);
            // The POS number is stamped to the millisecond; the pause keeps it from matching a
            // number taken just before.
            Thread.Sleep(5);
            string posSysNo = CommonTools.getDt("yyyyMMddHHmmssfff");
            Assert.True(DBManage.InsertPayPos(posSysNo, "5.00", CommonTools.getDt("yyyyMMddHHmmss"), "02", "05", "11"));
            Assert.True(DBManage.UpdatePayPos(posSysNo, "{\"resCode\":\"00\",\"resMsg\":\"成功\",\"amt\":\"5.00\"}", "02"));

            //未设置单品商户
            Assert.True(trans.ShiftWork(), trans.getMessage());

            //如 ShiftWorkQuery 按结束日期读取
            string today = DateTime.Now.ToString("yyyyMMdd");
            using (SQLiteConnection conn = DBManage.GetMyConn())
            {
                SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM tb_settlement WHERE STRFTIME('%Y%m%d', endtime) >= @start AND STRFTIME('%Y%m%d', endtime) <= @end", conn);
                cmd.Parameters.AddWithValue("@start", today);
                cmd.Parameters.AddWithValue("@end", today);
                using (SQLiteDataReader r = cmd.ExecuteReader())
                {
                    Assert.True(r.Read());
                    Assert.Equal("3", r["paynum"].ToString().Trim());
                    Assert.Equal("3750", r["payamount"].ToString().Trim());
                    Assert.Equal("1", r["refundnum"].ToString().Trim());
                    Assert.Equal("500", r["refundamount"].ToString().Trim());
                    Assert.Equal("3250", r["settlementamount"].ToString().Trim());
                    // The one "13" payment gives wpaynum 1. The refund of the "28" payment gives
                    // zrefundnum 1.
                    Assert.Equal("1", r["wpaynum"].ToString().Trim());
                    Assert.Equal("1", r["zrefundnum"].ToString().Trim());
                    Assert.Equal("1", r["pospaynum"].ToString().Trim());
                    Assert.Equal("2", r["posflag"].ToString().Trim());
                    // No Dp merchant is set, so no Dp payments are counted.
                    Assert.Equal("0", r["dppaynum"].ToString().Trim());
                    Assert.False(r.Read());
                }
            }
        }
    }
}
