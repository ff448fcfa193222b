using System.IO;
using FenteVia.cfg;
using FenteVia.Tools;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenteVia.Tests
{
    /// <summary>The cfg json and the POS ini beside the program.</summary>
    public class SettingsTests
    {
        [Fact]
        public void StartReadsTheShippedPosIni()
        {
            TestApp.Start();
            // All of these come from the shipped pos.ini.
            Assert.Equal("1", GlobalValues.mistransmode);
            Assert.Equal("1", GlobalValues.merflag);
            Assert.Equal("127.0.0.1", GlobalValues.ipaddr);
            Assert.Equal("8802", GlobalValues.ipport);
            // The empty smac is what makes every POS job in PosTests refused.
            Assert.Equal("", GlobalValues.smac);
            // PosTransAction int.Parse's these
            foreach (string n in new[] { GlobalValues.comno, GlobalValues.baudrate, GlobalValues.times, GlobalValues.sleepflag, GlobalValues.timeout })
                Assert.True(int.TryParse(n, out _), n);
        }

        [Fact]
        public void ReadjsonUpgradesVersion1WithOcrConfigIniToVersion5()
        {
            TestApp.Install();
            JObject v1 = JObject.Parse(File.ReadAllText(TestApp.PathOf("cfg.json")));
            // Fake a version-1 file: no OrcConfig, plus a MaxAmount to show the upgrade keeps
            // existing keys.
            v1["version"] = "1";
            v1.Remove("OrcConfig");
            v1["MaxAmount"] = "500000";
            string cfgFile = TestApp.Dir + "\\" + GlobalValues.cfgFileName;
            File.WriteAllText(TestApp.PathOf("cfg.json"), v1.ToString());
            // The old ini keys px, py and pcy map to OrcStartX, OrcStartY and OrcEndY. scale=5000
            // is not carried over: OrcScale comes out "100".
            File.WriteAllText(TestApp.PathOf("OcrConfig.ini"), "[SYSTEM]\r\npx = 11\r\npy=22\r\npcx=333\r\npcy=444\r\nscale=5000\r\n");

            JObject cfg = JsonHelper.Readjson(cfgFile, new DBManage());

            Assert.Equal("5", (string)cfg["version"]);
            Assert.Equal("11", (string)cfg["OrcConfig"]["OrcStartX"]);
            Assert.Equal("444", (string)cfg["OrcConfig"]["OrcEndY"]);
            Assert.Equal("100", (string)cfg["OrcConfig"]["OrcScale"]);
            Assert.Equal("500000", (string)cfg["MaxAmount"]);
            // The upgrade fills in nine payment types.
            Assert.Equal(9, ((JArray)cfg["paymentType"]).Count);
            JObject saved = JObject.Parse(File.ReadAllText(TestApp.PathOf("cfg.json")));
            // The upgraded config is written back to the file unchanged.
            Assert.True(JToken.DeepEquals(cfg, saved));
        }

        [Fact]
        public void GetAppcfgAndSaveAppcfgKeepFileDatabaseAndCacheTogether()
        {
            TestApp.Start();
            JObject cfg = CommonTools.getAppcfg();
            // getAppcfg hands out the cached object itself, so editing it edits the cache.
            Assert.Same(GlobalValues.cfgJson, cfg);
            Assert.Equal("5", (string)cfg["version"]);

            // CopyScreenWinForm saves a new OCR region this way
            JObject changed = (JObject)cfg.DeepClone();
            changed["OrcConfig"]["OrcStartX"] = "123";
            // saveAppcfg must update the cache, cfg.json and the "appcfg" database param together.
            Assert.True(CommonTools.saveAppcfg(changed));

            Assert.Equal("123", (string)CommonTools.getAppcfg()["OrcConfig"]["OrcStartX"]);
            Assert.Equal("123", (string)JObject.Parse(File.ReadAllText(TestApp.PathOf("cfg.json")))["OrcConfig"]["OrcStartX"]);
            Assert.Equal("123", (string)JObject.Parse(new DBManage().SeclectDB_Param("appcfg"))["OrcConfig"]["OrcStartX"]);

            // Without a cached copy the file is read again
            GlobalValues.cfgJson = null;
            Assert.Equal("123", (string)CommonTools.getAppcfg()["OrcConfig"]["OrcStartX"]);
        }
    }
}
