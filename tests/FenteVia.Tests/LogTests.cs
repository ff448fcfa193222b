using System.IO;
using System.Text;
using FenteVia.Tools;
using Xunit;

namespace FenteVia.Tests
{
    /// <summary>Log files under log/ in the program folder, GB2312, one per day.</summary>
    public class LogTests
    {
        [Fact]
        public void WriteLogAndWriteErrorLogAppendGb2312Lines()
        {
            TestApp.Install();
            string dir = TestApp.PathOf("log");
            // Start with no log folder, so the final count of two files shows that levels 0 and 1
            // create none.
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            string day = CommonTools.getDt("yyyyMMdd");
            Encoding gb = Encoding.GetEncoding("GB2312");

            CommonTools.WriteLog("收款成功 12.50 元", 2);
            // A bare line break is written without the time prefix, which is why the log ends in
            // two CRLFs.
            CommonTools.WriteLog("\r\n", 2);
            CommonTools.WriteLog("不写文件", 1);
            CommonTools.WriteLog("也不写", 0);
            CommonTools.WriteErrorLog("通讯连接失败");

            string log = gb.GetString(File.ReadAllBytes(Path.Combine(dir, "Log_" + day + ".txt")));
            Assert.EndsWith(" 收款成功 12.50 元\r\n\r\n", log);
            // Only the level 0 and 1 messages contain "写", so its absence shows neither was
            // written.
            Assert.DoesNotContain("写", log);
            string err = gb.GetString(File.ReadAllBytes(Path.Combine(dir, "ErrorLog_" + day + ".txt")));
            Assert.EndsWith(" 通讯连接失败\r\n", err);
            // One file per kind per day: Log_ and ErrorLog_.
            Assert.Equal(2, Directory.GetFiles(dir).Length);
        }
    }
}
