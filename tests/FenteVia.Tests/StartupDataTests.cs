using System.Linq;
using FenteVia.Tools;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenteVia.Tests
{
    /// <summary>Start-up data: what LogoWin.Window_Loaded and MainWin.Init read from a fresh install.</summary>
    public class StartupDataTests
    {
        [Fact]
        public void FreshStartCreatesTablesAndTheSeedsMainWinNeeds()
        {
            TestApp.Start();
            DBManage db = new DBManage();

            Assert.True(DBManage.CheckExistsTable("tb_user_new"));
            // 52 columns is the current tb_settlement layout, which the upgrade tests also expect.
            Assert.Equal(52, DBManage.getTableColumnCount("tb_settlement"));
            // The system serial number is empty until one is set.
            Assert.Equal("", db.SeclectDB_Param("systemsn"));
            Assert.Equal("1", db.SeclectDB_Param("initflag"));
            Assert.Equal("0,0", db.SeclectDB_Param("mainwin_leftpoint"));
            Assert.Equal("123456", db.SeclectDB_Param("adminpwd"));
            JObject svr = JObject.Parse(db.SeclectDB_Param("servercfg"));
            Assert.Equal("127.0.0.1", (string)svr["svrip"]);
            Assert.Equal("8800", (string)svr["svrport"]);
            Assert.Equal("8801", (string)svr["svrkeyport"]);
            Assert.Equal("已撤销", DBManage.GetStatusDes("03"));
            // An unknown code is reported as "未知状态（code）".
            Assert.Equal("未知状态（96）", DBManage.GetStatusDes("96"));
            // MainWin.Init's own queries: both merchant rows exist and are empty until a key download
            using (var conn = DBManage.GetMyConn())
            using (var cmd = new System.Data.SQLite.SQLiteCommand("SELECT COUNT(*) FROM tb_merchant WHERE termkey='' AND qdbs IN ('0','1')", conn))
            {
                // One row each for qdbs 0 and 1.
                Assert.Equal(2L, cmd.ExecuteScalar());
            }
            // This only has to run: it fails unless tb_goods exists with status and goods_id
            // columns.
            TestApp.Sql("SELECT * FROM tb_goods WHERE status='1' ORDER BY goods_id");
        }

        [Theory]
        [InlineData(8)]
        [InlineData(26)]
        public void OlderSettlementTableIsUpgradedOnStartKeepingRows(int columns)
        {
            TestApp.Install();
            string[] v2 = { "wpaynum", "wpayamt", "zpaynum", "zpayamt", "ypaynum", "ypayamt", "wvoidnum", "wvoidamt", "zvoidnum",
                "zvoidamt", "yvoidnum", "yvoidamt", "wrefundnum", "wrefundamt", "zrefundnum", "zrefundamt", "yrefundnum", "yrefundamt" };
            string cols = "merna, begintime, endtime, paynum, payamount, refundnum, refundamount, settlementamount"
                + (columns == 26 ? ", " + string.Join(", ", v2) : "");
            TestApp.Sql("CREATE TABLE tb_settlement (" + cols + ")");
            // begintime is left NULL, and the amounts are stored as text.
            TestApp.Sql("INSERT INTO tb_settlement (merna, endtime, paynum, refundnum, settlementamount) VALUES ('店', '2024-03-01 18:00:00', '2', '1', '1500')");
            Assert.Equal(columns, DBManage.getTableColumnCount("tb_settlement"));

            TestApp.Loaded();
            Assert.Equal(52, DBManage.getTableColumnCount("tb_settlement"));
            // A second start must leave the upgraded table as it is.
            TestApp.Loaded();
            Assert.Equal(52, DBManage.getTableColumnCount("tb_settlement"));

            // The columns ShiftWorkQuery reads, on the old row
            using (var conn = DBManage.GetMyConn())
            using (var cmd = new System.Data.SQLite.SQLiteCommand("SELECT * FROM tb_settlement WHERE STRFTIME('%Y%m%d', endtime) >= '20240301'", conn))
            using (var reader = cmd.ExecuteReader())
            {
                Assert.True(reader.Read());
                Assert.Equal("1500", reader["settlementamount"].ToString());
                // Columns the old row never had a value for read back empty.
                Assert.Equal("", reader["wpaynum"].ToString());
                Assert.Equal("", reader["dptotalamt"].ToString() + reader["postotalamt"] + reader["userid"] + reader["terno"]);
            }
        }

        [Fact]
        public void PaymentTypesAreSeededFromTheCfgJsonAndNotRenamedLater()
        {
            TestApp.Start();
            Assert.Equal("微信", DBManage.GetPaymentType("01"));
            Assert.Equal("云收银", DBManage.GetPaymentType("09"));
            // An unknown code and null both give an empty name.
            Assert.Equal("", DBManage.GetPaymentType("10"));
            Assert.Equal("", DBManage.GetPaymentType(null));

            // initPaymentType only adds codes not yet stored
            JObject cfg = JObject.Parse(System.IO.File.ReadAllText(TestApp.PathOf("cfg.json")));
            JArray types = (JArray)cfg["paymentType"];
            // The renamed 01 must keep its stored name; only the new code 10 is added.
            types.First(t => (string)t["val"] == "01")["des"] = "改名";
            types.Add(new JObject { ["val"] = "10", ["des"] = "新方式" });
            System.IO.File.WriteAllText(TestApp.PathOf("cfg.json"), cfg.ToString());
            // Clear the cache so that Loaded reads the edited file.
            GlobalValues.cfgJson = null;
            TestApp.Loaded();
            Assert.Equal("微信", DBManage.GetPaymentType("01"));
            Assert.Equal("新方式", DBManage.GetPaymentType("10"));
        }
    }
}
