using System.Reflection;
using FenteVia.Tools;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenteVia.Tests
{
    /// <summary>
    /// Serial sniffing (DefaultGetAmtWay 2): what the till sends to the customer display is parsed for the amount,
    /// as SocketHelper's receive handler does with each chunk; only the cfg's own markers push it to the bar.
    /// </summary>
    public class SocketHelperTests
    {
        class Bar : IAmountCallBck
        {
            public string Amount;
            public void updateView(string amount) { Amount = amount; }
        }

        [Fact]
        public void ReceivedChunksGiveTheAmountAndOnlyTheCfgMarkersPushIt()
        {
            TestApp.Start();
            GlobalValues.cfgJson["comMatchHead"] = "414D543A";//"AMT:"
            GlobalValues.cfgJson["comMatchTail"] = "0D";
            SocketHelper helper = SocketHelper.GetInstance();
            typeof(SocketHelper).GetMethod("initData", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(helper, null);
            Bar bar = new Bar();
            helper.setAmountCallBack(bar);
            MethodInfo dealData = typeof(SocketHelper).GetMethod("dealData", BindingFlags.Instance | BindingFlags.NonPublic);

            //显示屏价格命令 ESC Q A：只记下金额
            dealData.Invoke(helper, new object[] { "\u001bQA12.50\r" });
            Assert.Equal("12.50", helper.getAmtString());
            Assert.Null(bar.Amount);
            //上一条命令的结尾在开头：结束符从开始标志之后找
            dealData.Invoke(helper, new object[] { "8.00\r\u001bQA15.00\r" });
            Assert.Equal("15.00", helper.getAmtString());

            //配置的头尾：推到主界面
            dealData.Invoke(helper, new object[] { "0.00\rAMT:36.80\r" });
            Assert.Equal("36.80", bar.Amount);

            //不足 4 字节的数据不解析
            dealData.Invoke(helper, new object[] { "AMT" });
            Assert.Equal("36.80", helper.getAmtString());

            //没有配置头：不按自定义头尾取金额
            GlobalValues.cfgJson["comMatchHead"] = "";
            typeof(SocketHelper).GetMethod("initData", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(helper, null);
            dealData.Invoke(helper, new object[] { "50.00\r" });
            Assert.Equal("36.80", bar.Amount);
        }
    }
}
