using System.Collections.Generic;
using System.Data.SQLite;
using System.Text;
using System.Threading;
using FenteVia.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenteVia.Tests
{
    /// <summary>
    /// POS terminal jobs with the shipped pos.ini: its smac (licence) is empty, so MisPosRequest refuses every
    /// request with "FF 控件非法授权" before any frame is built or sent (no terminal is needed or called).
    /// </summary>
    public class PosTests
    {
        private const string Refused = "控件非法授权[ FF ]";

        /// <summary>PayWin.processPosYhk up to the worker thread: the POS row, then TransAction.PayPos.</summary>
        internal static string PayYhk(TransAction transAction, out bool bResult)
        {
            string sAppId = "1".Equals(GlobalValues.yhkflag) ? "01" : "03";
            string sTime = CommonTools.getDt("yyyyMMddHHmmss");
            string sSysNo = CommonTools.getDt("yyyyMMddHHmmssfff");
            string sAmount = CommonTools.AmountFormat("12.5");
            JObject reqPos = new JObject();
            reqPos["sAmt"] = sAmount;
            reqPos["sMerOrderNo"] = sSysNo;
            Assert.True(DBManage.InsertPayPos(sSysNo, sAmount, sTime, sAppId, "04", "31"));
            bResult = transAction.PayPos(new StringBuilder(sAppId), new StringBuilder("31"), new StringBuilder(sTime),
                new StringBuilder(reqPos.ToString(Formatting.None)), sSysNo);
            return sSysNo;
        }

        /// <summary>The rows of tb_maintrans made for the original transaction sOrigSysNo, by transid.</summary>
        private static Dictionary<string, MainTrans> RowsFor(string sOrigSysNo)
        {
            Dictionary<string, MainTrans> rows = new Dictionary<string, MainTrans>();
            using (SQLiteConnection conn = DBManage.GetMyConn())
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT sysno, transid FROM tb_maintrans WHERE origsysno=@o", conn))
            {
                cmd.Parameters.AddWithValue("@o", sOrigSysNo);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(reader.GetString(1), DBManage.GetOrigMainTransInfo("0", reader.GetString(0), "", ""));
                    }
                }
            }
            return rows;
        }

        private static long Count()
        {
            using (SQLiteConnection conn = DBManage.GetMyConn())
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT COUNT(*) FROM tb_maintrans", conn))
            {
                return (long)cmd.ExecuteScalar();
            }
        }

        [Fact]
        public void PayPosIsRefusedByTheLicenceCheckAndTheRefusalIsRecorded()
        {
            TestApp.Start();
            TransAction transAction = new TransAction();

            string sSysNo = PayYhk(transAction, out bool bResult);

            Assert.False(bResult);
            Assert.Equal("收款失败 控件非法授权[ FF ]", transAction.getMessage());
            MainTrans row = DBManage.GetOrigMainTransInfo("0", sSysNo, "", "1");
            Assert.Equal("FF", row.backCode);
            Assert.Equal("控件非法授权", row.backMsg);
            Assert.Equal("1250", row.orderAmount);
            Assert.Equal("31", row.transIdChild);
            Assert.Equal("01", row.appNameId);
            Assert.Equal("0", row.payAmount);
        }

        [Fact]
        public void RefundVoidQueryAndSettlementPosAreRefusedByTheLicenceCheck()
        {
            TestApp.Start();
            TransAction transAction = new TransAction();
            string sSysNo = PayYhk(transAction, out _);
            MainTrans order = DBManage.GetOrigMainTransInfo("0", sSysNo, "", "1");

            // Each job keys its own row by the time to the millisecond: keep them apart
            Thread.Sleep(5);
            Assert.False(transAction.RefundPos(order));
            Assert.Equal("POS退款失败 " + Refused, transAction.getMessage());
            Thread.Sleep(5);
            Assert.False(transAction.VoidPos(order));
            Assert.Equal("POS撤销失败 " + Refused, transAction.getMessage());
            Thread.Sleep(5);
            Assert.False(transAction.QueryPos(order));
            Assert.Equal("POS查询失败 " + Refused, transAction.getMessage());

            Dictionary<string, MainTrans> rows = RowsFor(sSysNo);
            Assert.Equal(3, rows.Count);
            // 2 退款 and 3 撤销 both send 32 for a 31 sale; 4 查询 sends 03
            foreach (KeyValuePair<string, string> kv in new Dictionary<string, string> { { "2", "32" }, { "3", "32" }, { "4", "03" } })
            {
                MainTrans row = rows[kv.Key];
                Assert.Equal(kv.Value, row.transIdChild);
                Assert.Equal("01", row.appNameId);
                Assert.Equal("1250", row.orderAmount);
                Assert.Equal("FF", row.backCode);
                Assert.Equal("控件非法授权", row.backMsg);
            }
            // A refusal leaves the order as it was
            MainTrans after = DBManage.GetOrigMainTransInfo("0", sSysNo, "", "1");
            Assert.Equal("FF", after.backCode);
            Assert.Equal("0", after.refundAmount);

            // Settlement (62) is refused by the same empty smac before the transport is chosen, and keeps no record
            long count = Count();
            Assert.False(transAction.SettlementPos(order.appNameId));
            Assert.Equal("POS结算失败 " + Refused, transAction.getMessage());
            Assert.Equal(count, Count());
        }
    }
}
